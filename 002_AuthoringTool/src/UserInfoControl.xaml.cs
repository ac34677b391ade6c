using System;
using System.Windows.Controls;

namespace AuthoringTool
{
    /// <summary>
    /// Edits a new user or one item of a user (UserInfoControlPresenter holds the logic); OK gives
    /// the edited copy through Completion.
    /// </summary>
    public partial class UserInfoControl : UserControl
    {
        private readonly UserInfoControlPresenter _presenter;

        public event EventHandler Canceled;

        public event EventHandler<User> Completion;

        public UserInfoEditMode EditMode => _presenter.EditMode;

        public UserInfoControl()
        {
            InitializeComponent();

            _presenter = new UserInfoControlPresenter(this, user => Completion?.Invoke(this, user), () => Canceled?.Invoke(this, EventArgs.Empty));
            DataContext = _presenter.ViewModel;
        }

        public void ChangeEditMode(User user, UserInfoEditMode mode)
        {
            _presenter.ChangeEditMode(user, mode);
        }
    }
}
