using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

// ReSharper disable InconsistentNaming
#pragma warning disable CS0659 // GetHashCode をオーバーライドせずに Object.Equals(object o) をオーバーライドします。

namespace AuthoringTool.Files
{
    /// <summary>
    /// セレクタファイル XML クラス
    /// </summary>
    [XmlRoot("FileInfo")]
    public class SelectInfoXml
    {
        /// <summary>
        /// セレクタファイルフォーマットバージョン
        /// </summary>
        [XmlAttribute]
        public string Version { get; set; }

        /// <summary>
        /// セレクタ情報リスト
        /// </summary>
        [XmlArray]
        [XmlArrayItem("Play")]
        public List<PlayTag> Selector { get; set; }

        /// <summary>
        /// 標準コンストラクタ
        /// </summary>
        public SelectInfoXml()
        {
            // Version is always "1.0" for new files, and the list starts empty so callers can add
            // to it without a null check.
            Version = "1.0";
            Selector = new List<PlayTag>();
        }
    }

    /// <summary>
    /// セレクタ情報 XML クラス
    /// </summary>
    [XmlRoot("Play")]
    public class PlayTag
    {
        /// <summary>
        /// セレクタキー
        /// </summary>
        [XmlAttribute]
        public int Key { get; set; }
        /// <summary>
        /// プログラム名
        /// </summary>
        [XmlAttribute]
        public string Playlist { get; set; }
    }
}
