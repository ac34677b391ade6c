/*
 * Describes the XML layout that XmlSerializer uses for a project's devices, device groups, maps
 * and multi-display groups. DevicesXml is the root. Each of its lists sits in a wrapper element
 * next to a Next…Id attribute, which a new object starts at 1; nothing here advances those
 * counters. Nested tags refer to devices by their long Id. Two properties convert values as they
 * are read or written: the device password is stored encrypted, and a group's device ids are
 * stored as one comma-separated attribute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace AuthoringTool.Data
{
    /// <summary>
    /// The root element name is ProjectInfo, which ProgramsXml also uses, so the element name alone
    /// does not tell the two documents apart.
    /// </summary>
    [XmlRoot("ProjectInfo")]
    public class DevicesXml
    {
        [XmlAttribute]
        public long NextDeviceId { get; set; } = 1;

        [XmlArray]
        [XmlArrayItem("Device")]
        public List<DeviceTag> DeviceList { get; set; } = new List<DeviceTag>();

        [XmlAttribute]
        public long NextGroupId { get; set; } = 1;

        [XmlArray]
        [XmlArrayItem("Group")]
        public List<DeviceGroupTag> GroupList { get; set; } = new List<DeviceGroupTag>();

        [XmlAttribute]
        public long NextMapId { get; set; } = 1;

        [XmlArray]
        [XmlArrayItem("Map")]
        public List<MapTag> MapList { get; set; } = new List<MapTag>();

        [XmlAttribute]
        public long NextMultiGroupId { get; set; } = 1;
        [XmlArray]
        [XmlArrayItem("Multi")]
        public List<MultiDisplayGroupTag> MultiGroupList { get; set; } = new List<MultiDisplayGroupTag>();
    }

    public class DeviceTag
    {
        [XmlAttribute]
        public long Id { get; set; }

        [XmlAttribute("Ethernet")]
        public string EthernetAddress { get; set; }

        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute("IP")]
        public string IpAddress { get; set; }

        [XmlAttribute("Password")]
        public string EncryptedPassword { get; set; }

        /// <summary>
        /// Password is not serialized itself. Reads and writes go through EncryptedPassword, which
        /// is what appears in the Password attribute. A null value stays null in both directions
        /// instead of being passed to the helper's Encrypt or Decrypt.
        /// </summary>
        [XmlIgnore]
        public string Password
        {
            get
            {
                var encryptedStr = EncryptedPassword;
                return encryptedStr == null ? null : Garlatix.StringObfuscationHelper.Decrypt(encryptedStr);
            }
            set
            {
                EncryptedPassword = value != null ? Garlatix.StringObfuscationHelper.Encrypt(value) : null;
            }
        }

        [XmlAttribute("ScheduleId")]
        public long ScheduleId { get; set; }

        /// <summary>
        /// XmlSerializer runs this constructor before it applies attributes, so a Device element
        /// without a ScheduleId attribute loads as -1 rather than 0.
        /// </summary>
        public DeviceTag()
        {
            ScheduleId = -1;
        }

    }

    public class DeviceGroupTag
    {
        [XmlAttribute]
        public long Id { get; set; }

        [XmlAttribute]
        public string Name { get; set; }

        /// <summary>
        /// This is the serialized form of DeviceList. Writing joins the ids with commas, so [3, 5]
        /// becomes "3,5". A null list gives null, and XmlSerializer then omits the attribute.
        /// </summary>
        [XmlAttribute("DeviceList")]
        public string DeviceListString
        {
            get
            {
                return DeviceList == null ? null : string.Join(",", DeviceList.Select(id => $"{id}"));
            }

            // The setter always replaces DeviceList first. An empty string returns with an empty
            // list. For null, value?.Length is null, so the comparison is false; array then comes
            // out null and the list also ends empty. Entries that fail long.TryParse are dropped,
            // so "3,x,5" gives [3, 5]. The default integer parse accepts leading and trailing
            // spaces.
            set
            {
                DeviceList = new List<long>();
                if (value?.Length <= 0) { return; }
                var array = value?.Split(',')
                    .Where(c => long.TryParse(c, out long id)).Select(c => long.Parse(c));

                if (array == null || array.Count() <= 0) { return; }
                DeviceList.AddRange(array);
            }
        }

        [XmlIgnore]
        public List<long> DeviceList { get; set; } = new List<long>();
    }

    public class MapTag
    {
        [XmlAttribute]
        public long Id { get; set; }

        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute("path")]
        public string FilePath { get; set; }

        /// <summary>
        /// There is no wrapper element here: each entry is written as a Device child directly
        /// inside the Map element, unlike the wrapped lists on the root.
        /// </summary>
        [XmlElement("Device")]
        public List<MapDeviceTag> DeviceList { get; set; } = new List<MapDeviceTag>();
    }

    public class MapDeviceTag
    {
        [XmlAttribute]
        public long DeviceId { get; set; }

        [XmlAttribute]
        public decimal PosX { get; set; }

        [XmlAttribute]
        public decimal PosY { get; set; }
    }

    public class MultiDisplayGroupTag
    {
        [XmlAttribute]
        public long Id { get; set; }

        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public DateTime LastUpdated { get; set; }

        [XmlAttribute]
        public int Rows { get; set; }

        [XmlAttribute]
        public int Columns { get; set; }

        [XmlAttribute("Direction")]
        public int DirectionType { get; set; }

        [XmlAttribute]
        public decimal CellWidth { get; set; }

        /// <summary>
        /// XmlSerializer checks this before writing CellWidth. A zero or negative width is left out
        /// of the file and reads back as 0.
        /// </summary>
        [XmlIgnore]
        public bool CellWidthSpecified
        {
            get { return CellWidth > 0; }
        }

        [XmlAttribute]
        public decimal CellHeight { get; set; }

        /// <summary>
        /// Same rule as CellWidthSpecified, applied to CellHeight.
        /// </summary>
        [XmlIgnore]
        public bool CellHeightSpecified
        {
            get { return CellHeight > 0; }
        }

        [XmlAttribute]
        public long ScheduleId { get; set; }

        [XmlElement("Device")]
        public List<MultiDisplayDeviceTag> DeviceList { get; set; } = new List<MultiDisplayDeviceTag>();
    }

    public class MultiDisplayDeviceTag
    {
        [XmlAttribute]
        public int Position { get; set; }

        [XmlAttribute]
        public long DeviceId { get; set; }
    }
}
