using System.Collections.Generic;
using System.Xml.Serialization;

// ReSharper disable InconsistentNaming

namespace AuthoringTool.Data
{
    /// <summary>
    /// スケジュール情報の xml 格納用
    /// </summary>
    [XmlRoot( "ProjectInfo" )]
    public class SchedulesXml
    {
        /// <summary>
        /// スケジュール ID
        /// </summary>
        [XmlAttribute]
        public long NextScheduleId { get; set; } = 1;
        /// <summary>
        /// スケジュールリスト
        /// </summary>
        [XmlArray]
        [XmlArrayItem( "Schedule" )]
        public List<ScheduleTag> ScheduleList { get; set; } = new List<ScheduleTag>();
    }

    /// <summary>
    /// スケジュール
    /// </summary>
    public class ScheduleTag
    {
        /// <summary>
        /// スケジュール ID
        /// </summary>
        [XmlAttribute]
        public long Id { get; set; }
        /// <summary>
        /// スケジュール名
        /// </summary>
        [XmlAttribute]
        public string Name { get; set; }
        /// <summary>
        /// 更新日時
        /// </summary>
        [XmlAttribute]
        public System.DateTime LastUpdated { get; set; }
        /// <summary>
        /// マルチディスプレイ用
        /// </summary>
        [XmlAttribute]
        public bool ForMultiDisplay { get; set; }
        /// <summary>
        /// デフォルト再生するプログラムID
        /// ※ForMultiDisplay = true の場合は無効
        /// ※未設定の場合 未設定=-1 で出力される
        /// </summary>
        [XmlAttribute]
        public string DefaultProgramID { get; set; }
        /// <summary>
        /// デフォルト再生するプログラムIDを保存するかどうか
        /// </summary>
        [XmlIgnore]
        public bool DefaultProgramIDSpecified => DefaultProgramID?.Length > 0;
        /// <summary>
        /// ForMultiDisplay を保存するかどうか
        /// </summary>
        [XmlIgnore]
        public bool ForMultiDisplaySpecified => ForMultiDisplay;
        /// <summary>
        /// MultiInfo を保存するかどうか
        /// </summary>
        [XmlIgnore]
        public bool MultiInfoSpecified => MultiInfo != null;
        /// <summary>
        /// マルチディスプレイ情報
        /// </summary>
        [XmlElement]
        public MultiDisplayInfoTag MultiInfo { get; set; } = new MultiDisplayInfoTag();
        /// <summary>
        /// タイムラインリスト
        /// </summary>
        [XmlArray( "TimeLines" )]
        [XmlArrayItem( "TimeLine" )]
        public List<TimeLineTag> TimeLineList { get; set; } = new List<TimeLineTag>();
        /// <summary>
        /// リピートタイムラインリスト
        /// </summary>
        /// <remarks>
        /// xmlの構造は TimeLineList と同じで予約情報としてのリピートは保存しない
        /// RepeatSettingId に RepeatSettingList の ID が使われている物が入り、
        /// StartTime = 00:00:00  PlayTime = 再生時間 の定型が保存される 予定
        /// </remarks>
        [XmlArray( "RepeatTimeLines" )]
        [XmlArrayItem( "TimeLine" )]
        public List<TimeLineTag> RepeatTimeLineList { get; set; } = new List<TimeLineTag>();
        /// <summary>
        /// リピート設定リスト
        /// </summary>
        [XmlArray( "RepeatSettings" )]
        [XmlArrayItem( "Repeat" )]
        public List<RepeatSettingTag> RepeatSettingList { get; set; } = new List<RepeatSettingTag>();
    }

    /// <summary>
    /// リピート設定
    /// </summary>
    public class RepeatSettingTag
    {
        /// <summary>
        /// リピート ID
        /// </summary>
        [XmlAttribute]
        public long Id { get; set; }
        /// <summary>
        /// リピート名
        /// </summary>
        [XmlAttribute]
        public string Name { get; set; }
        /// <summary>
        /// スケジュールタイプ
        /// </summary>
        [XmlAttribute]
        public int ScheduleType { get; set; }
        /// <summary>
        /// 曜日指定
        /// </summary>
        [XmlAttribute]
        public int DaysOfWeek { get; set; }
        /// <summary>
        /// 期間開始日時
        /// </summary>
        [XmlAttribute]
        public System.DateTime PeriodStart { get; set; }
        /// <summary>
        /// 期間終了日時
        /// </summary>
        [XmlAttribute]
        public System.DateTime PeriodEnd { get; set; }
        /// <summary>
        /// タイムラインリスト
        /// </summary>
        [XmlElement( "TimeLines" )]
        public List<TimeLineTag> TimeLineList { get; set; } = new List<TimeLineTag>();
    }

    /// <summary>
    /// タイムライン
    /// </summary>
    public class TimeLineTag
    {
        /// <summary>
        /// タイムライン ID
        /// </summary>
        [XmlAttribute]
        public long Id { get; set; }
        /// <summary>
        /// プログラム ID
        /// </summary>
        [XmlAttribute]
        public long ProgramId { get; set; }
        /// <summary>
        /// 再生時間
        /// </summary>
        /// <remarks>
        /// note: マルチには影響しない(全体の再生時間)
        /// </remarks>
        [XmlAttribute]
        public int PlayTime { get; set; }
        /// <summary>
        /// リピート設定ID
        /// </summary>
        /// <remarks>
        /// 予約情報はRepeatSettingList[RepeatSettingId].TimeLineList
        /// 定型情報は RepeatTimeLineList
        /// </remarks>
        [XmlAttribute]
        public long RepeatSettingId { get; set; }
        /// <summary>
        /// 開始時刻
        /// </summary>
        [XmlAttribute]
        public System.DateTime StartTime { get; set; }
    }
}
