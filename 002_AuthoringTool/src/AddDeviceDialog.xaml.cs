using System.Windows.Controls;

namespace AuthoringTool
{
    public partial class AddDeviceDialog : Garlatix.Dialog
    {
        public AddDeviceDialog()
        {
            // Loads the dialog's XAML; it must run before any member it defines is used.
            InitializeComponent();
        }
    }
}
