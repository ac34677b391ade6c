/*
 * XML-serializable store of device groups keyed by Id, with the next Id to assign written as an
 * attribute. Each DeviceGroup keeps its member device Ids as a list that is serialized through
 * DeviceListString as comma-separated text.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Garlatix;

namespace AuthoringTool
{
    /// <summary>
    /// 装置グループ一覧を表すクラス
    /// </summary>
    [Serializable]
    [System.Xml.Serialization.XmlRoot]
    public class DeviceGroupCollection : AutoIncrementCollection<DeviceGroup>
    {
        /// <summary>
        /// 次のレコードへ割り振るID
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public override long NextId { get; set; }

        /// <summary>
        /// データ集合へのインデックスアクセスを提供します。
        /// </summary>
        [System.Xml.Serialization.XmlElement("DeviceGroup")]
        public override KeyedCollection<Int64, DeviceGroup> Collection { get; set; }
    }


    [System.Xml.Serialization.XmlRoot]
    public class DeviceGroup : IIdentifiable
    {
        [System.Xml.Serialization.XmlAttribute("Id")]
        public long Id { get; set; }

        /// <summary>
        /// グループ名を表すプロパティ。一覧表示で使用。
        /// </summary>
        [System.Xml.Serialization.XmlElement("Name")]
        public string Name { get; set; }

        /// <summary>
        /// 最終更新日時を表すプロパティ
        /// </summary>
        [System.Xml.Serialization.XmlElement("LastUpdated")]
        public DateTime LastUpdated { get; set; }

        #region フィールド

        [System.Xml.Serialization.XmlIgnore]
        public List<Int64> DeviceList { get; set; }

        /// <summary>
        /// The getter joins the Ids, e.g. [3, 10] gives "3,10"; the setter clears the list and
        /// parses the text back, so null or empty yields an empty list, and a non-numeric piece
        /// throws FormatException from Int64.Parse.
        /// </summary>
        [System.Xml.Serialization.XmlElement("DeviceList")]
        public string DeviceListString
        {
            get
            {
                return string.Join(",", DeviceList.Select(g => string.Format("{0}", g)));
            }
            set
            {
                DeviceList.Clear();

                if (!String.IsNullOrEmpty(value))
                {
                    this.DeviceList.AddRange(value.Split(',').Select(c => Int64.Parse(c)));
                }
            }
        }

        #endregion

        public DeviceGroup(string name)
            : this()
        {
            this.Name = name;
        }

        /// <summary>
        /// DeviceList is created here so the setter above has a list to fill; Id starts at -1 and
        /// LastUpdated at local current time.
        /// </summary>
        public DeviceGroup()
        {
            this.Id = -1;
            this.Name = String.Empty;

            this.DeviceList = new List<Int64>();
            this.LastUpdated = DateTime.Now;
        }
    }
}
