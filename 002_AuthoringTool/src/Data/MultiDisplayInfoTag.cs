using System.Xml.Serialization;

// ReSharper disable InconsistentNaming

namespace AuthoringTool.Data
{
    /// <summary>
    /// multidisplay info の xml 格納用
    /// </summary>
    public class MultiDisplayInfoTag
    {
        /// <summary>
        /// Rows を保存するかどうか
        /// </summary>
        [XmlIgnore]
        public bool RowsSpecified => Rows > 1;
        /// <summary>
        /// Columns を保存するかどうか
        /// </summary>
        [XmlIgnore]
        public bool ColumnsSpecified => Columns > 1;
        /// <summary>
        /// 行列方向指定
        /// </summary>
        [XmlAttribute( "Direction" )]
        public int DirectionType { get; set; }
        /// <summary>
        /// 1面の幅
        /// </summary>
        [XmlAttribute]
        public decimal CellWidth { get; set; }
        /// <summary>
        /// CellWidth 保存するかどうか
        /// </summary>
        [XmlIgnore]
        public bool CellWidthSpecified => CellWidth > 0;
        /// <summary>
        /// 1面の高さ
        /// </summary>
        [XmlAttribute]
        public decimal CellHeight { get; set; }
        /// <summary>
        /// CellHeight 保存するかどうか
        /// </summary>
        [XmlIgnore]
        public bool CellHeightSpecified => CellHeight > 0;
        /// <summary>
        /// 縦方向面数
        /// </summary>
        [XmlAttribute]
        public int Rows { get; set; } = 1;
        /// <summary>
        /// 横方向面数
        /// </summary>
        [XmlAttribute]
        public int Columns { get; set; } = 1;
    }
}
