namespace AuthoringTool.ControlLogs
{
    using System.Collections.Generic;
    using System.Windows.Controls;

    public partial class DetailDevices : UserControl
    {
        public DetailDevices() {
            this.InitializeComponent();
        }

        /// <summary>
        /// The grid generates its columns from the public properties of DeviceInfo, and it holds
        /// the given sequence itself rather than a copy.
        /// </summary>
        public void SetItemsSource( IEnumerable<DeviceInfo> deviceList ) {
            this._deleteData.ItemsSource = deviceList;
        }
    }
}
