using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Garlatix;

namespace AuthoringTool
{
    /// <summary>
    /// The edit buttons of the device group window.
    /// </summary>
    public enum DeviceGroupEditButtonType
    {
        AddGroup,
        EditGroup,
        RemoveGroup,
        AddDevice,
        RemoveDevice,
    }

    /// <summary>
    /// The device group window: the groups, the devices of the selected group, and the devices that
    /// can still be added to it (narrowed by the filter text).
    /// </summary>
    public class DeviceGroupWindowModel : ViewModel
    {
        private readonly ObservableCollection<IDeviceGroupListItemModel> _groupCollection;
        private readonly ObservableCollection<IDeviceListItemModel> _groupedDeviceCollection;
        private IEnumerable<IDeviceListItemModel> _deviceList;
        private int _selectedGroupIndex;
        private IDeviceGroupListItemModel _selectedGroupItem;
        private string _filterText;
        private ICommand _editButton;
        private List<DeviceListItemModel> _baseDeviceList = new List<DeviceListItemModel>();

        public IEnumerable<IDeviceGroupListItemModel> DeviceGroupList
        {
            get { return _groupCollection; }
        }

        /// <summary>
        /// The devices of the selected group. The same collection throughout, changed in place.
        /// </summary>
        public IEnumerable<IDeviceListItemModel> GroupedDeviceList
        {
            get { return _groupedDeviceCollection; }
        }

        /// <summary>
        /// The devices not in the selected group whose name holds the filter text, by name.
        /// </summary>
        public IEnumerable<IDeviceListItemModel> DeviceList
        {
            get { return _deviceList; }
        }

        /// <summary>
        /// Set by the presenter after the window has its DataContext, so it announces the change.
        /// </summary>
        public ICommand EditButton
        {
            get { return _editButton; }
            set { SetValue(ref _editButton, value); }
        }

        public int SelectedGroupIndex
        {
            get { return _selectedGroupIndex; }
            set { SetValue(ref _selectedGroupIndex, value); }
        }

        public IDeviceGroupListItemModel SelectedGroupItem
        {
            get { return _selectedGroupItem; }
            set
            {
                if (SetValue(ref _selectedGroupItem, value))
                {
                    UpdateGroupedDeviceList();
                }
            }
        }

        public string FilterText
        {
            get { return _filterText; }
            set
            {
                if (SetValue(ref _filterText, value))
                {
                    UpdateDeviceList();
                }
            }
        }

        public List<DeviceListItemModel> BaseDeviceList
        {
            get { return _baseDeviceList; }
            set
            {
                if (SetValue(ref _baseDeviceList, value))
                {
                    UpdateGroupedDeviceList();
                }
            }
        }

        public DeviceGroupWindowModel()
        {
            SelectedGroupIndex = -1;
            _groupCollection = new ObservableCollection<IDeviceGroupListItemModel>();
            _groupedDeviceCollection = new ObservableCollection<IDeviceListItemModel>();
        }

        public void AddDevice(IDeviceListItemModel device)
        {
            _groupedDeviceCollection.Add(device);
            UpdateDeviceList();
        }

        public void RemoveDevice(IDeviceListItemModel device)
        {
            _groupedDeviceCollection.Remove(device);
            UpdateDeviceList();
        }

        public void AddDeviceGroup(IDeviceGroupListItemModel group)
        {
            _groupCollection.Add(group);
        }

        /// <summary>
        /// After the selected group is removed, the group now at its place (or the last one) is
        /// selected.
        /// </summary>
        public void RemoveDeviceGroup(IDeviceGroupListItemModel group)
        {
            var index = SelectedGroupItem == group ? SelectedGroupIndex : -1;
            _groupCollection.Remove(group);
            SelectedGroupIndex = index < _groupCollection.Count ? index : _groupCollection.Count - 1;
        }

        /// <summary>
        /// Selects the selected group again, so the view shows a renamed group.
        /// </summary>
        public void UpdateSelectedGroup()
        {
            var index = _selectedGroupIndex;
            SelectedGroupIndex = -1;
            SelectedGroupIndex = index;
        }

        private void UpdateGroupedDeviceList()
        {
            _baseDeviceList.ForEach(device => device.IsSelected = false);
            _groupedDeviceCollection.Clear();

            if (SelectedGroupItem is DeviceGroupItemModel group)
            {
                foreach (var device in _baseDeviceList.Where(device => group.DeviceList.Contains(device.SourceDevice.Id)).OrderBy(device => device.Name))
                {
                    _groupedDeviceCollection.Add(device);
                }
            }
            UpdateDeviceList();
        }

        private void UpdateDeviceList()
        {
            _deviceList = _baseDeviceList
                .Where(device => string.IsNullOrEmpty(_filterText) || device.Name.Contains(_filterText))
                .Where(device => !_groupedDeviceCollection.Contains(device))
                .OrderBy(device => device.Name)
                .ToList();
            OnPropertyChanged(nameof(DeviceList));
        }
    }
}
