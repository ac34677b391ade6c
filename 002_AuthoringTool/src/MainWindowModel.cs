/*
 * Abstract base for the window's mode models, adding a Title that raises a change notification
 * only when its value actually differs.
 */
namespace AuthoringTool
{
    public abstract class MainWindowModel : Garlatix.ViewModel
    {
        private string _title;

        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                if (_title != value)
                {
                    _title = value;
                    OnPropertyChanged();
                }
            }
        }
    }
}
