/*
 * Shows a user management control in its own window and carries the window's size across showings
 * through the application settings. On showing, the presenter creates a new control and restores
 * the saved size. On closing, it writes the current size back and lets the window close.
 */
using Garlatix;
using System.Windows.Controls;

namespace AuthoringTool
{
    public class UsersWindowModel : ViewModel
    {
        private UserControl _control;
        public UserControl Control
        {
            get { return _control; }
            set {
                // The object casts force a reference comparison, so the change is raised only when
                // a different control instance is assigned.
                if ((object)_control != (object)value)
                {
                    _control = value;
                    OnPropertyChanged(nameof(Control));
                }
            }
        }
    }

    public class UsersWindowPresenter : WindowPresenter<UsersWindow, UsersWindowModel>
    {
        protected override void OnShowing()
        {
            ViewModel.Control = new UserManagementControl();

            var settings = SettingsManager.Instance.ApplicationSettings;
            // The saved size is applied only when both width and height are present; otherwise the
            // window keeps its default size.
            if (settings.ManagementWidth.HasValue && settings.ManagementHeight.HasValue)
            {
                Window.Width = settings.ManagementWidth.Value;
                Window.Height = settings.ManagementHeight.Value;
            }
        }

        /// <summary>
        /// Stores the size on every close, terminating or not, and returns true so the close always
        /// goes ahead.
        /// </summary>
        protected override bool OnWindowClosing(bool isTerminate = false)
        {
            var settings = SettingsManager.Instance.ApplicationSettings;
            settings.ManagementWidth = Window.Width;
            settings.ManagementHeight = Window.Height;

            return true;
        }
    }
}
