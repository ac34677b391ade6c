using System;
using System.Windows;
using AuthoringTool.Data;

namespace AuthoringTool
{
    /// <summary>
    /// A device placed on a map: the Devices.xml MapDeviceTag (device id and position) made from
    /// a device and the point where it was dropped.
    /// </summary>
    [Serializable]
    public class MapDevice : MapDeviceTag
    {
        public MapDevice()
        {
        }

        public MapDevice(Device device, Point location)
        {
            DeviceId = device.Id;
            PosX = (decimal)location.X;
            PosY = (decimal)location.Y;
        }
    }
}
