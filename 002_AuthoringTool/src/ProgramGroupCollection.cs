/*
 * XML-serializable store of program groups keyed by Id, with the next Id to assign written as an
 * attribute. Each ProgramGroup keeps member group Ids as a list serialized through GroupListString
 * as comma-separated text. Two ProgramGroup objects count as equal when their names match,
 * whatever their Ids.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Garlatix;

namespace AuthoringTool
{
    /// <summary>
    /// 番組グループを表すクラス
    /// </summary>
    [Serializable]
    [System.Xml.Serialization.XmlRoot]
    public class ProgramGroupCollection : AutoIncrementCollection<ProgramGroup>
    {
        /// <summary>
        /// 次のレコードへ割り振るID
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public override long NextId { get; set; }

        /// <summary>
        /// データ集合へのインデックスアクセスを提供します。
        /// </summary>
        [System.Xml.Serialization.XmlElement("ProgramuGroups")]
        public override KeyedCollection<Int64, ProgramGroup> Collection { get; set; }
    }


    /// <summary>
    /// 番組グループ情報を格納するクラス
    /// </summary>
    [Serializable]
    [System.Xml.Serialization.XmlRoot("ProgramGroup")]
    public class ProgramGroup : IIdentifiable, IDeepCopieable
    {
        #region プロパティ
        /// <summary>
        /// グループIDを表すプロパティ
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("Id")]
        public Int64 Id { get; set; }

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
        #endregion

        #region フィールド

        /// <summary>
        /// 登録されているグループID (番組グループID / 装置グループ)
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public List<Int64> GroupList { get; set; }

        /// <summary>
        /// The getter joins the Ids, e.g. [1, 2] gives "1,2". The setter appends parsed Ids without
        /// clearing GroupList first, so assigning "1,2" and then "3" leaves [1, 2, 3]; a
        /// non-numeric piece throws FormatException.
        /// </summary>
        [System.Xml.Serialization.XmlElement("GroupList")]
        public string GroupListString
        {
            get
            {
                return string.Join(",", GroupList.Select(g => string.Format("{0}", g)));
            }
            set
            {
                if (!String.IsNullOrEmpty(value))
                {
                    this.GroupList.AddRange(value.Split(',').Select(c => Int64.Parse(c)));
                }
            }
        }

        #endregion

        public ProgramGroup(string name)
            : this()
        {
            this.Name = name;
        }

        /// <summary>
        /// GroupList is created here so the setter above has a list to append to; Id starts at -1
        /// and Name at empty.
        /// </summary>
        public ProgramGroup()
        {
            this.Id = -1;
            this.Name = String.Empty;

            this.GroupList = new List<Int64>();
            LastUpdated = DateTime.Now;
        }

        /// <summary>
        /// オブジェクトと現在のオブジェクトが等しいかどうかを判断します
        /// </summary>
        /// <param name="obj"> オブジェクト</param>
        /// <returns>指定したオブジェクトと現在のオブジェクトが等しい場合はtrue、それ以外の場合はfalse</returns>
        public override bool Equals(object obj)
        {
            // Equality is by name alone via case-sensitive, culture-sensitive comparison; Ids and
            // GroupList are ignored, so two groups with different Ids but the same name are equal.
            if ((obj is ProgramGroup) && (string.Compare(this.Name, ((ProgramGroup)obj).Name) == 0))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 現在のオブジェクトのハッシュ コードを返します
        /// </summary>
        /// <returns>現在のオブジェクトのハッシュ コード</returns>
        public override int GetHashCode()
        {
            // Hashing by Name keeps equal groups in the same hash bucket; a null Name throws
            // NullReferenceException here.
            return Name.GetHashCode();
        }
    }

}
