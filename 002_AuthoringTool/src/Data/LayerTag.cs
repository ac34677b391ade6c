using System.Collections.Generic;
using System.Xml.Serialization;

// ReSharper disable InconsistentNaming

namespace AuthoringTool.Data
{
    /// <summary>
    /// レイヤー情報の xml 格納用
    /// </summary>
    public class LayerTag
    {
        /// <summary>
        /// レイヤー ID
        /// </summary>
        [XmlAttribute]
        public long Id { get; set; }
        /// <summary>
        /// X 座標
        /// </summary>
        [XmlAttribute]
        public decimal PosX { get; set; }
        /// <summary>
        /// Y 座標
        /// </summary>
        [XmlAttribute]
        public decimal PosY { get; set; }
        /// <summary>
        /// 横幅
        /// </summary>
        [XmlAttribute]
        public decimal Width { get; set; }
        /// <summary>
        /// 高さ
        /// </summary>
        [XmlAttribute]
        public decimal Height { get; set; }
        /// <summary>
        /// アスペクト比固定
        /// </summary>
        [XmlAttribute]
        public int ScaleType { get; set; }
        /// <summary>
        /// コンテンツリスト
        /// </summary>
        [XmlElement( "Content" )]
        public List<ContentTag> ContentList { get; set; }
    }
}
