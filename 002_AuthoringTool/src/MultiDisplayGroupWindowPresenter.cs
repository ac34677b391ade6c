/*
 * Edits the multi-display groups held by the project's device manager. A combo box picks a group,
 * and a deep copy of it becomes the edit model, so the listed original stays unchanged until Save
 * hands the copy to the manager. Creating a group, switching the selection and closing the window
 * first go through CheckUpdate, which asks whether to save or discard pending edits. After each
 * change the group list is rebuilt from the manager and a callback recomputes the selected index.
 * Transfer events, subscribed in OnShowing, refresh each group's in-transfer flag on the UI
 * thread.
 */
using System;
using System.Linq;
using System.Windows;

using Garlatix;

namespace AuthoringTool
{
    public class MultiDisplayGroupWindowPresenter : WindowPresenter<MultiDisplayGroupWindow, MultiDisplayGroupWindowModel>
    {
        #region プロパティ定義

        /// <summary>
        /// データが更新されている場合はTrueとする.
        /// </summary>
        private bool IsUpdated
        {
            // The flag lives only in the view model; the presenter keeps no copy of its own.
            get { return this.ViewModel.IsUpdated; }
            set { this.ViewModel.IsUpdated = value; }
        }

        /// <summary>
        /// オーナーウィンドウ (親ウィンドウ).
        /// </summary>
        public Window Owner
        {
            get;
            set;
        }

        /// <summary>
        /// 全体のスケールを取得します。
        /// </summary>
        public int MultiGroupScale
        {
            get
            {
                // Read live from the view model, which OnShowing seeds from the application
                // settings.
                return ViewModel.ScaleValue;
            }
        }
        #endregion

        #region 初期化処理, 終了処理

        /// <summary>
        /// Assigned in OnShowing; every handler below assumes OnShowing has already run.
        /// </summary>
        private DeviceManager _manager;

        public MultiDisplayGroupWindow Control;

        /// <summary>
        /// 元となるグループ.
        /// </summary>
        private MultiDisplayGroupModel _baseMultiDisplayGroup;

        /// <summary>
        /// 初期化処理
        /// </summary>
        protected override void OnShowing()
        {
            ApplicationSettings settings = SettingsManager.Instance.ApplicationSettings;
            _manager = ProjectManager.Instance.DeviceManager;

            // Starting with no base group makes the first selection change skip the Id comparison
            // and load its group directly.
            _baseMultiDisplayGroup = null;

            // Event定義
            Window.ContentRendered += Window_ContentRendered;
            // These two handlers are assigned with = rather than +=, so each showing sets them
            // again instead of adding to them.
            Window.ComboSelectionChanged = OnComboSelectionChanged;
            Window.LayoutSetting = OnLayoutSetting;
            Window.Loaded += Window_Loaded;
            // The command's enabled state per button comes from CanGroupButtonClick.
            ViewModel.GroupButton = new RelayCommand<MultiDisplayGroupButtonType>(OnGroupButtonClicked, CanGroupButtonClick);
            ViewModel.ScaleValue = settings.MultiGroupScale;
            // Removed again at the end of OnWindowClosing.
            TransferManager.GetTransferManager().DeviceTransferUpdated += OnTransferChanged;

            // The saved size is applied only when both width and height were stored; otherwise the
            // window keeps its declared size.
            if (settings.MultiDisplayGroupWidth.HasValue && settings.MultiDisplayGroupHeight.HasValue)
            {
                Window.Width = settings.MultiDisplayGroupWidth.Value;
                Window.Height = settings.MultiDisplayGroupHeight.Value;
            }


            // 初期状態 - グループ一覧コンボボックスの未選択状態を解除
            ViewModel.MultiDisplayGroupSelectedIndex = -1;

            // グループ一覧更新
            this.ReloadMultiDisplayGroupList(
                () => { return ViewModel.MultiDisplayGroupList.Count == 0 ? -1 : 0; }
            );
        }

        /// <summary>
        /// 終了処理
        /// </summary>
        /// <param name="isTerminate">アプリケーションが終了する場合はTrue、それ以外はFalse.</param>
        protected override bool OnWindowClosing(bool isTerminate = false)
        {
            // A false result means the user cancelled, a save failed, or a check was already
            // running, and the window stays open.
            if (!this.CheckUpdate(null))
            {
                return false;
            }

            // The size is written to the settings before the project save, so it is kept whatever
            // the save returns.
            ApplicationSettings settings = SettingsManager.Instance.ApplicationSettings;
            settings.MultiDisplayGroupWidth = Window.Width;
            settings.MultiDisplayGroupHeight = Window.Height;

            bool? saveResult = null;
            // The action runs while the progress dialog is shown; .Result blocks until SaveAsync
            // finishes, and a null result counts as failure below.
            MarqueeDialog.Show(Window, Properties.Resources.Msg_OnSaving, Properties.Resources.Title_SavingProject,
                    (dialog) =>
                    {
                        saveResult = _manager.SaveAsync().Result;
                    }
                );

            if (saveResult != true)
            {
                // When the application is terminating, the user chooses whether to close anyway.
                // On a normal close an error is shown and the window stays open.
                if (isTerminate)
                {
                    return MessageBoxHelper.ConfirmWarning(Window,
                        Properties.Resources.Msg_ServiceCommunicationWarning);
                }
                else
                {
                    MessageBoxHelper.ShowError(Window, Properties.Resources.Msg_ServiceCommunicationError);
                    return false;
                }

            }

            TransferManager.GetTransferManager().DeviceTransferUpdated -= this.OnTransferChanged;
            return true;
        }
        #endregion

        #region 更新チェック処理

        /// <summary>
        /// Re-entry guard: a nested CheckUpdate made while the question box is open returns false
        /// instead of opening a second box.
        /// </summary>
        private bool _isChecking = false;

        /// <summary>
        /// 情報が更新された場合の更新要否チェック 
        /// </summary>
        /// <param name="nextIndex">次のコンボボックスのインデックス</param>
        /// <param name="isClosing">アプリケーション終了時チェックはTrue、それ以外はFalse.</param>
        /// <returns></returns>
        public bool CheckUpdate(int? nextIndex, bool isClosing = false)
        {
            if (_isChecking)
            {
                return false;
            }
            // With no pending edits the caller may proceed at once.
            if (!IsUpdated)
            {
                return true;
            }
            bool result = false;
            _isChecking = true;
            // Three-way answer: true saves, false discards through Undo(false) with no second
            // confirmation, and null (cancel) returns false.
            switch (MessageBoxHelper.BranchQuestion(this.Owner, Properties.Resources.Msg_SettingsUpdated))
            {
                case true:
                    // nextIndex is passed on so that the reload after saving lands on the item the
                    // user was moving to.
                    result = Save(nextIndex, isClosing);
                    break;
                case false:
                    result = Undo(false);
                    break;
                default:
                    result = false;
                    break;

            }
            _isChecking = false;

            return result;
        }

        /// <summary>
        /// マルチグループの変更に伴ったデバイス設置リストの初期化
        /// </summary>
        private void InitializeDeviceList()
        {
            // The group filter list is sorted by name and ShowAllGroup is pinned at index 0, so
            // selecting index 0 shows every device.
            ViewModel.DeviceListBase = ProjectManager.GetDeviceManager().GetAllDevices().Select(device => new DeviceListItem(device)).ToList();

            var groupList = _manager.GetAllDeviceGroups().ToList();
            groupList = groupList.OrderBy(d => d.Name).ToList();
            groupList.Insert(0, DeviceManager.ShowAllGroup);

            ViewModel.DeviceGroupList = groupList;
            ViewModel.SelectedGroupIndex = 0;
            ViewModel.SelectedColumnIndex = 0;
        }

        #endregion

        #region データ取得、及びUI変更処理

        /// <summary>
        /// マルチグループ一覧を更新します。
        /// </summary>
        /// <param name="selectedIndexUpdater">選択されているインデックスを更新するファンクション。</param>
        private void ReloadMultiDisplayGroupList(Func<int> selectedIndexUpdater)
        {
            // Fresh wrapper objects are built from the manager each time. Transfer flags are
            // recomputed before the selection index is set, so they are ready when the selected
            // group is copied for editing.
            ViewModel.MultiDisplayGroupList = null;
            ViewModel.MultiDisplayGroupList = _manager.GetAllMultiDisplayGroups().Select(group => new MultiDisplayGroupModel(group)).ToList();
            InitializeTransferStatus();
            // 選択されているインデックス更新
            ViewModel.MultiDisplayGroupSelectedIndex = selectedIndexUpdater.Invoke();
        }

        /// <summary>
        /// 編集対象のデータを読み込み、インスタンスのデータにセットする.
        /// </summary>
        private void SetEditTargetData()
        {
            // 元データ
            _baseMultiDisplayGroup = ViewModel.SelectedMultiDisplayGroup;
            // The deep copy of SourceGroup keeps edits away from the listed group. With no
            // selection there is no edit model, which disables Save, Undo, Remove and Schedule in
            // CanGroupButtonClick.
            ViewModel.MultiDisplayGroupModel = _baseMultiDisplayGroup == null ? null :
            new MultiDisplayGroupModel(SerializationHelper.DeepCopy<MultiDisplayGroup>(_baseMultiDisplayGroup.SourceGroup));
            if (ViewModel.MultiDisplayGroupModel != null)
            {
                // InTransfer is held on the wrapper, not on SourceGroup, so it is carried over by
                // hand.
                ViewModel.MultiDisplayGroupModel.InTransfer = _baseMultiDisplayGroup.InTransfer;
            }
            // A freshly loaded copy counts as unchanged.
            IsUpdated = false;
        }

        #endregion

        #region ボタン押下時処理
        /// <summary>
        /// Called from Window_Loaded; it has no body.
        /// </summary>
        public void Loaded()
        {
        }

        /// <summary>
        /// 新規マルチグループを追加する
        /// </summary>
        private void AddNewGroup()
        {

            // Pending edits are resolved first; cancelling there also cancels the creation.
            if (!CheckUpdate(null))
            {
                return;
            }

            CreateMultiDisplayGroupDialog dialog = new CreateMultiDisplayGroupDialog();
            // Only an explicit false result stops here.
            if (dialog.ShowDialog(this.Window) == false)
            {
                return;
            }

            var group = new MultiDisplayGroup()
            {
                Name = GetNewGroupName(),
                Rows = dialog.Rows,
                Columns = dialog.Columns,
                Resolution = dialog.Resolution.Value,
                Direction = dialog.Direction.Value
            };
            // The reload callback below selects the last entry, which it takes to be the group
            // just added.
            this._manager.AddMultiDisplayGroup(group);

            // グループ一覧更新かつ新しく追加したインデックスにセットする
            ReloadMultiDisplayGroupList(
                () => { return ViewModel.MultiDisplayGroupList.Count - 1; }
            );
        }

        /// <summary>
        /// グループを削除する.
        /// </summary>
        private void RemoveGroup()
        {
            // Relies on a selected base group; Remove is enabled only when an edit model exists,
            // and one exists only when a base group was selected.
            if (!MessageBoxHelper.ConfirmWarning(this.Owner, string.Format(Properties.Resources.Msg_RemoveData, _baseMultiDisplayGroup.Name)))
            {
                return;
            }

            // Pending edits are dropped without asking, so the removal is not interrupted by
            // CheckUpdate.
            IsUpdated = false;
            // 最後に選択していたグループのインデックス
            int selectedIndex = ViewModel.MultiDisplayGroupList.IndexOf(_baseMultiDisplayGroup);

            // Devices still scheduled by this group lose that schedule before the group itself is
            // removed.
            ClearChildrenSchedule(_baseMultiDisplayGroup.SourceGroup);
            _manager.RemoveMultiDisplayGroup(_baseMultiDisplayGroup.Name);

            ReloadMultiDisplayGroupList(
                () =>
                {
                    // Example: with three groups and the last one (index 2) removed, cnt becomes
                    // 2, which equals selectedIndex, so index 1 is selected. Removing index 0
                    // keeps index 0, which is now the former second group. An empty list gives -1.
                    int cnt = ViewModel.MultiDisplayGroupList.Count;
                    if (cnt == 0)
                    {
                        selectedIndex = -1;
                    }
                    else if (cnt == selectedIndex)
                    {
                        selectedIndex = cnt - 1;
                    }
                    return selectedIndex;
                }
            );
        }

        /// <summary>
        /// 登録処理を行う.
        /// </summary>
        private bool Save(int? nextIndex, bool isClosing = false)
        {
            // グループ名入力チェック
            string message = string.Empty;
            // The name must be non-empty. A non-null result from GetMultiDisplayGroupEx for the
            // new name and the original name counts as a duplicate.
            string name = ViewModel.MultiDisplayGroupModel.Name;
            string baseName = _baseMultiDisplayGroup.Name;
            if (string.IsNullOrEmpty(name))
            {
                message = Properties.Resources.Msg_EmptyGroupName;
            }
            else if (_manager.GetMultiDisplayGroupEx(name, baseName) != null)
            {
                message = string.Format(Properties.Resources.Msg_DuplicateGroupName, name);
            }

            if (!string.IsNullOrEmpty(message))
            {
                MessageBoxHelper.ShowWarning(this.Owner, message);
                return false;
            }
            // Cleared before the update attempt; the failure branch sets it back to true.
            ViewModel.MultiDisplayGroupModel.IsUpdated = false;
            // 最後に選択していたグループのインデックス
            int selectedIndex = ViewModel.MultiDisplayGroupList.IndexOf(_baseMultiDisplayGroup);

            ViewModel.MultiDisplayGroupModel.DisplayNumChanged();

            MultiDisplayGroup source = ViewModel.MultiDisplayGroupModel.SourceGroup;

            // If a scheduled group's device membership changed, the schedule is dropped. The
            // original group's devices lose it, the edited copy's ScheduleId becomes -1, and the
            // user is warned.
            if (source.ScheduleId != -1 && CheckDeviceList())
            {
                ClearChildrenSchedule(_baseMultiDisplayGroup.SourceGroup);
                source.ScheduleId = -1;
                MessageBoxHelper.ShowWarning(Window, Properties.Resources.Msg_MultiGroupDevicesChanged);
            }

            // The original name is passed as well, so a renamed group still reaches its existing
            // entry.
            if (_manager.UpdateMultiDisplayGroup(source, baseName))
            {
                // With isClosing set, the project is not saved here and only the in-memory update
                // stands.
                if (!isClosing)
                {
                    bool? saveResult = null;
                    MarqueeDialog.Show(Owner, Properties.Resources.Msg_OnSaving, Properties.Resources.Title_SavingProject,
                        (dialog) =>
                        {
                            saveResult = ProjectManager.GetDeviceManager().SaveAsync().Result;
                        }
                    );

                    // On a failed save an error is shown and false is returned without reloading
                    // the list.
                    if (saveResult != true)
                    {
                        MessageBoxHelper.ShowError(Owner, Properties.Resources.Msg_ServiceCommunicationError);
                        return false;
                    }
                }

                IsUpdated = false;

                // 一覧更新
                ReloadMultiDisplayGroupList(
                    () =>
                    {
                        // Example: with 4 groups and nextIndex 2, item 2 is selected. With
                        // nextIndex null or out of range, the index of the group just edited is
                        // kept.
                        int cnt = ViewModel.MultiDisplayGroupList.Count;
                        if (cnt == 0)
                        {
                            selectedIndex = -1;
                        }
                        else if (nextIndex != null && nextIndex >= 0 && nextIndex < cnt)
                        {
                            selectedIndex = (int)nextIndex;
                        }
                        return selectedIndex;
                    }
                );
            }
            else
            {
                // The update failed: nothing is reloaded and the edits stay pending.
                ViewModel.MultiDisplayGroupModel.IsUpdated = true;
                return false;
            }

            return true;
        }

        private void CheckTransitionWindow()
        {
            // Offered only after an explicit successful save, passing the saved group to the
            // program window.
            if (MessageBoxHelper.ConfirmQuestion(Owner,
                 Properties.Resources.Msg_TransitionToProgramWindow))
            {
                OnWindowTransitionRequested(new WindowTransitionRequestEventArgs(LauncherControlMenus.Program, ViewModel.MultiDisplayGroupModel.SourceGroup));
            }
        }

        /// <summary>
        /// 編集された情報を取り消す.
        /// </summary>
        private bool Undo(bool askUndo)
        {
            // The Undo button passes true and asks first. CheckUpdate passes false because the
            // user has already chosen to discard.
            if (askUndo && !MessageBoxHelper.ConfirmWarning(Owner, Properties.Resources.Msg_ConfirmUpdateCancel))
            {
                return false;
            }
            ViewModel.MultiDisplayGroupModel.IsUpdated = false;
            // Reloads a fresh copy from the untouched base group.
            SetEditTargetData();
            return true;
        }

        private string GetNewGroupName()
        {
            // Tries the plain name, then "(1)", "(2)" and so on. Example: if the plain name and
            // "(1)" both exist, "(2)" is returned.
            string name = Properties.Resources.NewGroup;
            int i = 1;
            while (true)
            {
                if (_manager.GetMultiDisplayGroup(name) == null)
                {
                    return name;
                }
                name = string.Format("{0} ({1})", Properties.Resources.NewGroup, i++);
            }
        }

        #endregion

        #region コンボボックスイベント処理

        /// <summary>
        /// グループ一覧選択変更時の処理
        /// </summary>
        public void MultiDisplayGroupSelectionChange()
        {
            // 別のグループが選択されている場合は更新フラグの確認
            var currentGroup = ViewModel.SelectedMultiDisplayGroup;
            // Groups are compared by Id because a reload creates new wrapper objects; reselecting
            // the same group keeps the current edit copy.
            if (this._baseMultiDisplayGroup != null && currentGroup != null)
            {
                if (_baseMultiDisplayGroup.Id == currentGroup.Id)
                {
                    return;
                }
                else
                {
                    if (this.IsUpdated)
                    {
                        // If the check is cancelled or fails, the combo box is moved back to the
                        // base group's index.
                        if (!this.CheckUpdate(ViewModel.MultiDisplayGroupSelectedIndex, false))
                        {
                            this.ViewModel.MultiDisplayGroupSelectedIndex =
                                ViewModel.MultiDisplayGroupList.IndexOf(_baseMultiDisplayGroup);
                            return;
                        }
                    }
                }
            }
            // Reached on the first selection, when either side is null, or once pending edits are
            // resolved.
            SetEditTargetData();
        }
        #endregion

        #region ボタン処理
        private void OnGroupButtonClicked(MultiDisplayGroupButtonType type) {
            switch (type)
            {
                case MultiDisplayGroupButtonType.Create:
                    this.AddNewGroup();
                    break;
                case MultiDisplayGroupButtonType.Save:
                    // Save runs only when the edit model has pending changes; after success the
                    // move to the program window is offered.
                    if (ViewModel.MultiDisplayGroupModel.IsUpdated)
                    {
                        if (this.Save(null, false))
                        {
                            this.CheckTransitionWindow();
                        }
                    }
                    break;
                case MultiDisplayGroupButtonType.Undo:
                    this.Undo(true);
                    break;
                case MultiDisplayGroupButtonType.Remove:
                    this.RemoveGroup();
                    break;

            }
        }

        /// <summary>
        /// CanExecute for every button. Save needs an edit model that is IsAvailable; Undo, Remove
        /// and Schedule need any edit model; unknown types are disabled.
        /// </summary>
        private bool CanGroupButtonClick(MultiDisplayGroupButtonType type)
        {
            if (ViewModel == null)
            {
                return false;
            }

            switch (type)
            {
                case MultiDisplayGroupButtonType.Create:
                    return true;
                case MultiDisplayGroupButtonType.Save:
                    if (ViewModel.MultiDisplayGroupModel == null || ViewModel.MultiDisplayGroupModel.IsAvailable == false)
                    {
                        return false;
                    }
                    return true;

                case MultiDisplayGroupButtonType.Undo:
                case MultiDisplayGroupButtonType.Remove:
                case MultiDisplayGroupButtonType.Schedule:
                    return ViewModel.MultiDisplayGroupModel != null;

                default:
                    break;
            }
            return false;
        }

        #endregion 

        #region 更新チェック
        /// <summary>
        /// True when the membership differs. An original with no devices always gives false, and
        /// differing counts give true. Otherwise it is true when an old ID is missing from the new
        /// list. Example: old {1,2} and new {2,1} give false; new {1,3} gives true.
        /// </summary>
        private bool CheckDeviceList()
        {
            MultiDisplayGroup oldGroup = _baseMultiDisplayGroup.SourceGroup;
            MultiDisplayGroup newGroup = ViewModel.MultiDisplayGroupModel.SourceGroup;


            if(oldGroup.DeviceList.Count == 0)
            {
                return false;
            }
            if(oldGroup.DeviceList.Count != newGroup.DeviceList.Count)
            {
                return true;
            }

            if (oldGroup.DeviceList.Where(info1 => newGroup.DeviceList.FirstOrDefault(info2 => info2.DeviceID == info1.DeviceID) != null).Count() ==
                    oldGroup.DeviceList.Count)
            {
                return false;
            }

            return true;
        }
        #endregion

        #region スケジュール削除処理

        /// <summary>
        /// Only devices whose ScheduleId equals the group's are reset to -1. IDs with no matching
        /// device are skipped.
        /// </summary>
        private void ClearChildrenSchedule(MultiDisplayGroup group)
        {
            var devices = ProjectManager.GetDeviceManager().GetAllDevices();

            foreach (var info in group.DeviceList)
            {
                var device = devices.FirstOrDefault(dev => dev.Id == info.DeviceID);
                if(device != null && device.ScheduleId == group.ScheduleId)
                {
                    device.ScheduleId = -1;
                }
            }
        }
        #endregion

        #region スケジュール処理
        /// <summary>
        /// A device counts as transferring when its status is Preparing, InProgress or Completed.
        /// </summary>
        private bool CheckTransferStatus(Device device)
        {
            TransferInfo.TransferStatus status = device.Status;

            // Preparing, InProgress and Completed count as transferring; every other status does
            // not.
            switch (status)
            {
                case TransferInfo.TransferStatus.Preparing:
                case TransferInfo.TransferStatus.InProgress:
                case TransferInfo.TransferStatus.Completed:
                    return true;
                default:
                    break;
            }

            return false;
        }

        /// <summary>
        /// A device counts only if it is in the group, shares the group's schedule and is
        /// transferring.
        /// </summary>
        private bool DeviceInTransfer(MultiDisplayGroup group, Device device)
        {
            if (group.DeviceList.FirstOrDefault(info => info.DeviceID == device.Id) != null)
            {
                if (group.ScheduleId == device.ScheduleId && CheckTransferStatus(device))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A group is flagged when any device qualifies for it.
        /// </summary>
        private void InitializeTransferStatus()
        {
            var devices = ProjectManager.GetDeviceManager().GetAllDevices();
            foreach (var group in ViewModel.MultiDisplayGroupList)
            {
                Device device = devices.FirstOrDefault(dev => DeviceInTransfer(group.SourceGroup, dev));
                group.InTransfer = device != null;
            }
        }

        /// <summary>
        /// Only groups containing the changed device are re-evaluated. The flag is mirrored onto
        /// the edit model because it is a separate copy.
        /// </summary>
        private void UpdateTransferStatus(Device device)
        {
            var devices = ProjectManager.GetDeviceManager().GetAllDevices();
            foreach (var group in ViewModel.MultiDisplayGroupList.Where(group => group.SourceGroup.DeviceList.FirstOrDefault(info => info.DeviceID == device.Id) != null))
            {
                Device dev = devices.FirstOrDefault(d => DeviceInTransfer(group.SourceGroup, d));
                group.InTransfer = dev != null;
                if(group.Id == ViewModel.MultiDisplayGroupModel?.Id)
                {
                    ViewModel.MultiDisplayGroupModel.InTransfer = group.InTransfer;
                }
            }
        }
        #endregion

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // The device list and filter are built once the window content has rendered.
            InitializeDeviceList();
        }
        private void OnComboSelectionChanged(object sender, object data)
        {
            this.MultiDisplayGroupSelectionChange();
        }

        /// <summary>
        /// The rows and columns button: the setting menu opens with the edited group's grid, and
        /// its OK sets the group's rows and columns.
        /// </summary>
        private void OnLayoutSetting(object sender, object data)
        {
            var group = ViewModel.MultiDisplayGroupModel;
            if (group == null)
            {
                return;
            }
            var menu = new MultiDisplaySettingMenu();
            // OK writes the chosen grid to the view model's Rows and Columns rather than to the
            // group directly.
            menu.MultiDisplayMenuOKClicked = (s, e) =>
            {
                ViewModel.Rows = menu.RowNum;
                ViewModel.Columns = menu.ColumnNum;
            };
            menu.Show(Window, new MultiDisplayLayout(group.Rows, group.Columns));
        }

        private void Window_Loaded(object sender, object data)
        {
            this.Loaded();
        }

        private void OnTransferChanged(object sender, DeviceTransferInfoArgs e)
        {
            // Transfer events may arrive off the UI thread; they are marshalled with a synchronous
            // Dispatcher.Invoke.
            if (Window.Dispatcher.CheckAccess())
            {
                UpdateTransferStatus(e.Device);
            }
            else
            {
                Window.Dispatcher.Invoke(() => {
                    UpdateTransferStatus(e.Device);
                });
            }
        }
    }
}
