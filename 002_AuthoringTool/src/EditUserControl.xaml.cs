using System.Windows;
using System.Windows.Controls;

namespace AuthoringTool
{
    /// <summary>
    /// ユーザ管理コントローラ用
    /// </summary>
    public partial class ChangePasswordControl : UserControl
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ChangePasswordControl()
        {
            // InitializeComponent has to run first because it creates the named password boxes.
            InitializeComponent();

            // Every entry is capped at 15 characters, the same as in the edit control.
            CurrentPassword.MaxLength = 15;
            NewPassword1.MaxLength = 15;
            NewPassword2.MaxLength = 15;
        }

        /// <summary>
        /// A PasswordBox cannot bind, so the entries are handed to the shared UserInfoControlModel.
        /// </summary>
        private void OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            if (DataContext is UserInfoControlModel model)
            {
                model.CurrentPassword = CurrentPassword.Password;
                model.Password = NewPassword1.Password;
                model.IsPasswordCompared = NewPassword1.Password == NewPassword2.Password;
            }
        }

        /// <summary>
        /// Each edit starts with empty entries.
        /// </summary>
        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            CurrentPassword.Clear();
            NewPassword1.Clear();
            NewPassword2.Clear();
        }
    }

    /// <summary>
    /// ユーザ編集コントローラ用
    /// </summary>
    public partial class EditPasswordControl : UserControl
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public EditPasswordControl()
        {
            InitializeComponent();

            // Same 15-character cap as the change-password control.
            NewPassword1.MaxLength = 15;
            NewPassword2.MaxLength = 15;
        }

        private void OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            if (DataContext is UserInfoControlModel model)
            {
                model.Password = NewPassword1.Password;
                model.IsPasswordCompared = NewPassword1.Password == NewPassword2.Password;
            }
        }

        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            NewPassword1.Clear();
            NewPassword2.Clear();
        }
    }
}
