/*
 * Gives the XML shape of a file index: a Files root holding FileInfo elements directly, with no
 * wrapper element. Each element carries Path, Size and Hash attributes.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Garlatix.AuthoringService.Schedule
{
    /// <summary>
    /// ファイルのインデックス（保存用クラス）
    /// </summary>
    [XmlRoot("Files")]

    public class FileIndexXml
    {
        [XmlElement("FileInfo")]
        public List<FileInfoTag> FileList { get; set; } = new List<FileInfoTag>();

    }

    public class FileInfoTag
    {
        [XmlAttribute]
        public string Path { get; set; }

        [XmlAttribute]
        public long Size { get; set; }

        [XmlAttribute]
        public string Hash { get; set; }

    }
}
