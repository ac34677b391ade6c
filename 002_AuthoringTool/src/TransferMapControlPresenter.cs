using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using Garlatix;
using Microsoft.Win32;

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
                MapList = CreateMapList(),
                AddMapButton = new RelayCommand(o => OnAddMapButtonClicked())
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

        /// <summary>
        /// A picked image becomes a new map named after its file, saved with the devices.
        /// </summary>
        private void OnAddMapButtonClicked()
        {
            var dialog = new OpenFileDialog { Filter = ContentHelper.GetPictureOpenDialogFilter() };
            if (dialog.ShowDialog(Owner) != true)
            {
                return;
            }

            var manager = ProjectManager.GetDeviceManager();
            var map = new Map { Name = Path.GetFileNameWithoutExtension(dialog.FileName), FilePath = dialog.FileName };
            manager.AddMap(map);
            MarqueeDialog.Show(Owner, Properties.Resources.Msg_OnSaving, Properties.Resources.Title_SavingProject,
                marquee => manager.SaveAsync().Wait());
            _viewModel.MapList = CreateMapList();
            Control.MapListUpdated(map.Name);
        }

        private static List<MapItemModel> CreateMapList()
        {
            return ProjectManager.GetDeviceManager().GetAllMaps().Select(map => new MapItemModel(map)).ToList();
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
