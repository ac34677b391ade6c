/*
 * Defines the XML layout that XmlSerializer uses for the program list and program groups under a
 * ProjectInfo root. Each list is wrapped in its own element next to a Next…Id attribute, which a
 * new object starts at 1.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace AuthoringTool.Data
{
    [XmlRoot("ProjectInfo")]
    public class ProgramsXml
    {
        [XmlAttribute]
        public long NextProgramId { get; set; } = 1;

        [XmlArray]
        [XmlArrayItem("Program")]
        public List<ProgramTag> ProgramList { get; set; } = new List<ProgramTag>();

        [XmlAttribute]
        public long NextProgramGroupId { get; set; } = 1;
        [XmlArray]
        [XmlArrayItem("ProgramGroup")]
        public List<ProgramGroupTag> ProgramGroupList { get; set; } = new List<ProgramGroupTag>();
    }

    public class ProgramTag
    {
        [XmlAttribute]
        public long Id { get; set; }

        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public int Type { get; set; }

        [XmlAttribute("Width")]
        public decimal MonitorWidth { get; set; }

        /// <summary>
        /// Maps to the Height attribute, pairing with MonitorWidth's Width attribute.
        /// </summary>
        [XmlAttribute("Height")]
        public decimal MonitorHegiht { get; set; }

        [XmlAttribute("Direction")]
        public int DirectionType { get; set; }

        [XmlElement]
        public LayerTag AudioLayer { get; set; }

        /// <summary>
        /// When AudioLayer is null this returns false, and XmlSerializer writes no AudioLayer
        /// element. MultiInfoSpecified does the same for MultiInfo.
        /// </summary>
        [XmlIgnore]
        public bool AudioLayerSpecified
        {
            get { return AudioLayer != null; }
        }

        [XmlElement]
        public MultiDisplayInfoTag MultiInfo { get; set; }

        [XmlIgnore]
        public bool MultiInfoSpecified
        {
            get { return MultiInfo != null; }
        }

        [XmlAttribute]
        public DateTime LastUpdated { get; set; }

        /// <summary>
        /// The layers are wrapped in a LayerList element with one Layer child each, unlike the
        /// single optional AudioLayer.
        /// </summary>
        [XmlArray]
        [XmlArrayItem("Layer")]
        public List<LayerTag> LayerList { get; set; } = new List<LayerTag>();
    }
}
