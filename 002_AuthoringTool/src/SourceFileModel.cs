using Garlatix;

namespace AuthoringTool
{
    /// <summary>
    /// A registered content file as the program window's source-file list shows it.
    /// </summary>
    public class SourceFileModel : ViewModel
    {
        private bool _isSelected;

        public SourceFile SourceFile { get; private set; }

        public string Name => SourceFile.Name;

        public string FilePath => SourceFile.FilePath;

        public ContentType ContentType => SourceFile.ContentType;

        /// <summary>The result of the last check; a failed check is kept in the source file.</summary>
        public SourceFileStatus Status
        {
            get { return SourceFile.Status; }
            set { if (SourceFile.Status != value) { SourceFile.Status = value; OnPropertyChanged(); } }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set { SetValue(ref _isSelected, value); }
        }

        public SourceFileModel(SourceFile sourceFile)
        {
            SourceFile = sourceFile;
        }

        /// <summary>The source file was renamed.</summary>
        public void NameUpdated()
        {
            OnPropertyChanged(nameof(Name));
        }
    }
}
