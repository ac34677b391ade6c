using System.Collections.Generic;
using System.Xml.Serialization;

namespace AuthoringTool
{
    /// <summary>
    /// The options of the setting dialog. Every element is optional on load; missing ones keep
    /// the defaults set here.
    /// </summary>
    [XmlRoot("OptionSettings")]
    public class OptionSettings
    {
        [XmlIgnore]
        public const string FileName = "OptionSettings.xml";

        /// <summary>Windows of two columns are laid out for the right hand (see Utilities.SetLayoutPosition).</summary>
        [XmlElement("RightHand")]
        public bool RightHand { get; set; } = true;

        /// <summary>Repeat settings are drawn in front of single time lines on the date table.</summary>
        [XmlElement("PriorityToRepeat")]
        public bool PriorityToRepeat { get; set; }

        /// <summary>Ask before a program's layout is changed to multi-layer.</summary>
        [XmlElement("ShowMultiLayerConfirmChange")]
        public bool Show_MultiLayer_ConfirmChange { get; set; } = true;

        /// <summary>Warn once per batch when AAC audio is registered.</summary>
        [XmlElement("ShowWarningAAC")]
        public bool ShowWarningAAC { get; set; } = true;

        /// <summary>The folder split contents are written to (by default under the user's documents).</summary>
        [XmlElement("SplitOutputPath")]
        public string SplitOutputPath { get; set; } = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), "SplitContents");

        /// <summary>The device search options, as last read from the service's configuration.</summary>
        [XmlElement("UseBroadcast")]
        public bool UseBroadcast { get; set; }

        [XmlElement("UseSearchAddress")]
        public bool UseSearchAddress { get; set; }

        [XmlArray("AddressList"), XmlArrayItem("Address")]
        public List<string> AddressList { get; set; } = new List<string>();

        /// <summary>The browser that shows previews; null until one is chosen.</summary>
        [XmlElement("UseBrowser")]
        public BrowserInfo UseBrowser { get; set; }

        /// <summary>
        /// Edge (msedge.exe, or the legacy MicrosoftEdge.exe) is opened through EdgeLauncher.
        /// </summary>
        public static bool IsEdgeBrowser(BrowserInfo browser)
        {
            var file = System.IO.Path.GetFileName(browser?.Path ?? string.Empty);
            return string.Compare(file, "msedge.exe", true) == 0 || string.Compare(file, "MicrosoftEdge.exe", true) == 0;
        }
    }

    /// <summary>
    /// An installed browser: its name, program path and version ("major.minor...").
    /// </summary>
    public class BrowserInfo
    {
        [XmlAttribute("Name")]
        public string Name { get; set; }

        [XmlAttribute("Path")]
        public string Path { get; set; }

        [XmlAttribute("Version")]
        public string Version { get; set; } = string.Empty;
    }
}
