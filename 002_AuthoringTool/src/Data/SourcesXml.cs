using System.Collections.Generic;
using System.Xml.Serialization;

// ReSharper disable InconsistentNaming

namespace AuthoringTool.Data
{
    /// <summary>
    /// ソース情報の xml 格納用
    /// </summary>
    [XmlRoot( "ProjectInfo" )]
    public class SourcesXml
    {
        /// <summary>
        /// ソース ID
        /// </summary>
        [XmlAttribute]
        public long NextSourceId { get; set; } = 1;
        /// <summary>
        /// ソースリスト
        /// </summary>
        [XmlArray]
        [XmlArrayItem( "Source" )]
        public List<SourceFileTag> SourceList { get; set; } = new List<SourceFileTag>();
    }

    /// <summary>
    /// ソースファイル情報
    /// </summary>
    public class SourceFileTag
    {
        /// <summary>
        /// ソース ID
        /// </summary>
        [XmlAttribute]
        public long Id { get; set; }
        /// <summary>
        /// グローバルID
        /// </summary>
        /// <remarks>
        /// intに入る値が入ってきて、それをそのまま使用しているシステムがあるので忘れないようにしておく
        /// </remarks>
        [XmlAttribute]
        public string Guid { get; set; }
        /// <summary>
        /// ソースファイル名
        /// </summary>
        [XmlAttribute]
        public string Name { get; set; }
        /// <summary>
        /// ソースファイルタイプ
        /// </summary>
        [XmlAttribute]
        public int Type { get; set; }
        /// <summary>
        /// 元ファイルのパス
        /// </summary>
        /// <remarks>
        /// 相対パスの基準は XProj のパスの1つ下
        /// </remarks>
        [XmlAttribute]
        public string FilePath { get; set; }
        /// <summary>
        /// FillePath を保存するかのフラグ
        /// </summary>
        [XmlIgnore]
        public bool FilePathSpecified => FilePath?.Length > 0;
        /// <summary>
        /// ファイルサイズ
        /// </summary>
        [XmlAttribute]
        public long FileSize { get; set; }
        /// <summary>
        /// ファイルサイズを保存するかどうかのフラグ
        /// </summary>
        [XmlIgnore]
        public bool FileSizeSpecified => FileSize > 0;
        /// <summary>
        /// 再生時間
        /// </summary>
        [XmlAttribute]
        public int PlayTime { get; set; }
        /// <summary>
        /// PlayTime を保存するかどうかのフラグ
        /// </summary>
        [XmlIgnore]
        public bool PlayTimeSpecified => PlayTime > 0;
        /// <summary>
        /// コンテンツ幅
        /// </summary>
        [XmlAttribute]
        public decimal Width { get; set; }
        /// <summary>
        /// Width を保存するかどうかのフラグ
        /// </summary>
        [XmlIgnore]
        public bool WidthSpecified => Width > 0;
        /// <summary>
        /// コンテンツ高さ
        /// </summary>
        [XmlAttribute]
        public decimal Height { get; set; }
        /// <summary>
        /// Height を保存するかどうかのフラグ
        /// </summary>
        [XmlIgnore]
        public bool HeightSpecified => Height > 0;
        /// <summary>
        /// ルート情報
        /// </summary>
        [XmlAttribute]
        public string Root { get; set; }
        /// <summary>
        /// Root を保存するかどうかのフラグ
        /// </summary>
        [XmlIgnore]
        public bool RootSpecified => Root?.Length > 0;
        /// <summary>
        /// 動画切り出し情報
        /// </summary>
        [XmlElement]
        public CroppedContent CroppedInfo { get; set; }
        /// <summary>
        /// 動画切り出しフラグ
        /// </summary>
        [XmlElement]
        public bool IsCroped { get; set; }
    }
}
