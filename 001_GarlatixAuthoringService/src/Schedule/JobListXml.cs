using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Garlatix.AuthoringService.Schedule
{
    /// <summary>
    /// Xmlのジョブリストファイル情報
    /// </summary>
    [XmlRoot("JobInfo")]

    public class JobListXml
    {
        /// <summary>
        /// 保存内容 : 端末の状態を保存したリスト
        /// </summary>
        [XmlArray]
        [XmlArrayItem("DeviceStatus")]
        // XmlSerializer fills the list it gets, so this is a plain list: ScheduleManager copies the
        // map into it before saving and builds the map from it after loading.
        public List<DeviceStatusTag> DeviceStatusList { get; set; } = new List<DeviceStatusTag>();

        /// <summary>
        /// 端末アドレスをキーとした端末の状態
        /// </summary>
        [XmlIgnore]
        public Dictionary<string, DeviceStatusTag> DeviceStatusMap { get; set; } = new Dictionary<string, DeviceStatusTag>();

        /// <summary>
        /// 保存内容 : 現在取り組まれているJOB
        /// </summary>
        [XmlArray("JobList")]
        [XmlArrayItem("Job")]
        public List<JobTag> JobList { get; set; } = new List<JobTag>();

        /// <summary>
        /// 保存内容 : 完了したJOBファイル
        /// </summary>
        [XmlArray]
        [XmlArrayItem("JobResult")]
        public List<JobResultTag> DoneList { get; set; } = new List<JobResultTag>();
    }

    /// <summary>
    /// ジョブを表現する
    /// </summary>
    [XmlRoot("Job")]
    public class JobTag
    {
        /// <summary>
        /// Path of the job file.
        /// </summary>
        [XmlAttribute]
        public String Path { get; set; }

        [XmlAttribute]
        public byte Type { get; set; }

        [XmlAttribute("DateTime")]
        public String DateTimeString { get; set; }

        /// <summary>
        /// Present only so callers can test whether a date has been set.
        /// </summary>
        [XmlIgnore]
        public Boolean DateTimeSpecified { get { return !String.IsNullOrEmpty(DateTimeString); } }

        [XmlIgnore]
        public DateTime? ReservedDateTime
        {
            get
            {
                if (!String.IsNullOrEmpty(DateTimeString))
                    return DateTime.Parse(DateTimeString);
                else
                    return null;
            }
            set
            {
                // Setting null clears the date, so nothing is written for the DateTime attribute.
                DateTimeString = value?.ToString();
            }
        }
    }

    /// <summary>
    /// ジョブの結果を表現する
    /// </summary>
    [XmlRoot("JobResult")]
    public class JobResultTag
    {
        /// <summary>
        /// ファイルパス
        /// </summary>
        [XmlAttribute]
        public string Path { get; set; }

        [XmlIgnore]
        public DateTime? DateTimeValue
        {
            get
            {
                // A missing or empty attribute reads back as null.
                if (!String.IsNullOrEmpty(DateTimeString))
                    return DateTime.Parse(DateTimeString);

                return null;
            }
            set
            {
                DateTimeString = value?.ToString();
            }
        }

        [XmlAttribute("DateTime")]
        public String DateTimeString { get; set; }

        /// <summary>
        /// ジョブの結果
        /// </summary>
        [XmlAttribute]
        public JobResult Result { get; set; }
    }

    /// <summary>
    /// 端末状態を表現する
    /// </summary>
    [XmlRoot("DeviceStatus")]
    public class DeviceStatusTag
    {
        /// <summary>
        /// 端末のイーサネットアドレス
        /// </summary>
        [XmlAttribute]
        public String EthernetAddress { get; set; }

        /// <summary>
        /// ステータスの最終更新日付
        /// </summary>
        [XmlAttribute]
        public DateTime LastUpdated { get; set; }

        [XmlIgnore]
        public JobResult Result { get; set; }

        /// <summary>
        /// ジョブの結果
        /// </summary>
        [XmlAttribute]
        public Int32 ResultValue { get { return (int)Result; } set { Result = (JobResult)Enum.ToObject(typeof(JobResult), value); } }

        /// <summary>
        /// ユーザが使用する任意の文字列
        /// </summary>
        [XmlAttribute]
        public string Tag { get; set; }

        /// <summary>
        /// Not saved to XML; it lives only in memory.
        /// </summary>
        [XmlIgnore]
        public Dictionary<DateTime, string> ReservedList { get; set; } = new Dictionary<DateTime, string>();
    }
}
