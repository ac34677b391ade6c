/*
 * Gives the XML shape of a saved hash map: a HashMap root and a HashList wrapper, which takes the
 * property's name. The wrapper holds Hash elements, each with FilePath, HashValue and FileSize
 * attributes.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Garlatix.AuthoringService.Schedule
{
    /// <summary>
    /// XMLに保存するファイルのハッシュマップを表現する。
    /// </summary>
    [XmlRoot("HashMap")]

    public class HashMapXml
    {
        /// <summary>
        /// XMLを参照したHashListを返す。
        /// </summary>
        [XmlArray]
        [XmlArrayItem("Hash")]
        public List<HashTag> HashList { get; set; } = new List<HashTag>();
    }

    /// <summary>
    /// ファイルとハッシュ値のマッピングを表す。Key = FilePath, Value = HashValue
    /// </summary>
    public class HashTag
    {
        [XmlAttribute]
        public String FilePath { get; set; }

        [XmlAttribute]
        public String HashValue { get; set; }

        /// <summary>
        /// HashMapHelper fills this field from a supplied size map or from the file's length on
        /// disk.
        /// </summary>
        [XmlAttribute]
        public long FileSize { get; set; }

    }
}
