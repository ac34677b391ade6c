using System.Windows;

namespace AuthoringTool
{
    /// <summary>
    /// Hosts the user management control (UsersWindowPresenter).
    /// </summary>
    public partial class UsersWindow : Window
    {
        public UsersWindow()
        {
            InitializeComponent();
        }
    }
}
