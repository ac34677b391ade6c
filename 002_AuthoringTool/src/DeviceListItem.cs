/*
 * Wraps a Device as a list row and tracks its selection, transfer flag, progress, target schedule
 * and a display status mapped from the TransferInfo status it is given. Status is derived rather
 * than stored: GetStatus reports NoSchedule while no schedule is set and nothing has been
 * transferred. Setting TargetSchedule or calling UpdateTransferStatus changes the status and
 * raises Status. MapDeviceItem pairs a DeviceListItem with a MapDevice for placement on a map. It
 * forwards most reads and writes to the list item and relays every PropertyChanged event from it
 * under the same name.
 */
using Garlatix;
using System;

namespace AuthoringTool
{
    public class DeviceListItem : ViewModel
    {
        private bool _doTransfer;
        private int _progress;
        private bool _isSelected;
        private Schedule _targetSchedule;
        /// <summary>
        /// Starts as NotTransfer, so with no target schedule the item reads as NoSchedule; the
        /// constructor overwrites it at once through UpdateTransferStatus.
        /// </summary>
        private TransferStatus _status = TransferStatus.NotTransfer;

        public bool DoTransfer
        {
            get { return _doTransfer; }
            set { SetValue(ref _doTransfer, value); }
        }

        public int TransferProgress
        {
            get { return _progress; }
            set { SetValue(ref _progress, value); }
        }

        /// <summary>
        /// Computed on each read by GetStatus, so any code that changes _status or _targetSchedule
        /// must raise Status itself, as TargetSchedule and UpdateTransferStatus do.
        /// </summary>
        public TransferStatus Status
        {
            get { return GetStatus(); }
        }

        public bool IsAvailable
        {
            get {
                var status = Status;
                // Only Offline, AuthenticationFail and Reserved make a device unavailable; every
                // other status, NoSchedule included, counts as available.
                if (status == TransferStatus.Offline ||
                    status == TransferStatus.AuthenticationFail ||
                    status == TransferStatus.Reserved)
                    return false;
                else
                    return true;
            }
        }

        public bool IsTransferFailed
        {
            get
            {
                var status = Status;
                // AuthenticationFail is the one status that is both a failure here and unavailable
                // in IsAvailable.
                if (status == TransferStatus.NotEnoughStorage ||
                    status == TransferStatus.FileNotFound ||
                    status == TransferStatus.TransferFail ||
                    status == TransferStatus.AuthenticationFail)
                    return true;
                else
                    return false;
            }
        }

        public string StatusParameter
        {
            get {
                // The switch has only a default branch, so every status returns the device's
                // TransferDate formatted with the DateTimeToString resource pattern, or null when
                // SourceDevice is null.
                switch (Status)
                {
                    default:
                        return SourceDevice?.TransferDate.ToString(AuthoringTool.Properties.Resources.DateTimeToString);
                }
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set { SetValue(ref _isSelected, value); }
        }

        public long Id
        {
            // Id, Name, IPAddress and MACAddress read straight from SourceDevice; views only see a
            // change when PropertyChanged is raised for it, as UpdateDeviceInfo does.
            get { return SourceDevice.Id; }
        }

        public string Name
        {
            get { return SourceDevice.Name; }
        }

        public string IPAddress
        {
            get { return SourceDevice.IPAddress; }
        }

        public uint IPAddressValue
        {
            // Converted from the address string on every read; nothing is cached.
            get { return Garlatix.IPAddressHelper.ToIpAddressValue(IPAddress); }
        }

        public string MACAddress
        {
            get { return SourceDevice.MACAddress; }
        }

        public string Schedule
        {
            // The schedule's name for display, null when no target schedule is set.
            get { return this._targetSchedule?.Name; }
        }

        public Schedule TargetSchedule
        {
            get { return _targetSchedule; }
            set
            {
                // SetValue returns whether the value changed, so the write-through and status
                // reset below run only for a real change.
                if (SetValue(ref _targetSchedule, value))
                {
                    // Keeps the Device's schedule link in step with the selection, with -1
                    // standing for no schedule.
                    SourceDevice.ScheduleId = _targetSchedule?.Id ?? -1;
                    // A new schedule discards the previous transfer result; if the new target is
                    // null, Status then reads NoSchedule.
                    _status = TransferStatus.NotTransfer;
                    // Schedule and Status are derived from _targetSchedule and _status, so they
                    // need their own notifications.
                    OnPropertyChanged(nameof(Schedule));
                    OnPropertyChanged(nameof(Status));
                }
            }
        }

        public Device SourceDevice { get; }

        public DeviceListItem(Device device)
        {
            this.SourceDevice = device;
            // Seeds the display status from what the device last reported. This call also resets
            // SourceDevice.Status to Nothing unless that status is Reserved or NetworkError.
            this.UpdateTransferStatus(device.TransferProgress, device.Status);
        }

        public bool Contains(string text, DeviceColumnType type)
        {
            switch (type)
            {
                case DeviceColumnType.All:
                    return Name.Contains(text)
                        || MACAddress.Contains(text)
                        || IPAddress.Contains(text);

                case DeviceColumnType.NickName:
                    return Name.Contains(text);

                case DeviceColumnType.MACAddress:
                    return MACAddress.Contains(text);

                case DeviceColumnType.IPAddress:
                    return IPAddress.Contains(text);

                default:
                    return false;
            }
        }

        private TransferStatus GetStatus()
        {
            // NoSchedule is reported only while no transfer state has been recorded; a failed or
            // completed status still shows after the schedule is cleared through paths other than
            // TargetSchedule.
            if (_targetSchedule == null && _status == TransferStatus.NotTransfer)
            {
                return TransferStatus.NoSchedule;
            }
            return _status;
        }

        public void UpdateTransferStatus(double progress, TransferInfo.TransferStatus status)
        {
            // The Device keeps a status only for Reserved and NetworkError, which are restored in
            // their cases; every other input leaves it as Nothing.
            this.SourceDevice.Status = TransferInfo.TransferStatus.Nothing;
            switch (status)
            {
                case TransferInfo.TransferStatus.Reserved:
                    this._status = TransferStatus.Reserved;
                    this.SourceDevice.Status = status;
                    break;

                case TransferInfo.TransferStatus.Preparing:
                    this._status = TransferStatus.Preparing;
                    break;

                case TransferInfo.TransferStatus.InProgress:
                    this._status = TransferStatus.Processing;
                    // Progress is updated only while in progress, and the cast truncates, so 42.9
                    // becomes 42; other statuses keep the last value.
                    TransferProgress = (int)progress;
                    break;

                case TransferInfo.TransferStatus.Completed:
                    this._status = TransferStatus.Complete;
                    break;

                case TransferInfo.TransferStatus.InternalError:
                case TransferInfo.TransferStatus.ReadXmlError:
                    // InternalError, ReadXmlError, DeviceLocked and FileExist all collapse into
                    // the single TransferFail display status.
                    this._status = TransferStatus.TransferFail;
                    break;
                case TransferInfo.TransferStatus.AuthFail:
                    this._status = TransferStatus.AuthenticationFail;
                    break;
                case TransferInfo.TransferStatus.NetworkError:
                    this._status = TransferStatus.Offline;
                    this.SourceDevice.Status = status;
                    break;

                case TransferInfo.TransferStatus.DeviceLocked:
                    this._status = TransferStatus.TransferFail;
                    break;

                case TransferInfo.TransferStatus.FileNotFound:
                    this._status = TransferStatus.FileNotFound;
                    break;

                case TransferInfo.TransferStatus.FileExist:
                    this._status = TransferStatus.TransferFail;
                    break;

                case TransferInfo.TransferStatus.NoSpace:
                    this._status = TransferStatus.NotEnoughStorage;
                    break;

                default:
                    // Any status not listed, Nothing included, becomes NotTransfer, which
                    // GetStatus shows as NoSchedule when there is no target schedule.
                    this._status = TransferStatus.NotTransfer;
                    break;
            }
            OnPropertyChanged(nameof(Status));
            OnPropertyChanged(nameof(StatusParameter));
        }

        public void UpdateDeviceInfo(string ipAddress, string hostName)
        {
            // Writes and notifies only on a real change, so repeated calls with the same values
            // raise no events.
            if (SourceDevice.IPAddress != ipAddress)
            {
                SourceDevice.IPAddress = ipAddress;
                OnPropertyChanged(nameof(IPAddress));
            }

            if (SourceDevice.Name != hostName)
            {
                // The host name reported for the device becomes its Name.
                SourceDevice.Name = hostName;
                OnPropertyChanged(nameof(Name));
            }
        }
    }

    public class MapDeviceItem : ViewModel, IMapDeviceModel
    {
        private bool _isSelected;

        public bool DoTransfer
        {
            get { return DeviceListItem.DoTransfer; }
            set
            {
                // Compares before writing so that this wrapper raises DoTransfer only when the
                // value actually changes.
                if (DeviceListItem.DoTransfer != value)
                {
                    DeviceListItem.DoTransfer = value;
                    OnPropertyChanged(nameof(DoTransfer));
                }
            }
        }

        public int TransferProgress
        {
            get { return DeviceListItem.TransferProgress; }
            set
            {
                if (DeviceListItem.TransferProgress != value)
                {
                    DeviceListItem.TransferProgress = value;
                    OnPropertyChanged(nameof(TransferProgress));
                }
            }
        }

        public TransferStatus Status
        {
            // Read-only pass-through; it changes when the list item's Status notification is
            // relayed by the constructor's handler.
            get { return DeviceListItem.Status; }
        }


        public string StatusParameter
        {
            get { return DeviceListItem.StatusParameter; }
        }

        public bool IsSelected
        {
            // Selection on the map is kept separate from the list item's own IsSelected.
            get { return _isSelected; }
            set { SetValue(ref _isSelected, value); }
        }

        public long Id
        {
            get { return DeviceListItem.Id; }
        }

        public string Name
        {
            get { return DeviceListItem.Name; }
        }

        public string IPAddress
        {
            get { return DeviceListItem.IPAddress; }
        }

        public string MACAddress
        {
            get { return DeviceListItem.MACAddress; }
        }

        public string Schedule
        {
            get { return DeviceListItem.TargetSchedule?.Name; }
        }

        public Schedule TargetSchedule
        {
            get { return DeviceListItem.TargetSchedule; }
            set
            {
                // The object casts force a reference comparison, so any == overload on Schedule is
                // ignored.
                if ((object)DeviceListItem.TargetSchedule != (object)value)
                {
                    DeviceListItem.TargetSchedule = value;
                    OnPropertyChanged(nameof(Schedule));
                }
            }
        }

        public decimal PosX
        {
            // Position lives only on the MapDevice, so these notifications come from here and not
            // from the list item.
            get { return MapDevice.PosX; }
            set {
                if (MapDevice.PosX != value) {
                    MapDevice.PosX = value;
                    OnPropertyChanged(nameof(PosX));
                }
            }
        }

        public decimal PosY
        {
            get { return MapDevice.PosY; }
            set {
                if (MapDevice.PosY != value) {
                    MapDevice.PosY = value;
                    OnPropertyChanged(nameof(PosY));
                }
            }
        }

        public MapDevice MapDevice { get; }

        public DeviceListItem DeviceListItem { get; }

        public Device SourceDevice { get { return this.DeviceListItem.SourceDevice; } }

        public MapDeviceItem(DeviceListItem item, MapDevice device)
        {
            this.DeviceListItem = item;
            this.MapDevice = device;
            // Every property name raised by the list item is raised again here. The list item's
            // event keeps this handler, and so this map item, reachable for as long as the list
            // item is.
            item.PropertyChanged += (s, e) =>
            {
                this.OnPropertyChanged(e.PropertyName);
            };
        }
    }
}
