/*
 * Holds the editable state of the repeat setting dialog as bindable properties, each backed by a
 * private field and set through the base's SetValue. The dialog listens for these changes: a new
 * TimeLines array redraws the day table, and changes to the four time fields or UntilNextDay go to
 * the presenter. Selecting a timeline copies its times into those fields, so it feeds the same
 * path. RepeatSetting stays unset until OK passes the checks.
 */
using Garlatix;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AuthoringTool
{
    /// <summary>
    /// Model of RepeatSettingCreateDialog: the setting's name, period and days, the programs that
    /// can be dropped on its day table, its timelines and the fields of the selected timeline.
    /// </summary>
    public class RepeatSettingCreateDialogModel : ProgramListModel
    {
        /// <summary>
        /// Enumerable.Range(0, n) yields n values starting at 0, so the hour choices run from 0 to
        /// Define.DateHourMax - 1. The static array is shared by every dialog.
        /// </summary>
        public static int[] HourItems { get; } = Enumerable.Range(0, Define.DateHourMax).ToArray();
        /// <summary>
        /// Sixty values, 0 to 59, one for each selectable minute.
        /// </summary>
        public static int[] MinuteItems { get; } = Enumerable.Range(0, 60).ToArray();

        private bool _checkEveryDay;
        private bool _checkEveryWeek;
        private bool _checkMonday;
        private bool _checkTuesday;
        private bool _checkWednesday;
        private bool _checkThursday;
        private bool _checkFriday;
        private bool _checkSaturday;
        private bool _checkSunday;
        private DateTime _startDate;
        private DateTime _endDate;
        private DateTime _startDateMin;
        private DateTime _startDateMax;
        private int _startHours;
        private int _startMinutes;
        private int _endHours;
        private int _endMinutes;
        private bool _untilNextDay;
        private string _errorMessage;
        private string _tlErrorMessage;
        private string _settingName;
        private List<Program> _programComboItems;
        /// <summary>
        /// Starts at -1, the usual list-selection value for no item, so no entry of
        /// ProgramComboItems is chosen until one is picked.
        /// </summary>
        private int _programSelectionIndex = -1;
        private RepeatSetting _repeatSetting;
        private ScheduleModel _scheduleModel;
        private TimeLineModel _selectedTimeline;
        private TimeLineModel[] _timeLines;
        private int _tableEndHour;

        public bool CheckEveryDay { get { return _checkEveryDay; } set { SetValue(ref _checkEveryDay, value); } }
        public bool CheckEveryWeek { get { return _checkEveryWeek; } set { SetValue(ref _checkEveryWeek, value); } }
        public bool CheckMonday { get { return _checkMonday; } set { SetValue(ref _checkMonday, value); } }
        public bool CheckTuesday { get { return _checkTuesday; } set { SetValue(ref _checkTuesday, value); } }
        public bool CheckWednesday { get { return _checkWednesday; } set { SetValue(ref _checkWednesday, value); } }
        public bool CheckThursday { get { return _checkThursday; } set { SetValue(ref _checkThursday, value); } }
        public bool CheckFriday { get { return _checkFriday; } set { SetValue(ref _checkFriday, value); } }
        public bool CheckSaturday { get { return _checkSaturday; } set { SetValue(ref _checkSaturday, value); } }
        public bool CheckSunday { get { return _checkSunday; } set { SetValue(ref _checkSunday, value); } }

        public DateTime StartDate { get { return _startDate; } set { SetValue(ref _startDate, value); } }
        public DateTime EndDate { get { return _endDate; } set { SetValue(ref _endDate, value); } }
        public DateTime StartDateMin { get { return _startDateMin; } set { SetValue(ref _startDateMin, value); } }
        public DateTime StartDateMax { get { return _startDateMax; } set { SetValue(ref _startDateMax, value); } }

        public int StartHours { get { return _startHours; } set { SetValue(ref _startHours, value); } }
        public int StartMinutes { get { return _startMinutes; } set { SetValue(ref _startMinutes, value); } }
        public int EndHours { get { return _endHours; } set { SetValue(ref _endHours, value); } }
        public int EndMinutes { get { return _endMinutes; } set { SetValue(ref _endMinutes, value); } }
        public bool UntilNextDay { get { return _untilNextDay; } set { SetValue(ref _untilNextDay, value); } }

        public string ErrorMessage { get { return _errorMessage; } set { SetValue(ref _errorMessage, value); } }
        public string TLErrorMessage { get { return _tlErrorMessage; } set { SetValue(ref _tlErrorMessage, value); } }
        public string SettingName { get { return _settingName; } set { SetValue(ref _settingName, value); } }

        public List<Program> ProgramComboItems { get { return _programComboItems; } set { SetValue(ref _programComboItems, value); } }
        public int ProgramSelectionIndex { get { return _programSelectionIndex; } set { SetValue(ref _programSelectionIndex, value); } }

        /// <summary>
        /// The saved setting, set when OK passes the checks.
        /// </summary>
        public RepeatSetting RepeatSetting { get { return _repeatSetting; } set { SetValue(ref _repeatSetting, value); } }

        public ScheduleModel ScheduleModel { get { return _scheduleModel; } set { SetValue(ref _scheduleModel, value); } }

        /// <summary>
        /// Selecting a timeline loads its start and end into the time fields; the end hour of a
        /// timeline that runs past midnight is counted from midnight of the next day.
        /// </summary>
        public TimeLineModel SelectedTimeline
        {
            get { return _selectedTimeline; }
            set
            {
                // The time fields are loaded only when SetValue returns true and the new timeline
                // is not null; clearing the selection to null leaves the last loaded times in
                // place. The dialog forwards each of the four time fields' change notices to the
                // presenter, so one selection can call PlayTimeValueChanged up to four times.
                if (SetValue(ref _selectedTimeline, value) && value != null)
                {
                    StartHours = value.StartTime.Hour;
                    StartMinutes = value.StartTime.Minute;
                    // Only the hour and minute of EndTime are read. A timeline from 22:00 to 01:30
                    // the next day loads StartHours 22, EndHours 1 and EndMinutes 30, and
                    // UntilNextDay is not touched here.
                    EndHours = value.EndTime.Hour;
                    EndMinutes = value.EndTime.Minute;
                }
            }
        }

        /// <summary>
        /// The dialog redraws its table on a change notice for this property, so assign a new array
        /// to show new timelines. Changing the elements of the current array in place draws
        /// nothing.
        /// </summary>
        public TimeLineModel[] TimeLines { get { return _timeLines; } set { SetValue(ref _timeLines, value); } }

        /// <summary>
        /// The dialog sizes its table as TableEndHour * 60 * DateTimeTableModel.OneMinuteHeight, so
        /// 24 gives 1440 minutes of rows. The height is only recomputed when TimeLines changes, not
        /// when this value alone changes.
        /// </summary>
        public int TableEndHour { get { return _tableEndHour; } set { SetValue(ref _tableEndHour, value); } }

        /// <summary>
        /// Update or Remove (the parameter) of the selected timeline.
        /// </summary>
        public RelayCommand TimelineButton { get; set; }
    }
}
