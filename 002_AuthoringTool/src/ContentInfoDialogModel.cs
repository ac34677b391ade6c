using Garlatix;

namespace AuthoringTool
{
    /// <summary>
    /// The content information dialog's model: the source file shown and its name when the
    /// dialog opened.
    /// </summary>
    public class ContentInfoDialogModel : ViewModel
    {
        private SourceFile _sourceFile;

        public SourceFile SourceFile
        {
            get { return _sourceFile; }
            set
            {
                if (SetValue(ref _sourceFile, value))
                {
                    OnPropertyChanged(nameof(ContentName));
                }
            }
        }

        public string ContentName => _sourceFile?.Name;
    }
}
