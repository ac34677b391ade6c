/*
 * Gives the XML shape of reserved jobs: a ReservedList root and a JobList wrapper of Job elements.
 * Each Job has Path and DateTime attributes and holds its Device elements directly. The date is
 * stored as text, and ReservedDateTime converts it to and from DateTime. Each Device pairs an
 * address with its schedule id.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Garlatix.AuthoringService.Schedule
{
    #region Reserved

    /// <summary>
    /// Xmlの予約済みジョブ情報
    /// </summary>
    [XmlRoot("ReservedList")]

    public class ReservedListXml
    {
        /// <summary>
        /// 保存内容 : 予約済みのJOB
        /// </summary>
        [XmlArray]
        [XmlArrayItem("Job")]
        public List<ReservedJobTag> JobList { get; set; }
    }

    /// <summary>
    /// 予約済みのジョブ
    /// </summary>
    public class ReservedJobTag
    {
        [XmlAttribute]
        public String Path { get; set; }

        [XmlAttribute("DateTime")]
        public String DateTimeString { get; set; }

        /// <summary>
        /// This is true whenever a date string is present, even one that ReservedDateTime cannot
        /// parse.
        /// </summary>
        [XmlIgnore]
        public Boolean DateTimeSpecified { get { return !String.IsNullOrEmpty(DateTimeString); } }

        [XmlIgnore]
        public DateTime? ReservedDateTime
        {
            get
            {
                // Parse uses the current culture and throws FormatException on text it cannot
                // read.
                if (!String.IsNullOrEmpty(DateTimeString))
                    return DateTime.Parse(DateTimeString);
                else
                    return null;
            }
            set
            {
                // The value is written in the current culture's format. Setting null clears the
                // string, so DateTimeSpecified becomes false.
                DateTimeString = value?.ToString();
            }
        }

        /// <summary>
        /// XmlElement places each Device element straight inside Job, with no wrapper.
        /// </summary>
        [XmlElement("Device")]
        public List<DeviceSchedulePair> DeviceList { get; set; }

    }

    public class DeviceSchedulePair
    {
        [XmlAttribute]
        public String Address { get; set; }

        [XmlAttribute]
        public long ScheduleId { get; set; }
    }
    #endregion
}
