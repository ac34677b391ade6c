/*
 * Wraps a MultiDisplayGroup for list display, adding the device items assigned to it and a
 * selected schedule. Name, Rows, Columns, Resolution and Direction read straight from Source, so
 * Source must be set before they are bound. Status is recomputed on every read from the devices
 * and the schedule, and a change notification for it is raised when the device list is replaced, a
 * device reports a Status change, the schedule changes or a device is removed.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Mouse = System.Windows.Input.Mouse;
using Garlatix;

namespace AuthoringTool
{
    public class MultiGroupListItem : ViewModel
    {
        private Schedule _targetSchedule;

        /// <summary>
        /// ソース
        /// </summary>
        public MultiDisplayGroup Source { get; set; }

        private List<DeviceListItem> _devices;
        /// <summary>
        /// デバイスリスト
        /// </summary>
        public List<DeviceListItem> Devices
        {
            get { return _devices; }
            set
            {
                // Handlers are taken off the old items so a replaced list no longer raises Status
                // changes for this group.
                if (_devices != null)
                {
                    foreach (var device in _devices)
                    {
                        device.PropertyChanged -= Device_PropertyChanged;
                    }
                }

                var hasChanged = SetValue(ref _devices, value);
                if (hasChanged)
                {
                    // Each new device is watched so that a change in its own Status refreshes the
                    // group Status.
                    foreach (var device in _devices)
                    {
                        device.PropertyChanged += Device_PropertyChanged;
                    }

                    OnPropertyChanged(nameof(Status));
                }
            }
        }

        private bool _isSelected;
        /// <summary>
        /// 選択時はtrue
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set { SetValue(ref _isSelected, value); }
        }

        /// <summary>
        /// グループ名
        /// </summary>
        public string Name
        {
            get { return Source.Name; }
        }

        /// <summary>
        /// 行数
        /// </summary>
        public int Rows
        {
            get { return Source.Rows; }
        }

        /// <summary>
        /// 列数
        /// </summary>
        public int Columns
        {
            get { return Source.Columns; }
        }

        /// <summary>
        /// 解像度キー
        /// </summary>
        public ResolutionKey Resolution
        {
            get { return Source.Resolution; }
        }

        /// <summary>
        /// 表示順序
        /// </summary>
        public LayoutDirection Direction
        {
            get { return Source.Direction; }
        }

        /// <summary>
        /// スケジュール名
        /// </summary>
        public string Schedule
        {
            get { return _targetSchedule?.Name; }
        }

        /// <summary>
        /// 設定スケジュール
        /// </summary>
        public Schedule TargetSchedule
        {
            get { return _targetSchedule; }
            set
            {
                var hasChanged = SetValue(ref _targetSchedule, value);
                if (hasChanged)
                {
                    // A cleared schedule is stored in the source group as -1.
                    Source.ScheduleId = _targetSchedule == null ? -1 : _targetSchedule.Id;
                    OnPropertyChanged(nameof(Schedule));
                    OnPropertyChanged(nameof(Status));
                }
            }
        }

        /// <summary>
        /// 転送可能か
        /// </summary>
        public MultiGroupStatus Status
        {
            get { return GetStatus(); }
        }

        /// <summary>
        /// 転送可否
        /// </summary>
        public bool IsAvailable
        {
            get
            {
                // Evaluates Status up to twice; only Processing and Reserved block a transfer.
                if (Status == MultiGroupStatus.Processing || Status == MultiGroupStatus.Reserved)
                {
                    return false;
                }

                return true;

            }
        }

        /// <summary>
        /// 指定したデバイスIDのデバイスを削除
        /// </summary>
        /// <param name="deviceID"></param>
        public void RemoveDevice(long deviceID)
        {
            // The device is removed both from the display items and from the source group's list,
            // matched by id; either may already be missing.
            var target = Devices.FirstOrDefault(dev => dev.Id == deviceID);
            if (target != null)
            {
                Devices.Remove(target);
            }

            var multiTarget = Source.DeviceList.FirstOrDefault(info => info.DeviceID == deviceID);
            if (multiTarget != null)
            {
                Source.DeviceList.Remove(multiTarget);
            }
            // One removal is enough to make the count differ from Rows * Columns, so Status
            // becomes IncompleteDevices.
            OnPropertyChanged(nameof(Status));
        }

        public MultiGroupListItem() : base()
        {
        }

        private MultiGroupStatus GetStatus()
        {
            // Checks run in a fixed order and the first match wins; for example, a 2 x 3 group
            // with 5 devices is IncompleteDevices even if a device is offline.
            var totalDeviceCount = Source.Rows * Source.Columns;
            if (Devices.Count != totalDeviceCount)
            {
                return MultiGroupStatus.IncompleteDevices;
            }

            // An offline device ranks above a missing schedule.
            if (Devices.FirstOrDefault(device => device.Status == TransferStatus.Offline) != null)
            {
                return MultiGroupStatus.Impossible;
            }

            if (TargetSchedule == null)
            {
                return MultiGroupStatus.NoSchedule;
            }

            // Every device must hold the group's schedule; a device with none or with a different
            // one makes the group Impossible.
            if (Devices.FirstOrDefault(device => device.TargetSchedule?.Id != TargetSchedule.Id) != null)
            {
                return MultiGroupStatus.Impossible;
            }

            // Reserved needs every device reserved, and it is checked before per-device
            // availability.
            if (Devices.All(device => device.Status == TransferStatus.Reserved))
            {
                return MultiGroupStatus.Reserved;
            }

            if (Devices.FirstOrDefault(device => !device.IsAvailable) != null)
            {
                return MultiGroupStatus.Processing;
            }

            // A single failed device is enough for TransferFail; Complete needs every device
            // complete.
            if (Devices.FirstOrDefault(device => device.IsTransferFailed) != null)
            {
                return MultiGroupStatus.TransferFail;
            }

            if (Devices.All(device => device.Status == TransferStatus.Complete))
            {
                return MultiGroupStatus.Complete;
            }

            return MultiGroupStatus.NotTransfer;
        }

        private void Device_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only Status changes are passed on; other device properties do not refresh the group.
            if (sender is DeviceListItem && string.Compare(e.PropertyName, nameof(DeviceListItem.Status)) == 0)
            {
                OnPropertyChanged(nameof(Status));
            }
        }
    }
}
