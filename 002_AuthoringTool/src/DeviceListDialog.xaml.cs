using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Garlatix;

namespace AuthoringTool
{
    /// <summary>
    /// Interaction logic for DeviceListDialog.xaml
    /// </summary>
    public partial class DeviceListDialog : Dialog
    {
        public DeviceListDialog()
        {
            InitializeComponent();
        }

        public bool? ShowDialog(Window owner, List<DeviceListItem> devices)
        {
            // Owner and the list are set first because base.ShowDialog blocks until the dialog
            // closes.
            Owner = owner;
            Devices.DeviceItemList = devices;
            return base.ShowDialog();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the modal dialog, and ShowDialog returns false.
            DialogResult = false;
        }
    }
}
