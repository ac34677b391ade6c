/*
 * Defines the XML form of a sending file for XmlSerializer: a Sending root holding a list of
 * SendInfo entries, each describing one device through attributes for its Ethernet address, new
 * IP, password, schedule id and the paths of its send and delete file lists.
 */
namespace Garlatix.AuthoringService.Schedule
{
    using System.Collections.Generic;
    using System.Xml.Serialization;

    [XmlRoot(ElementName = "Sending")]
    public class SendingXml
    {
        /// <summary>
        /// XmlArray without a name wraps the entries in a SendInfoList element, with each item
        /// written as SendInfo.
        /// </summary>
        [XmlArray]
        [XmlArrayItem("SendInfo")]
        public List<SendInfoTag> SendInfoList
        {
            get;
            set;
        }
    }

    /// <summary>
    /// This XmlRoot name applies only when a SendInfoTag is serialized on its own.
    /// </summary>
    [XmlRoot(ElementName = "SendInfo")]
    public class SendInfoTag
    {
        /// <summary>
        /// 再設定するデバイスに固有のEthernetアドレス。
        /// </summary>
        [XmlAttribute("Ethernet")]
        public string EthernetAddress { get; set; }

        /// <summary>
        /// 再設定するデバイスに変更するネットワーク設定の、IPアドレス。未設定可。
        /// </summary>
        [XmlAttribute("IP")]
        public string IpAddress { get; set; }

        /// <summary>
        /// 再設定するデバイスのログインパスワード。
        /// </summary>
        [XmlAttribute("Password")]
        public string Password { get; set; }

        /// <summary>
        /// スケジュールID。
        /// </summary>
        [XmlAttribute("ScheduleId")]
        public long ScheduleId { get; set; }

        /// <summary>
        /// 送信するファイルリストの場所。
        /// </summary>
        [XmlAttribute("Path")]
        public string FileListPath { get; set; }

        /// <summary>
        /// 削除するファイルリストの場所。
        /// </summary>
        [XmlAttribute("Delete")]
        public string DeleteListPath { get; set; }
    }
}
