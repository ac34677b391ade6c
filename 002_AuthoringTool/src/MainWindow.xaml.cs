using System.Windows;
using System.Windows.Controls;

namespace AuthoringTool
{
    /// <summary>
    /// The main window: the login view or the launcher, after its DataContext (LoginModeModel or
    /// LauncherModeModel); MainWindowPresenter drives it.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A PasswordBox cannot bind its password, so it shows the model's (a remembered user's)
        /// and follows the model when the presenter sets another (after a project import).
        /// </summary>
        private void PasswordBox_Loaded(object sender, RoutedEventArgs e)
        {
            var box = (PasswordBox)sender;
            if (box.DataContext is LoginModeModel model)
            {
                box.Password = model.Password ?? string.Empty;
                model.PropertyChanged += (s, args) =>
                {
                    if (args.PropertyName == nameof(LoginModeModel.Password) && box.Password != (model.Password ?? string.Empty))
                    {
                        box.Password = model.Password ?? string.Empty;
                    }
                };
            }
        }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            var box = (PasswordBox)sender;
            if (box.DataContext is LoginModeModel model)
            {
                model.Password = box.Password;
            }
        }
    }
}
