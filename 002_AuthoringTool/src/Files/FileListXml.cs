using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace AuthoringTool.Files
{
    /// <summary>
    /// ファイルリスト情報の XML クラス
    /// </summary>
    [XmlRoot("FileInfo")]
    public class FileListXml
    {
        /// <summary>
        /// ファイル情報リスト
        /// </summary>
        [XmlArray]
        [XmlArrayItem("File")]
        public List<FileTag> FileList { get; set; }
    }

    /// <summary>
    /// ファイル情報(ソース、プログラム、マルチディスプレイ、スケジュール) の XML クラス
    /// </summary>
    [XmlRoot("File")]
    public class FileTag
    {
        /// <summary>
        /// 作業ファイル相対パス
        /// </summary>
        [XmlAttribute("Source")]
        public string SourcePath { get; set; }
        /// <summary>
        /// 出力ファイル相対パス
        /// </summary>
        [XmlAttribute("Dest")]
        public string DestPath { get; set; }
        /// <summary>
        /// ディレクトリ生成フラグ
        /// </summary>
        [XmlAttribute("IsDirectory")]
        public bool IsDirectory { get; set; }
        /// <summary>
        /// 強制更新フラグ
        /// </summary>
        [XmlAttribute("ForceUpdate")]
        public bool ForceUpdate { get; set; }
        /// <summary>
        /// 動画切り出し出力ファイルフラグ
        /// </summary>
        [XmlIgnore]
        public bool IsCropped { get; set; }
        /// <summary>
        /// 動画切り出し出力ファイル名
        /// </summary>
        [XmlIgnore]
        public string CroppedName { get; set; }
    }
}
