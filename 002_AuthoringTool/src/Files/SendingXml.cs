using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

// ReSharper disable InconsistentNaming
#pragma warning disable CS0659 // GetHashCode をオーバーライドせずに Object.Equals(object o) をオーバーライドします。

namespace AuthoringTool.Files
{
    /// <summary>
    /// プレーヤー転送内容 XML クラス
    /// </summary>
    [XmlRoot("Sending")]
    public class SendingXml
    {
        /// <summary>
        /// 転送先機材情報リスト
        /// </summary>
        [XmlArray]
        [XmlArrayItem("SendInfo")]
        public List<SendInfoTag> SendInfoList { get; set; }
    }

    /// <summary>
    /// 転送先機材情報 XML クラス
    /// </summary>
    [XmlRoot("SendInfo")]
    public class SendInfoTag
    {
        /// <summary>
        /// Ethernet アドレス
        /// </summary>
        [XmlAttribute("Ethernet")]
        public string EthernetAddress { get; set; }

        /// <summary>
        /// IP　アドレス
        /// </summary>
        [XmlAttribute("IP")]
        public string IpAddress { get; set; }

        /// <summary>
        /// 転送先機材のパスワード
        /// </summary>
        [XmlAttribute("Password")]
        public string Password { get; set; }

        /// <summary>
        /// スケジュールID
        /// </summary>
        [XmlAttribute("ScheduleId")]
        public long ScheduleId { get; set; }

        /// <summary>
        /// 転送情報ファイルパス
        /// </summary>
        [XmlAttribute("Path")]
        public string FileListPath { get; set; }

        /// <summary>
        /// 削除情報ファイルパス
        /// </summary>
        [XmlAttribute("Delete")]
        public string DeleteListPath { get; set; }
    }
}
