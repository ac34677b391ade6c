 using System.Collections;
using System.Windows;

namespace AuthoringTool
{
    /// <summary>
    /// DeviceGroupWindow.xaml 的交互逻辑
    /// </summary>
    public partial class DeviceGroupWindow : Window
    {
        public event System.EventHandler<IList> DevicesDropped;

        public DeviceGroupWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Named in the XAML as GroupControl's DevicesDropped handler, so renaming it breaks the
        /// markup.
        /// </summary>
        private void OnDevicesDropped(object sender, IList items)
        {
            // Subscribers receive this window as sender, not the inner control.
            DevicesDropped?.Invoke(this, items);
        }

        public void DeviceGroupListUpdated(string nextGroupName)
        {
            this.GroupControl.DeviceGroupListUpdated(nextGroupName);
        }
    }
}
