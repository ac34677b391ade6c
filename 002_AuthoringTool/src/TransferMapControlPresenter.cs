using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace AuthoringTool
{
    /// <summary>
    /// Shows the project's maps with the devices placed on them. A device dropped on the map is
    /// placed there, or moved when it is already on it; the device manager keeps the positions and
    /// saves them with the devices.
    /// </summary>
    public class TransferMapControlPresenter
    {
        private readonly List<DeviceListItem> _deviceList;
        private readonly TransferMapControlModel _viewModel;

        public TransferMapControl Control { get; }

        public Window Owner { private get; set; }

        public TransferMapControlPresenter(List<DeviceListItem> deviceList)
        {
            _deviceList = deviceList;
            _viewModel = new TransferMapControlModel
            {
                MapList = ProjectManager.Instance.DeviceManager.GetAllMaps().Select(map => new MapItemModel(map)).ToList()
            };
            _viewModel.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(TransferMapControlModel.SelectedMap))
                {
                    UpdateDeviceList();
                }
            };

            Control = new TransferMapControl
            {
                DataContext = _viewModel
            };
            Control.DeviceDropped += OnDeviceDropped;

            _viewModel.SelectedMapIndex = _viewModel.MapList.Count > 0 ? 0 : -1;
            UpdateDeviceList();
        }

        /// <summary>
        /// Call after devices were added to or removed from the shared device list: the draggable
        /// list and the devices on the selected map are built again from it.
        /// </summary>
        public void UpdateDeviceList()
        {
            _viewModel.DeviceList = new List<DeviceListItem>(_deviceList);

            var map = _viewModel.SelectedMap?.SourceMap;
            _viewModel.MapDevices = map?.DeviceList
                .Select(mapDevice => new { mapDevice, item = _deviceList.FirstOrDefault(device => device.Id == mapDevice.DeviceId) })
                .Where(pair => pair.item != null)
                .Select(pair => new MapDeviceItem(pair.item, pair.mapDevice))
                .ToList();
        }

        private void OnDeviceDropped(object sender, MapDevice mapDevice)
        {
            var map = _viewModel.SelectedMap?.SourceMap;
            if (map == null)
            {
                return;
            }

            var placed = map.DeviceList.FirstOrDefault(device => device.DeviceId == mapDevice.DeviceId);
            if (placed != null)
            {
                placed.PosX = mapDevice.PosX;
                placed.PosY = mapDevice.PosY;
            }
            else
            {
                map.AddDevice(mapDevice);
            }
            UpdateDeviceList();
        }
    }
}
