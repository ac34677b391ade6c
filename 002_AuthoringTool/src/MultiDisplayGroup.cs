/*
 * Holds one multi-display group as an XML-serializable record: a name, a timestamp, a grid of Rows
 * by Columns monitors with a resolution and a layout direction, a schedule id, and the devices
 * assigned to monitor positions. Each MultiDisplayDevice pairs one monitor index with one device
 * id. A new group starts with Id and ScheduleId at -1, an empty device list and a 2 by 2 FullHD
 * horizontal layout. IsEnabled reports whether the device count fills the grid, and CheckLayout
 * compares the grid settings against a MultiDisplayInfo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace AuthoringTool
{
    [Serializable, XmlRoot]
    public class MultiDisplayGroup : IIdentifiable, IDeepCopieable
    {

        [XmlAttribute("Id")]
        public long Id
        {
            get;
            set;
        }

        [XmlElement("Name")]
        public string Name
        {
            get;
            set;
        }

        [XmlElement("LastUpdated")]
        public DateTime LastUpdated
        {
            get;
            set;
        }

        #region MultiDisplay

        [XmlElement("DeviceList")]
        public List<MultiDisplayDevice> DeviceList
        {
            get;
            set;
        }

        [XmlElement("Rows")]
        public int Rows
        {
            get;
            set;
        }

        [XmlElement("Columns")]
        public int Columns
        {
            get;
            set;
        }

        [XmlElement("Resolution")]
        public ResolutionKey Resolution
        {
            get;
            set;
        }

        [XmlElement("Direction")]
        public LayoutDirection Direction
        {
            get;
            set;
        }

        [XmlElement]
        public long ScheduleId { get; set; }

        /// <summary>
        /// True only when the entry count equals the cell count, so the default 2 by 2 grid needs
        /// exactly four entries. It counts entries, not distinct monitor indexes, and it is not
        /// serialized.
        /// </summary>
        [XmlIgnore]
        public bool IsEnabled => DeviceList.Count == Rows * Columns;

        public MultiDisplayGroup(string name) : this()
        {
            Name = name;
        }

        public MultiDisplayGroup()
        {
            Id = -1;
            ScheduleId = -1;
            Name = string.Empty;

            #region MultiDisplay
            DeviceList = new List<MultiDisplayDevice>();
            // XmlSerializer runs this constructor before it applies the XML values, so a loaded
            // group first gets the current local time and then whatever the document holds.
            LastUpdated = DateTime.Now;
            Rows = 2;
            Columns = 2;
            Resolution = ResolutionKey.FullHD;
            Direction = LayoutDirection.Horizontal;
            #endregion
        }

        /// <summary>
        /// Removes only the first entry whose DeviceID matches, so any later entry with the same id
        /// stays in the list. If no entry matches, the list is left unchanged.
        /// </summary>
        public void AfterDeviceRemoved(long deviceID)
        {
            var removedItem = DeviceList.Where(dev => dev.DeviceID == deviceID).FirstOrDefault();
            if (removedItem != null)
            {
                DeviceList.Remove(removedItem);
            }
        }

        /// <summary>
        /// A null info gives false. Otherwise the result is true only when rows, columns,
        /// resolution and direction all equal info's values; the device list is not compared.
        /// </summary>
        public bool CheckLayout(MultiDisplayInfo info)
        {
            if (info == null)
            {
                return false;
            }

            return Rows == info.Rows && Columns == info.Columns && Resolution == info.MonitorResolution &&
                   Direction == info.MonitorDirection;
        }
        #endregion
    }

    /// <summary>
    /// The parameterless constructor, which deserialization uses, sets both values to -1.
    /// </summary>
    [Serializable, XmlRoot]
    public class MultiDisplayDevice
    {
        public int MonitorIndex
        {
            get;
            set;
        }

        public long DeviceID
        {
            get;
            set;
        }

        public MultiDisplayDevice(int index, long id)
        {
            MonitorIndex = index;
            DeviceID = id;
        }

        public MultiDisplayDevice()
        {
            MonitorIndex = -1;
            DeviceID = -1;
        }
    }
}
