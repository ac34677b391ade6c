using System.Linq;
using System.Threading;

namespace AuthoringTool
{
    /// <summary>
    /// Drives SelectorTransferDialog: SelectTarget (devices ticked in the device list), Transfer
    /// (what is sent, and where), Transferring, AfterTransfer. The send builds the selector package
    /// and hands it to the service (TransferProgressDialog.TransferSelectInformation).
    /// </summary>
    public class SelectorTransferDialogPresenter
    {
        private readonly SelectorTransferDialog _dialog;

        public SelectorTransferDialogModel ViewModel { get; private set; }

        public SelectorTransferDialogPresenter(SelectorTransferDialog dialog)
        {
            _dialog = dialog;
            ViewModel = new SelectorTransferDialogModel();
        }

        public void NextButtonClicked()
        {
            switch (ViewModel.Status)
            {
                case SelectorTransferStatus.SelectTarget:
                    SelectTransferTarget();
                    break;
                case SelectorTransferStatus.Transfer:
                    Transfer();
                    break;
                case SelectorTransferStatus.AfterTransfer:
                    _dialog.DialogResult = true;
                    break;
            }
        }

        public void PrevButtonClicked()
        {
            if (ViewModel.Status == SelectorTransferStatus.Transfer)
            {
                ViewModel.Status = SelectorTransferStatus.SelectTarget;
            }
        }

        /// <summary>
        /// Devices that cannot take a transfer now are listed and left out; with none left the
        /// dialog stays on the device list.
        /// </summary>
        private void SelectTransferTarget()
        {
            if (!(ViewModel.Devices?.Count > 0))
            {
                MessageBoxHelper.ShowWarning(_dialog, Properties.Resources.Msg_SelectTransferDeviceError);
                return;
            }

            TransferStatusHelper.SelectTransferableDevices(ViewModel.Devices.Select(device => new DeviceListItem(device)).ToArray(),
                out var errorDevices, out var successDevices);
            if (errorDevices.Length > 0)
            {
                new TransferingDeviceDialog
                {
                    Message = Properties.Resources.Msg_InvalidDevice_Transfer,
                    Devices = errorDevices
                }.ShowDialog(_dialog);
            }
            if (successDevices.Length > 0)
            {
                ViewModel.Devices = successDevices.Select(item => item.SourceDevice).ToList();
                ViewModel.Status = SelectorTransferStatus.Transfer;
            }
        }

        /// <summary>
        /// A failed send returns to the device list, with the devices' state looked up again.
        /// </summary>
        private void Transfer()
        {
            ViewModel.Status = SelectorTransferStatus.Transferring;
            TransferStatusUpdateCallback updateStatus = (device, progress, status) =>
            {
                ServiceMediator.Mediator.UpdateDeviceStatusAsync(device.MACAddress, TransferInfo.ConvertToRowResult(status), default(CancellationToken)).Wait();
            };

            if (TransferProgressDialog.TransferSelectInformation(_dialog, ViewModel.Devices, ViewModel.Setting, updateStatus))
            {
                ViewModel.Message = Properties.Resources.TransferStatus_Complete;
                ViewModel.Status = SelectorTransferStatus.AfterTransfer;
            }
            else
            {
                ViewModel.Status = SelectorTransferStatus.SelectTarget;
                _dialog.UpdateDeviceStatus();
            }
        }
    }
}
