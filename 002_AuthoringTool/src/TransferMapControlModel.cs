using Garlatix;
using System.Collections.Generic;
using System.Windows.Input;

namespace AuthoringTool
{
    /// <summary>
    /// The maps of the project, the selected map with its placed devices, and the devices that can
    /// be dragged onto it.
    /// </summary>
    public class TransferMapControlModel : ViewModel
    {
        private List<MapItemModel> _mapList;
        private int _selectedMapIndex = -1;
        private List<MapDeviceItem> _mapDevices;
        private List<DeviceListItem> _deviceList;

        public ICommand AddMapButton { get; set; }

        public List<MapItemModel> MapList
        {
            get { return _mapList; }
            set { SetValue(ref _mapList, value); }
        }

        public int SelectedMapIndex
        {
            get { return _selectedMapIndex; }
            set
            {
                if (SetValue(ref _selectedMapIndex, value))
                {
                    OnPropertyChanged(nameof(SelectedMap));
                }
            }
        }

        /// <summary>
        /// Null while no map is selected.
        /// </summary>
        public MapItemModel SelectedMap
        {
            get { return (_mapList != null && _selectedMapIndex >= 0 && _selectedMapIndex < _mapList.Count) ? _mapList[_selectedMapIndex] : null; }
        }

        public List<MapDeviceItem> MapDevices
        {
            get { return _mapDevices; }
            set { SetValue(ref _mapDevices, value); }
        }

        public List<DeviceListItem> DeviceList
        {
            get { return _deviceList; }
            set { SetValue(ref _deviceList, value); }
        }
    }
}
