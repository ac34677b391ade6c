/*
 * Shows one cell of a multi-display layout. With a Device it shows the device name and an enabled
 * delete button; without one it shows a placeholder with the button hidden. Pressing delete raises
 * a tunnelling routed event carrying the device Id.
 */
using System.Windows;

namespace AuthoringTool
{
    public partial class MultiDisplayItemControl
    {
        #region Events

        /// <summary>
        /// Registered with tunnelling routing, so handlers on ancestors see the event before the
        /// cell itself.
        /// </summary>
        public static RoutedEvent DeleteDeviceEvent =
            EventManager.RegisterRoutedEvent("DeleteDeviceRequest", RoutingStrategy.Tunnel, typeof(RoutedEventHandler),
                typeof(TenKeyControl));

        public event RoutedEventHandler DeleteDeviceRequest
        {
            add { AddHandler(DeleteDeviceEvent, value); }
            remove { RemoveHandler(DeleteDeviceEvent, value); }
        }
        #endregion


        #region DependencyProperty

        /// <summary>
        /// デバイス
        /// </summary>
        public Device Device
        {
            get { return (Device)GetValue(DeviceProperty); }
            set
            {
                // Skips SetValue when the value is unchanged. Bindings call SetValue directly, so
                // OnDeviceChanged is where any change is handled.
                if (this.Device != value)
                {
                    this.SetValue(DeviceProperty, value);
                }
            }
        }

        public static readonly DependencyProperty DeviceProperty = DependencyProperty.Register(
            "Device", typeof(Device), typeof(MultiDisplayItemControl), new FrameworkPropertyMetadata(null, OnDeviceChanged));


        /// <summary>
        /// デバイスが変更された時のイベント
        /// </summary>
        /// <param name="obj">変更されたDependencyObject</param>
        /// <param name="e">変更内容</param>
        private static void OnDeviceChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            // Switches between the filled and empty appearance whenever the property changes.
            var cell = obj as MultiDisplayItemControl;
            if (cell != null)
            {
                if (cell.Device == null)
                {
                    cell.DeviceDisable();
                }
                else
                {
                    cell.DeviceEnable();
                }
            }
        }


        #endregion DependencyProperty

        public MultiDisplayItemControl()
        {
            InitializeComponent();
            // The constructor applies the empty look because the null default value never raises
            // OnDeviceChanged.
            DeviceDisable();
        }

        private void DeviceEnable()
        {
            // Called only when Device is non-null.
            this.MyTextBlock.Text = Device.Name;
            this.DeleteButton.Visibility = System.Windows.Visibility.Visible;
            this.DeleteButton.IsEnabled = true;

            this.Background = TenKeyControl.RegisterdColor;
        }

        private void DeviceDisable()
        {
            this.MyTextBlock.Text = Properties.Resources.Label_MultiDisplayEmptyDevice;
            this.DeleteButton.Visibility = System.Windows.Visibility.Hidden;
            this.DeleteButton.IsEnabled = false;

            this.Background = TenKeyControl.ORDarkGrayColor;
        }

        #region Event action


        private void RaiseDeleteDeviceRequest(long id)
        {
            var args = new DeleteDeviceRequestEventArgs(id);
            // The args must carry the routed event before RaiseEvent can route them.
            args.RoutedEvent = DeleteDeviceEvent;
            RaiseEvent(args);
        }

        /// <summary>
        /// Device削除ボタンクリック時の処理.
        /// </summary>
        /// <param name="sender">イベント発生元.</param>
        /// <param name="e">イベント情報.</param>
        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            // The button is enabled only while a Device is set.
            RaiseDeleteDeviceRequest(Device.Id);
        }

        #endregion

    }
    

    public class DeleteDeviceRequestEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// Set once in the constructor.
        /// </summary>
        public long DeviceID { get; private set; }

        public DeleteDeviceRequestEventArgs(long id)
        {
            this.DeviceID = id;
        }

    }
}
