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
    }
}
