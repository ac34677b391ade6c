/*
 * Drives the schedule window: it wires the window's events, the view model's commands and one
 * DateTimeTablePresenter per weekday. Selecting a schedule makes SetEditTargetData build a
 * ScheduleModel around a deep copy, and every property change on that copy sets IsUpdated and
 * redraws the week. Save puts the copy back through ScheduleManager.UpdateSchedule, saves the
 * project through the service and reloads the list; CheckUpdate runs before a selection change, an
 * add or a close so unsaved edits are saved or dropped first. OnShowing must run before
 * OnWindowLoaded, which fills the list and thereby starts the first edit.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Garlatix;

namespace AuthoringTool
{
    /// <summary>
    /// Presenter of the schedule window (the launcher's Schedule menu). The selected schedule is
    /// edited as a copy (ScheduleModel): its name, default program, timelines and repeat settings.
    /// Saving puts the copy into the project's ScheduleManager, which saves the schedules through
    /// the service.
    /// </summary>
    public class ScheduleWindowPresenter : WindowPresenter<ScheduleWindow, ScheduleWindowModel>
    {
        /// <summary>
        /// Play time in minutes of a timeline made by dropping a program; drops snap to this step.
        /// </summary>
        private const int DroppedPlayTime = 10;

        /// <summary>
        /// Set in OnShowing; stored schedules change only through its AddSchedule, UpdateSchedule
        /// and RemoveSchedule calls.
        /// </summary>
        private ScheduleManager _scheduleManager;
        /// <summary>
        /// The stored schedule the edited copy came from; its Id and Name pick the schedule that
        /// Save replaces and RemoveSchedule removes.
        /// </summary>
        private Schedule _baseSchedule;
        /// <summary>
        /// One presenter per day; entry i shows BaseDate plus i days.
        /// </summary>
        private DateTimeTablePresenter[] _tables;
        private bool _isChecking;

        /// <summary>
        /// Forwards to the view model so the bound view sees it; set by edits, cleared by Save,
        /// Undo, RemoveSchedule and SetEditTargetData.
        /// </summary>
        private bool IsUpdated
        {
            get { return ViewModel.IsUpdated; }
            set { ViewModel.IsUpdated = value; }
        }

        private ScheduleModel ScheduleModel => ViewModel.ScheduleModel;

        public ScheduleWindowPresenter()
        {
        }

        /// <summary>
        /// The size is restored only when both width and height were saved.
        /// </summary>
        protected override void OnShowing()
        {
            var settings = SettingsManager.Instance.ApplicationSettings;
            if (settings.ScheduleWidth.HasValue && settings.ScheduleHeight.HasValue)
            {
                Window.Width = settings.ScheduleWidth.Value;
                Window.Height = settings.ScheduleHeight.Value;
            }

            _scheduleManager = ProjectManager.GetScheduleManager();
            // Define.WeekNum tables make one week; ChangeWeek moves by the same count.
            _tables = Enumerable.Range(0, Define.WeekNum).Select(i => new DateTimeTablePresenter()).ToArray();

            ViewModel.DayTables = _tables.Select(table => table.ViewModel).ToList();
            ViewModel.ScheduleButton = new RelayCommand(OnScheduleButtonClicked, CanScheduleButtonClick);
            ViewModel.TimelineButton = new RelayCommand(OnTimelineButtonClicked, CanTimelineButtonClick);
            // Clearing a day needs an edited schedule.
            ViewModel.DayButton = new RelayCommand(OnDayButtonClicked, param => ScheduleModel != null);

            // Groups are sorted by name, then ShowAllGroup is put first so index 0 selects it.
            var groups = ProjectManager.GetProgramManager().GetAllProgramGroups().OrderBy(group => group.Name).ToList();
            groups.Insert(0, ProgramManager.ShowAllGroup);
            ViewModel.ProgramGroupList = groups;
            ViewModel.ProgramGroupSelectedIndex = 0;

            // Hooked last, so no handler runs before the commands and tables exist.
            SetEvents();
        }

        /// <summary>
        /// Returns true to let the window close. Pending edits are checked first with isClosing
        /// set, so Save does not save the project itself; the project is then saved once here.
        /// </summary>
        protected override bool OnWindowClosing(bool isTerminate = false)
        {
            // Guards against a second close while the unsaved-changes prompt is open.
            if (_isChecking)
            {
                return false;
            }
            _isChecking = true;
            // Null as the next id makes a successful save reselect the schedule that was being
            // edited.
            var checkResult = CheckUpdate(null, true);
            _isChecking = false;
            if (!checkResult)
            {
                return false;
            }

            // With isTerminate, a failed save still lets the close go on if the user accepts the
            // warning.
            var isSaved = SaveProject(isTerminate);
            if (isSaved)
            {
                // Handlers are detached only when the close goes ahead, so a refused close leaves
                // the window working.
                RemoveEvents();
            }

            // The size is stored even when the close is refused.
            var settings = SettingsManager.Instance.ApplicationSettings;
            settings.ScheduleWidth = Window.Width;
            settings.ScheduleHeight = Window.Height;
            return isSaved;
        }

        /// <summary>
        /// Must stay paired with RemoveEvents, handler for handler.
        /// </summary>
        private void SetEvents()
        {
            Window.Loaded += OnWindowLoaded;
            Window.ScheduleSelectionChanged += OnScheduleSelectionChanged;
            Window.ProgramListDragMove += OnProgramListDragMove;
            Window.ProgramDropped += OnProgramDropped;
            Window.TimeLineSelected += OnTimeLineSelected;
            ViewModel.PropertyChanged += OnViewModelPropertyChanged;
        }

        private void RemoveEvents()
        {
            Window.Loaded -= OnWindowLoaded;
            Window.ScheduleSelectionChanged -= OnScheduleSelectionChanged;
            Window.ProgramListDragMove -= OnProgramListDragMove;
            Window.ProgramDropped -= OnProgramDropped;
            Window.TimeLineSelected -= OnTimeLineSelected;
            ViewModel.PropertyChanged -= OnViewModelPropertyChanged;
            // Also detaches the edited copy's PropertyChanged handler.
            SetScheduleModel(null);
        }

        #region Schedules

        /// <summary>
        /// Saves the schedules through the service; null or false from the save is a communication error.
        /// </summary>
        private bool SaveProject(bool isTerminate = false)
        {
            // Stays null unless the save delegate completes.
            bool? saveResult = null;
            MarqueeDialog.Show(Window, Properties.Resources.Msg_OnSaving, Properties.Resources.Title_SavingProject, dialog =>
            {
                // Blocks inside the marquee's delegate until the service answers.
                saveResult = _scheduleManager.SaveAsync().Result;
            });
            // Both false and null count as failure.
            if (saveResult != true)
            {
                if (isTerminate)
                {
                    return MessageBoxHelper.ConfirmWarning(Window, Properties.Resources.Msg_ServiceCommunicationWarning);
                }
                MessageBoxHelper.ShowError(Window, Properties.Resources.Msg_ServiceCommunicationError);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Asks to save unsaved edits; false when the user cancels or the save is refused.
        /// </summary>
        private bool CheckUpdate(long? nextScheduleID, bool isClosing = false)
        {
            // True lets the caller go on. Cancel returns false and keeps the edits; Yes saves; No
            // drops them through Undo(false) with no second prompt.
            if (!IsUpdated)
            {
                return true;
            }

            bool? result = MessageBoxHelper.BranchQuestion(Window, Properties.Resources.Msg_SettingsUpdated);
            if (!result.HasValue)
            {
                return false;
            }
            return result.Value ? Save(nextScheduleID, isClosing) : Undo(false);
        }

        /// <summary>
        /// The selector runs after the new list is set, so it searches the reloaded, name-sorted
        /// list; -1 leaves nothing selected.
        /// </summary>
        private void ReloadScheduleList(Func<int> selectedIndexUpdater)
        {
            // Clearing the list first clears the selection, so the edited copy is dropped before
            // the reloaded list is selected again.
            ViewModel.ScheduleList = null;
            ViewModel.ScheduleList = _scheduleManager.GetAllSchedules().OrderBy(schedule => schedule.Name).ToList();
            ViewModel.ScheduleSelectedIndex = selectedIndexUpdater();
        }

        private int IndexOfSchedule(long id)
        {
            // -1 when the id is not in the list.
            return ViewModel.ScheduleList.FindIndex(schedule => schedule.Id == id);
        }

        /// <summary>
        /// Starts editing a copy of the selected schedule.
        /// </summary>
        private void SetEditTargetData()
        {
            // DeepCopy keeps edits off the stored schedule until Save. The copy is set before
            // LoadProgramLists and UpdateTables, which read it, and IsUpdated is cleared last so
            // the default-index change during loading does not count as an edit.
            _baseSchedule = ViewModel.SelectedSchedule;
            SetScheduleModel(_baseSchedule == null ? null : new ScheduleModel(_baseSchedule.DeepCopy(), ViewModel.BaseDate));
            LoadProgramLists();
            UpdateTables();
            IsUpdated = false;
        }

        /// <summary>
        /// The old copy's handler is removed before the new one is set, so only the current copy
        /// can set IsUpdated.
        /// </summary>
        private void SetScheduleModel(ScheduleModel model)
        {
            if (ScheduleModel != null)
            {
                ScheduleModel.PropertyChanged -= OnScheduleModelPropertyChanged;
            }
            ViewModel.ScheduleModel = model;
            if (model != null)
            {
                model.PropertyChanged += OnScheduleModelPropertyChanged;
            }
        }

        /// <summary>
        /// A single-display schedule plays single-display programs; a multi-display one those of its
        /// own layout. The pass-through program may be chosen in the combos.
        /// </summary>
        private void LoadProgramLists()
        {
            // With no edited schedule the lists are empty and the default index is -1.
            var programManager = ProjectManager.GetProgramManager();
            var schedule = ScheduleModel?.Schedule;
            var programs = schedule == null ? new List<Program>() : programManager.GetAllPrograms().Where(program =>
                ProgramTypeHelper.IsSingleDisplay(schedule.ProgramType)
                    ? ProgramTypeHelper.IsSingleDisplay(program.Type)
                    : ProgramTypeHelper.IsMultiDisplay(program.Type) && ProgramMultiInfoHelper.IsSameLayout(program.MultiDisplayInfo, schedule.MultiDisplayInfo)).ToList();
            ViewModel.ProgramListBase = programs;

            // The pass-through program is appended last, so combo indexes match ProgramListBase
            // except for that final entry.
            var comboItems = new List<Program>(programs) { programManager.GetProgram(PassThrough.PassThroughID) };
            ViewModel.ProgramComboItems = comboItems;

            // The "None" placeholder at index 0 shifts every combo item by one in this list.
            var defaultItems = new List<Program> { new Program(Properties.Resources.Combo_NoSelect) };
            defaultItems.AddRange(comboItems);
            ViewModel.DefaultProgramItems = defaultItems;
            // A default id not in the list gives FindIndex -1, which Math.Max turns into 0, the
            // "None" item.
            ViewModel.DefaultProgramIndex = schedule == null ? -1 : Math.Max(0, defaultItems.FindIndex(program => program.Id == schedule.DefaultProgramID));
        }

        /// <summary>
        /// Example: when the base name and "(1)" exist, the loop tries "(1)", then "(2)", and
        /// returns "(2)"; count++ uses the value before incrementing.
        /// </summary>
        private string GetNewScheduleName()
        {
            string name = Properties.Resources.NewScheduleName;
            int count = 1;
            while (_scheduleManager.GetSchedule(name) != null)
            {
                name = $"{Properties.Resources.NewScheduleName} ({count++})";
            }
            return name;
        }

        /// <summary>
        /// The schedule is stored and the project saved at once, without waiting for Save;
        /// reloading selects it, and the selection change starts its edit.
        /// </summary>
        private void AddSchedule()
        {
            if (!CheckUpdate(null))
            {
                return;
            }

            var dialog = new ScheduleTypeSelectDialog();
            if (dialog.ShowDialog(Window) != true)
            {
                return;
            }

            // MultiDisplayInfo is passed only for a multi-display type.
            var schedule = new Schedule(GetNewScheduleName(), dialog.ProgramType, dialog.ProgramType == ProgramType.MultiDisplay ? dialog.MultiDisplayInfo : null);
            _scheduleManager.AddSchedule(schedule);
            SaveProject();
            ReloadScheduleList(() => IndexOfSchedule(schedule.Id));
        }

        /// <summary>
        /// Checks the edited name, then replaces the stored schedule found by _baseSchedule.Name,
        /// the name before any rename in the copy.
        /// </summary>
        private bool Save(long? nextScheduleID, bool isClosing = false)
        {
            var schedule = ScheduleModel.Schedule;
            string error = null;
            if (string.IsNullOrEmpty(schedule.Name))
            {
                error = Properties.Resources.Msg_EmptyScheduleName;
            }
            else if (_scheduleManager.GetAllSchedules().Any(other => other.Id != _baseSchedule.Id && string.Compare(other.Name, schedule.Name) == 0))
            {
                error = string.Format(Properties.Resources.Msg_DuplicateName, schedule.Name);
            }
            if (error != null)
            {
                MessageBoxHelper.ShowError(Window, error);
                return false;
            }

            // When called while switching schedules, nextScheduleID makes the reload select the
            // newly picked schedule. Example: editing id 3 and clicking id 7, then Yes, saves 3
            // and reselects 7.
            long id = nextScheduleID ?? _baseSchedule.Id;
            if (_scheduleManager.UpdateSchedule(schedule, _baseSchedule.Name))
            {
                // Cleared before the reload so the selection changes it causes do not prompt
                // again.
                IsUpdated = false;
                // On closing, the caller saves the project once everything is checked.
                if (!isClosing)
                {
                    SaveProject();
                }
                ReloadScheduleList(() => IndexOfSchedule(id));
                return true;
            }
            return false;
        }

        /// <summary>
        /// askUndo is false when CheckUpdate already asked.
        /// </summary>
        private bool Undo(bool askUndo)
        {
            if (askUndo && !MessageBoxHelper.ConfirmWarning(Window, Properties.Resources.Msg_ConfirmUpdateCancel))
            {
                return false;
            }
            // Rebuilds the copy from ViewModel.SelectedSchedule; from a selection change that is
            // already the newly picked schedule, and either way the pending edits are dropped.
            SetEditTargetData();
            return true;
        }

        /// <summary>
        /// A schedule still set on devices (or, for a multi-display one, on groups) is not removed;
        /// they are listed instead.
        /// </summary>
        private void RemoveSchedule()
        {
            // Groups are checked first, so when both groups and devices use the schedule only the
            // groups are listed.
            var deviceManager = ProjectManager.GetDeviceManager();
            var devices = deviceManager.GetAllDevices().Where(device => device.ScheduleId == _baseSchedule.Id).ToList();
            var groups = deviceManager.GetAllMultiDisplayGroups().Where(group => group.ScheduleId == _baseSchedule.Id).ToList();
            if (groups.Count > 0)
            {
                new ScheduleRemoveErrorDialog().ShowDialog(Window, _baseSchedule.Name, groups);
                return;
            }
            if (devices.Count > 0)
            {
                new ScheduleRemoveErrorDialog().ShowDialog(Window, _baseSchedule.Name, devices);
                return;
            }

            if (!MessageBoxHelper.ConfirmWarning(Window, string.Format(Properties.Resources.Msg_RemoveData, _baseSchedule.Name)))
            {
                return;
            }

            // Cleared so the reload does not ask about edits to a removed schedule.
            IsUpdated = false;
            int index = ViewModel.ScheduleList.IndexOf(_baseSchedule);
            _scheduleManager.RemoveSchedule(_baseSchedule.Name);
            SaveProject();
            // Keeps the same position, clamped to the new end. Example: removing index 2 of 3
            // gives Min(2, 1) = 1; removing the only schedule gives -1.
            ReloadScheduleList(() => Math.Min(index, ViewModel.ScheduleList.Count - 1));
        }

        /// <summary>
        /// Writes the edited schedule, its programs and contents to a folder (for a multi-display
        /// schedule, with the layout of a chosen group).
        /// </summary>
        private void Export()
        {
            // The edited copy is exported, unsaved edits included.
            var schedule = ScheduleModel.Schedule;
            MultiDisplayGroup group = null;
            if (ProgramTypeHelper.IsMultiDisplay(schedule.ProgramType))
            {
                var groupDialog = new SelectMultiDisplayGroupDialog
                {
                    Owner = Window,
                    Message = string.Format(Properties.Resources.Label_SelectMultiDisplayGroup_ExportSchedule_Format, schedule.Name),
                    TargetMultiDisplayInfo = schedule.MultiDisplayInfo
                };
                // Cancelling or choosing no group ends the export.
                if (groupDialog.ShowDialog() != true || groupDialog.SelectedGroup == null)
                {
                    return;
                }
                group = groupDialog.SelectedGroup;
            }

            var folderDialog = new FolderBrowserDialog
            {
                Caption = Properties.Resources.Export_Caption,
                Owner = Window
            };
            if (folderDialog.ShowDialog() != true || !AiringFileCreator.CheckDataDirectory(Window, folderDialog.FolderPath))
            {
                return;
            }

            var marquee = new MarqueeDialog
            {
                Title = Properties.Resources.Control_ExportSchedule,
                Owner = Window
            };
            // Runs off the UI thread while the modal marquee blocks; null is success, otherwise
            // the error text.
            Task.Run(() =>
            {
                marquee.SetMessageText(Properties.Resources.Export_Preparing);
                // An invalid schedule stops before any file is written; the message names the
                // failing target.
                var result = schedule.IsValidSchedule(out var targetName);
                if (result != ValidCheckResult.OK)
                {
                    return ValidCheckResultHelper.GetValidCheckResultMessage(result, targetName);
                }

                marquee.SetMessageText(Properties.Resources.Export_Message);
                // A failed write returns the fail text as the result.
                if (!AiringFileCreator.CreateScheduleExportFile(schedule, folderDialog.FolderPath, group))
                {
                    return Properties.Resources.Export_Fail;
                }

                // Waits for the log record, so the success message shows only after it is written.
                ControlLogManager.GetControlLogManager().RecordExportScheduleAsync(schedule.Name, folderDialog.FolderPath).Wait();
                return null;
            }).ContinueWith(task =>
            {
                // Runs on the UI thread; closing the marquee ends the ShowDialog call below.
                Window.Dispatcher.Invoke(() =>
                {
                    marquee.Close();
                    // Result would rethrow on a faulted task, so a fault is read from its base
                    // exception instead.
                    string resultMessage = task.IsFaulted ? task.Exception.GetBaseException().Message : task.Result;
                    if (string.IsNullOrEmpty(resultMessage))
                    {
                        MessageBoxHelper.ShowInformation(Window, Properties.Resources.Export_Success);
                    }
                    else
                    {
                        MessageBoxHelper.ShowError(Window, resultMessage);
                    }
                });
            });
            // Blocks until the continuation closes the marquee.
            marquee.ShowDialog();
        }

        private void ScheduleSelectionChange()
        {
            // When either side is null no prompt is shown, as when the list is cleared during a
            // reload.
            var selected = ViewModel.SelectedSchedule;
            if (_baseSchedule != null && selected != null)
            {
                // Reselecting the same schedule keeps the edits.
                if (_baseSchedule.Id == selected.Id)
                {
                    return;
                }
                // On cancel the selection is put back; that raises another selection change, which
                // returns early because the ids are equal.
                if (!CheckUpdate(selected.Id))
                {
                    ViewModel.ScheduleSelectedIndex = IndexOfSchedule(_baseSchedule.Id);
                    return;
                }
            }
            SetEditTargetData();
        }

        #endregion

        #region Week and timelines

        /// <summary>
        /// Draws the week from BaseDate: each day's single and repeat timelines.
        /// </summary>
        private void UpdateTables()
        {
            // With no edited schedule both arrays stay null and the tables are drawn empty.
            for (int i = 0; i < _tables.Length; i++)
            {
                var date = ViewModel.BaseDate.AddDays(i);
                TimeLineModel[] timeLines = null;
                TimeLineModel[] repeatLines = null;
                ScheduleModel?.GetLines_FromWeeklyData(ref timeLines, ref repeatLines, date);

                _tables[i].ViewModel.Date = date;
                _tables[i].ViewModel.TableItem = new DateTimeTableItem { TimeLines = timeLines, RepeatTimeLines = repeatLines };
                _tables[i].CreateTimeLineImages();
            }
            // The images were rebuilt, so the timeline edit fields are reloaded.
            LoadSelectedTimeline();
        }

        /// <summary>
        /// days is plus or minus Define.WeekNum.
        /// </summary>
        private void ChangeWeek(int days)
        {
            ViewModel.BaseDate = ViewModel.BaseDate.AddDays(days);
            if (ScheduleModel != null)
            {
                // Keeps the copy's week in step with the view so GetLines_FromWeeklyData reads the
                // shown week.
                ScheduleModel.BaseDate = ViewModel.BaseDate;
            }
            UpdateTables();
        }

        /// <summary>
        /// Loads the selected timeline into the edit fields; the end hour of one that runs past
        /// midnight is counted from the next day.
        /// </summary>
        private void LoadSelectedTimeline()
        {
            // Each field set below raises OnViewModelPropertyChanged, so PlayTimeValueChanged
            // recomputes the error message.
            var selected = ScheduleModel?.GetSelectedTimeLine();
            ViewModel.SelectedTimeline = selected;
            if (selected == null)
            {
                ViewModel.ProgramSelectionIndex = -1;
                ViewModel.TLErrorMessage = string.Empty;
                return;
            }
            // -1 when the timeline's program is not among the combo items, which disables Update.
            ViewModel.ProgramSelectionIndex = ViewModel.ProgramComboItems.FindIndex(program => program.Id == selected.ProgramID);
            ViewModel.StartHours = selected.StartTime.Hour;
            ViewModel.StartMinutes = selected.StartTime.Minute;
            ViewModel.EndHours = selected.EndTime.Hour;
            ViewModel.EndMinutes = selected.EndTime.Minute;
            // Example: start 22:30 with 120 minutes ends 00:30 the next day, giving end 0:30 and
            // UntilNextDay true.
            ViewModel.UntilNextDay = selected.EndTime.Date > selected.StartTime.Date;
        }

        /// <summary>
        /// The end must follow the start on the same day, or lie at most at the start time on the
        /// next day.
        /// </summary>
        private void PlayTimeValueChanged()
        {
            // Examples: 09:00 to 09:00 on the same day is refused; with UntilNextDay, 22:00 to
            // 21:00 passes and 22:00 to 23:00 is refused; an end equal to the start passes, a full
            // 24 hours.
            string message = string.Empty;
            if (ViewModel.SelectedTimeline != null)
            {
                var start = new TimeSpan(ViewModel.StartHours, ViewModel.StartMinutes, 0);
                var end = new TimeSpan(ViewModel.EndHours, ViewModel.EndMinutes, 0);
                if (!ViewModel.UntilNextDay && start >= end)
                {
                    message = Properties.Resources.Msg_InvalidPlayTime_Today;
                }
                else if (ViewModel.UntilNextDay && end > start)
                {
                    message = Properties.Resources.Msg_InvalidPlayTime_Nextday;
                }
            }
            ViewModel.TLErrorMessage = message;
        }

        /// <summary>
        /// Replaces the selected single timeline with one built from the edit fields, on its day.
        /// </summary>
        private void UpdateTimeline()
        {
            // The new times are anchored on the selected timeline's date; Update is only enabled
            // with a valid program index and no error.
            var selected = ViewModel.SelectedTimeline;
            var date = selected.StartTime.Date;
            var start = date.AddHours(ViewModel.StartHours).AddMinutes(ViewModel.StartMinutes);
            // Example: 22:30 with UntilNextDay and end 00:30 gives 120 play minutes.
            var end = date.AddDays(ViewModel.UntilNextDay ? 1 : 0).AddHours(ViewModel.EndHours).AddMinutes(ViewModel.EndMinutes);
            var programId = ViewModel.ProgramComboItems[ViewModel.ProgramSelectionIndex].Id;
            ScheduleModel.UpdateTimeline(new TimeLine(start, (int)(end - start).TotalMinutes, programId), selected);
        }

        private void RemoveTimeline()
        {
            var selected = ViewModel.SelectedTimeline;
            if (!MessageBoxHelper.ConfirmWarning(Window, Properties.Resources.Msg_ConfirmRemoveTimeline))
            {
                return;
            }
            // RepeatSettingUnsetID marks a single timeline; any other id belongs to a repeat
            // setting.
            if (selected.RepeatSettingID == Define.RepeatSettingUnsetID)
            {
                ScheduleModel.RemoveTimeline(selected);
            }
            else
            {
                ScheduleModel.RemoveRepeatTimeline(selected);
            }
        }

        /// <summary>
        /// Clears both the single and the repeat timelines of the day.
        /// </summary>
        private void ClearDay(DateTimeTableModel day)
        {
            if (day?.Date == null)
            {
                return;
            }
            var date = day.Date.Value;
            if (!MessageBoxHelper.ConfirmWarning(Window, string.Format(Properties.Resources.Msg_RemoveData, date.ToString(Properties.Resources.Message_ClearDateSchedule_DateFormat))))
            {
                return;
            }
            ScheduleModel.RemoveTimeLines(date);
            ScheduleModel.RemoveRepeatTimeLines(date);
        }

        #endregion

        #region Repeat settings

        private void ShowRepeatSettings()
        {
            // The dialog works on the edited copy.
            new RepeatSettingDialog().ShowDialog(Window, ScheduleModel);
        }

        /// <summary>
        /// Adds the repeat setting made in RepeatSettingCreateDialog to the edited schedule; it is
        /// stored with the schedule on Save.
        /// </summary>
        private void CreateRepeatSetting()
        {
            // The new setting goes into the copy; its property change sets IsUpdated.
            var dialog = new RepeatSettingCreateDialog(ScheduleModel, null);
            if (dialog.ShowDialog(Window) == true)
            {
                ScheduleModel.AddRepeatSetting(dialog.RepeatSetting);
            }
        }

        #endregion

        #region Commands and events

        private void OnScheduleButtonClicked(object param)
        {
            // The parameter strings come from each button's CommandParameter; any other value is
            // ignored.
            switch (param?.ToString())
            {
                case "Add":
                    AddSchedule();
                    break;
                case "Save":
                    // Null next id: the reload reselects the saved schedule.
                    Save(null);
                    break;
                case "Undo":
                    Undo(true);
                    break;
                case "Remove":
                    RemoveSchedule();
                    break;
                case "Export":
                    Export();
                    break;
                case "RepeatSetting":
                    ShowRepeatSettings();
                    break;
                case "NewRepeatSetting":
                    CreateRepeatSetting();
                    break;
                case "PrevWeek":
                    ChangeWeek(-Define.WeekNum);
                    break;
                case "NextWeek":
                    ChangeWeek(Define.WeekNum);
                    break;
            }
        }

        /// <summary>
        /// Add and week paging work with nothing selected; every other action needs an edited
        /// schedule.
        /// </summary>
        private bool CanScheduleButtonClick(object param)
        {
            switch (param?.ToString())
            {
                case "Add":
                case "PrevWeek":
                case "NextWeek":
                    return true;
                case "NewRepeatSetting":
                    // A schedule holds at most RepeatSettingMaxNum repeat settings.
                    return ScheduleModel != null && !ScheduleModel.Schedule.GetRepeatSettingManager().IsFullCount;
                default:
                    return ScheduleModel != null;
            }
        }

        private void OnTimelineButtonClicked(object param)
        {
            switch (param?.ToString())
            {
                case "Update":
                    UpdateTimeline();
                    break;
                case "Remove":
                    RemoveTimeline();
                    break;
            }
        }

        /// <summary>
        /// Only single timelines are edited here; a repeat timeline follows its repeat setting and
        /// can only be removed.
        /// </summary>
        private bool CanTimelineButtonClick(object param)
        {
            // Update needs a single timeline, a program and valid times; Remove takes any selected
            // timeline.
            var selected = ViewModel.SelectedTimeline;
            switch (param?.ToString())
            {
                case "Update":
                    return selected != null && selected.RepeatSettingID == Define.RepeatSettingUnsetID
                        && ViewModel.ProgramSelectionIndex >= 0 && string.IsNullOrEmpty(ViewModel.TLErrorMessage);
                case "Remove":
                    return selected != null;
                default:
                    return false;
            }
        }

        private void OnDayButtonClicked(object param)
        {
            ClearDay(param as DateTimeTableModel);
        }

        /// <summary>
        /// The list is loaded once the window is, so selecting the first schedule starts its edit.
        /// </summary>
        private void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            // An empty list gives -1, so no edit starts.
            ReloadScheduleList(() => ViewModel.ScheduleList.Count == 0 ? -1 : 0);
        }

        private void OnScheduleSelectionChanged(object sender, object data)
        {
            ScheduleSelectionChange();
        }

        private void OnProgramListDragMove(object sender, object data)
        {
            // DoDragDrop blocks until the drop ends; DayTable_Drop reads the program back under
            // PROGRAM_DRAG_DATA_FMT.
            if (sender is DataGridRow row && data is Program program)
            {
                DragDrop.DoDragDrop(row, new DataObject(ScheduleWindow.PROGRAM_DRAG_DATA_FMT, program), DragDropEffects.Copy);
            }
        }

        /// <summary>
        /// A dropped program becomes a timeline at the drop time, snapped down to the play-time
        /// step.
        /// </summary>
        private void OnProgramDropped(object sender, KeyValuePair<DateTime, Program> drop)
        {
            if (ScheduleModel == null)
            {
                return;
            }
            // Integer division snaps down: a drop at 09:37 is 577 minutes, 577 / 10 * 10 = 570, so
            // the timeline runs 09:30 to 09:40.
            var minute = (int)drop.Key.TimeOfDay.TotalMinutes / DroppedPlayTime * DroppedPlayTime;
            ScheduleModel.AddTimeline(new TimeLine(drop.Key.Date.AddMinutes(minute), DroppedPlayTime, drop.Value.Id));
        }

        private void OnTimeLineSelected(object sender, TimeLineModel timeLine)
        {
            // A click beside the timelines passes RepeatSettingUnsetID for both arguments.
            ScheduleModel?.TimelineSelectionChange(timeLine?.Id ?? Define.RepeatSettingUnsetID, timeLine?.RepeatSettingID ?? Define.RepeatSettingUnsetID);
        }

        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(ScheduleWindowModel.DefaultProgramIndex):
                    var index = ViewModel.DefaultProgramIndex;
                    // Only a real change marks the schedule updated; index -1 with no edited
                    // schedule is ignored.
                    if (ScheduleModel != null && index >= 0 && ScheduleModel.DefaultProgramID != ViewModel.DefaultProgramItems[index].Id)
                    {
                        ScheduleModel.DefaultProgramID = ViewModel.DefaultProgramItems[index].Id;
                        IsUpdated = true;
                    }
                    break;
                // Any change to the time fields revalidates them.
                case nameof(ScheduleWindowModel.StartHours):
                case nameof(ScheduleWindowModel.StartMinutes):
                case nameof(ScheduleWindowModel.EndHours):
                case nameof(ScheduleWindowModel.EndMinutes):
                case nameof(ScheduleWindowModel.UntilNextDay):
                    PlayTimeValueChanged();
                    break;
            }
        }

        private void OnScheduleModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Selecting a timeline only reloads the edit fields; it is not an edit.
            if (e.PropertyName == AuthoringTool.ScheduleModel.TimeLineSelectionProperty)
            {
                LoadSelectedTimeline();
                return;
            }

            IsUpdated = true;
            // A rename changes no timeline, so the week is not redrawn.
            if (e.PropertyName != "Name")
            {
                UpdateTables();
            }
        }

        #endregion
    }
}
