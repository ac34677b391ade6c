/*
 * Stores named schedule repeat rules and turns each one into dated timeline entries on the
 * schedule's repeat TimeLineManager. A RepeatSetting holds a period, a daily or weekly type, the
 * weekdays and template timelines that carry only a time of day. Adding a setting copies its
 * templates onto every date it covers, and updating removes the old lines by Id before adding new
 * ones. The same period and weekday rules drive the date queries and the duplicate checks. The
 * manager keeps no state except the Schedule, and it reads the settings collection and line
 * manager from it on each access.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace AuthoringTool
{
    #region Classes
    //=========================================================================
    // Classes
    //=========================================================================

    [Serializable]
    public class RepeatSettingCollection : AutoIncrementCollection<RepeatSetting>
    {
        /// <summary>
        /// IDを自動的に増やす
        /// </summary>
        [XmlIgnore]
        public override long NextId
        {
            // The setter ignores whatever it is given, so the next id is worked out again on every
            // read.
            set { }
            get
            {
                // Returns the lowest free id from 1 to Count. With ids {1,2,4} and Count 3 it
                // returns 3. With ids {1,2,3} every slot is taken, so it returns 4.
                for (long i = 1; i <= this.Count; ++i)
                {
                    if (!this.Contains(i))
                        return i;
                }
                return this.Count + 1;
            }
        }

        /// <summary>
        /// Each item is written as its own RepeatSetting element in the XML.
        /// </summary>
        [XmlElement("RepeatSetting")]
        public override System.Collections.ObjectModel.KeyedCollection<long, RepeatSetting> Collection { get; set; }
    }

    /// <summary>
    /// スケジュールの繰り返しの設定
    /// </summary>
    [Serializable]
    [XmlRoot]
    public class RepeatSetting : IIdentifiable, IDeepCopieable
    {
        //=========================================================================
        // Properties
        //=========================================================================
        [XmlAttribute("Id")]
        public long Id { get; set; }

        /// <summary>
        /// 繰り返し設定の名前
        /// </summary>
        [XmlElement]
        public string Name { get; set; }

        /// <summary>
        /// スケジュール設定の種類
        /// 日、週
        /// </summary>
        [XmlElement]
        public ScheduleType ScheduleType { get; set; }

        /// <summary>
        /// 曜日
        /// </summary>
        [XmlElement]
        public List<DayOfWeek> DayOfWeeks { get; set; }

        /// <summary>
        /// 開始日
        /// </summary>
        [XmlElement]
        public DateTime PeriodStart { get; set; }

        /// <summary>
        /// 終了日
        /// </summary>
        [XmlElement]
        public DateTime PeriodEnd { get; set; }

        /// <summary>
        /// タイムラインのリスト
        /// </summary>
        public TimeLineCollection TimeLines { get; set; }

        //=========================================================================
        // Methods
        //=========================================================================

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public RepeatSetting()
        {
            this.Name = string.Empty;
            this.ScheduleType = ScheduleType.None;
            this.DayOfWeeks = new List<DayOfWeek>();
            this.TimeLines = new TimeLineCollection();
        }

        /// <summary>
        /// 指定日がPeriod内かどうか
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public bool InRange(DateTime dt)
        {
            // Only the date parts are compared, and both ends of the period are inclusive. A time
            // of day on dt or on the period bounds has no effect.
            DateTime t = dt.Date;
            if (t.CompareTo(this.PeriodStart.Date) == -1
                || t.CompareTo(this.PeriodEnd.Date) == +1)
                return false;

            if (this.ScheduleType == ScheduleType.EveryDay)
                return true;

            if (this.ScheduleType == ScheduleType.EveryWeek)
                return this.DayOfWeeks.Contains(dt.DayOfWeek);

            // Any ScheduleType other than EveryDay or EveryWeek, including None, matches no date.
            return false;
        }

        public override bool Equals(object obj)
        {
            if (obj is RepeatSetting)
            {
                // Identity is the Name alone, compared case-sensitively, and Id is ignored.
                // AddSetting's check for unique names relies on this.
                if (string.Compare(this.Name, ((RepeatSetting)obj).Name) == 0)
                    return true;
            }
            return false;
        }
        public override int GetHashCode()
        {
            // Name must not be null here; the constructor sets it to an empty string.
            return this.Name.GetHashCode();
        }


    }//class RepeatSetting

    #endregion

    /// <summary>
    /// 繰り返し設定を管理するクラス
    /// </summary>
    public class RepeatSettingManager
    {
        private Schedule _schedule;

        private RepeatSettingCollection RepeatSettings { get { return this._schedule.RepeatSettings; } }

        private TimeLineManager RepeatLineManager { get { return this._schedule.GetRepeatTimeLineManager(); } }

        public bool IsFullCount
        {
            get
            {
                if (null == RepeatSettings)
                {
                    // A missing collection counts as full, so AddSetting refuses to add.
                    return true;
                }

                if (RepeatSettings.Count >= MaxNum)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        public int MaxNum
        {
            get
            {
                // The limit comes from the application settings, not from the schedule.
                return Properties.Settings.Default.RepeatSettingMaxNum;
            }
        }

        public RepeatSettingManager(Schedule schedule)
        {
            this._schedule = schedule;
        }

        #region Private Methods
        //=========================================================================
        // Private Methods
        //=========================================================================
        /// <summary>
        /// 画面を表示するのに必要な日数を計算する
        /// </summary>
        /// <returns></returns>
        private int GetDays(RepeatSetting setting)
        {
            // Inclusive count of calendar days. A period from the 1st to the 3rd gives 2 + 1 = 3.
            // If the end comes before the start, the result is zero or negative and the callers'
            // loops run no times.
            return (int)(setting.PeriodEnd.Date - setting.PeriodStart.Date).TotalDays + 1;
        }

        /// <summary>
        /// 繰り返し設定からタイムラインを生成する
        /// </summary>
        /// <returns></returns>
        private void AddRepeatLines(RepeatSetting setting)
        {
            int days = GetDays(setting);
            for (int i = 0; i < days; ++i)
            {
                DateTime targetDate = setting.PeriodStart.Date.AddDays(i);
                // Filters the period's days down to those that match the type, for example only
                // the chosen weekdays of a weekly setting.
                if (!setting.InRange(targetDate))
                    continue;

                foreach (TimeLine rtl in setting.TimeLines)
                {
                    // The template is also stamped with the setting Id, not just the new line.
                    rtl.RepeatSettingID = setting.Id;
                    // Each new line takes the target date plus the template's hour and minute,
                    // with seconds set to zero. A 09:30 template on the 5th gives 09:30:00 on the
                    // 5th.
                    TimeLine tl = new TimeLine(
                        new DateTime(targetDate.Year, targetDate.Month, targetDate.Day, rtl.StartTime.Hour, rtl.StartTime.Minute, 0),
                        rtl.PlayTime,
                        rtl.ProgramID);
                    tl.RepeatSettingID = setting.Id;
                    this.RepeatLineManager.AddTimeLine(tl);
                }
            }
        }

        private void RemoveRepeatLines(RepeatSetting setting)
        {
            this.RepeatLineManager.RemoveRepeatTimeLines(setting.Id);
        }

        private void UpdateRepeatLines(RepeatSetting setting)
        {
            // Lines are removed by setting Id, so the order matters. UpdateSetting gives the new
            // setting the old Id, which means this removal clears the old lines before the new
            // ones are added.
            RemoveRepeatLines(setting);
            AddRepeatLines(setting);
        }

        #endregion

        #region Public Methods

        public IEnumerable<RepeatSetting> CloneSettings()
        {
            IEnumerable<RepeatSetting> ret;
            using (var ms = new MemoryStream())
            {
                // Serializing and then deserializing the whole collection gives a deep copy, so
                // callers can edit the copies without touching the schedule's settings.
                var formatter = new BinaryFormatter();

                formatter.Serialize(ms, this.RepeatSettings);
                ms.Seek(0, SeekOrigin.Begin);

                ret = (IEnumerable<RepeatSetting>)formatter.Deserialize(ms);
            }
            return ret;
        }

        public IEnumerable<RepeatSetting> GetAllSettings()
        {

            // Returns a new list, so the caller may change the list without affecting the
            // collection.
            return this.RepeatSettings.Collection.ToList();
        }


        public bool AddSetting(RepeatSetting newSetting)
        {
            //最大数に達していたら追加しない.
            if (IsFullCount)
            {
                return false;
            }

            // Names must be unique, compared case-sensitively.
            if (GetRepeatSetting(newSetting.Name) != null) { return false; }

            // Any Id set by the caller is cleared before the collection receives the setting.
            newSetting.Id = 0;

            RepeatSettings.Add(newSetting);

            // The lines are generated after the setting is added, and they use its Id.
            this.AddRepeatLines(newSetting);

            return true;
        }

        public bool UpdateSetting(RepeatSetting newSetting, string oldSettingName)
        {
            RepeatSetting s = GetRepeatSetting(oldSettingName);
            if (s != null)
            {
                // The new setting goes into the old one's position and takes its Id. That keeps
                // the list order, and it lets UpdateRepeatLines find the old lines by that Id.
                int index = RepeatSettings.IndexOf(s);
                RepeatSettings.Remove(s);
                newSetting.Id = s.Id;
                RepeatSettings.Insert(index, newSetting);

                this.UpdateRepeatLines(newSetting);
            }

            // Returns true whether or not oldSettingName was found.
            return true;
        }

        public bool RemoveSetting(string name)
        {
            // Holding the lock keeps the lookup, the removal and the line cleanup together for
            // other code that locks the same collection.
            lock (RepeatSettings)
            {
                RepeatSetting s = GetRepeatSetting(name);
                if (null == s)
                {
                    return false;
                }

                RepeatSettings.Remove(s);
                RemoveRepeatLines(s);
            }
            return true;
        }

        public RepeatSetting GetRepeatSetting(long id)
        {
            // Checking Contains first avoids the KeyNotFoundException that a keyed collection's
            // indexer throws for a missing key.
            if (!RepeatSettings.Contains(id))
            {
                return null;
            }
            return RepeatSettings[id];
        }

        public RepeatSetting GetRepeatSetting(string name)
        {
            return RepeatSettings.Collection.FirstOrDefault(rs => string.Compare(rs.Name, name) == 0);
        }

        public RepeatSetting GetRepeatSettingEx(string name, string exName)
        {

            // Finds a setting named name unless that name equals exName. When name and exName are
            // the same, the result is null.
            return RepeatSettings.Collection.FirstOrDefault(rs => string.Compare(rs.Name, name) == 0
                && string.Compare(rs.Name, exName) != 0);
        }

        public RepeatSetting GetSettingFromDate(DateTime dt)
        {
            var settings = GetSettingsFromDate(dt);
            // Returns the first match in collection order, or null when no setting covers dt.
            if (settings.Count > 0)
                return settings[0];

            return null;
        }

        public List<RepeatSetting> GetSettingsFromDate(DateTime dt)
        {
            List<RepeatSetting> ret = new List<RepeatSetting>();

            // InRange has already applied both the period and the type, so every setting it passes
            // is added to the result.
            foreach (var s in this.RepeatSettings.Collection.Where(rs => rs.InRange(dt)))
            {
                if (s.ScheduleType == ScheduleType.EveryDay)
                {
                    ret.Add(s);
                    continue;
                }

                if (s.ScheduleType == ScheduleType.EveryWeek && s.DayOfWeeks.Contains(dt.DayOfWeek))
                {
                    ret.Add(s);
                }
            }

            return ret;
        }

        #region Duplicate Setting
        /// <summary>
        /// 重複した繰り返し設定を返す
        /// </summary>
        /// <param name="newSetting"></param>
        /// <param name="ex"></param>
        /// <returns></returns>
        public List<RepeatSetting> GetDuplicateSettngs(RepeatSetting newSetting, bool ex)
        {
            List<RepeatSetting> ret = new List<RepeatSetting>();

            // When ex is false, every setting is compared. When ex is true, the setting with
            // newSetting's Id and any setting whose period does not overlap are skipped first.
            var datatargets = from rs in this.RepeatSettings.Collection
                              where ((!ex) || (rs.Id != newSetting.Id && PeriodInRange(newSetting, rs)))
                              select rs;

            if (datatargets != null && datatargets.Any())
            {
                var paramTargets = GetRepeatSettingTargetDays(newSetting);

                foreach (var t in datatargets)
                {
                    List<DateTime> tmp1 = GetRepeatSettingTargetDays(t);

                    List<DateTime> days1 = null;
                    List<DateTime> tmp2 = null;
                    // The shorter date list is walked and searched for in the longer one. A
                    // setting is added at most once, because the loop breaks at its first shared
                    // date.
                    if (paramTargets.Count > tmp1.Count)
                    {
                        days1 = paramTargets;
                        tmp2 = tmp1;
                    }
                    else
                    {
                        days1 = tmp1;
                        tmp2 = paramTargets;
                    }

                    foreach (var d in tmp2)
                    {
                        // The dates keep the time of day of PeriodStart, so two dates match only
                        // when those times agree as well.
                        if (days1.Contains(d))
                        {
                            ret.Add(t);
                            break;
                        }
                    }
                }
            }


            return ret;
        }

        /// <summary>
        /// 重複したタイムラインを求める
        /// </summary>
        /// <param name="target"></param>
        /// <param name="ex"></param>
        /// <returns></returns>
        public TimeLine[] GetDuplicateTimelines(RepeatSetting target, bool ex)
        {
            var ret = new List<TimeLine>();

            int days = GetDays(target);
            for (int i = 0; i < days; ++i)
            {
                //登録設定の日付にTimeLineの日付を合わせる
                DateTime targetDate = target.PeriodStart.Date.AddDays(i);
                if (!target.InRange(targetDate))
                    continue;

                var tmp = new List<TimeLine>();
                foreach (TimeLine tl in target.TimeLines)
                {
                    DateTime startTime = new DateTime(targetDate.Year, targetDate.Month, targetDate.Day, tl.StartTime.Hour, tl.StartTime.Minute, 0);
                    tmp.Add(new TimeLine(startTime, tl.PlayTime, tl.ProgramID));
                }

                //各日付のSerialを取得する
                foreach (var ill in this.RepeatLineManager.GetTimeLines(targetDate))
                {
                    // When ex is true, lines that belong to the setting being checked are skipped.
                    // Its own current lines are then not reported against it.
                    if (ex && ill.RepeatSettingID == target.Id)
                    {
                        //updateの場合はidが同じものなら比較しない
                        continue;
                    }
                    if (ret.Contains(ill))
                        continue;

                    foreach (var t in tmp)
                    {
                        // A line may be added once for each template it compares as nonzero
                        // against. The grouping below removes those repeats.
                        if (ill.Compare(t) != 0)
                        {
                            ret.Add(ill);
                        }
                    }
                }
            }

            // The result keeps only the first collected line for each RepeatSettingID.
            var grouped = from r in ret.ToList()
                          group r by r.RepeatSettingID into gr
                          select gr;


            ret.Clear();
            foreach (var g in grouped)
            {
                ret.Add(g.First());
            }

            return ret.ToArray();
        }

        /// <summary>
        /// 繰り返し設定から日付リストを作成
        /// </summary>
        /// <param name="setting"></param>
        /// <returns></returns>
        public static List<DateTime> GetRepeatSettingTargetDays(RepeatSetting setting)
        {
            List<DateTime> ret = new List<DateTime>();

            var target = setting.PeriodStart;
            var end = setting.PeriodEnd;
            // The do-while always looks at PeriodStart, even when the end date comes before it.
            do
            {
                //dayかweekで拾い上げる.
                if (setting.ScheduleType == ScheduleType.EveryDay)
                {
                    ret.Add(target);
                }
                else
                {
                    var dayOfWeek = target.DayOfWeek;
                    if (setting.DayOfWeeks.Contains(dayOfWeek))
                    {
                        ret.Add(target);
                    }
                }

                target = target.AddDays(1);

            }
            while (!(target.Date > end.Date));

            return ret;
        }

        /// <summary>
        /// 繰り返し曜日が重複した曜日のリストを作成
        /// </summary>
        /// <param name="setting1"></param>
        /// <param name="setting2"></param>
        /// <returns></returns>
        private List<DayOfWeek> GetDuplicateDayofWeeks(RepeatSetting setting1, RepeatSetting setting2)
        {
            List<DayOfWeek> ret = new List<DayOfWeek>();

            // Gives an empty list unless both settings are weekly. The order of the result follows
            // setting2's DayOfWeeks.
            if (setting1.ScheduleType == ScheduleType.EveryWeek && setting2.ScheduleType == ScheduleType.EveryWeek)
            {
                foreach (var day in setting2.DayOfWeeks)
                {
                    if (setting1.DayOfWeeks.Contains(day))
                    {
                        ret.Add(day);
                    }
                }
            }

            return ret;
        }

        private bool PeriodInRange(RepeatSetting setting1, RepeatSetting setting2)
        {
            //比較する.

            if (setting1.PeriodStart >= setting2.PeriodStart && setting1.PeriodStart <= setting2.PeriodEnd) { return true; }
            // Both ends of the range are inclusive, and full DateTimes are compared. Setting1 from
            // the 5th to the 10th and setting2 from the 8th to the 20th overlap here, because the
            // 10th falls within setting2.
            if (setting1.PeriodEnd >= setting2.PeriodStart && setting1.PeriodEnd <= setting2.PeriodEnd) { return true; }
            // This case covers setting1 enclosing setting2 completely, where neither end of
            // setting1 lies inside setting2.
            if (setting1.PeriodStart < setting2.PeriodStart && setting1.PeriodEnd > setting2.PeriodEnd) { return true; }

            return false;
        }

        #endregion

        #endregion

    }
}
