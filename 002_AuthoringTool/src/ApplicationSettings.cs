/*
 * Holds the tool's saved UI state: window positions and sizes, grid appearance, zoom scales,
 * preview audio and monitor names. XmlSerializer reads and writes it under the root element
 * "AppSettings". The serializer runs the parameterless constructor first and then sets only the
 * elements present in the file. So any element missing from an older or hand-edited file keeps the
 * constructor's value. For the nullable position and size properties, that value is null, which
 * callers can tell apart from a stored number.
 */
using System.Xml.Serialization;

namespace AuthoringTool
{
    /// <summary>
    /// The root name and each XmlElement name form the file format. Renaming one makes existing
    /// files load that value as its default.
    /// </summary>
    [XmlRoot("AppSettings")]
    public class ApplicationSettings
    {
        [XmlIgnore]
        public const string FileName = "AppSettings.xml";

        [XmlElement("PosX")]
        public double? PosX { get; set; }

        [XmlElement("PosY")]
        public double? PosY { get; set; }

        /// <summary>
        /// The property is spelled LancherPosX, but its element is "LauncherPosX". Renaming the
        /// property alone does not change the file, while editing the attribute string would.
        /// </summary>
        [XmlElement("LauncherPosX")]
        public double? LancherPosX { get; set; }

        [XmlElement("LauncherPosY")]
        public double? LancherPosY { get; set; }

        [XmlElement("ProgramWidth")]
        public double? ProgramWidth { get; set; }

        [XmlElement("ProgramHeight")]
        public double? ProgramHeight { get; set; }

        [XmlElement("ContentsScheduleWidth")]
        public double? ContentsScheduleWidth { get; set; }

        [XmlElement("ContentsScheduleHeight")]
        public double? ContentsScheduleHeight { get; set; }

        [XmlElement("ScheduleWidth")]
        public double? ScheduleWidth { get; set; }

        [XmlElement("ScheduleHeight")]
        public double? ScheduleHeight { get; set; }

        [XmlElement("TransferWidth")]
        public double? TransferWidth { get; set; }

        [XmlElement("TransferHeight")]
        public double? TransferHeight { get; set; }

        [XmlElement("CropContentWidth")]
        public double? CropContentWidth { get; set; }

        [XmlElement("CropContentHeight")]
        public double? CropContentHeight { get; set; }

        [XmlElement("MultiDisplayGroupWidth")]
        public double? MultiDisplayGroupWidth { get; set; }

        [XmlElement("MultiDisplayGroupHeight")]
        public double? MultiDisplayGroupHeight { get; set; }

        [XmlElement("ManagementWidth")]
        public double? ManagementWidth { get; set; }

        [XmlElement("ManagementHeight")]
        public double? ManagementHeight { get; set; }

		[XmlElement("DeviceGroupWidth")]
		public double? DeviceGroupWidth { get; set; }

		[XmlElement("DeviceGroupHeight")]
		public double? DeviceGroupHeight { get; set; }

        [XmlElement("ProgramGroupWidth")]
        public double? ProgramGroupWidth { get; set; }

        [XmlElement("ProgramGroupHeight")]
        public double? ProgramGroupHeight { get; set; }

        [XmlElement("InformationWidth")]
        public double? InformationWidth { get; set; }

        [XmlElement("InformationHeight")]
        public double? InformationHeight { get; set; }

        [XmlElement("InterruptWidth")]
        public double? InterruptWidth { get; set; }

        [XmlElement("InterruptHeight")]
        public double? InterruptHeight { get; set; }

        [XmlElement("ControlLogWidth")]
        public double? ControlLogWidth { get; set; }

        [XmlElement("ControlLogHeight")]
        public double? ControlLogHeight { get; set; }

        /// <summary>
        /// These non-nullable values cannot record "not saved". An absent element leaves the
        /// default assigned in the constructor.
        /// </summary>
        [XmlElement("GridShow")]
        public bool GridShow { get; set; }

        [XmlElement("GridColor")]
        public string GridColor { get; set; }

        [XmlElement("GridOpacity")]
        public double GridOpacity { get; set; }

        [XmlElement("GridThickness")]
        public int GridThickness { get; set; }

        [XmlElement("PreviewScale")]
        public int PreviewScale { get; set; }

        [XmlElement("MultiProgramScale")]
        public int MultiProgramScale { get; set; }

        [XmlElement("MultiGroupScale")]
        public int MultiGroupScale { get; set; }

        [XmlElement("ContentScheduleScale")]
        public int ContentScheduleScale { get; set; }

        [XmlElement("MAPScale")]
        public int MAPScale { get; set; }

        [XmlElement("PreviewVolume")]
        public double PreviewVolume { get; set; }

        [XmlElement("PreviewMute")]
        public bool PreviewMute { get; set; }

        [XmlElement("LoginMonitorName")]
        public string LoginMonitorName { get; set; }

        [XmlElement("LauncherMonitorName")]
        public string LauncherMonitorName { get; set; }

        /// <summary>
        /// Assigning null here only restates the default of double?. Nullable properties not
        /// listed, such as ScheduleWidth or DeviceGroupWidth, are null all the same.
        /// </summary>
        public ApplicationSettings()
        {
            PosX = null;
            PosY = null;

			LancherPosX = null;
			LancherPosY = null;

            ProgramWidth = null;
            ProgramHeight = null;

            ContentsScheduleWidth = null;
            ContentsScheduleHeight = null;

            TransferWidth = null;
            TransferHeight = null;

            ManagementWidth = null;
            ManagementHeight = null;

            InformationWidth = null;
            InformationHeight = null;

            InterruptWidth = null;
            InterruptHeight = null;

            ControlLogWidth = null;
            ControlLogHeight = null;

			MultiDisplayGroupWidth = null;
			MultiDisplayGroupHeight = null;

			CropContentWidth = null;
			CropContentHeight = null;

            // Defaults for a fresh install or a file lacking these elements: visible white grid at
            // full opacity, thickness 2, preview scale 25, map scale 100.
            GridShow = true;
            GridColor = "#FFFFFF";
            GridOpacity = 1;
            GridThickness = 2;
            PreviewScale = 25;
			MultiProgramScale = 10;
			MultiGroupScale = 25;
            ContentScheduleScale = 1;
            MAPScale = 100;

            PreviewVolume = 50;
            PreviewMute = false;

            // Monitor names start as empty strings rather than null.
            LoginMonitorName = string.Empty;
            LauncherMonitorName = string.Empty;
        }
    }
}
