using System.Windows.Controls;

namespace AuthoringTool
{
    /// <summary>
    /// The authority of the edited user (UserInfoControlModel.IsAdmin).
    /// </summary>
    public partial class EditAuthorityControl : UserControl
    {
        public EditAuthorityControl()
        {
            InitializeComponent();
        }
    }
}
