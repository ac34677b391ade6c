/*
 * Drives the dialog that creates or edits a repeat setting. The constructor builds the view model
 * and a timeline manager that works on this presenter's TimeLines collection. Initialize then
 * fills the program and group lists and default dates, and LoadRepeatSetting either picks an
 * unused name or copies an existing setting into the view model. Each timeline edit (drop, update,
 * remove, copy from a date) goes through _timeLineManager and is followed by TimeLinesUpdated,
 * which rebuilds the view model's timeline array. SaveRepeatSetting builds a new RepeatSetting
 * from the view model, validates it with CheckRepeatSetting and, on success, makes it the edit
 * target.
 */
using Garlatix;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace AuthoringTool
{
    public class RepeatSettingCreateDialogPresenter
    {
        private RepeatSettingDialogTimelineManager _timeLineManager;
        private Window _owner;
        /// <summary>
        /// Null means the dialog is creating a new setting; after a successful save it holds the
        /// saved setting, so a later save runs in update mode.
        /// </summary>
        private RepeatSetting _updateTarget;

        #region Properties

        public RepeatSettingCreateDialogModel ViewModel { get; private set; }

        public TimeLineCollection TimeLines { get; private set; }

        public ScheduleModel ScheduleModel { get { return ViewModel.ScheduleModel; } }

        #endregion Properties

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="owner">親ウィンドウ</param>
        /// <param name="scheduleModel">対象スケジュールデータ</param>
        /// <param name="setting">編集対象とするリピート設定データ</param>
        public RepeatSettingCreateDialogPresenter(Window owner, ScheduleModel scheduleModel, RepeatSetting setting)
        {
            _owner = owner;
            _updateTarget = setting;

            // TimeLines is assigned before the manager is built because the manager reads this
            // collection back through the presenter whenever it needs it.
            TimeLines = new TimeLineCollection();
            _timeLineManager = new RepeatSettingDialogTimelineManager(this);
            ViewModel = new RepeatSettingCreateDialogModel();
            ViewModel.ScheduleModel = scheduleModel;
            // The command parameter string ("Update" or "Remove") selects the action in both
            // handlers below.
            ViewModel.TimelineButton = new RelayCommand(OnTimelineButtonClicked, CanTimelineButtonClick);

            // Initialize must come first: LoadRepeatSetting overwrites the default dates and check
            // boxes it sets in update mode, and keeps them in new mode.
            Initialize();
            LoadRepeatSetting();
        }

        #region Setting Operation

        /// <summary>
        /// Name, period and timelines are copied from the view model. If neither the daily nor the
        /// weekly flag is set, ScheduleType keeps its RepeatSetting default.
        /// </summary>
        private RepeatSetting CreateNewSetting()
        {
            RepeatSetting setting = new RepeatSetting();
            setting.Name = ViewModel.SettingName;
            setting.PeriodStart = ViewModel.StartDate;
            setting.PeriodEnd = ViewModel.EndDate;

            if (ViewModel.TimeLines != null)
            {
                foreach (var tl in ViewModel.TimeLines)
                {
                    setting.TimeLines.Add(tl.TimeLine);
                }
            }

            // The daily flag wins if both flags are set, and the weekday check boxes are read only
            // in weekly mode.
            if (ViewModel.CheckEveryDay)
            {
                setting.ScheduleType = ScheduleType.EveryDay;
            }
            else if (ViewModel.CheckEveryWeek)
            {
                setting.ScheduleType = ScheduleType.EveryWeek;
                setting.DayOfWeeks = GetDayOfWeeks();
            }

            return setting;
        }

        /// <summary>
        /// Builds the list in Monday-to-Sunday order, not enum order; for example, with Monday and
        /// Sunday checked it returns [Monday, Sunday].
        /// </summary>
        private List<DayOfWeek> GetDayOfWeeks()
        {
            List<DayOfWeek> list = new List<DayOfWeek>();
            if (ViewModel.CheckMonday)
            {
                list.Add(DayOfWeek.Monday);
            }
            if (ViewModel.CheckTuesday)
            {
                list.Add(DayOfWeek.Tuesday);
            }
            if (ViewModel.CheckWednesday)
            {
                list.Add(DayOfWeek.Wednesday);
            }
            if (ViewModel.CheckThursday)
            {
                list.Add(DayOfWeek.Thursday);
            }
            if (ViewModel.CheckFriday)
            {
                list.Add(DayOfWeek.Friday);
            }
            if (ViewModel.CheckSaturday)
            {
                list.Add(DayOfWeek.Saturday);
            }
            if (ViewModel.CheckSunday)
            {
                list.Add(DayOfWeek.Sunday);
            }
            return list;
        }

        /// <summary>
        /// Only sets check boxes to true and never clears any, so it relies on all of them starting
        /// unchecked. Repeated days in the list are harmless.
        /// </summary>
        private void SetDayOfWeeks(List<DayOfWeek> list)
        {
            foreach (DayOfWeek dow in list)
            {
                switch (dow)
                {
                    case DayOfWeek.Monday:
                        ViewModel.CheckMonday = true;
                        break;

                    case DayOfWeek.Tuesday:
                        ViewModel.CheckTuesday = true;
                        break;

                    case DayOfWeek.Wednesday:
                        ViewModel.CheckWednesday = true;
                        break;

                    case DayOfWeek.Thursday:
                        ViewModel.CheckThursday = true;
                        break;

                    case DayOfWeek.Friday:
                        ViewModel.CheckFriday = true;
                        break;

                    case DayOfWeek.Saturday:
                        ViewModel.CheckSaturday = true;
                        break;

                    case DayOfWeek.Sunday:
                        ViewModel.CheckSunday = true;
                        break;
                }
            }
        }

        #endregion Setting Operation

        #region Timeline Operation

        /// <summary>
        /// Replaces the selected timeline with one rebuilt from the hour and minute fields and the
        /// selected program. The Update command is only enabled while a timeline is selected.
        /// </summary>
        private void SaveTimelineChanged()
        {
            TimeLineModel tlmodel = ViewModel.SelectedTimeline;

            int hour = ViewModel.StartHours;
            int minute = ViewModel.StartMinutes;
            int endHour = ViewModel.EndHours;
            int endMinute = ViewModel.EndMinutes;

            // The date part is fixed to Define.DefaultDate so that timelines differ only in time
            // of day.
            DateTime now = Define.DefaultDate;
            DateTime dt = new DateTime(now.Year, now.Month, now.Day, hour, minute, 0);

            // 再生時間
            TimeSpan startTs = new TimeSpan(dt.Hour, dt.Minute, 0);
            int playTime = 0;
            // In next-day mode the end hour is shifted by DateHourMax before subtracting. For
            // example, a start of 22:30 and an end of 01:00 give (DateHourMax + 1) * 60 - 1350
            // minutes.
            if (ViewModel.UntilNextDay)
            {
                // endHourが24時以上のため数値を書き換え
                TimeSpan endTs = new TimeSpan(Define.DateHourMax + endHour, endMinute, 0);
                // The result is not range-checked here; PlayTimeValueChanged sets TLErrorMessage,
                // which keeps the Update command disabled while the times are inconsistent.
                playTime = (int)(endTs.TotalMinutes - startTs.TotalMinutes);
            }
            else
            {
                TimeSpan endTs = new TimeSpan(endHour, endMinute, 0);
                playTime = (int)(endTs.TotalMinutes - startTs.TotalMinutes);
            }
            // The selection index refers to ProgramComboItems, which also holds the pass-through
            // entry appended in Initialize.
            long pgId = ViewModel.ProgramComboItems[ViewModel.ProgramSelectionIndex].Id;

            // 新しいTimeLineを作る
            TimeLine tl = new TimeLine(dt, playTime, pgId);
            _timeLineManager.UpdateTimeLine(tl, tlmodel.TimeLine);

            TimeLinesUpdated();
        }

        /// <summary>
        /// Returns without changes when nothing is selected or the user declines the warning.
        /// </summary>
        private void RemoveTimeline()
        {
            TimeLine removed = ViewModel.SelectedTimeline?.TimeLine;
            if (removed == null)
            {
                return;
            }

            if (!MessageBoxHelper.ConfirmWarning(_owner, Properties.Resources.Msg_ConfirmRemoveTimeline))
            {
                return;
            }

            _timeLineManager.RemoveTimeLine(removed);
            TimeLinesUpdated();
        }

        /// <summary>
        /// Must run after every change to TimeLines. ViewModel.TimeLines is a separate array of new
        /// TimeLineModel wrappers and does not follow the collection by itself.
        /// </summary>
        private void TimeLinesUpdated()
        {
            void UpdateEndHour()
            {
                // The table end hour is recomputed from all current timelines, so it can change
                // after any edit.
                ViewModel.TableEndHour = TimeLineManager.GetTimeTableEndHour(TimeLines.Collection.ToArray());
            }
            void SetTimeLines()
            {
                List<TimeLineModel> list = new List<TimeLineModel>();
                foreach (TimeLine tl in TimeLines)
                {
                    list.Add(new TimeLineModel(tl));
                }
                ViewModel.TimeLines = list.ToArray();
            }

            UpdateEndHour();
            SetTimeLines();
        }

        #endregion Timeline Operation

        #region Initialization

        /// <summary>
        /// Limits the selectable programs to the schedule's display type. A single-display schedule
        /// lists only single-display programs; otherwise only multi-display programs whose layout
        /// matches the schedule's layout are listed.
        /// </summary>
        private void Initialize()
        {
            ProgramManager pm = ProjectManager.Instance.ProgramManager;
            IEnumerable<Program> all = pm.GetAllPrograms();
            if (ProgramTypeHelper.IsSingleDisplay(ViewModel.ScheduleModel.Schedule.ProgramType))
            {
                ViewModel.ProgramListBase = all.Where(program => ProgramTypeHelper.IsSingleDisplay(program.Type)).ToList();
            }
            else
            {
                ViewModel.ProgramListBase = all.Where(
                    program => ProgramTypeHelper.IsMultiDisplay(program.Type) && ProgramMultiInfoHelper.IsSameLayout(program.MultiDisplayInfo, ViewModel.ScheduleModel.Schedule.MultiDisplayInfo)).ToList();
            }

            // The combo list is a copy of the base list with the pass-through program appended at
            // the end, so that entry is selectable but is not part of ProgramListBase.
            ViewModel.ProgramComboItems = new List<Program>(ViewModel.ProgramListBase);
            ViewModel.ProgramComboItems.Add(pm.GetProgram(PassThrough.PassThroughID));

            var groups = pm.GetAllProgramGroups().ToList();
            groups = groups.OrderBy(p => p.Name).ToList();
            groups.Insert(0, ProgramManager.ShowAllGroup);              // 先頭にすべて表示するを追加するため、OrderBy後に
            ViewModel.ProgramGroupList = groups;
            // Group index 0 is the show-all entry inserted above, and program index -1 means no
            // program is selected.
            ViewModel.ProgramGroupSelectedIndex = 0;
            ViewModel.ProgramSelectionIndex = -1;

            InitializeDateTime();
        }

        /// <summary>
        /// The start date may go back as far as yesterday and forward RepeatSettingMaxRange months
        /// from today. The end date defaults to that maximum and the mode defaults to daily.
        /// </summary>
        private void InitializeDateTime()
        {
            DateTime today = DateTime.Now.Date;
            DateTime yesterday = today.AddDays(-1);
            ViewModel.StartDateMin = yesterday;
            ViewModel.StartDateMax = today.AddMonths(Properties.Settings.Default.RepeatSettingMaxRange);
            ViewModel.StartDate = today;
            ViewModel.EndDate = ViewModel.StartDateMax;
            ViewModel.CheckEveryDay = true;
            // The table shows DateHourMax hours until timelines exist that need more.
            ViewModel.TableEndHour = Define.DateHourMax;
        }

        #endregion Initialization

        #region Setting value update

        /// <summary>
        /// In update mode the existing start date becomes the minimum, so an older period stays
        /// selectable, while the maximum is still counted from today. Each stored timeline is
        /// recreated on Define.DefaultDate, keeping only its hour, minute, play time and program
        /// ID.
        /// </summary>
        public void LoadRepeatSetting()
        {
            // 新規
            if (_updateTarget == null)
            {
                ViewModel.SettingName = GetNewSettinName();
                return;
            }

            // 更新
            ViewModel.SettingName = _updateTarget.Name;
            ViewModel.StartDateMin = _updateTarget.PeriodStart.Date;
            ViewModel.StartDateMax = (DateTime.Now.Date).AddMonths(Properties.Settings.Default.RepeatSettingMaxRange);
            ViewModel.StartDate = _updateTarget.PeriodStart.Date;
            ViewModel.EndDate = _updateTarget.PeriodEnd.Date;
            // Any schedule type other than EveryDay is loaded as weekly.
            if (_updateTarget.ScheduleType == ScheduleType.EveryDay)
            {
                ViewModel.CheckEveryDay = true;
            }
            else
            {
                ViewModel.CheckEveryWeek = true;
                SetDayOfWeeks(_updateTarget.DayOfWeeks);
            }

            DateTime now = Define.DefaultDate;
            foreach (var tl in _updateTarget.TimeLines)
            {
                TimeLine _tl = new TimeLine(new DateTime(now.Year, now.Month, now.Day, tl.StartTime.Hour, tl.StartTime.Minute, 0), tl.PlayTime, tl.ProgramID);
                _timeLineManager.AddTimeLine(_tl);
            }
            TimeLinesUpdated();
        }

        /// <summary>
        /// Tries the default name, then "name (1)", "name (2)" and so on until no existing setting
        /// has that name. For example, if the default and "(1)" are taken, it returns "(2)".
        /// </summary>
        private string GetNewSettinName()
        {
            string defaultName = Properties.Resources.NewRepeatSettingName;

            string name = defaultName;
            int count = 1;
            while (ScheduleModel.GetRepeatSetting(name) != null)
            {
                name = string.Format("{0} ({1})", defaultName, count++);
            }
            return name;
        }

        /// <summary>
        /// Returns false and sets ErrorMessage on the first failed check, and opens the duplicate
        /// dialog when conflicting timelines were reported.
        /// </summary>
        public bool SaveRepeatSetting()
        {
            RepeatSetting newSetting = CreateNewSetting();

            // 更新対象があるなら置き換える
            if (_updateTarget != null)
            {
                // The rebuilt setting takes the old Id, and its timelines are stamped with it, so
                // validation and the later replacement treat it as the same setting.
                newSetting.Id = _updateTarget.Id;
                foreach (var tl in newSetting.TimeLines)
                {
                    tl.RepeatSettingID = newSetting.Id;
                }
            }

            string errorMsg = string.Empty;
            // Only the timeline-overlap check fills this list, so the duplicate dialog opens only
            // for that error.
            List<TimeLine> dummy = new List<TimeLine>();
            if (!CheckRepeatSetting(ScheduleModel, newSetting, _updateTarget, ref dummy, ref errorMsg))
            {
                if (dummy.Count > 0)
                {
                    RepeatSettingDuplicateLinesDialog view = new RepeatSettingDuplicateLinesDialog();
                    view.ShowDialog(_owner, ScheduleModel, dummy.ToArray());
                }
                ViewModel.ErrorMessage = errorMsg;
                return false;
            }

            // ViewModel.RepeatSetting is where the saved result is exposed; _updateTarget is
            // switched so later saves run in update mode.
            _updateTarget = newSetting;
            ViewModel.RepeatSetting = newSetting;

            return true;
        }

        #endregion Setting value update

        #region Value changed

        /// <summary>
        /// Starts a copy drag only when the sender is a DataGridRow and the data is a Program. The
        /// "ProgramDragDropData" format key is how the drop side finds the program.
        /// </summary>
        public void ProgramDragMove(object sender, object data)
        {
            DataGridRow row = sender as DataGridRow;
            if (row != null)
            {
                Program program = data as Program;
                if (program != null)
                {
                    var Dragdata = new DataObject("ProgramDragDropData", program);
                    DragDrop.DoDragDrop(row, Dragdata, DragDropEffects.Copy);
                }
            }
        }

        /// <summary>
        /// minute is an offset from the table start. Drops at or beyond DateHourMax hours are
        /// ignored. Others are rounded down to 10 minutes and given a fixed 10-minute play time;
        /// for example, 437 becomes 430, which is 07:10.
        /// </summary>
        public void ProgramDroped(Program program, int minute)
        {
            if (minute >= Define.DateHourMax * 60)
            {
                return;
            }

            minute = (minute / 10) * 10;
            TimeSpan ts = new TimeSpan(0, minute, 0);
            DateTime now = Define.DefaultDate;
            TimeLine newLine = new TimeLine(new DateTime(now.Year, now.Month, now.Day, ts.Hours, ts.Minutes, 0), 10, program.Id);
            _timeLineManager.AddTimeLine(newLine);

            List<TimeLineModel> list = new List<TimeLineModel>();
            foreach (var tl in TimeLines)
            {
                list.Add(new TimeLineModel(tl));
            }
            ViewModel.TimeLines = list.ToArray();
            TimeLinesUpdated();
        }

        /// <summary>
        /// Marks only the model whose Id matches as selected and clears the others. If no Id
        /// matches, nothing is selected, the combo index becomes -1 and next-day mode is turned
        /// off.
        /// </summary>
        public void TimelineSelectionChange(long id)
        {
            if (ViewModel.TimeLines == null)
            {
                return;
            }

            foreach (var tl in ViewModel.TimeLines)
            {
                if (tl.Id == id)
                {
                    tl.IsSelected = true;
                }
                else
                {
                    tl.IsSelected = false;
                }
            }

            TimeLineModel selected = ViewModel.TimeLines.Where(tl => tl.IsSelected).FirstOrDefault();

            // TimelineComboに選択中のタイムラインのプログラムを選択状態とする
            Program selectedPg = null;
            // タイムラインの時間が24時以降の場合翌日指定で表示する
            bool untilNextDay = false;
            if (selected != null)
            {
                long pgID = selected.ProgramID;
                selectedPg = ViewModel.ProgramComboItems.Where(pg => pg.Id == pgID).FirstOrDefault();
                DateTime endTime = selected.StartTime.Date;
                // Next-day mode is on when the timeline's end falls on a later date than its
                // start, meaning it crosses the end of the day.
                untilNextDay = endTime.CompareTo(selected.EndTime.Date) < 0;
            }
            ViewModel.ProgramSelectionIndex = selectedPg == null ? -1 : ViewModel.ProgramComboItems.IndexOf(selectedPg);
            ViewModel.UntilNextDay = untilNextDay;
            ViewModel.SelectedTimeline = selected;
        }

        /// <summary>
        /// Same-day mode requires the start to be strictly before the end, so 10:00 to 10:00 is
        /// rejected. Next-day mode rejects an end later than the start: 22:00 to 01:00 passes,
        /// 22:00 to 23:00 fails. With no selection the message is cleared.
        /// </summary>
        public void PlayTimeValueChanged()
        {
            // STEP1 終了日時が開始日時よりも後であること
            string msg = string.Empty;
            if (ViewModel.SelectedTimeline != null)
            {
                TimeSpan startTime = new TimeSpan(ViewModel.StartHours, ViewModel.StartMinutes, 0);
                TimeSpan endTime = new TimeSpan(ViewModel.EndHours, ViewModel.EndMinutes, 0);
                if (!ViewModel.UntilNextDay && startTime.CompareTo(endTime) >= 0)
                {
                    msg = AuthoringTool.Properties.Resources.Msg_InvalidPlayTime_Today;
                }
                else if (ViewModel.UntilNextDay && endTime.CompareTo(startTime) > 0)
                {
                    msg = AuthoringTool.Properties.Resources.Msg_InvalidPlayTime_Nextday;
                }
            }

            ViewModel.TLErrorMessage = msg;
        }

        /// <summary>
        /// 指定した日付にあるタイムラインをコピーする処理
        /// STEP1 コピー操作の確認ダイアログ表示
        /// STEP2 指定日付からタイムラインを取得
        /// STEP3 既存タイムラインを削除し、取得したものをコピー
        /// </summary>
        /// <param name="date"></param>
        public void CopyDateSchedule(DateTime date)
        {
            // STEP1
            string dateString = date.ToString(Properties.Resources.Message_ClearDateSchedule_DateFormat);
            string confirmMsg = string.Format(Properties.Resources.Msg_CopyTimelines, dateString);
            if (!MessageBoxHelper.ConfirmWarning(_owner, confirmMsg))
            {
                return;
            }

            // STEP2
            TimeLineModel[] targets = this.ScheduleModel.GetTimeLines_FromDate(date);

            // STEP3
            TimeLines.Clear();
            // Each copied timeline is moved onto Define.DefaultDate, keeping its hour, minute,
            // play time and program, the same as timelines loaded in LoadRepeatSetting.
            foreach (var tlModel in targets)
            {
                TimeLine _tl = tlModel.TimeLine;
                DateTime now = Define.DefaultDate;
                TimeLine newTl = new TimeLine(new DateTime(now.Year, now.Month, now.Day, _tl.StartTime.Hour, _tl.StartTime.Minute, 0), _tl.PlayTime, _tl.ProgramID);
                _timeLineManager.AddTimeLine(newTl);
            }
            TimeLinesUpdated();
        }

        #endregion Value changed

        #region Value check

        /// <summary>
        /// Static, so it can run without a dialog. Checks are made in a fixed order and the first
        /// failure sets errorMsg and returns false. duplicateLines is only assigned when the
        /// overlap step is reached.
        /// </summary>
        public static bool CheckRepeatSetting(ScheduleModel scheduleModel, RepeatSetting newSetting, RepeatSetting oldSetting, ref List<TimeLine> duplicateLines, ref string errorMsg)
        {
            bool updateMode = oldSetting != null;

            // STEP1 タイムラインの確認
            if (newSetting.TimeLines.Count == 0)
            {
                errorMsg = Properties.Resources.Msg_EmptyTimeline;
                return false;
            }

            // STEP2 名称指定の確認
            if (string.IsNullOrEmpty(newSetting.Name))
            {
                errorMsg = Properties.Resources.Msg_EmptyRepeatSettingName;
                return false;
            }

            // A new setting must not reuse any existing name. In update mode the lookup also
            // receives the old name through GetRepeatSettingEx.
            if (!updateMode)
            {
                if (scheduleModel.GetRepeatSetting(newSetting.Name) != null)
                {
                    errorMsg = Properties.Resources.Msg_DuplicateRepeatSettingName;
                    return false;
                }
            }
            else
            {
                if (scheduleModel.GetRepeatSettingEx(newSetting.Name, oldSetting.Name) != null)
                {
                    errorMsg = Properties.Resources.Msg_DuplicateRepeatSettingName;
                    return false;
                }
            }

            // STEP3 有効期間の確認
            if (newSetting.PeriodEnd.Date.CompareTo(newSetting.PeriodStart.Date) < 0)
            {
                errorMsg = Properties.Resources.Msg_InvalidPeriod;
                return false;
            }

            // STEP4 リピート設定の確認
            string repeatResult = CheckRepeatWeekSetting(newSetting);
            if (!string.IsNullOrEmpty(repeatResult))
            {
                errorMsg = repeatResult;
                return false;
            }
            if (newSetting.ScheduleType == ScheduleType.EveryWeek && newSetting.DayOfWeeks.Count == 0)
            {
                errorMsg = Properties.Resources.Msg_DayOfWeekNoCheck;
                return false;
            }

            // STEP5 タイムラインの重複確認
            duplicateLines = scheduleModel.GetDuplicateTimelines(newSetting, updateMode).ToList();
            // The overlap check runs last, so conflicting lines are reported only for an otherwise
            // valid setting.
            if (duplicateLines.Count() > 0)
            {
                errorMsg = Properties.Resources.Msg_DuplicateTimeline;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns an empty string when the setting is acceptable, and always does so in daily
        /// mode. In weekly mode it walks each day from start to end inclusive; for example, a
        /// Monday-to-Wednesday period with only Friday checked finds no match and yields
        /// Msg_NotContainsDoW.
        /// </summary>
        private static string CheckRepeatWeekSetting(RepeatSetting setting)
        {
            string result = string.Empty;
            if (setting.ScheduleType == ScheduleType.EveryDay)
            {
                return result;
            }

            // 曜日が指定されているか
            if (setting.DayOfWeeks.Count == 0)
            {
                result = Properties.Resources.Msg_DayOfWeekNoCheck;
            }
            else
            {
                // 指定した日付のなかに指定した曜日が含まれているか
                bool found = false;
                double subDays = (setting.PeriodEnd.Date - setting.PeriodStart.Date).TotalDays;
                for (int i = 0; i <= subDays; i++)
                {
                    DateTime target = setting.PeriodStart.AddDays((double)i);
                    if (setting.DayOfWeeks.Contains(target.DayOfWeek))
                    {
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    result = Properties.Resources.Msg_NotContainsDoW;
                }
            }
            return result;
        }

        #endregion Value check

        #region Template command conditions

        /// <summary>
        /// Parameters other than "Update" and "Remove" are ignored.
        /// </summary>
        private void OnTimelineButtonClicked(object param)
        {
            string paramString = param == null ? null : param.ToString();
            if (paramString == null)
            {
                return;
            }
            switch (paramString)
            {
                case "Update":
                    SaveTimelineChanged();
                    break;

                case "Remove":
                    RemoveTimeline();
                    break;
            }
        }

        /// <summary>
        /// Update needs a selected timeline and no play-time error; Remove needs only a selection.
        /// </summary>
        private bool CanTimelineButtonClick(object param)
        {
            string paramString = param == null ? null : param.ToString();
            if (paramString == null)
            {
                return false;
            }

            switch (paramString)
            {
                case "Update":
                    return ViewModel.SelectedTimeline != null && string.IsNullOrEmpty(ViewModel.TLErrorMessage);

                case "Remove":
                    return ViewModel.SelectedTimeline != null;

                default:
                    return false;
            }
        }

        #endregion Template command conditions
    }
}
