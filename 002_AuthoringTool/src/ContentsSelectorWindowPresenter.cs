/*
 * Drives a window that lists stored selector settings and lets the user edit a deep copy of the
 * selected one, then save, undo, add, remove, export or transfer it. OnShowing applies the saved
 * window size, fetches the setting manager, attaches window events and fills the view model; the
 * setting list itself is loaded only when the window's Loaded event calls Initialize. _baseSetting
 * holds the stored setting being edited, ViewModel.Setting holds its editable copy, and IsUpdated
 * marks unsaved edits. CheckUpdate is the gate consulted before switching, adding or closing, and
 * most changes are persisted through SaveProject and followed by a name-sorted reload that picks a
 * selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

using Garlatix;

namespace AuthoringTool
{
    /// <summary>
    /// ContentsSelectorWindowのプレゼンター
    /// </summary>
    public class ContentsSelectorWindowPresenter : WindowPresenter<ContentsSelectorWindow, ContentsSelectorWindowModel>
    {
        /// <summary>
        /// 編集前の基本となるSelectorSetting
        /// </summary>
        private SelectorSetting _baseSetting;
        /// <summary>
        /// SelectorSettingManager
        /// </summary>
        private SelectorSettingManager _settingManager;
        /// <summary>
        /// 保存処理を行っているかの判定フラグ
        /// </summary>
        private bool _isChecking;

        /// <summary>
        /// SelectorSettingが更新されたかの判定フラグ。
        /// </summary>
        public bool IsUpdated
        {
            // The flag is stored on the view model, so writing it here or through the view model
            // changes the same state.
            get { return ViewModel.IsUpdated; }
            set { ViewModel.IsUpdated = value; }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ContentsSelectorWindowPresenter()
        {
        }

        /// <summary>
        /// プロジェクトを保存します。
        /// </summary>
        /// <param name="isTerminate">保存後アプリケーションを終了するかどうか</param>
        /// <returns>保存が成功したかどうか</returns>
        private bool SaveProject(bool isTerminate = false)
        {
            // Stays null when the dialog's work never assigns it; null or a false result from
            // SaveAsync is read below as a failed save.
            bool? saveResult = null;
            // The save runs inside the progress dialog's callback, and its outcome is copied into
            // saveResult for the check below.
            MarqueeDialog.Show(Window, Properties.Resources.Msg_OnSaving, 
                Properties.Resources.Title_SavingProject, dialog =>
                {
                    saveResult = _settingManager.SaveAsync().Result;
                });
            if (saveResult != true)
            {
                // When terminating, a failed save does not block by itself: the user's answer to
                // the warning becomes the return value, so confirming lets the close proceed
                // without a successful save.
                if (isTerminate)
                {
                    return MessageBoxHelper.ConfirmWarning(Window,
                        Properties.Resources.Msg_ServiceCommunicationWarning);
                }
                MessageBoxHelper.ShowError(Window, Properties.Resources.Msg_ServiceCommunicationError);
                return false;
            }
            return true;
        }

        /// <summary>
        /// ウィンドウ表示直前に呼ばれます。
        /// </summary>
        protected override void OnShowing()
        {
            // 保存されているウィンドウサイズを反映
            var settings = SettingsManager.Instance.ApplicationSettings;
            // Both saved dimensions must exist; they are written back at the end of
            // OnWindowClosing.
            if (settings.InformationWidth.HasValue && settings.InformationHeight.HasValue)
            {
                Window.Width = settings.InformationWidth.Value;
                Window.Height = settings.InformationHeight.Value;
            }

            // Must be assigned before Loaded fires, because Initialize reloads the list through
            // this manager.
            _settingManager = ProjectManager.GetSelectorSettingManager();

            SetWindowEvents();
            InitializeViewModel();
        }
        /// <summary>
        /// Windowが閉じられるときのイベントハンドラ
        /// </summary>
        /// <param name="isTerminate">アプリケーションを終了するかどうか</param>
        /// <returns></returns>
        protected override bool OnWindowClosing(bool isTerminate = false)
        {
            // While the unsaved-changes prompt below is open, a second closing request returns
            // false at once instead of prompting again.
            if (_isChecking)
            {
                return false;
            }

            _isChecking = true;
            // isClosing makes Save skip its own SaveProject, since the project is saved
            // unconditionally just below.
            if (!CheckUpdate(null, true))
            {
                _isChecking = false;
                return false;
            }
            _isChecking = false;

            bool isSaved = SaveProject(isTerminate);

            // Handlers stay attached when the close is refused, so the still-open window keeps
            // working.
            if (isSaved)
            {
                RemoveWindowEvents();
            }

            // The size is recorded whether or not the close goes ahead.
            var settings = SettingsManager.Instance.ApplicationSettings;
            settings.InformationWidth = Window.Width;
            settings.InformationHeight = Window.Height;

            return isSaved;
        }

        private void InitializeViewModel()
        {
            // CanSettingButtonClick decides which commands are enabled for the current
            // _baseSetting.
            ViewModel.SettingButton = new RelayCommand<ContentSelectorWomdowCommand>(OnSettingButtonClicked, CanSettingButtonClick);
            // The view model's event and the window's event (see SetWindowEvents) share one
            // handler, so an edit from either source marks the setting as updated.
            ViewModel.SettingValueChanged += OnSettingValueChanged;

            // ProgramListBox
            var programManager = ProjectManager.Instance.ProgramManager;
            ViewModel.ProgramListBase = new List<Program>(programManager.GetAllPrograms());

            // ProgramGroupComboBox
            var progGroupList = programManager.GetAllProgramGroups().ToList();
            // Groups are sorted by name, then ShowAllGroup is put first so that index 0 selected
            // below starts on that entry.
            progGroupList = progGroupList.OrderBy(p => p.Name).ToList();
            progGroupList.Insert(0, ProgramManager.ShowAllGroup);

            ViewModel.ProgramGroupList = progGroupList;
            ViewModel.ProgramGroupSelectedIndex = 0;

        }

        private void SetWindowEvents()
        {
            Window.Loaded += OnWindowLoaded;

            Window.SettingSelectionChanged += OnSettingSelectionChanged;
            Window.ProgramListDragMove += OnProgramListDragMove;

            Window.SettingValueChanged += OnSettingValueChanged;
        }

        /// <summary>
        /// Detaches exactly the four handlers attached by SetWindowEvents.
        /// </summary>
        private void RemoveWindowEvents()
        {
            Window.Loaded -= OnWindowLoaded;

            Window.SettingSelectionChanged -= OnSettingSelectionChanged;
            Window.ProgramListDragMove -= OnProgramListDragMove;

            Window.SettingValueChanged -= OnSettingValueChanged;
        }

        /// <summary>
        /// Returns true when the caller may go on. No unsaved edits gives true at once; otherwise
        /// Cancel gives false, Yes returns Save's result, and No discards the edits through Undo
        /// without a second prompt. nextSettingID lets Save reselect the setting the user was
        /// switching to.
        /// </summary>
        private bool CheckUpdate(long? nextSettingID, bool isClosing = false)
        {
            if (!IsUpdated)
            {
                return true;
            }

            bool? result = MessageBoxHelper.BranchQuestion(Window, Properties.Resources.Msg_SettingsUpdated);
            if (!result.HasValue)
            {
                return false;
            }

            if (result.Value)
            {
                return Save(nextSettingID, isClosing);
            }
            else
            {
                return Undo(false);
            }
        }

        /// <summary>
        /// _baseSetting is cleared, and the first setting is selected, or none (-1) when the list
        /// is empty.
        /// </summary>
        private void Initialize()
        {
            _baseSetting = null;
            ReloadSettingList(() => { return ViewModel.SettingList.Count == 0 ? -1 : 0; });
        }

        private void ReloadSettingList(Func<int> selectedIndexUpdater)
        {
            ViewModel.SettingList = null;

            // The list is always sorted by name, so an index taken before a reload can point at a
            // different setting afterwards.
            var tmpSettingList = _settingManager.GetAllSettings().OrderBy(setting => setting.Name).ToList();
            ViewModel.SettingList = tmpSettingList;

            // The updater runs only after the new list is assigned, so every caller's lambda
            // searches the reloaded list.
            ViewModel.SettingSelectedIndex = selectedIndexUpdater();
        }

        private void SetEditTargetData()
        {
            // _baseSetting is the list's own instance and edits go to its deep copy, so Undo can
            // copy it again; a null selection leaves both null, which disables every command
            // except Add.
            _baseSetting = ViewModel.SelectedSetting;
            ViewModel.Setting = _baseSetting?.DeepCopy();

            IsUpdated = false;
        }

        /// <summary>
        /// Appends an increasing counter until the name is free: with the base name and "base (1)"
        /// taken, the loop yields "base (2)". ToDictionary throws ArgumentException if two listed
        /// settings share a name.
        /// </summary>
        private string GetNewSettingName()
        {
            int count = 1;
            var settingDict = ViewModel.SettingList.ToDictionary(setting => setting.Name);
            string newSettingName = Properties.Resources.NewSettingName;
            while (settingDict.ContainsKey(newSettingName))
            {
                newSettingName = $"{Properties.Resources.NewSettingName} ({count++})";
            }

            return newSettingName;
        }

        private void AddSetting()
        {
            // Unsaved edits to the current setting are resolved first; Cancel aborts the add.
            if (!CheckUpdate(null))
            {
                return;
            }

            var newSetting = new SelectorSetting(GetNewSettingName());
            _settingManager.AddSetting(newSetting);
            // DBにセーブしておく
            SaveProject();
            // The new setting is reselected by Id because its position in the name-sorted list is
            // not known beforehand.
            ReloadSettingList(() =>
            {
                var findSetting = ViewModel.SettingList.Where(setting => setting.Id == newSetting.Id).FirstOrDefault();
                return findSetting != null ? ViewModel.SettingList.IndexOf(findSetting) : -1;
            });
        }

        /// <summary>
        /// Rejects an empty name, and any name for which GetSelectorSettingEx returns a setting is
        /// treated as a clash. orgName is the stored name, passed so the manager can find the
        /// record being replaced.
        /// </summary>
        private bool Save(long? nextSettingID, bool isClosing = false)
        {
            string test = string.Empty;

            string nextName = ViewModel.Setting.Name;
            string orgName = _baseSetting.Name;
            if (string.IsNullOrEmpty(nextName))
            {
                test = Properties.Resources.Msg_EmptySettingName;
            }
            else if (_settingManager.GetSelectorSettingEx(nextName, orgName) != null)
            {
                test = string.Format(Properties.Resources.Msg_DuplicateSettingName, nextName);
            }
            if (!string.IsNullOrEmpty(test))
            {
                MessageBoxHelper.ShowError(Window, test);
                return false;
            }

            // Captured before the reload so the same setting is reselected; nextSettingID
            // overrides it, e.g. saving while switching from Id 3 to Id 7 reselects 7.
            long ID = _baseSetting.Id;
            // When the update fails, the method returns false and leaves IsUpdated set.
            if (_settingManager.UpdateSetting(ViewModel.Setting, orgName))
            {
                IsUpdated = false;
                // DBにセーブしておく
                if (!isClosing)
                {
                    SaveProject();
                }
                ReloadSettingList(() =>
                {
                    int index = -1;
                    // An empty list, or an Id not found, leaves the selection at -1.
                    if (ViewModel.SettingList.Count > 0)
                    {
                        if (nextSettingID != null)
                        {
                            ID = nextSettingID.Value;
                        }
                        var findSetting = ViewModel.SettingList.Where(setting => setting.Id == ID).FirstOrDefault();
                        if (findSetting != null)
                        {
                            index = ViewModel.SettingList.IndexOf(findSetting);
                        }
                    }
                    return index;
                });
                return true;
            }
            return false;
        }

        /// <summary>
        /// askUndo is true only for the Undo button. SetEditTargetData copies from
        /// ViewModel.SelectedSetting, which is the edited setting for the button and the newly
        /// chosen one when reached from a selection change.
        /// </summary>
        private bool Undo(bool askUndo)
        {
            if (askUndo && !MessageBoxHelper.ConfirmWarning(Window, Properties.Resources.Msg_ConfirmUpdateCancel))
            {
                return false;
            }

            SetEditTargetData();

            return true;
        }

        private void Export()
        {
            var dialog = new FolderBrowserDialog
            {
                Caption = Properties.Resources.Export_Caption,
                Owner = Window
            };

            if (dialog.ShowDialog() != true)
            {
                return;
            }

            // 出力ファイルと同名のファイル(ディレクトリ)がデータディレクトリ以下にあるとエクスポート時にエラーとなるため、チェックを行う
            if (!AiringFileCreator.CheckDataDirectory(Window, dialog.FolderPath))
            {
                return;
            }

            // The stored selected setting is exported, not ViewModel.Setting, so unsaved edits are
            // not included.
            var setting = ViewModel.SelectedSetting;
            var marquee = new MarqueeDialog()
            {
                Title = Properties.Resources.Export_Title_SelectInfo,
                Owner = Window
            };
            // The task returns null on success or an error message; the continuation shows the
            // result on the UI thread and closes the marquee, whose ShowDialog below blocks until
            // then.
            Task.Run<string>(() =>
            {
                marquee.SetMessageText(Properties.Resources.Export_Preparing);
                string content = String.Empty;
                ValidCheckResult validResult = SelectorSettingHelper.IsValidSelectorSetting(setting, out content);
                if (validResult != ValidCheckResult.OK)
                {
                    return ValidCheckResultHelper.GetValidCheckResultMessage(validResult, content);
                }

                marquee.SetMessageText(Properties.Resources.Export_Message);
                if (!AiringFileCreator.CreateSelectInformationExportFile(setting, dialog.FolderPath))
                {
                    return Properties.Resources.Export_Fail;
                }

                // 操作ログを記録
                ControlLogManager.GetControlLogManager().RecordExportSelectorSettingAsync(setting.Name, dialog.FolderPath).Wait();

                return null;
            }).ContinueWith(task =>
            {
                Window.Dispatcher.Invoke(() =>
                {
                    string resultMessage = task.IsFaulted ? task.Exception.GetBaseException().Message : task.Result;

                    marquee.Close();
                    if (String.IsNullOrEmpty(resultMessage))
                    {
                        MessageBoxHelper.ShowInformation(Window, Properties.Resources.Export_Success);
                    }
                    else
                    {
                        MessageBoxHelper.ShowError(Window, resultMessage);
                    }
                });
            });
            marquee.ShowDialog();
        }

        private void Remove()
        {
            if (!MessageBoxHelper.ConfirmWarning(Window, string.Format(Properties.Resources.Msg_RemoveData, _baseSetting.Name)))
            {
                return;
            }
            // Pending edits are dropped because the setting being edited is deleted.
            IsUpdated = false;

            // The index is taken in the old list; after the reload the same index points at the
            // next setting by name. Example: with three settings, removing index 2 gives count 2,
            // equal to index, so index 1 is selected; removing the only setting selects -1.
            int index = ViewModel.SettingList.IndexOf(_baseSetting);
            _settingManager.RemoveSetting(_baseSetting.Name);
            SaveProject();
            ReloadSettingList(() =>
            {
                int count = ViewModel.SettingList.Count;
                if (count == 0)
                {
                    index = -1;
                }
                else
                {
                    if (count == index)
                    {
                        index = count - 1;
                    }
                }
                return index;
            });
        }

        private void Transfer()
        {
            if (ViewModel.Setting == null)
            {
                return;
            }

            // Transfer uses the edit copy, so unsaved edits are included, unlike Export.
            if (ViewModel.Setting.ProgramKeyPairs.Count == 0)
            {
                MessageBoxHelper.ShowWarning(Window, Properties.Resources.Msg_EmptyTimeline);
                return;
            }

            var transfereDialog = new SelectorTransferDialog();
            transfereDialog.ShowDialog(Window, ViewModel.Setting);
        }

        /// <summary>
        /// Only a DataGridRow carrying a Program starts a drag; the drop target must read the same
        /// PROGRAM_DROP_DATA_FMT format. DoDragDrop blocks until the drop ends.
        /// </summary>
        private void ProgramDragStart(object sender, object data)
        {
            DataGridRow dragObject = sender as DataGridRow;
            if (dragObject == null)
            {
                return;
            }
            Program targetProgram = data as Program;
            if (targetProgram == null)
            {
                return;
            }
            DataObject DropData = new DataObject(TenKeyControl.PROGRAM_DROP_DATA_FMT, targetProgram);
            DragDrop.DoDragDrop(dragObject, DropData, DragDropEffects.Copy);

        }

        private void OnSettingButtonClicked(ContentSelectorWomdowCommand command)
        {
            switch (command)
            {
                case ContentSelectorWomdowCommand.Add:
                    AddSetting();
                    break;
                case ContentSelectorWomdowCommand.Save:
                    // null keeps the current setting selected after the reload.
                    Save(null);
                    break;
                case ContentSelectorWomdowCommand.Undo:
                    Undo(true);
                    break;
                case ContentSelectorWomdowCommand.Remove:
                    Remove();
                    break;
                case ContentSelectorWomdowCommand.Export:
                    Export();
                    break;
                case ContentSelectorWomdowCommand.Transfer:
                    Transfer();
                    break;
                default:
                    break;
            }
        }

        private bool CanSettingButtonClick(ContentSelectorWomdowCommand command)
        {
            switch (command)
            {
                case ContentSelectorWomdowCommand.Add:
                    return true;
                case ContentSelectorWomdowCommand.Save:
                case ContentSelectorWomdowCommand.Undo:
                case ContentSelectorWomdowCommand.Remove:
                case ContentSelectorWomdowCommand.Export:
                case ContentSelectorWomdowCommand.Transfer:
                    return _baseSetting != null;
                default:
                    break;
            }
            return false;
        }

        /// <summary>
        /// Reselecting the same Id does nothing, which also stops the call caused by reverting the
        /// selection below. With unsaved edits, the prospective setting's Id goes to CheckUpdate;
        /// if the user cancels or saving fails, the list is pointed back at _baseSetting and the
        /// edit copy is kept.
        /// </summary>
        private void SettingSelectionChange()
        {
            var selectedSetting = ViewModel.SelectedSetting;
            if (_baseSetting != null && selectedSetting != null)
            {
                if (_baseSetting.Id == selectedSetting.Id)
                {
                    return;
                }

                if (IsUpdated)
                {
                    int nextIndex = ViewModel.SettingSelectedIndex;
                    SelectorSetting nextSetting = null;
                    if (nextIndex >= 0 && nextIndex < ViewModel.SettingList.Count)
                    {
                        nextSetting = ViewModel.SettingList[nextIndex];
                    }

                    if (!CheckUpdate(nextSetting?.Id))
                    {
                        ViewModel.SettingSelectedIndex = ViewModel.SettingList.IndexOf(_baseSetting);
                        return;
                    }
                }
            }

            SetEditTargetData();
        }

        private void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            Initialize();
        }

        private void OnSettingSelectionChanged(object sender, object data)
        {
            SettingSelectionChange();
        }
        private void OnProgramListDragMove(object sender, object data)
        {
            ProgramDragStart(sender, data);
        }

        private void OnSettingValueChanged(object sender, object data)
        {
            // Any value change from the window or the view model marks the copy as unsaved.
            IsUpdated = true;
        }
    }
}
