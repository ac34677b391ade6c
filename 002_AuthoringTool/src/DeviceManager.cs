using AuthoringTool.Data;
using AuthoringTool.Properties;
using Garlatix;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace AuthoringTool
{
    /// <summary>
    /// The devices of the project with their groups, maps and multi-display groups; loaded from
    /// and saved to the service's Devices file (Data/Devices.cs DevicesXml).
    /// </summary>
    public class DeviceManager
    {
        /// <summary>The pseudo group that lists every device.</summary>
        public static DeviceGroup ShowAllGroup = new DeviceGroup(Resources.ShowAll);

        /// <summary>
        /// The four collections are created once and only ever modified in place. Every lookup, add
        /// and delete works on these same instances.
        /// </summary>
        private readonly DeviceCollection _devices = new DeviceCollection();
        private readonly DeviceGroupCollection _groups = new DeviceGroupCollection();
        private readonly MapCollection _maps = new MapCollection();
        private readonly MultiDisplayGroupCollection _multiGroups = new MultiDisplayGroupCollection();

        /// <summary>
        /// Each counter is raised past the highest stored id, as the other managers do.
        /// </summary>
        private DeviceManager(DevicesXml xml)
        {
            // A null xml, as Create() passes, or an empty list leaves that collection empty and
            // its NextId at the collection's own default. The stored NextDeviceId is only read
            // when the list has entries.
            if (xml?.DeviceList?.Count > 0)
            {
                // Example: NextDeviceId 5 with a highest stored id of 9 gives 10, while
                // NextDeviceId 12 with the same list keeps 12.
                _devices.NextId = Math.Max(xml.NextDeviceId, xml.DeviceList.Max(d => d.Id) + 1);
                xml.DeviceList.ForEach(tag => _devices.Add(new Device
                {
                    Id = tag.Id,
                    MACAddress = tag.EthernetAddress,
                    Name = tag.Name,
                    IPAddress = tag.IpAddress,
                    EncryptedPassword = tag.EncryptedPassword,
                    ScheduleId = tag.ScheduleId,
                }));
            }
            if (xml?.GroupList?.Count > 0)
            {
                _groups.NextId = Math.Max(xml.NextGroupId, xml.GroupList.Max(g => g.Id) + 1);
                // ToList gives each group its own copy of the device id list, so later edits do
                // not touch the xml object.
                xml.GroupList.ForEach(tag => _groups.Add(new DeviceGroup(tag.Name) { Id = tag.Id, DeviceList = tag.DeviceList.ToList() }));
            }
            if (xml?.MapList?.Count > 0)
            {
                _maps.NextId = Math.Max(xml.NextMapId, xml.MapList.Max(m => m.Id) + 1);
                // Map positions are copied into new MapDevice objects, so the model shares nothing
                // with the deserialized tags.
                xml.MapList.ForEach(tag => _maps.Add(new Map
                {
                    Id = tag.Id,
                    Name = tag.Name,
                    FilePath = tag.FilePath,
                    DeviceList = tag.DeviceList.Select(d => new MapDevice { DeviceId = d.DeviceId, PosX = d.PosX, PosY = d.PosY }).ToList(),
                }));
            }
            if (xml?.MultiGroupList?.Count > 0)
            {
                _multiGroups.NextId = Math.Max(xml.NextMultiGroupId, xml.MultiGroupList.Max(g => g.Id) + 1);
                // Enum.ToObject converts any stored integer, including one that names no
                // LayoutDirection member. The cell size is turned into a resolution key here, and
                // GetDevicesXml turns the key back with Define.GetResolution.
                xml.MultiGroupList.ForEach(tag => _multiGroups.Add(new MultiDisplayGroup(tag.Name)
                {
                    Id = tag.Id,
                    LastUpdated = tag.LastUpdated,
                    Rows = tag.Rows,
                    Columns = tag.Columns,
                    Direction = (LayoutDirection)Enum.ToObject(typeof(LayoutDirection), tag.DirectionType),
                    Resolution = Define.GetResolutionKey(tag.CellWidth, tag.CellHeight),
                    ScheduleId = tag.ScheduleId,
                    DeviceList = tag.DeviceList.Select(d => new MultiDisplayDevice(d.Position, d.DeviceId)).ToList(),
                }));
            }
        }

        /// <summary>
        /// An empty manager: every collection is empty and every counter is left at its default.
        /// </summary>
        public static DeviceManager Create()
        {
            return new DeviceManager(null);
        }

        /// <summary>
        /// Null when the data does not deserialize.
        /// </summary>
        public static DeviceManager Create(byte[] xmlData)
        {
            // A null from XmlHelper.Deserialize is passed on as a null manager rather than an
            // empty one.
            var xml = XmlHelper.Deserialize<DevicesXml>(xmlData);
            return xml == null ? null : new DeviceManager(xml);
        }

        /// <summary>
        /// Reads an exported (obfuscated) devices file; null when it does not deserialize.
        /// </summary>
        public static Task<DeviceManager> ImportAsync(string path)
        {
            // Reading, decoding and parsing run on a thread-pool thread. A file that cannot be
            // read faults the returned task instead of returning null.
            return Task.Run(() => Create(ByteArrayObfuscationHelper.Decrypt(File.ReadAllBytes(path))));
        }

        /// <summary>
        /// True on success, false when serialization or the save fails, null on a communication
        /// error, like the other managers.
        /// </summary>
        public Task<bool?> SaveAsync()
        {
            // GetDevicesXml runs on the calling thread before the call, so the snapshot reflects
            // the state at the moment SaveAsync is called.
            return ServiceMediator.Mediator.SaveProjectXmlAsync(ProjectFileType.Devices, GetDevicesXml());
        }

        public DevicesXml GetDevicesXml()
        {
            // Every list is a new ToList copy, so the returned object can be serialized while the
            // manager keeps changing.
            return new DevicesXml
            {
                NextDeviceId = _devices.NextId,
                DeviceList = _devices.Collection.Select(device => new DeviceTag
                {
                    Id = device.Id,
                    EthernetAddress = device.MACAddress,
                    Name = device.Name,
                    IpAddress = device.IPAddress,
                    EncryptedPassword = device.EncryptedPassword,
                    ScheduleId = device.ScheduleId,
                }).ToList(),
                NextGroupId = _groups.NextId,
                GroupList = _groups.Collection.Select(group => new DeviceGroupTag { Id = group.Id, Name = group.Name, DeviceList = group.DeviceList.ToList() }).ToList(),
                NextMapId = _maps.NextId,
                MapList = _maps.Collection.Select(map => new MapTag
                {
                    Id = map.Id,
                    Name = map.Name,
                    FilePath = map.FilePath,
                    DeviceList = map.DeviceList.Select(d => new MapDeviceTag { DeviceId = d.DeviceId, PosX = d.PosX, PosY = d.PosY }).ToList(),
                }).ToList(),
                NextMultiGroupId = _multiGroups.NextId,
                MultiGroupList = _multiGroups.Collection.Select(group =>
                {
                    // The group stores only a resolution key, so the cell width and height written
                    // to the file come from Define.GetResolution.
                    var cell = Define.GetResolution(group.Resolution);
                    return new MultiDisplayGroupTag
                    {
                        Id = group.Id,
                        Name = group.Name,
                        LastUpdated = group.LastUpdated,
                        Rows = group.Rows,
                        Columns = group.Columns,
                        DirectionType = (int)group.Direction,
                        CellWidth = (decimal)cell.Width,
                        CellHeight = (decimal)cell.Height,
                        ScheduleId = group.ScheduleId,
                        DeviceList = group.DeviceList.Select(d => new MultiDisplayDeviceTag { Position = d.MonitorIndex, DeviceId = d.DeviceID }).ToList(),
                    };
                }).ToList(),
            };
        }

        /// <summary>
        /// The obfuscated devices file of a project export; null when serialization fails.
        /// </summary>
        public byte[] GetDevicesEncData()
        {
            // Serialize reports success through its bool result. Encryption only runs on the bytes
            // it produced.
            return XmlHelper.Serialize(GetDevicesXml(), out byte[] data) ? ByteArrayObfuscationHelper.Encrypt(data) : null;
        }

        #region devices
        public IEnumerable<Device> GetAllDevices()
        {
            // A copy, so callers can keep iterating while devices are added or deleted.
            return _devices.Collection.ToList();
        }

        public Device GetDevice(long id)
        {
            return _devices.TryGet(id);
        }

        /// <summary>
        /// MAC addresses compare ignoring case, as Device.Equals does.
        /// </summary>
        public Device GetDevice(string ethernetAddress)
        {
            // The comparison ignores case, so "AA-BB" and "aa-bb" find the same device. The first
            // match in collection order is returned.
            return _devices.Collection.FirstOrDefault(device => string.Compare(device.MACAddress, ethernetAddress, true) == 0);
        }

        /// <summary>
        /// A device whose MAC address is already registered is not added twice.
        /// </summary>
        public void AddNewDevice(Device device)
        {
            // A duplicate MAC address is dropped silently, and the caller gets no signal that
            // nothing was added.
            if (GetDevice(device.MACAddress) == null)
            {
                _devices.Add(device);
            }
        }

        /// <summary>
        /// Removes the device and every reference to it from the groups, maps and multi-display
        /// groups.
        /// </summary>
        public bool DeleteDevice(string ethernetAddress)
        {
            var device = GetDevice(ethernetAddress);
            if (device == null)
            {
                return false;
            }
            // The device is removed first, then its Id is used to clear references in the other
            // three collections.
            _devices.Remove(device);
            foreach (var group in _groups)
            {
                // Groups hold bare device ids, so they are cleaned up by Id rather than by object.
                group.DeviceList.Remove(device.Id);
            }
            foreach (var map in _maps)
            {
                map.RemoveDevice(device);
            }
            foreach (var group in _multiGroups)
            {
                group.AfterDeviceRemoved(device.Id);
            }
            return true;
        }
        #endregion

        #region maps
        public IEnumerable<Map> GetAllMaps()
        {
            return _maps.Collection.ToList();
        }

        public void AddMap(Map map)
        {
            _maps.Add(map);
        }
        #endregion

        #region device groups
        public IEnumerable<DeviceGroup> GetAllDeviceGroups()
        {
            return _groups.Collection.ToList();
        }

        public DeviceGroup GetDeviceGroup(string name)
        {
            // string.Compare without the ignore-case flag, so group names match case-sensitively,
            // unlike MAC addresses.
            return _groups.Collection.FirstOrDefault(group => string.Compare(group.Name, name) == 0);
        }

        /// <summary>
        /// A group called name other than the one called exName; used to check renames.
        /// </summary>
        public DeviceGroup GetDeviceGroupEx(string name, string exName)
        {
            // Example: renaming "A" to "B" calls this with ("B", "A"). An existing "B" is returned
            // and blocks the rename, while keeping the name "A" finds nothing, because the group's
            // own name is excluded.
            return _groups.Collection.FirstOrDefault(group => string.Compare(group.Name, name) == 0 && string.Compare(group.Name, exName) != 0);
        }

        public void AddDeviceGroup(string name)
        {
            // A name that is already taken is ignored, so group names stay unique through this
            // method.
            if (GetDeviceGroup(name) == null)
            {
                _groups.Add(new DeviceGroup(name));
            }
        }

        public bool RemoveDeviceGroup(string name)
        {
            var group = GetDeviceGroup(name);
            // The && stops Remove from being called with null when no group has that name.
            return group != null && _groups.Remove(group);
        }
        #endregion

        #region multi-display groups
        public IEnumerable<MultiDisplayGroup> GetAllMultiDisplayGroups()
        {
            return _multiGroups.Collection.ToList();
        }

        public MultiDisplayGroup GetMultiDisplayGroup(long id)
        {
            return _multiGroups.TryGet(id);
        }

        public MultiDisplayGroup GetMultiDisplayGroup(string name)
        {
            return _multiGroups.Collection.FirstOrDefault(group => string.Compare(group.Name, name) == 0);
        }

        public MultiDisplayGroup GetMultiDisplayGroupEx(string name, string exName)
        {
            return _multiGroups.Collection.FirstOrDefault(group => string.Compare(group.Name, name) == 0 && string.Compare(group.Name, exName) != 0);
        }

        public void AddMultiDisplayGroup(MultiDisplayGroup group)
        {
            // Unlike AddDeviceGroup, there is no name check here. Uniqueness relies on callers
            // using GetMultiDisplayGroupEx.
            _multiGroups.Add(group);
        }

        /// <summary>
        /// Replaces the group called baseName in its place; refused when another group already
        /// holds the new name.
        /// </summary>
        public bool UpdateMultiDisplayGroup(MultiDisplayGroup group, string baseName)
        {
            var old = GetMultiDisplayGroup(baseName);
            if (group == null || old == null || GetMultiDisplayGroupEx(group.Name, baseName) != null)
            {
                return false;
            }
            // The index is read before Remove so the replacement goes back into the same slot.
            // Example: in [X, Y, Z], replacing Y removes index 1 and inserts the new group at
            // index 1.
            var index = _multiGroups.IndexOf(old);
            _multiGroups.Remove(old);
            // Taking over the old Id keeps anything that refers to the group by id pointing at the
            // new group.
            group.Id = old.Id;
            group.LastUpdated = DateTime.Now;
            _multiGroups.Insert(index, group);
            return true;
        }

        public void RemoveMultiDisplayGroup(string name)
        {
            var group = GetMultiDisplayGroup(name);
            if (group != null)
            {
                // An unknown name does nothing, and the caller is not told.
                _multiGroups.Remove(group);
            }
        }
        #endregion
    }
}
