using System.Collections.Generic;
using System.Xml.Serialization;

namespace Garlatix.AuthoringService.Schedule
{
    /// <summary>
    /// XMLファイル内のファイルリスト
    /// </summary>
    [XmlRoot("FileInfo")]


    public class FileListXml
    {
        /// <summary>
        /// ファイルリスト
        /// </summary>
        [XmlArray("FileList")]
        [XmlArrayItem("File")]
        public List<FileTag> FileList { get; set; }
    }

    /// <summary>
    /// XML上のファイルを表すタグ
    /// </summary>
    [XmlRoot("File")]
    public class FileTag
    {
        /// <summary>
        /// コピー/削除対象のファイルパス
        /// </summary>
        [XmlAttribute("Source")]
        public string SourcePath { get; set; }

        /// <summary>
        /// 配置先のファイルパス
        /// </summary>
        [XmlAttribute("Dest")]
        public string DestPath { get; set; }

        /// <summary>
        /// ディレクトリフラグ
        /// </summary>
        [XmlAttribute("IsDirectory")]
        public bool IsDirectory { get; set; }

        /// <summary>
        /// 同一ファイル存在時上書きフラグ
        /// </summary>
        [XmlAttribute("ForceUpdate")]
        public bool ForceUpdate { get; set; }

    }
}
