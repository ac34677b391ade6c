/*
 * Wraps a Schedule for the authoring UI and keeps a cached week of timeline view models: one list
 * of ordinary timelines and one of repeat timelines, both rebuilt from the schedule's managers for
 * the days starting at BaseDate. Edit methods pass each change to the matching manager and, when
 * it reports success, rebuild or trim the cached list and raise a property change named by one of
 * the static strings. Each cached model's PropertyChanged is subscribed, so selection changes
 * surface as TimelineSelection. Per-day queries filter the cache and so only see dates inside the
 * current week, while the _FromDate methods ask the managers directly.
 */
using Garlatix;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AuthoringTool
{
    /// <summary>
    /// スケジュールモデル （スケジュール情報）
    /// </summary>
    public class ScheduleModel : ViewModel
    {
        // プロパティ更新用の文字列
        public static string TimeLinesProperty = "Timelines";
        public static string TimeLineSelectionProperty = "TimelineSelection";
        public static string RepeatTimeLineProperty = "RepeatTimeline";
        public static string RepeatSettingProperty = "RepeatSetting";

        // プロパティ
        public Schedule Schedule { get; private set; }
        public long Id { get { return Schedule.Id; } }
        public string Name
        {
            get { return Schedule.Name; }
            set
            {
                Schedule.Name = value;
                OnPropertyChanged("Name");
            }
        }
        public long DefaultProgramID
        {
            get { return Schedule.DefaultProgramID; }
            // Unlike Name, setting this raises no property change notification.
            set { Schedule.DefaultProgramID = value; }
        }
        public DateTime BaseDate
        {
            get { return _baseDate; }
            set
            {
                // Assigning BaseDate rebuilds both cached lists, so each assignment repopulates
                // them from the managers and raises TimeLinesReloaded twice, once per list.
                _baseDate = value;

                RepeatTimeLines();
                ReloadRepeatLines();
            }
        }

        // 変数
        private List<TimeLineModel> _weeklyTimelines; // 週間の時間割（1週間分）
        private List<TimeLineModel> _weeklyRepeatLines; // 週間の繰り返し表示用時間割（1週間分）
        private DateTime _baseDate; // baseDate = 1週間の開始日（1週間のスケジュールの表示開始日）
        /// <summary>
        /// Raised with a null sender and null args after either list is rebuilt; RemoveTimeline
        /// trims the cache without raising it.
        /// </summary>
        public EventHandler<EventArgs> TimeLinesReloaded;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ScheduleModel(Schedule schedule, DateTime baseDate)
        {
            // Both lists must exist before BaseDate is set below, because each rebuild first walks
            // the old list to unsubscribe; Schedule must also be assigned first, since the rebuild
            // reads its managers.
            _weeklyTimelines = new List<TimeLineModel>();
            _weeklyRepeatLines = new List<TimeLineModel>();

            Schedule = schedule;
            BaseDate = baseDate;
        }

        /// <summary>
        /// スケジュールから指定の期間（1週間など）分の時間割一覧を取得する
        /// </summary>
        private void RepeatTimeLines()
        {
            // 既存データに対する参照を外す
            foreach (TimeLineModel tlModel in _weeklyTimelines)
            {
                // Old models are unsubscribed so that discarded ones no longer forward their
                // selection changes to this model.
                tlModel.PropertyChanged -= TimeLineModel_PropertyChanged;
            }
            // 1週間分のTimelineリストを作る
            List<TimeLineModel> timeLines = new List<TimeLineModel>();
            // Day i covers _baseDate plus i days, so the loop spans _baseDate up to Define.WeekNum
            // minus one days later.
            for (int i = 0; i < Define.WeekNum; i++)
            {
                // 日付を取得
                DateTime date = _baseDate.AddDays(i);
                // 週間表示データの初期化
                foreach (TimeLine timeLine in Schedule.GetTimeLineManager().GetTimeLines(date))
                {
                    TimeLineModel tlModel = new TimeLineModel(timeLine);
                    // Contains uses TimeLineModel.Equals (Id and RepeatSettingID), so a timeline
                    // the manager returns for two dates, such as one crossing midnight, is kept
                    // once and the first model created for it wins.
                    if(!timeLines.Contains(tlModel))
                    {
                        tlModel.PropertyChanged += TimeLineModel_PropertyChanged;
                        timeLines.Add(tlModel);
                    }
                }
            }
            // The new list replaces the field, so TimeLineModel references callers took earlier
            // are no longer in the cache and no longer subscribed.
            _weeklyTimelines = timeLines;

            if (TimeLinesReloaded != null)
                TimeLinesReloaded(null, null);
        }

        /// <summary>
        /// スケジュールから指定の期間（1週間など）分の繰り返し時間割一覧を取得する
        /// </summary>
        private void ReloadRepeatLines()
        {
            // 既存データに対する参照を外す
            foreach (TimeLineModel tlModel in _weeklyRepeatLines)
            {
                tlModel.PropertyChanged -= TimeLineModel_PropertyChanged;
            }
            // 1週間分のTimelineリストを作る
            List<TimeLineModel> timeLines = new List<TimeLineModel>();
            // Same construction as RepeatTimeLines, but reading the repeat timeline manager into
            // the repeat cache.
            for (int i = 0; i < Define.WeekNum; i++)
            {
                // 日付を取得
                DateTime date = _baseDate.AddDays(i);
                // 週間表示データの初期化
                foreach (TimeLine timeLine in Schedule.GetRepeatTimeLineManager().GetTimeLines(date))
                {
                    TimeLineModel tlModel = new TimeLineModel(timeLine);
                    if (!timeLines.Contains(tlModel))
                    {
                        tlModel.PropertyChanged += TimeLineModel_PropertyChanged;
                        timeLines.Add(tlModel);
                    }
                }
            }
            _weeklyRepeatLines = timeLines;

            if (TimeLinesReloaded != null)
                TimeLinesReloaded(null, null);
        }

        /// <summary>
        /// 引数の日付を含む週の時間割リスト、繰り返し時間割リストを取得する
        /// </summary>
        public void GetLines_FromWeeklyData(ref TimeLineModel[] timeLines, ref TimeLineModel[] repeatLines, DateTime date)
        {
            // Both results come from the cached week, so a date outside BaseDate's week yields two
            // empty arrays.
            timeLines = GetTimeLines(date);
            repeatLines = GetRepeatLines(date);
        }

        /// <summary>
        /// 指定の日の時間割を取得
        /// </summary>
        public TimeLineModel[] GetTimeLines(DateTime date)
        {
            string _zeroShortTimeString = "0:00";

            return _weeklyTimelines.Where((tl) =>
            {
                // A timeline belongs to the day it starts on, and also to the day it ends on when
                // it crosses midnight.
                if (tl.StartTime.Date.CompareTo(date.Date) == 0)
                {
                    return true;
                }
                else
                {
                    // Example: 22:00 Monday to 0:00 Tuesday matches Monday only, because its end
                    // time text equals "0:00"; 22:00 Monday to 1:30 Tuesday matches both days.
                    // Only the start and end dates are checked, so a middle day of a longer span
                    // does not match.
                    if (tl.EndTime.Date.CompareTo(date.Date) == 0)
                    {
                        // 日付が変わる瞬間で終了する時間割はNG（短時間の隙間時間を出さないため）
                        return string.Compare(tl.EndTime.ToShortTimeString(), _zeroShortTimeString) != 0;
                    }
                    else
                    {
                        return false;
                    }
                }
            }).ToArray();
        }

        /// <summary>
        /// 指定の日の繰り返し見せの時間割を取得
        /// </summary>
        private TimeLineModel[] GetRepeatLines(DateTime date)
        {
            // Same day filter as GetTimeLines, applied to the cached repeat lines.
            string _zeroShortTimeString = "0:00";

            return _weeklyRepeatLines.Where((tl) =>
            {
                if (tl.StartTime.Date.CompareTo(date.Date) == 0)
                {
                    return true;
                }
                else
                {
                    if (tl.EndTime.Date.CompareTo(date.Date) == 0)
                    {
                        // 日付が変わる瞬間で終了する時間割はNG（短時間の隙間時間を出さないため）
                        return string.Compare(tl.EndTime.ToShortTimeString(), _zeroShortTimeString) != 0;
                    }
                    else
                    {
                        return false;
                    }
                }
            }).ToArray();
        }

        /// <summary>
        /// 時間割を追加
        /// </summary>
        public void AddTimeline(TimeLine timeLine)
        {
            // The cache is rebuilt only when the manager accepts the timeline; a rejected add
            // changes nothing and raises nothing.
            if (Schedule.GetTimeLineManager().AddTimeLine(timeLine))
            {
                // 時間割を再配置する
                RepeatTimeLines();

                // 表示用のプロパティ更新
                OnPropertyChanged(TimeLinesProperty);
            }
        }

        /// <summary>
        /// 時間割を削除
        /// </summary>
        public void RemoveTimeline(TimeLineModel tlModel)
        {
            if (Schedule.GetTimeLineManager().RemoveTimeLine(tlModel.TimeLine))
            {
                // Instead of a rebuild, the cached model is found by Id alone and removed, so
                // RepeatSettingID is not compared here and TimeLinesReloaded is not raised.
                var tl = _weeklyTimelines.Where((m) =>
                {
                    return m.Id == tlModel.Id;
                }).FirstOrDefault();
                // If the manager removed the timeline but it is not in this week's cache, no
                // Timelines notification is raised.
                if (tl != null)
                {
                    tl.PropertyChanged -= TimeLineModel_PropertyChanged;
                    _weeklyTimelines.Remove(tl);
                    
                    // 表示用のプロパティ更新
                    OnPropertyChanged(TimeLinesProperty);
                }
            }
        }

        /// <summary>
        /// 指定の日の時間割を全て削除する
        /// </summary>
        public void RemoveTimeLines(DateTime date)
        {
            // The rebuild and notification happen whether or not anything was removed, since the
            // manager's result is not checked.
            Schedule.GetTimeLineManager().RemoveTimeLines(date);
            RepeatTimeLines();
            OnPropertyChanged(TimeLinesProperty);
        }       

        /// <summary>
        /// 時間割を更新
        /// </summary>
        public void UpdateTimeline(TimeLine newTimeline, TimeLineModel oldTlModel)
        {
            // The old timeline is identified by the TimeLine wrapped in oldTlModel; after success
            // the whole week is rebuilt, so oldTlModel is no longer part of the cache.
            if (Schedule.GetTimeLineManager().UpdateTimeLine(newTimeline, oldTlModel.TimeLine))
            {
                // 時間割を再配置
                RepeatTimeLines();

                // 表示データの更新プロパティ呼び出し
                OnPropertyChanged(TimeLinesProperty);
            }
        }

        /// <summary>
        /// 繰り返し時間割を追加
        /// </summary>
        public void AddRepeatTimeline(TimeLine timeLine)
        {
            // Only the repeat list is rebuilt; the ordinary timeline cache is left as it is.
            if (Schedule.GetRepeatTimeLineManager().AddTimeLine(timeLine))
            {
                // 繰り返し時間割を再配置する
                ReloadRepeatLines();

                // 表示用のプロパティ更新
                OnPropertyChanged(RepeatTimeLineProperty);
            }
        }

        /// <summary>
        /// 繰り返し時間割を削除
        /// </summary>
        public void RemoveRepeatTimeline(TimeLineModel tlModel)
        {
            // Unlike RemoveTimeline, the repeat cache is fully rebuilt rather than trimmed.
            if (Schedule.GetRepeatTimeLineManager().RemoveTimeLine(tlModel.TimeLine))
            {
                ReloadRepeatLines();
                OnPropertyChanged(RepeatTimeLineProperty);
            }
        }

        /// <summary>
        /// 繰り返し時間割を指定の日程を対象に一括削除
        /// </summary>
        public void RemoveRepeatTimeLines(DateTime date)
        {
            // As in RemoveTimeLines, the manager's outcome is not checked before rebuilding and
            // notifying.
            Schedule.GetRepeatTimeLineManager().RemoveTimeLines(date);
            ReloadRepeatLines();
            OnPropertyChanged(RepeatTimeLineProperty);
        }

        /// <summary>
        /// 繰り返し設定を追加
        /// </summary>
        public void AddRepeatSetting(RepeatSetting setting)
        {
            // Settings changes reload the repeat lines for the week and then raise RepeatSetting
            // rather than RepeatTimeline.
            if (Schedule.GetRepeatSettingManager().AddSetting(setting))
            {
                ReloadRepeatLines();
                OnPropertyChanged(RepeatSettingProperty);
            }
        }

        /// <summary>
        /// 繰り返し設定を削除
        /// </summary>
        public void RemoveRepeatSetting(RepeatSetting setting)
        {
            // Settings are removed by name, so the name is what identifies the setting to the
            // manager.
            if (Schedule.GetRepeatSettingManager().RemoveSetting(setting.Name))
            {
                ReloadRepeatLines();
                OnPropertyChanged(RepeatSettingProperty);
            }
        }

        /// <summary>
        /// 繰り返し設定を更新
        /// </summary>
        public void UpdateRepeatSetting(RepeatSetting newSetting, RepeatSetting oldSetting)
        {
            // The old setting is located by its Name and replaced by the new one.
            if (Schedule.GetRepeatSettingManager().UpdateSetting(newSetting, oldSetting.Name))
            {
                ReloadRepeatLines();
                OnPropertyChanged(RepeatSettingProperty);
            }
        }

        /// <summary>
        /// 選択状態のタイムラインを変更する
        /// </summary>
        public void TimelineSelectionChange(long selectedID, long repeatID)
        {
            // Selection is exclusive across both lists: when repeatID is
            // Define.RepeatSettingUnsetID only the ordinary timeline with selectedID is selected,
            // otherwise every ordinary timeline is cleared.
            foreach (TimeLineModel tlModel in _weeklyTimelines)
            {
                if (repeatID == Define.RepeatSettingUnsetID)
                {
                    if (tlModel.Id == selectedID)
                    {
                        tlModel.IsSelected = true;
                    }
                    else
                    {
                        tlModel.IsSelected = false;
                    }
                }
                else
                {
                    tlModel.IsSelected = false;
                }
            }
            // A repeat line is selected only when its RepeatSettingID equals repeatID and its Id
            // equals selectedID. Each actual change of IsSelected raises TimelineSelection through
            // the handler, so one call may raise it several times.
            foreach (TimeLineModel tlModel in _weeklyRepeatLines)
            {
                if (repeatID == tlModel.RepeatSettingID)
                {
                    if (tlModel.Id == selectedID)
                    {
                        tlModel.IsSelected = true;
                    }
                    else
                    {
                        tlModel.IsSelected = false;
                    }
                }
                else
                {
                    tlModel.IsSelected = false;
                }
            }
        }

        /// <summary>
        /// 選択状態の時間割情報を取得する
        /// </summary>
        public TimeLineModel GetSelectedTimeLine()
        {
            // An ordinary timeline takes priority; repeat lines are searched only when none is
            // selected, and null is returned when nothing in the cached week is selected.
            TimeLineModel ret = _weeklyTimelines.Where((tl) => { return tl.IsSelected; }).FirstOrDefault();

            if(ret == null)
            {
                ret = _weeklyRepeatLines.Where((tl) => { return tl.IsSelected; }).FirstOrDefault();
            }

            return ret;
        }

        /// <summary>
        /// 指定の名前の繰り返し設定を取得する
        /// </summary>
        public RepeatSetting GetRepeatSetting(string name)
        {
            return Schedule.GetRepeatSettingManager().GetRepeatSetting(name);
        }

        /// <summary>
        /// 指定のIDの繰り返し設定を取得する
        /// </summary>
        public RepeatSetting GetRepeatSetting(long id)
        {
            return Schedule.GetRepeatSettingManager().GetRepeatSetting(id);
        }

        /// <summary>
        /// 指定の名前の繰り返し設定を、指定の名前を除いて検索して取得する
        /// </summary>
        public RepeatSetting GetRepeatSettingEx(string name, string exName)
        {
            return Schedule.GetRepeatSettingManager().GetRepeatSettingEx(name, exName);
        }

        /// <summary>
        /// 同じデータの繰り返し設定を取得
        /// </summary>
        public List<RepeatSetting> GetDuplicateSettngs(RepeatSetting newSetting, bool ex)
        {
            return Schedule.GetRepeatSettingManager().GetDuplicateSettngs(newSetting, ex);
        }

        /// <summary>
        /// 同じデータの（指定の繰り返し設定を使っている）時間割を取得
        /// </summary>
        public TimeLine[] GetDuplicateTimelines(RepeatSetting setting, bool ex)
        {
            return Schedule.GetRepeatSettingManager().GetDuplicateTimelines(setting, ex);
        }

        /// <summary>
        /// 指定日の繰り返し設定を取得する（その日に適用されている繰り返し設定のみ）
        /// </summary>
        public List<RepeatSetting> GetRepeatSettings(DateTime date)
        {
            List<RepeatSetting> ret = new List<RepeatSetting>();

            // Settings the manager links to the date are kept only if at least one repeat timeline
            // on that date carries the setting's Id.
            List<RepeatSetting> settings = Schedule.GetRepeatSettingManager().GetSettingsFromDate(date);

            TimeLine[] timelines = Schedule.GetRepeatTimeLineManager().GetTimeLines(date);

            foreach (var setting in settings)
            {
                if (timelines.FirstOrDefault<TimeLine>((tl) => { return tl.RepeatSettingID == setting.Id; }) != null)
                {
                    ret.Add(setting);
                }
            }

            return ret;
        }

        /// <summary>
        /// 指定のIDの時間割を取得する
        /// </summary>
        public TimeLineModel GetTimeLine(long id)
        {
            // Searches the cached week only, so an id outside the week gives null.
            return _weeklyTimelines.Where((tl) => { return tl.Id == id; }).FirstOrDefault();
        }

        /// <summary>
        /// 指定のIDの繰り返し見せの時間割を取得する
        /// </summary>
        public TimeLineModel GetRepeatLine(long timelineID, long repeatID)
        {
            // Both Id and RepeatSettingID must match, the same pair used to deduplicate the cache.
            return _weeklyRepeatLines.Where((tl) => { return tl.Id == timelineID && tl.RepeatSettingID == repeatID; }).FirstOrDefault();
        }

        /// <summary>
        /// 指定の日の時間割を取得する（繰り返し時間割を加味しない）
        /// </summary>
        public TimeLineModel[] GetTimeLines_FromDate(DateTime date)
        {
            List<TimeLineModel> ret = new List<TimeLineModel>();

            // These models are built fresh from the manager and are neither cached nor subscribed,
            // so their selection changes reach nothing here; any date works, not just the current
            // week.
            TimeLine[] timelines = Schedule.GetTimeLineManager().GetTimeLines(date);

            foreach (var timeLine in timelines)
            {
                ret.Add(new TimeLineModel(timeLine));
            }

            return ret.ToArray();
        }

        /// <summary>
        /// 指定の日の繰り返し時間割を取得する
        /// </summary>
        public TimeLineModel[] GetRepeatLines_FromDate(DateTime date)
        {
            List<TimeLineModel> ret = new List<TimeLineModel>();

            // Same as GetTimeLines_FromDate but reading the repeat timeline manager; duplicates
            // returned by the manager are not removed here.
            TimeLine[] timelines = Schedule.GetRepeatTimeLineManager().GetTimeLines(date);

            foreach (var timeLine in timelines)
            {
                ret.Add(new TimeLineModel(timeLine));
            }

            return ret.ToArray();
        }

        /// <summary>
        /// 時間割（TimelineModel）のプロパティ更新ハンドラ
        /// </summary>
        private void TimeLineModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only IsSelected changes are forwarded; other property changes of a timeline model
            // are ignored.
            if (string.Compare(e.PropertyName, "IsSelected") == 0)
            {
                OnPropertyChanged(TimeLineSelectionProperty);
            }
        }
    }
}
