/*
 * Holds a program group for XML, keeping its member program IDs in ProgramList and giving the
 * serializer a single comma-separated element through ProgramListString, whose setter rebuilds the
 * list when the element is read.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

// ReSharper disable InconsistentNaming

namespace AuthoringTool.Data
{
    /// <summary>
    /// プログラム情報の xml 格納用
    /// </summary>
    public class ProgramGroupTag
    {
        /// <summary>
        /// プログラム ID
        /// </summary>
        [XmlAttribute]
        public long Id { get; set; }
        /// <summary>
        /// プログラム名
        /// </summary>
        [XmlAttribute]
        public string Name { get; set; }
        /// <summary>
        /// グループ内プログラム ID
        ///  ｶﾝﾏ区切りの文字列にする
        /// </summary>
        [XmlElement( "ProgramGroup" )]
        public string ProgramListString
        {
            get
            {
                // A null list gives null; IDs 3 and 15 give "3,15".
                return ProgramList == null ? null : string.Join( ",", ProgramList.Select( id => $"{id}" ) );
            }
            set
            {
                // The list is replaced first, so a null or empty value leaves an empty list, not
                // the old one.
                ProgramList = new List<long>();
                if (!(value?.Length > 0))
                {
                    return;
                }
                // Segments that do not parse as long are dropped: "3,x,15" yields 3 and 15.
                var items = value.Split(',')
                    ?.Where(c => long.TryParse(c, out var tmp))
                    ?.Select(c => long.Parse(c));
                if ( items == null || items.Count() <= 0)
                {
                    return;
                }
                ProgramList.AddRange(items);
            }
        }

        /// <summary>
        /// グループ内プログラムリスト
        /// </summary>
        [XmlIgnore]
        public List<long> ProgramList { get; set; } = new List<long>();
    }
}
