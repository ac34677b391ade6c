using Garlatix;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AuthoringTool
{
    /// <summary>
    /// Model of the schedule window: the schedules, the edited copy of the selected one (ScheduleModel)
    /// with its week of date tables, the programs to drop on them and the fields of the selected
    /// timeline.
    /// </summary>
    public class ScheduleWindowModel : ProgramListModel
    {
        private List<Schedule> _scheduleList;
        private int _scheduleSelectedIndex = -1;
        private Schedule _selectedSchedule;
        private ScheduleModel _scheduleModel;
        private bool _isUpdated;
        private DateTime _baseDate = DateTime.Now.Date;
        private List<DateTimeTableModel> _dayTables;
        private List<Program> _defaultProgramItems;
        private int _defaultProgramIndex = -1;
        private List<Program> _programComboItems;
        private TimeLineModel _selectedTimeline;
        private int _programSelectionIndex = -1;
        private int _startHours;
        private int _startMinutes;
        private int _endHours;
        private int _endMinutes;
        private bool _untilNextDay;
        private string _tlErrorMessage;

        public List<Schedule> ScheduleList { get { return _scheduleList; } set { SetValue(ref _scheduleList, value); } }
        public int ScheduleSelectedIndex { get { return _scheduleSelectedIndex; } set { SetValue(ref _scheduleSelectedIndex, value); } }
        public Schedule SelectedSchedule { get { return _selectedSchedule; } set { SetValue(ref _selectedSchedule, value); } }

        /// <summary>
        /// The edited copy of the selected schedule; null when none is selected.
        /// </summary>
        public ScheduleModel ScheduleModel { get { return _scheduleModel; } set { SetValue(ref _scheduleModel, value); } }

        public bool IsUpdated { get { return _isUpdated; } set { SetValue(ref _isUpdated, value); } }

        /// <summary>
        /// The first day of the week shown.
        /// </summary>
        public DateTime BaseDate { get { return _baseDate; } set { SetValue(ref _baseDate, value); } }

        public List<DateTimeTableModel> DayTables { get { return _dayTables; } set { SetValue(ref _dayTables, value); } }

        /// <summary>
        /// "None" first, then the programs the schedule can play.
        /// </summary>
        public List<Program> DefaultProgramItems { get { return _defaultProgramItems; } set { SetValue(ref _defaultProgramItems, value); } }
        public int DefaultProgramIndex { get { return _defaultProgramIndex; } set { SetValue(ref _defaultProgramIndex, value); } }

        public List<Program> ProgramComboItems { get { return _programComboItems; } set { SetValue(ref _programComboItems, value); } }

        public TimeLineModel SelectedTimeline { get { return _selectedTimeline; } set { SetValue(ref _selectedTimeline, value); } }
        public int ProgramSelectionIndex { get { return _programSelectionIndex; } set { SetValue(ref _programSelectionIndex, value); } }
        public int StartHours { get { return _startHours; } set { SetValue(ref _startHours, value); } }
        public int StartMinutes { get { return _startMinutes; } set { SetValue(ref _startMinutes, value); } }
        public int EndHours { get { return _endHours; } set { SetValue(ref _endHours, value); } }
        public int EndMinutes { get { return _endMinutes; } set { SetValue(ref _endMinutes, value); } }
        public bool UntilNextDay { get { return _untilNextDay; } set { SetValue(ref _untilNextDay, value); } }
        public string TLErrorMessage { get { return _tlErrorMessage; } set { SetValue(ref _tlErrorMessage, value); } }

        /// <summary>
        /// Add, Save, Undo, Remove, Export, RepeatSetting, NewRepeatSetting, PrevWeek, NextWeek.
        /// </summary>
        public RelayCommand ScheduleButton { get; set; }

        /// <summary>
        /// Update or Remove of the selected timeline.
        /// </summary>
        public RelayCommand TimelineButton { get; set; }

        /// <summary>
        /// Clears the day (a DateTimeTableModel) given as parameter.
        /// </summary>
        public RelayCommand DayButton { get; set; }
    }
}
