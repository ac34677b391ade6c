using Garlatix;

namespace AuthoringTool
{
    /// <summary>
    /// A content of a layer as the editors show it: the wrapped ContentFile with a selection
    /// state. Writing PlayTime writes the content file.
    /// </summary>
    public class ContentFileModel : ViewModel
    {
        private bool _isSelected;

        public ContentFile ContentFile { get; private set; }

        public long Id => ContentFile.Id;

        public string Name => ContentFile.Name;

        public ContentType ContentType => ContentFile.ContentType;

        public int PlayTime
        {
            get { return ContentFile.PlayTime; }
            set
            {
                if (ContentFile.PlayTime != value)
                {
                    ContentFile.PlayTime = value;
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(PlayTimeString));
                }
            }
        }

        public string PlayTimeString => ContentFile.PlayTimeString;

        public bool IsSelected
        {
            get { return _isSelected; }
            set { SetValue(ref _isSelected, value); }
        }

        public ContentFileModel(ContentFile contentFile)
        {
            ContentFile = contentFile;
        }

        /// <summary>The name shown after its source file was renamed.</summary>
        public void NameUpdated(string name)
        {
            ContentFile.Name = name;
            OnPropertyChanged(nameof(Name));
        }
    }
}
