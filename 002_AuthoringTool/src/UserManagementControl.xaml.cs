/*
 * Hosts the user management view: once the XAML is built, a presenter is created for this control
 * and its view model becomes the binding source.
 */
using System.Windows.Controls;

namespace AuthoringTool
{
    public partial class UserManagementControl : UserControl
    {
        #region Fields

        UserManagementControlPresenter _presenter;

        #endregion

        #region Constructors

        public UserManagementControl()
        {
            InitializeComponent();

            _presenter = new UserManagementControlPresenter(this);
            this.DataContext = _presenter.ViewModel;
        }

        #endregion
    }
}
