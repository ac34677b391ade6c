using System;
using System.Collections.Generic;

namespace AuthoringTool
{
    /// <summary>
    /// The kind of an entry of a device's interrupt log (InterruptSettingTag.SetType): 1 is an
    /// interrupt by program, which is what the tool sets.
    /// </summary>
    public enum InterruptSettingType : byte
    {
        Cancel = 0,
        Set = 1,
    }

    /// <summary>
    /// How an interrupt is set on the device (SetType of the entry the tool writes).
    /// </summary>
    public enum InterruptActionType
    {
        Api = InterruptSettingType.Set,
    }

    /// <summary>
    /// The period and program of an interrupt.
    /// </summary>
    public class InterruptTimeLine
    {
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public string ProgramName { get; set; }

        public InterruptTimeLine(DateTime start, DateTime end, string programName)
        {
            StartTime = start;
            EndTime = end;
            ProgramName = programName;
        }
    }

    /// <summary>
    /// One entry of a device's interrupt log, as read back from the device.
    /// </summary>
    public class InterruptInfo
    {
        public InterruptTimeLine TimeLine { get; set; }
        public List<Device> Devices { get; set; }
        public DateTime SetDate { get; set; }
        public InterruptSettingType Type { get; set; }
        public string UserName { get; set; }
        public string ScheduleFilePath { get; set; }

        /// <summary>
        /// An interrupt in force: one that was set, not a cancel entry. The interrupt calendar shows
        /// only these.
        /// </summary>
        public bool IsValidate => Type == InterruptSettingType.Set;
    }
}
