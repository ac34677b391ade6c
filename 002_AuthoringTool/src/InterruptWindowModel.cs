using Garlatix;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AuthoringTool
{
    /// <summary>
    /// Model of the interrupt wizard (InterruptWindowPresenter): the program and period to play
    /// (TimeLine), then the devices, or the multi-display groups for a multi-display program, to
    /// send it to.
    /// </summary>
    public class InterruptWindowModel : ProgramListModel
    {
        private InterruptWindowStatus _status;
        private Program _program;
        private Program _tmpProgram;
        private List<Device> _devices = new List<Device>();
        private List<MultiDisplayGroup> _multiGroups;
        private string _headerText;
        private DateTime _startDate;
        private int _startHours;
        private int _startMinutes;
        private DateTime _endDate;
        private int _endHours;
        private int _endMinutes;

        /// <summary>
        /// Every program and the pass-through program; the groups with a show-all entry first.
        /// The period starts at the next ten minutes and lasts an hour.
        /// </summary>
        public InterruptWindowModel()
        {
            var programManager = ProjectManager.GetProgramManager();
            var programs = programManager.GetAllPrograms().ToList();
            programs.Add(programManager.GetProgram(PassThrough.PassThroughID));
            ProgramListBase = programs;
            var groups = programManager.GetAllProgramGroups().OrderBy(group => group.Name).ToList();
            groups.Insert(0, ProgramManager.ShowAllGroup);
            ProgramGroupList = groups;
            ProgramGroupSelectedIndex = 0;

            var start = DateTime.Now.Date.AddMinutes(((int)DateTime.Now.TimeOfDay.TotalMinutes / 10 + 1) * 10);
            var end = start.AddHours(1);
            _startDate = start.Date;
            _startHours = start.Hour;
            _startMinutes = start.Minute;
            _endDate = end.Date;
            _endHours = end.Hour;
            _endMinutes = end.Minute;
        }

        public InterruptWindowStatus Status
        {
            get { return _status; }
            set
            {
                if (SetValue(ref _status, value))
                {
                    OnStateChanged();
                }
            }
        }

        /// <summary>
        /// Set by reference: the presenter replaces the pass-through program with a copy of another
        /// display type, which compares equal by name. A new program drops the chosen groups.
        /// </summary>
        public Program Program
        {
            get { return _program; }
            set
            {
                if (!ReferenceEquals(_program, value))
                {
                    _program = value;
                    _multiGroups = null;
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(IsMultiDisplayProgram));
                    OnPropertyChanged(nameof(AvailableMultiGroups));
                    OnPropertyChanged(nameof(MultiGroups));
                    OnStateChanged();
                }
            }
        }

        public Program TmpProgram { get { return _tmpProgram; } set { SetValue(ref _tmpProgram, value); } }

        public bool IsMultiDisplayProgram => Program != null && ProgramTypeHelper.IsMultiDisplay(Program.Type);

        public List<Device> Devices
        {
            get { return _devices; }
            set
            {
                if (SetValue(ref _devices, value))
                {
                    OnStateChanged();
                }
            }
        }

        /// <summary>
        /// The multi-display groups whose layout fits the program; every group for one without a
        /// layout (the pass-through program), as SelectMultiDisplayGroupDialog does.
        /// </summary>
        public IEnumerable<MultiDisplayGroup> AvailableMultiGroups => IsMultiDisplayProgram
            ? ProjectManager.GetDeviceManager().GetAllMultiDisplayGroups().Where(group => Program.MultiDisplayInfo == null || group.CheckLayout(Program.MultiDisplayInfo)).ToList()
            : new List<MultiDisplayGroup>();

        public List<MultiDisplayGroup> MultiGroups
        {
            get { return _multiGroups; }
            set
            {
                if (SetValue(ref _multiGroups, value))
                {
                    OnStateChanged();
                }
            }
        }

        public string HeaderText { get { return _headerText; } set { SetValue(ref _headerText, value); } }

        public DateTime StartDate { get { return _startDate; } set { if (SetValue(ref _startDate, value)) OnStateChanged(); } }
        public int StartHours { get { return _startHours; } set { if (SetValue(ref _startHours, value)) OnStateChanged(); } }
        public int StartMinutes { get { return _startMinutes; } set { if (SetValue(ref _startMinutes, value)) OnStateChanged(); } }
        public DateTime EndDate { get { return _endDate; } set { if (SetValue(ref _endDate, value)) OnStateChanged(); } }
        public int EndHours { get { return _endHours; } set { if (SetValue(ref _endHours, value)) OnStateChanged(); } }
        public int EndMinutes { get { return _endMinutes; } set { if (SetValue(ref _endMinutes, value)) OnStateChanged(); } }

        private DateTime StartTime => StartDate.Date.AddHours(StartHours).AddMinutes(StartMinutes);

        private DateTime EndTime => EndDate.Date.AddHours(EndHours).AddMinutes(EndMinutes);

        /// <summary>
        /// Empty when the period is valid: it must end after it starts, and in the future.
        /// </summary>
        public string PeriodErrorMessage
        {
            get
            {
                if (EndTime <= StartTime)
                {
                    return Properties.Resources.Msg_InvalidPeriod;
                }
                return EndTime <= DateTime.Now ? Properties.Resources.Msg_OldDate : string.Empty;
            }
        }

        /// <summary>
        /// The interrupt: the chosen program over the period; null while no program is chosen.
        /// </summary>
        public TimeLine TimeLine => Program == null ? null : new TimeLine(StartTime, (int)(EndTime - StartTime).TotalMinutes, Program.Id);

        /// <summary>
        /// Export needs a program and a valid period.
        /// </summary>
        public bool CanExport => Program != null && string.IsNullOrEmpty(PeriodErrorMessage)
            && Status != InterruptWindowStatus.Transferring;

        /// <summary>
        /// Next needs the step's input: a program and a valid period, then devices (groups for a
        /// multi-display program).
        /// </summary>
        public bool CanNext
        {
            get
            {
                switch (Status)
                {
                    case InterruptWindowStatus.SelectProgram:
                        return CanExport;
                    case InterruptWindowStatus.SelectTarget:
                        return IsMultiDisplayProgram ? MultiGroups?.Count > 0 : Devices?.Count > 0;
                    case InterruptWindowStatus.Transfer:
                        return true;
                    default:
                        return false;
                }
            }
        }

        public bool CanPrev => Status == InterruptWindowStatus.SelectTarget || Status == InterruptWindowStatus.Transfer;

        private void OnStateChanged()
        {
            OnPropertyChanged(nameof(PeriodErrorMessage));
            OnPropertyChanged(nameof(TimeLine));
            OnPropertyChanged(nameof(CanExport));
            OnPropertyChanged(nameof(CanNext));
            OnPropertyChanged(nameof(CanPrev));
        }
    }
}
