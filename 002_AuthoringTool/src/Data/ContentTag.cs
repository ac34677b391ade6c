using System.Xml.Serialization;

// ReSharper disable InconsistentNaming

namespace AuthoringTool.Data
{
    /// <summary>
    /// コンテンツ情報の xml 格納用
    /// </summary>
    public class ContentTag
    {
        /// <summary>
        /// コンテンツ ID
        /// </summary>
        [XmlAttribute]
        public long Id { get; set; }
        /// <summary>
        /// コンテンツ名
        /// </summary>
        [XmlAttribute]
        public string Name { get; set; }
        /// <summary>
        /// ソース ID
        /// </summary>
        [XmlAttribute]
        public long SourceId { get; set; }
        /// <summary>
        /// コンテンツタイプ
        /// </summary>
        [XmlAttribute]
        public int ContentType { get; set; }
        /// <summary>
        /// 再生時間
        /// </summary>
        [XmlAttribute]
        public int PlayTime { get; set; }
    }
}
