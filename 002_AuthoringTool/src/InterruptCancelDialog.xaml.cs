using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using Garlatix;

namespace AuthoringTool
{
    /// <summary>
    /// Asks to cancel an interrupt of the log, and cancels it on the project's devices it was sent
    /// to: each device's interrupt log and schedule are rewritten and sent back
    /// (TransferProgressDialog.CancelInterrupt). True when the cancel went through.
    /// </summary>
    public partial class InterruptCancelDialog : Dialog
    {
        private InterruptInfo _info;
        private List<Device> _devices;

        public InterruptCancelDialog()
        {
            InitializeComponent();
        }

        public bool? ShowDialog(Window owner, InterruptInfo info)
        {
            Owner = owner;
            _info = info;
            // The log names devices by MAC address; the project's own devices carry the passwords
            // needed to reach them.
            var deviceManager = ProjectManager.GetDeviceManager();
            _devices = (info.Devices ?? new List<Device>())
                .Select(device => deviceManager.GetDevice(device.MACAddress))
                .Where(device => device != null)
                .ToList();

            MessageText.Text = string.Format(Properties.Resources.Msg_CancelInterrupt, info.TimeLine.ProgramName,
                info.TimeLine.StartTime.ToString(Properties.Resources.DateTimeToString),
                info.TimeLine.EndTime.ToString(Properties.Resources.DateTimeToString));
            DeviceGrid.ItemsSource = _devices;
            return ShowDialog();
        }

        private void YesButton_Click(object sender, RoutedEventArgs e)
        {
            if (_devices.Count == 0)
            {
                MessageBoxHelper.ShowWarning(this, Properties.Resources.Msg_NoTargetDevices);
                return;
            }

            var tempPath = Path.Combine(App.ProjectDirectory, "_interrupt_cancel");
            Directory.CreateDirectory(tempPath);
            TransferStatusUpdateCallback updateStatus = (device, progress, status) =>
            {
                ServiceMediator.Mediator.UpdateDeviceStatusAsync(device.MACAddress, TransferInfo.ConvertToRowResult(status)).Wait();
            };
            var result = TransferProgressDialog.CancelInterrupt(this, _devices, _info.TimeLine, tempPath, updateStatus);
            try
            {
                Directory.Delete(tempPath, true);
            }
            catch (IOException ex)
            {
                SystemLog.Error(ex.Message);
            }
            DialogResult = result;
        }
    }
}
