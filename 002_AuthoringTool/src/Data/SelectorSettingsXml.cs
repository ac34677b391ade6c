using System.Collections.Generic;
using System.Xml.Serialization;

// ReSharper disable InconsistentNaming

namespace AuthoringTool.Data
{
    /// <summary>
    /// セレクタ情報の xml 格納用
    /// </summary>
    [XmlRoot( "ProjectInfo" )]
    public class SelectorSettingsXml
    {
        /// <summary>
        /// セレクタ設定 ID
        /// </summary>
        [XmlAttribute]
        public long NextSettingId { get; set; } = 1;
        /// <summary>
        /// セレクタリスト
        /// </summary>
        [XmlArray( "Selectors" )]
        [XmlArrayItem( "Selector" )]
        public List<SelectorSettingTag> SelectorSettingList { get; set; } = new List<SelectorSettingTag>();
    }

    /// <summary>
    /// セレクタ
    /// </summary>
    public class SelectorSettingTag
    {
        /// <summary>
        /// セレクタ ID
        /// </summary>
        [XmlAttribute]
        public long Id { get; set; }
        /// <summary>
        /// セレクタ名
        /// </summary>
        [XmlAttribute]
        public string Name { get; set; }
        /// <summary>
        /// 更新日時
        /// </summary>
        [XmlAttribute]
        public System.DateTime LastUpdated { get; set; }
        /// <summary>
        /// キー項目リスト
        /// </summary>
        [XmlElement( "Pair" )]
        public List<SelectorPairTag> KeyValueList { get; set; } = new List<SelectorPairTag>();
    }

    /// <summary>
    /// セレクタキーとプログラム
    /// </summary>
    public class SelectorPairTag
    {
        /// <summary>
        /// セレクタキー
        ///  インデックス
        ///  0:video, 1:video2, 2:auxvideo, 3:svideo, 4:component, 5:pc
        /// </summary>
        [XmlAttribute]
        public int Key { get; set; }
        /// <summary>
        /// プログラム ID
        /// </summary>
        [XmlAttribute]
        public long ProgramId { get; set; }
    }
}
