using System;
using System.Collections.Generic;
using System.Xml.Serialization;

// ReSharper disable InconsistentNaming

namespace AuthoringTool.Files
{
    /// <summary>
    /// 割り込み設定を保存する xml エレメント
    /// </summary>
    [XmlRoot( "Interrupt" )]
    public class InterruptLogXml
    {
        /// <summary>
        /// 割り込み情報リスト
        /// </summary>
        [XmlElement( "Setting" )]
        public List<InterruptSettingTag> InterruptList { get; set; } = new List<InterruptSettingTag>();
    }

    /// <summary>
    /// 割り込み設定情報
    /// </summary>
    public class InterruptSettingTag
    {
        /// <summary>
        /// 実際にはフォーマット文字列として扱う
        /// </summary>
        [XmlIgnore]
        public DateTime Set { get; set; }
        /// <summary>
        /// 割り込み設定日時
        /// </summary>
        [XmlAttribute]
        public string SetDate
        {
            // The "s" sortable pattern writes local time with no offset, e.g. 2020-01-02T03:04:05,
            // so the time zone is not kept.
            get { return Set.ToString( "s" ); }
            // Throws FormatException on text DateTime.Parse cannot read, which fails the whole
            // deserialization.
            set { Set = DateTime.Parse( value ); }
        }
        /// <summary>
        /// 実際にはフォーマット文字列として扱う
        /// </summary>
        [XmlIgnore]
        public DateTime Start { get; set; }
        /// <summary>
        /// 割り込み開始時刻
        /// </summary>
        [XmlAttribute]
        public string StartTime
        {
            get { return Start.ToString( "s" ); }
            set { Start = DateTime.Parse( value ); }
        }
        /// <summary>
        /// 実際にはフォーマット文字列として扱う
        /// </summary>
        [XmlIgnore]
        public DateTime End { get; set; }
        /// <summary>
        /// 割り込み終了日時
        /// </summary>
        [XmlAttribute]
        public string EndTime
        {
            get { return End.ToString( "s" ); }
            set { End = DateTime.Parse( value ); }
        }
        /// <summary>
        /// 割り込み設定実行ユーザ名
        /// </summary>
        [XmlAttribute("UserName")]
        public string UserName { get; set; }
        /// <summary>
        /// 割り込み設定実行ユーザグループ名
        /// </summary>
        [XmlAttribute("GroupName")]
        public string GroupName { get; set; }
        /// <summary>
        /// 割り込みの種類
        /// </summary>
        /// <remarks>1=指定プログラム、1以外=指定入力、指定プログラムは-2=blackのみサポート</remarks>
        [XmlAttribute]
        public int SetType { get; set; }
        /// <summary>
        /// 割り込みプログラム名
        ///  指定プログラムによる割り込みで使用
        ///  ※指定入力でblackを指定した場合、GUIではプログラム名が指定されていない
        /// </summary>
        [XmlAttribute]
        public string ProgramName { get; set; }
        /// <summary>
        /// 割り込み実行機材リスト
        /// </summary>
        [XmlArray]
        [XmlArrayItem( "Device" )]
        public List<DeviceTag> DeviceList { get; set; } = new List<DeviceTag>();
    }

    /// <summary>
    /// 割り込み設定実行機材情報
    /// </summary>
    public class DeviceTag
    {
        /// <summary>
        /// Mac アドレス
        /// </summary>
        [XmlAttribute("MacAddress")]
        public string MacAddress { get; set; }
        /// <summary>
        /// IP アドレス
        /// </summary>
        [XmlAttribute("IpAddress")]
        public string IpAddress { get; set; }
        /// <summary>
        /// horizon 機材名
        /// </summary>
        [XmlAttribute("Name")]
        public string Name { get; set; }
    }
}
