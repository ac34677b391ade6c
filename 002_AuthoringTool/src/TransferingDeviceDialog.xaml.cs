using System.Windows;
using System.Collections.Generic;

namespace AuthoringTool
{
    /// <summary>
    /// Lists the devices left out of a transfer (busy or not ready), like TransferingGroupDialog
    /// does for groups.
    /// </summary>
    public partial class TransferingDeviceDialog : Garlatix.Dialog
    {
        public TransferingDeviceDialog()
        {
            InitializeComponent();
        }

        public string Message
        {
            set
            {
                MessageText.Text = value;
            }
        }

        public IEnumerable<DeviceListItem> Devices
        {
            set
            {
                DeviceGrid.ItemsSource = value;
            }
        }

        public bool? ShowDialog(Window owner)
        {
            Owner = owner;
            return ShowDialog();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
