using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Garlatix;

namespace AuthoringTool
{
    /// <summary>
    /// The devices whose storage data is to be deleted, and the dialog's two buttons.
    /// </summary>
    public class DeleteDataDialogModel : ViewModel
    {
        public List<DeviceListItem> DeviceList { get; set; }

        public ICommand RunCommand { get; set; }

        public ICommand CancelCommand { get; set; }
    }

    /// <summary>
    /// Deletes the data on the listed devices through the transfer manager, shows each device's
    /// state as it goes, and logs the devices whose data was deleted.
    /// </summary>
    public class DeleteDataDialogPresenter
    {
        private readonly List<DeviceListItem> _deviceList;

        /// <summary>
        /// The dialog; the deletion's progress dialog and messages are owned by it.
        /// </summary>
        public Window Owner { get; set; }

        public DeleteDataDialogModel ViewModel { get; }

        public DeleteDataDialogPresenter(List<DeviceListItem> list)
        {
            _deviceList = list;
            ViewModel = new DeleteDataDialogModel
            {
                DeviceList = list,
                RunCommand = new RelayCommand(o => Run()),
                CancelCommand = new RelayCommand(o => Owner.DialogResult = false)
            };
        }

        private void Run()
        {
            var targetMap = _deviceList.ToDictionary(item => item.MACAddress);
            var deleted = new List<long>();
            TransferProgressDialog.DeleteDeviceStorageData(Owner, _deviceList.Select(item => item.SourceDevice), (device, progress, status) =>
            {
                targetMap[device.MACAddress].UpdateTransferStatus(progress, status);
                if (status == TransferInfo.TransferStatus.Completed)
                {
                    deleted.Add(device.Id);
                }
                // Waits until the service has the state, so the states stay in order.
                ServiceMediator.Mediator.UpdateDeviceStatusAsync(device.MACAddress, TransferInfo.ConvertToRowResult(status)).Wait();
            });

            if (deleted.Count > 0)
            {
                ControlLogManager.GetControlLogManager().RecordDeleteDeviceDataAsync(deleted).Wait();
            }
            Owner.DialogResult = true;
        }
    }
}
