/*
 * Plain XML records for devices: DeviceInfo keeps a device's name, Ethernet address and IP as
 * attributes, and SendInfo adds the schedule name sent to that device.
 */
using System.Xml.Serialization;
using System.Xml;

namespace AuthoringTool
{
    public class DeviceInfo
    {
        [XmlAttribute("device")]
        public string DeviceName
        {
            get;
            set;
        }

        [XmlAttribute("ethernet")]
        public string DeviceAddress
        {
            get;
            set;
        }

        [XmlAttribute("ip")]
        public string Ipaddress
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Uses the same three attribute names as DeviceInfo, so device fields read alike in both
    /// element kinds. Only the schedule attribute is added.
    /// </summary>
    public class SendInfo
    {
        [XmlAttribute("device")]
        public string DeviceName
        {
            get;
            set;
        }

        [XmlAttribute("ethernet")]
        public string DeviceAddress
        {
            get;
            set;
        }

        [XmlAttribute("ip")]
        public string Ipaddress
        {
            get;
            set;
        }

        [XmlAttribute("schedule")]
        public string ScheduleName
        {
            get;
            set;
        }
    }
}
