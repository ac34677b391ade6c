using System.Collections.Generic;
using Garlatix;

namespace AuthoringTool
{
    /// <summary>
    /// A device group in the device group window's group list.
    /// </summary>
    public interface IDeviceGroupListItemModel
    {
        string Name { get; }
    }

    /// <summary>
    /// A device in one of the device group window's device lists.
    /// </summary>
    public interface IDeviceListItemModel
    {
        bool IsSelected { get; set; }
    }

    /// <summary>
    /// A device group; a rename is written straight into the group.
    /// </summary>
    public class DeviceGroupItemModel : ViewModel, IDeviceGroupListItemModel
    {
        public string Name
        {
            get { return SourceGroup.Name; }
            set
            {
                if (SourceGroup.Name != value)
                {
                    SourceGroup.Name = value;
                    OnPropertyChanged(nameof(Name));
                }
            }
        }

        /// <summary>
        /// The ids of the group's devices; the group's own list.
        /// </summary>
        public List<long> DeviceList
        {
            get { return SourceGroup.DeviceList; }
        }

        public DeviceGroup SourceGroup { get; private set; }

        public DeviceGroupItemModel(DeviceGroup group)
        {
            SourceGroup = group;
        }
    }

    /// <summary>
    /// A device with the check that marks it for adding to or removing from a group.
    /// </summary>
    public class DeviceListItemModel : ViewModel, IDeviceListItemModel
    {
        private bool _isSelected;
        public bool IsSelected
        {
            get { return _isSelected; }
            set { SetValue(ref _isSelected, value); }
        }

        public string Name
        {
            get { return SourceDevice.Name; }
        }

        public string MACAddress
        {
            get { return SourceDevice.MACAddress; }
        }

        public string IPAddress
        {
            get { return SourceDevice.IPAddress; }
        }

        public Device SourceDevice { get; private set; }

        public DeviceListItemModel(Device device)
        {
            SourceDevice = device;
        }
    }
}
