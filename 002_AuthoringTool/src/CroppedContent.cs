using System.Collections.Generic;
using System.Xml.Serialization;

namespace AuthoringTool
{
    /// <summary>
    /// How a content was split for a wall of monitors: the grid, the monitors' resolution and
    /// direction, and one file per monitor. Kept in Sources.xml with its source file.
    /// </summary>
    public class CroppedContent
    {
        [XmlAttribute]
        public int Rows { get; set; }

        [XmlAttribute]
        public int Columns { get; set; }

        [XmlAttribute]
        public ResolutionKey MonitorResolution { get; set; }

        [XmlAttribute]
        public LayoutDirection MonitorDirection { get; set; }

        [XmlArray]
        [XmlArrayItem("File")]
        public List<CroppedFileInfo> FileList { get; set; } = new List<CroppedFileInfo>();
    }

    /// <summary>
    /// One file of a split content and the monitor (0 based, row by row) that shows it.
    /// </summary>
    public class CroppedFileInfo
    {
        [XmlAttribute]
        public int DisplayPosition { get; set; }

        [XmlAttribute]
        public string FilePath { get; set; }
    }
}
