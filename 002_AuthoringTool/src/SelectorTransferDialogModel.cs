using Garlatix;
using System.Collections.Generic;

namespace AuthoringTool
{
    /// <summary>
    /// Model of SelectorTransferDialog: the selector setting to send, the devices to send it to and
    /// the step the dialog is at.
    /// </summary>
    public class SelectorTransferDialogModel : ViewModel
    {
        private SelectorSetting _setting;
        private List<Device> _devices = new List<Device>();
        private SelectorTransferStatus _status = SelectorTransferStatus.SelectTarget;
        private string _message;

        public SelectorSetting Setting { get { return _setting; } set { SetValue(ref _setting, value); } }

        public List<Device> Devices
        {
            get { return _devices; }
            set
            {
                if (SetValue(ref _devices, value))
                {
                    OnPropertyChanged(nameof(CanNext));
                }
            }
        }

        public SelectorTransferStatus Status
        {
            get { return _status; }
            set
            {
                if (SetValue(ref _status, value))
                {
                    OnPropertyChanged(nameof(CanNext));
                }
            }
        }

        /// <summary>
        /// The result shown once the transfer is over.
        /// </summary>
        public string Message { get { return _message; } set { SetValue(ref _message, value); } }

        /// <summary>
        /// Devices must be chosen first; nothing can be pressed while sending.
        /// </summary>
        public bool CanNext => Status == SelectorTransferStatus.SelectTarget ? Devices?.Count > 0 : Status != SelectorTransferStatus.Transferring;
    }
}
