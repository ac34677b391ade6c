/*
 * Represents one scheduled block: a start time and a length in minutes that link a program and a
 * repeat setting by id. It is stored as XML with Id as an attribute. EndTime is not stored; it is
 * derived from StartTime and PlayTime, and setting it rewrites PlayTime. Two timelines are equal
 * when their Ids match. PeriodCompare sorts the relation of two periods into no overlap, cover,
 * front or back overlap, or inclusion.
 */
using System;
using System.Xml.Serialization;

namespace AuthoringTool
{
    /// <summary>
    /// タイムラインのデータを格納する
    /// </summary>
    [Serializable]
    [XmlRoot("TimeLine")]
    public class TimeLine : IIdentifiable, IDeepCopieable
    {
        #region プロパティ

        /// <summary>
        /// 一意に決められたID
        /// </summary>
        [XmlAttribute("Id")]
        public long Id { set; get; }

        /// <summary>
        /// 有効期間の開始時刻
        /// </summary>
        [XmlElement("StartTime")]
        public DateTime StartTime { get; set; }

        /// <summary>
        /// 再生時間(分)
        /// </summary>
        [XmlElement("PlayTime")]
        public int PlayTime { get; set; }

        /// <summary>
        /// プログラムのID
        /// </summary>
        [XmlElement("ProgramID")]
        public long ProgramID { get; set; }

        /// <summary>
        /// リピート設定のID
        /// </summary>
        [XmlElement("RepeatSettingID")]
        public long RepeatSettingID { get; set; }

        /// <summary>
        /// 有効期限の終了時刻
        /// </summary>
        [XmlIgnore]
        public DateTime EndTime
        {
            set
            {
                // Set StartTime before EndTime, since the length is measured from the current
                // start. Partial minutes are dropped: start 10:00 and end 11:30:45 give PlayTime
                // 90, and EndTime then reads 11:30.
                PlayTime = (int)(value - StartTime).TotalMinutes;
            }
            get
            {
                return StartTime.AddMinutes(PlayTime);
            }
        }

        /// <summary>
        /// 元の開始時刻(移動する前の開始時刻)
        /// </summary>
        [XmlIgnore]
        public DateTime? OriginalStartTime { get; set; }


        #endregion プロパティ

        /// <summary>
        /// タイムラインの作成
        /// </summary>
        public TimeLine(DateTime startTime, int playTime, long programId) : this()
        {
            // this() first sets the -1 defaults; RepeatSettingID is then replaced by
            // Define.RepeatSettingUnsetID.
            StartTime = startTime;
            PlayTime = playTime;
            ProgramID = programId;
            RepeatSettingID = Define.RepeatSettingUnsetID;
        }

        /// <summary>
        /// デフォルトコンストラクタ
        /// </summary>
        public TimeLine()
        {
            // XmlSerializer also starts from these values, so an element missing from the XML
            // leaves its property at -1.
            Id = -1;
            ProgramID = -1;
            RepeatSettingID = -1;
        }

        /// <summary>
        /// 引数のタイムラインと同一か判定する
        /// </summary>
        public override bool Equals(object obj)
        {
            // Equality depends only on the exact runtime type and Id, not on the times. Two new
            // timelines that both still have Id -1 are therefore equal.
            if (obj == null || GetType() != obj.GetType()) { return false; }
            if (this.Id == ((TimeLine)obj).Id) { return true; }
            return false;
        }

        public override int GetHashCode()
        {
            return StartTime.GetHashCode() + this.EndTime.GetHashCode();
        }

        /// <summary>
        /// 対象のタイムラインとの期間を比較する
        /// </summary>
        /// <param name="targetTimeline"></param>
        /// <returns></returns>
        public TimeLineCompareResult Compare(TimeLine targetTimeline)
        {
            return PeriodCompare(this, targetTimeline);
        }

        /// <summary>
        /// 期間の比較
        /// </summary>
        /// <param name="self"></param>
        /// <param name="target"></param>
        /// <returns></returns>
        public static TimeLineCompareResult PeriodCompare(TimeLine self, TimeLine target)
        {
            // Checks run in order and the first match wins. Periods that only touch count as no
            // overlap, for example 10:00–11:00 against 11:00–12:00, and equal periods are Cover.
            // Against a target of 11:00–13:00, a self of 10:00–12:00 is CoverFront, 12:00–14:00 is
            // CoverBehind, and 11:30–12:30 is Include.
            DateTime myStart = self.StartTime;
            DateTime myEnd = self.EndTime;
            DateTime targetStart = target.StartTime;
            DateTime targetEnd = target.EndTime;

            // 自身のタイムラインの全部が、移動対象のタイムラインの期間に重なっていない場合は True
            if (myStart.CompareTo(targetEnd) >= 0 ||
                myEnd.CompareTo(targetStart) <= 0)
            {
                return TimeLineCompareResult.None;
            }
            // 自身のタイムラインが、移動対象のタイムラインを完全に覆う場合は True
            else if (myStart.CompareTo(targetStart) <= 0 &&
                     myEnd.CompareTo(targetEnd) >= 0)
            {
                return TimeLineCompareResult.Cover;
            }
            // 自身のタイムラインの前側が、移動対象のタイムラインに重なる場合は True
            else if (myStart.CompareTo(targetStart) <= 0 &&
                     myEnd.CompareTo(targetStart) > 0 &&
                     myEnd.CompareTo(targetEnd) <= 0)
            {
                return TimeLineCompareResult.CoverFront;
            }
            // 自身のタイムラインの後側が、移動対象のタイムラインに重なる場合は True
            else if (myStart.CompareTo(targetStart) > 0 &&
                     myStart.CompareTo(targetEnd) < 0 &&
                     myEnd.CompareTo(targetEnd) >= 0)
            {
                return TimeLineCompareResult.CoverBehind;
            }
            // 自身のタイムラインが、移動対象のタイムラインの内部に収まっている場合は True
            else if (myStart.CompareTo(targetStart) > 0 &&
                     myEnd.CompareTo(targetEnd) < 0)
            {
                return TimeLineCompareResult.Include;
            }

            return TimeLineCompareResult.None;
        }

        private TimeLineCompareResult CheckTime(TimeSpan myStartTs, TimeSpan myEndTs, TimeSpan targetStartTs, TimeSpan targetEndTs)
        {
            // 自身のタイムラインの全部が、移動対象のタイムラインの期間に重なっていない場合は True
            if (myEndTs <= targetStartTs || myStartTs >= targetEndTs)
            {
                return TimeLineCompareResult.None;
            }
            // 自身のタイムラインが、移動対象のタイムラインを完全に覆う場合は True
            else if (myStartTs <= targetStartTs && myEndTs >= targetEndTs)
            {
                return TimeLineCompareResult.Cover;
            }
            // 自身のタイムラインが、移動対象のタイムラインの内部に収まっている場合は True
            else if (myStartTs >= targetStartTs && myEndTs <= targetEndTs)
            {
                return TimeLineCompareResult.Include;
            }
            // 自身のタイムラインの前側が、移動対象のタイムラインに重なる場合は True
            else if (myStartTs < targetStartTs && myEndTs > targetStartTs && myEndTs <= targetEndTs)
            {
                return TimeLineCompareResult.CoverFront;
            }
            // 自身のタイムラインの後側が、移動対象のタイムラインに重なる場合は True
            else if (myStartTs > targetStartTs && myStartTs < targetEndTs && myEndTs >= targetEndTs)
            {
                return TimeLineCompareResult.CoverBehind;
            }
            else { return TimeLineCompareResult.None; }
        }

        /// <summary>
        /// 0時をまたぐタイムラインの場合、その0時~開始時刻までの時間を、24時からの加算し、開始時刻を分算出も行います。
        /// </summary>
        /// <returns></returns>
        public int GetStartTime_TotalMinute()
        {
            // Gives the start as minutes since midnight, for example 23:30 gives 1410. When
            // EndTime falls on a later calendar date, Define.DateHourMax × 60 minutes are added.
            int startTime = StartTime.Hour * 60 + StartTime.Minute;

            if (StartTime.Date.CompareTo(EndTime.Date) < 0)
            {
                // 0時を跨ぐ場合
                startTime += Define.DateHourMax * 60;
            }
            return startTime;
        }
    }
}
