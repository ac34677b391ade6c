using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace AuthoringTool.Files
{
    /// <summary>
    /// 分割設定情報の XML クラス
    /// </summary>
    [XmlRoot("FileInfo")]
    public class MultiDisplayXml
    {
        /// <summary>
        /// 分割情報(ファイル)のファイルフォーマットバージョン
        /// </summary>
        [XmlAttribute]
        public string Version { get; set; }

        /// <summary>
        /// 分割情報
        /// </summary>
        [XmlElement]
        public MultiDisplayTag MultiDisplay { get; set; }

        /// <summary>
        /// 標準コンストラクタ
        /// </summary>
        public MultiDisplayXml()
        {
            // New instances always carry version "1.0"; when reading, the file's own Version
            // attribute replaces it.
            Version = "1.0";
        }
    }
    /// <summary>
    /// 分割設定情報の XML クラス
    /// </summary>
    [XmlRoot("MultiDisplay")]
    public class MultiDisplayTag
    {
        /// <summary>
        /// 仮想画面の幅
        /// </summary>
        [XmlAttribute]
        public int Width { get; set; }

        /// <summary>
        /// 仮想画面の高さ
        /// </summary>
        [XmlAttribute]
        public int Height { get; set; }

        /// <summary>
        /// 分割情報リスト
        /// </summary>
        [XmlArray]
        [XmlArrayItem("Display")]
        public List<DisplayTag> DisplayList { get; set; }
    }
    /// <summary>
    /// 分割情報の XML クラス
    /// </summary>
    [XmlRoot("Display")]
    public class DisplayTag
    {
        /// <summary>
        /// 出力先デバイス
        /// </summary>
        [XmlAttribute]
        public string Device { get; set; }

        /// <summary>
        /// 分割画面の幅
        /// </summary>
        [XmlAttribute]
        public int Width { get; set; }

        /// <summary>
        /// 分割画面の高さ
        /// </summary>
        [XmlAttribute]
        public int Heihgt { get; set; }

        /// <summary>
        /// 仮想画面から見た X オフセット
        /// </summary>
        [XmlAttribute]
        public int OffsetX { get; set; }

        /// <summary>
        /// 仮想画面から見た Y オフセット
        /// </summary>
        [XmlAttribute]
        public int OffsetY { get; set; }

        /// <summary>
        /// 参照プログラム
        /// </summary>
        [XmlAttribute]
        public string Source { get; set; }
    }
}
