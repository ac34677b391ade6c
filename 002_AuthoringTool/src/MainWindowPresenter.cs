/*
 * Switches one main window between a login mode and a launcher mode by swapping its DataContext
 * between a LoginModeModel and a LauncherModeModel. ShowWindow starts in login mode. The login
 * button runs ExecuteLoginAsync on a worker task, which registers the first user if there are
 * none, logs in and loads the project, and on success the dispatcher switches the window to
 * launcher mode. Launcher menus open content windows from a dictionary of presenters, one at a
 * time, tracked by _currentContent and _currentMenu. Each mode's window position and monitor are
 * saved to ApplicationSettings when leaving that mode and when closing, and restored on every size
 * change.
 */
using AuthoringTool.Properties;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Globalization;
using Garlatix;

namespace AuthoringTool
{
    /// <summary>
    /// メインウィンドウのためのプレゼンター
    /// </summary>
    public class MainWindowPresenter
    {
        /// <summary>
        /// File names in the backup folder must match this format exactly: 14 digits for year,
        /// month, day, hour, minute and second, with no extension.
        /// </summary>
        private readonly string _timeStampFormat = "yyyyMMddHHmmss";

        /// <summary>
        /// Presenter of the open content window, or null when none is open; set by
        /// OpenContentWindow and cleared by OnContentWindowClosing.
        /// </summary>
        private IPresenter _currentContent;
        /// <summary>
        /// Menu of the open content window; OnContentWindowClosing sets it back to Close, which
        /// marks that no content window is open.
        /// </summary>
        private LauncherControlMenus _currentMenu;
        /// <summary>
        /// Built once in CreateLancherModeModel and reused after logout and login; stays null until
        /// the first successful login.
        /// </summary>
        private Dictionary<LauncherControlMenus, IPresenter> _contents;
        /// <summary>
        /// Fetched again in CreateLoginModeModel and AfterImportProject; IsRegisterMode reads its
        /// user count.
        /// </summary>
        private UserManager _userManager;
        private MainWindow _window;
        /// <summary>
        /// Replaced by a new instance each time SetLoginMode runs.
        /// </summary>
        private LoginModeModel _loginModel;
        /// <summary>
        /// Created on the first switch to launcher mode and kept after that; later logins only
        /// refresh its visibility.
        /// </summary>
        private LauncherModeModel _launcherModel;

        /// <summary>
        /// プレゼンターを初期化する
        /// </summary>
        public MainWindowPresenter()
        {
            // Creates and wires the window only; it stays hidden until ShowWindow.
            _window = CreateWindow();
        }

        /// <summary>
        /// メインウィンドウを生成し、登録する
        /// </summary>
        /// <returns>生成したメインウィンドウ</returns>
        private MainWindow CreateWindow()
        {
            MainWindow window = new MainWindow();

            // Lets BeforeWindowClose cancel a close request.
            window.Closing += this.WindowClosing;
            // The position is recalculated after each size change because SetWindowsLocation
            // clamps with ActualWidth and ActualHeight, which are only correct after layout.
            window.SizeChanged += Window_SizeChanged;

            return window;
        }

        /// <summary>
        /// ウィンドウの配置位置を設定する
        /// </summary>
        private void SetWindowsLocation()
        {
            // Reads the saved position of the mode the window is in now, so the DataContext must
            // be assigned before the resize that calls this.
            ApplicationSettings applicationSettings = SettingsManager.Instance.ApplicationSettings;
            double? posX = 0;
            double? posY = 0;
            string monitorName = string.Empty;
            // Any other DataContext, including null, uses the launcher values.
            if (_window.DataContext is LoginModeModel)
            {
                posX = applicationSettings.PosX;
                posY = applicationSettings.PosY;
                monitorName = applicationSettings.LoginMonitorName;
            }
            else
            {
                posX = applicationSettings.LancherPosX;
                posY = applicationSettings.LancherPosY;
                monitorName = applicationSettings.LauncherMonitorName;
            }

            bool isSettingFromSettings = false;
            // A saved position is used only if a monitor name was saved and ScreenHelper can still
            // find that monitor; otherwise the fallback below runs.
            ScreenHelper.ScreenInfo screen = string.IsNullOrEmpty(monitorName) ? null : ScreenHelper.GetScreenFrom(monitorName);
            if (posX != null && posY != null && screen != null)
            {
                double newX = posX.Value;
                double newY = posY.Value;
                System.Windows.Point point = new System.Windows.Point(newX, newY);
                // Keeps the window inside the saved monitor's scaled working area. Example: area 0
                // to 1920 wide, window 400 wide, saved X 1700; 1700 + 400 = 2100 > 1920, so newX =
                // 1520. If the window is wider than the area, say 2000, newX would be -80 and is
                // reset to Left 0.
                Rect workingArea = screen.GetScaledRect();
                if (workingArea.X > point.X)
                {
                    newX = workingArea.X;
                }
                if (workingArea.Right < point.X + _window.ActualWidth)
                {
                    newX = workingArea.Right - _window.ActualWidth;
                    if (workingArea.Left > newX)
                    {
                        newX = workingArea.Left;
                    }
                }
                // Same clamping on the vertical axis, with the top edge winning when the window is
                // taller than the area.
                if (workingArea.Top > point.Y)
                {
                    newY = workingArea.Top;
                }
                if (workingArea.Bottom < point.Y + _window.ActualHeight)
                {
                    newY = workingArea.Bottom - _window.ActualHeight;
                    if (workingArea.Top > newY)
                    {
                        newY = workingArea.Top;
                    }
                }
                _window.WindowStartupLocation = WindowStartupLocation.Manual;
                _window.Left = newX;
                _window.Top = newY;
                // Stops the default placement below from overriding the restored position.
                isSettingFromSettings = true;
            }

            if (!isSettingFromSettings)
            {
                // With no usable saved position, the launcher goes to the top-right corner of its
                // monitor's working area. Example: right edge 1920, width 300 gives Left 1620. An
                // empty area falls back to centring.
                if (_window.DataContext is LauncherModeModel)
                {
                    Rect workingArea = ScreenHelper.GetScreenWorkingAreaFrom(_window);
                    if (workingArea.IsEmpty)
                    {
                        _window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    }
                    else
                    {
                        _window.WindowStartupLocation = WindowStartupLocation.Manual;
                        _window.Left = workingArea.Right - _window.ActualWidth;
                        _window.Top = workingArea.Top;
                    }
                }
                else
                {
                    // The login screen has no corner placement and is always centred.
                    _window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                }
            }
        }

        /// <summary>
        /// メインウィンドウをログインモードにして表示する
        /// </summary>
        private void SetLoginMode()
        {
            // ウィンドウの位置を設定
            ApplicationSettings applicationSettings = SettingsManager.Instance.ApplicationSettings;
            // When leaving launcher mode, stores where the launcher was before the DataContext
            // changes. On the first call from ShowWindow the DataContext is not a launcher model,
            // so nothing is stored.
            if (_window.DataContext is LauncherModeModel)
            {
                ScreenHelper.ScreenInfo currentScreen = ScreenHelper.GetScreenFrom(_window);
                applicationSettings.LancherPosX = _window.Left;
                applicationSettings.LancherPosY = _window.Top;
                applicationSettings.LauncherMonitorName = currentScreen?.DeviceName ?? string.Empty;
            }

            // ログイン中のユーザーをログアウトする
            if (_userManager?.LoginedUser != null)
            {
                // Waits for the logout record on the calling thread so it finishes before
                // UserManager.Logout runs.
                ControlLogManager.GetControlLogManager().RecordUserLogoutAsync().Wait();
                _userManager.Logout();
            }

            // A new model resets the form to the default user from the settings, or to empty
            // fields in register mode.
            _loginModel = CreateLoginModeModel(this.OnLoginControlButtonClick);

            // Assigning the DataContext is what switches the visible screen.
            _window.DataContext = _loginModel;
        }

        /// <summary>
        /// プロジェクトのインポート後にログイン画面の表示を更新する
        /// </summary>
        private void AfterImportProject()
        {
            // Fetched again so that IsRegisterMode below reads the user list as it is after the
            // import.
            _userManager = UserManager.GetUserManager("AfterImportProject");

            // In register mode no user is prefilled.
            User loginUser = !this.IsRegisterMode ? SettingsManager.Instance.UserSettings.DefaultEnterUser : null;

            _loginModel.Title = this.IsRegisterMode ? Resources.Title_CreateNewUser : Resources.Title_Login;
            _loginModel.UserName = loginUser?.UserName ?? "";
            _loginModel.Password = loginUser?.Password ?? "";
            // Remember me is ticked only when a default user was stored.
            _loginModel.RememberMe = loginUser != null;
            _loginModel.LoginButtonText = this.IsRegisterMode ? Resources.Button_Regist : Resources.Button_Login;
        }

        /// <summary>
        /// メインウィンドウをランチャーモードにする
        /// </summary>
        private void SetLauncherMode()
        {
            // ログイン画面の位置を保存
            ApplicationSettings applicationSettings = SettingsManager.Instance.ApplicationSettings;
            // Stores the login screen position before switching, so the next login screen can be
            // restored to it.
            ScreenHelper.ScreenInfo currentScreen = ScreenHelper.GetScreenFrom(_window);
            applicationSettings.PosX = _window.Left;
            applicationSettings.PosY = _window.Top;
            applicationSettings.LoginMonitorName = currentScreen?.DeviceName ?? string.Empty;

            // The dictionary of content presenters is built only with the first model, so the open
            // presenters survive logout and login.
            if (_launcherModel == null)
            {
                _launcherModel = CreateLancherModeModel(this.OnLauncherControlMeneSelect);
            }
            else
            {
                // The logged-in user may differ from the previous session, so the
                // administrator-only visibility is recalculated.
                UpdateLancherModeModel(_launcherModel);
            }

            _window.DataContext = _launcherModel;
        }

        /// <summary>
        /// Wraps the handler in a RelayCommand with a LoginControlButtons parameter, so every login
        /// button goes through OnLoginControlButtonClick.
        /// </summary>
        private LoginModeModel CreateLoginModeModel(Action<LoginControlButtons> command)
        {
            _userManager = UserManager.GetUserManager("CreateLoginModeModel");

            // Register mode applies while no user exists; title and button text then switch to
            // user creation.
            User loginUser = !this.IsRegisterMode ? SettingsManager.Instance.UserSettings.DefaultEnterUser : null;
            
            return new LoginModeModel()
            {
                Title = this.IsRegisterMode ? Resources.Title_CreateNewUser : Resources.Title_Login,
                UserName = loginUser?.UserName ?? "",
                Password = loginUser?.Password ?? "",
                RememberMe = loginUser != null,
                LoginButtonText = this.IsRegisterMode ? Resources.Button_Regist : Resources.Button_Login,
                ButtonCommand = new RelayCommand<LoginControlButtons>(command)
            };
        }

        /// <summary>
        /// Blocks until device information is refreshed. It is called only from the worker
        /// continuation in ExecuteLoginAsync, never on the UI thread.
        /// </summary>
        private void UpdateDeviceStatus()
        {
            System.Console.WriteLine("Start UpdateStatus");
            var transferManager = TransferManager.GetTransferManager();
            // Without a transfer manager the device refresh is skipped and the login still
            // succeeds.
            if (transferManager == null)
            {
                return;
            }
            // Uses a default token, so the refresh cannot be cancelled.
            transferManager.UpdateDevicesInfoAsync(default(CancellationToken)).Wait();
            System.Console.WriteLine("End UpdateStatus");
        }

        /// <summary>
        /// Sets IsInLogin on the calling UI thread, then logs in on a thread-pool task. A
        /// continuation loads the project and produces the overall result; it runs even if the
        /// login task faulted.
        /// </summary>
        private Task<bool> ExecuteLoginAsync()
        {
            _loginModel.IsInLogin = true;

            // ログイン／ユーザー登録
            return Task.Run(() =>
            {
                // In register mode the first user is added as Administrator and waited for, then
                // logged in with the same credentials.
                if (this.IsRegisterMode)
                {
                    _loginModel.NormalMessage = Resources.Msg_OnRegistUser;
                    _userManager.AddUserAsync(new User { UserName = _loginModel.UserName, Password = _loginModel.Password, Authority = UserAuthority.Administrator}).Wait();
                }
                return _userManager.Login(_loginModel.UserName, _loginModel.Password, _loginModel.RememberMe);
            }).ContinueWith((loginTask) =>
            {
                bool isSuccess = false;
                try
                {
                // If the login task faulted, Result rethrows; the catch below shows the base
                // exception message.
                isSuccess = loginTask.Result;

                if (isSuccess)
                {
                    User loginedUser = _userManager.LoginedUser;
                    // Copies the user's hand preference into the option settings before the
                    // project loads.
                    SettingsManager.Instance.OptionSettings.RightHand = loginedUser.UserConfig.UseRightHand;

                    _loginModel.NormalMessage = IsRegisterMode
                        ? Resources.Msg_OnInitProject : Resources.Msg_OnReadingProject;

                    ControlLogManager logManager = ControlLogManager.GetControlLogManager();

                    // A newly registered user is logged as a user addition, an existing one as a
                    // login.
                    if (this.IsRegisterMode)
                    {
                        logManager.RecordAddUserInfoAsync(loginedUser).Wait();
                    }
                    else
                    {
                        logManager.RecordUserLoginAsync().Wait();
                    }

                    // Blocks on the project load. The later call with false opens an empty project
                    // instead.
                    ProjectManager.LoadResult result = ProjectManager.InitializeAsync(true).Result;

                    // NeedToInitialize and Loaded both keep isSuccess true and refresh device
                    // status.
                    switch (result)
                    {
                        case ProjectManager.LoadResult.NeedToInitialize:
                        case ProjectManager.LoadResult.Loaded:
                            // 接続機器の情報を取得
                            this.UpdateDeviceStatus();
                            break;

                        // A failed load means the login fails unless a restore or a new empty
                        // project succeeds.
                        case ProjectManager.LoadResult.LoadFail:
                            // プロジェクトの読み込みに失敗
                            // バックアップからのリストアを確認
                            isSuccess = false;
                            bool doRestore = false;
                            bool doOverride = false;

                            // Dialogs must run on the UI thread. Invoke blocks the worker until
                            // the user answers, so doRestore is set before it is read.
                            _window.Dispatcher.Invoke(() =>
                            {
                                // A restore is offered only when a backup file name can be parsed.
                                DateTime? backupSourceTimeStampOrNull = this.GetBackupTimeStamp();
                                if (backupSourceTimeStampOrNull != null)
                                {
                                    doRestore = MessageBoxHelper.ConfirmError(_window,
                                        string.Format(Resources.Msg_ConfirmRestoreProject, backupSourceTimeStampOrNull));
                                }
                            });

                            if (doRestore)
                            {
                                // バックアップからのリストアを確認した場合
                                if (ProjectManager.RestoreAsync().Result)
                                {
                                    // After a restore, only Loaded counts as success;
                                    // NeedToInitialize here counts as a failed restore.
                                    ProjectManager.LoadResult initializeResult = ProjectManager.InitializeAsync(true).Result;

                                    if (initializeResult == ProjectManager.LoadResult.Loaded)
                                    {
                                        isSuccess = true;
                                    }
                                    else if (initializeResult == ProjectManager.LoadResult.CommunicationError)
                                    {
                                        _window.Dispatcher.Invoke(() =>
                                        {
                                            MessageBoxHelper.ShowError(_window, Resources.Msg_ServiceCommunicationError);
                                        });
                                        // Leaves the whole switch, skipping both the
                                        // restore-failed message and the new-project offer.
                                        break;
                                    }
                                }

                                // Reached when RestoreAsync returns false or the reload gives
                                // anything but Loaded or CommunicationError; the new-project offer
                                // follows.
                                if (!isSuccess)
                                {
                                    _window.Dispatcher.Invoke(() =>
                                    {
                                        MessageBoxHelper.ShowError(_window, Resources.Msg_RestoreProjectFailed);
                                    });
                                }
                            }

                            if (isSuccess)
                            {
                                // A successful restore skips the new-project offer.
                                break;
                            }

                            // バックアップからのリストアを行わなかった場合
                            _window.Dispatcher.Invoke(() =>
                            {
                                // Declining leaves isSuccess false, so the window stays on the
                                // login screen.
                                doOverride = MessageBoxHelper.ConfirmError(_window, Resources.Msg_ConfirmCreateNewProgram);
                            });

                            if (doOverride)
                            {
                                // 新規に何も入っていないプロジェクトを開く
                                if (ProjectManager.InitializeAsync(false).Result == ProjectManager.LoadResult.CommunicationError)
                                {
                                    // Opening the empty project hit a communication error, so
                                    // isSuccess stays false.
                                    _window.Dispatcher.Invoke(() =>
                                    {
                                        MessageBoxHelper.ShowError(_window, Resources.Msg_ServiceCommunicationError);
                                    });
                                    break;
                                }
                                // The login succeeds with an empty project.
                                isSuccess = true;
                            }
                            break;

                        // The service could not be reached, so the login fails after the message.
                        case ProjectManager.LoadResult.CommunicationError:
                            isSuccess = false;

                            _window.Dispatcher.Invoke(() =>
                            {
                                MessageBoxHelper.ShowError(_window, Resources.Msg_ServiceCommunicationError);
                            });
                            break;

                        // Any other result keeps isSuccess true from the login.
                        default:
                            break;
                    }
                }
                else
                {
                    // The credentials were rejected, so isSuccess stays false.
                    _window.Dispatcher.Invoke(() =>
                    {
                        MessageBoxHelper.ShowError(_window, Resources.Msg_InvalidUser);
                    });
                }

                }
                catch (Exception ex)
                {
                    // Any exception from login, logging, restore or loading ends as a failed login
                    // with its message shown.
                    isSuccess = false;
                    _window.Dispatcher.Invoke(() =>
                    {
                        MessageBoxHelper.ShowError(_window, ex.GetBaseException().Message);
                    });
                }

                // Outside the try block, so the busy state and message are cleared whatever the
                // result.
                _loginModel.IsInLogin = false;
                _loginModel.NormalMessage = null;

                return isSuccess;
            });
        }

        /// <summary>
        /// Scans the backup folder under common application data. Returns the timestamp of the last
        /// file, in the order GetFiles returns them, whose full file name parses with
        /// _timeStampFormat. Returns null if the folder is missing or no name matches.
        /// </summary>
        private DateTime? GetBackupTimeStamp()
        {
            DateTime? timeStamp = null;
            string backupDir = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), @"garlatix\SX Sign Control Software\Backup");
            if (Directory.Exists(backupDir))
            {
                string[] backupFiles = Directory.GetFiles(backupDir);
                CultureInfo culture = CultureInfo.CurrentCulture;
                DateTimeStyles style = DateTimeStyles.None;
                foreach (var file in backupFiles)
                {
                    // The whole name, extension included, must fit the format, so a name with an
                    // extension is not counted.
                    if (DateTime.TryParseExact(Path.GetFileName(file), _timeStampFormat, culture, style, out DateTime backupDateTime))
                    {
                        timeStamp = backupDateTime;
                    }
                }
            }
            return timeStamp;
        }

        /// <summary>
        /// メインウィンドウを表示する
        /// </summary>
        public void ShowWindow()
        {
            // Login mode is set before Show, so the first frame already binds the login model.
            this.SetLoginMode();
            _window.Show();
        }

        /// <summary>
        /// メインウインドウを閉じるときの処理
        /// </summary>
        /// <param name="sender">送信元</param>
        /// <param name="e">ウィンドウがクローズしようとしているかどうかを通知するうイベントの引数</param>
        private void WindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // プロジェクト等を保存してターミネートする
            if (!this.BeforeWindowClose())
            {
                // キャンセルした場合
                e.Cancel = true;
            }
        }

        /// <summary>
        /// 終了前処理
        /// </summary>
        /// <returns>クローズしてよいかどうか</returns>
        private bool BeforeWindowClose()
        {
            // 起動用メニュー画面はウィンドウを閉じようとしたときに、開いているコンテンツウィンドウのターミネート処理を終え、ウィンドウを閉じる
            if (_window.DataContext == _launcherModel)
            {
                // In launcher mode the open content window is closed with termination first; if it
                // refuses, the main window stays open.
                if (!this.CloseContentWindow(isTerminate: true))
                {
                    return false;
                }
            }
            // Running crop jobs are stopped only if the user agrees; declining cancels the close.
            if (CropJobManager.Instance.IsProcessing)
            {
                if (MessageBoxHelper.ConfirmWarning(_window, Resources.Msg_ConfirmStopCropJob))
                {
                    CropJobManager.Instance.StopAll();
                }
                else
                {
                    return false;
                }
            }

            // 位置情報を保存
            object dataContext = _window.DataContext;
            // The position is stored under the mode whose model the DataContext holds, compared by
            // reference.
            ApplicationSettings applicationSettings = SettingsManager.Instance.ApplicationSettings;
            ScreenHelper.ScreenInfo currentScreen = ScreenHelper.GetScreenFrom(_window);
            if (dataContext == _loginModel)
            {
                applicationSettings.PosX = _window.Left;
                applicationSettings.PosY = _window.Top;
                applicationSettings.LoginMonitorName = currentScreen?.DeviceName ?? string.Empty;
            }
            else if (_window.DataContext == _launcherModel)
            {
                applicationSettings.LancherPosX = _window.Left;
                applicationSettings.LancherPosY = _window.Top;
                applicationSettings.LauncherMonitorName = currentScreen?.DeviceName ?? string.Empty;
            }
            // Saves the settings, including the position just stored, before any logout record is
            // written.
            SettingsManager.Instance.SaveSettings();

            // A logout record is written only when the launcher was active, run through
            // MarqueeDialog.Show with a saving message.
            if (dataContext == _launcherModel)
            {
                MarqueeDialog.Show(_window, Resources.Msg_OnSaving, Resources.Title_SavingProject,
                    (dialog) =>
                    {
                        ControlLogManager.GetControlLogManager().RecordUserLogoutAsync().Wait();
                    });
            }

            // プレビューで作成したファイルを削除
            Preview.DeletePreviewFiles();
            // Returning true lets WindowClosing allow the close.
            return true;
        }

        /// <summary>
        /// ウィンドウを閉じます
        /// </summary>
        private void CloseWindow()
        {
            // Close raises Closing, so BeforeWindowClose still runs and may cancel it.
            _window?.Close();
        }

        /// <summary>
        /// ウィンドウをタスクバーに最小化します
        /// </summary>
        private void MinimizeWindow()
        {
            _window.WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// About ダイアログ表示
        /// </summary>
        private void ShowAboutDialog()
        {
            new AboutDialog(_window).ShowDialog();
        }

        /// <summary>
        /// Each resize runs the position restore and clamping in SetWindowsLocation.
        /// </summary>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            SetWindowsLocation();
        }

        /// <summary>
        /// ログイン画面のボタン押下時の処理
        /// </summary>
        /// <param name="command">押下されたボタン</param>
        private void OnLoginControlButtonClick(LoginControlButtons command)
        {
            switch (command)
            {
                case LoginControlButtons.Login:
                    // The continuation runs on a pool thread, so Dispatcher.Invoke moves the mode
                    // switch to the UI thread. On failure InvalidateRequerySuggested makes WPF
                    // re-evaluate command states after IsInLogin was cleared.
                    this.ExecuteLoginAsync().ContinueWith((loginTask) =>
                    {
                        _window.Dispatcher.Invoke(() =>
                        {
                            if (loginTask.Result)
                            {
                                this.SetLauncherMode();
                            }
                            else
                            {
                                CommandManager.InvalidateRequerySuggested();
                            }
                        });
                    });
                    break;

                case LoginControlButtons.Close:
                    this.CloseWindow();
                    break;

                case LoginControlButtons.Import:
                    // The import window opens only after the warning is accepted, and the login
                    // form is refreshed only when the status is Complete.
                    if (MessageBoxHelper.AskWarning(_window, Resources.Msg_ProjectImport))
                    {
                        ProjectImportWindow importWindow = new ProjectImportWindow();
                        importWindow.ShowDialog(_window);
                        if (importWindow.Status == ProjectImportComplete.ImportCompleteStatus.Complete)
                        {
                            this.AfterImportProject();
                        }
                    }
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// ランチャーのメニュー選択時の処理
        /// </summary>
        /// <param name="menu">選択されたメニュー</param>
        private void OnLauncherControlMeneSelect(LauncherControlMenus menu)
        {
            switch (menu)
            {
                case LauncherControlMenus.Close:
                    // The open content window is closed with termination first; the main window
                    // closes only if that succeeds.
                    if (this.CloseContentWindow(true))
                    {
                        this.CloseWindow();
                    }
                    break;

                case LauncherControlMenus.Minimize:
                    this.MinimizeWindow();
                    break;

                case LauncherControlMenus.Logout:
                    // The content window closes without termination, and login mode is entered
                    // only if it agreed.
                    if (this.CloseContentWindow(false))
                    {
                        this.SetLoginMode();
                    }
                    break;

                case LauncherControlMenus.Help:
                    this.ShowAboutDialog();
                    break;

                case LauncherControlMenus.Settings:
                    SettingDialog settingDialog = new SettingDialog();
                    settingDialog.ShowDialog(_window);
                    // Other windows are notified only when the dialog reports a change.
                    if (settingDialog.Updated)
                    {
                        NotificationCenter.ThrowNotifyOptionSettingUpdated(null, new EventArgs());
                    }
                    break;

                default:
                    // Every other menu is treated as a content window; unknown ones are ignored in
                    // OpenContentWindow.
                    this.OpenContentWindow(menu, null);
                    break;
            }
        }

        #region コンテンツウィンドウ

        /// <summary>
        /// コンテンツウィンドウを開く
        /// </summary>
        /// <param name="menu">メニュー</param>
        private void OpenContentWindow(LauncherControlMenus menu, object data)
        {
            // Choosing the open menu again, or an open window refusing to close, only activates
            // the main window's owner, which ShowContentWindow set to the content window.
            if (_currentMenu == menu || !this.CloseContentWindow())
            {
                _window.Owner?.Activate();
                return;
            }

            // If the dictionary has no entry for the menu, nothing opens, although the previous
            // window may already have closed.
            if (_contents.ContainsKey(menu))
            {
                _currentContent = _contents[menu];
                // Detached again in OnContentWindowClosing, so each open adds exactly one handler
                // to the reused presenter.
                _currentContent.WindowClosing += this.OnContentWindowClosing;

                if (menu == LauncherControlMenus.MultiDisplayGroup)
                {
                    // Only the multi-display group window can ask to open another content window.
                    _currentContent.WindowTransitionRequested += this.OnWindowTransitionRequested;
                }

                this.ShowContentWindow(_currentContent, data);
                _currentMenu = menu;
            }
        }

        /// <summary>
        /// コンテンツが表示されているウィンドウを閉じる
        /// </summary>
        /// <returns>成功したらtrue</returns>
        private bool CloseContentWindow(bool isTerminate = false)
        {
            // With no open content window the result is true, so closing or logging out can go
            // ahead.
            return _currentContent?.Close(isTerminate) ?? true;
        }

        /// <summary>
        /// コンテンツウィンドウのクローズイベント
        /// </summary>
        /// <param name="sender">送信者</param>
        /// <param name="e">イベント</param>
        private void OnContentWindowClosing(object sender, EventArgs e)
        {
            // Releases the main window from the content window it was owned by.
            _window.Owner = null;

            if (sender is IPresenter presenter)
            {
                presenter.WindowClosing -= this.OnContentWindowClosing;
                _currentContent = null;
            }
            // Close marks that nothing is open, so the same menu can be reopened afterwards.
            _currentMenu = LauncherControlMenus.Close;
            _window.Activate();
        }

        /// <summary>
        /// ウィンドウの遷移が要求されたときのイベント
        /// </summary>
        /// <param name="sender">送信者</param>
        /// <param name="e">イベント</param>
        private void OnWindowTransitionRequested(object sender, WindowTransitionRequestEventArgs e)
        {
            // Goes through OpenContentWindow, which closes the requesting window before opening
            // the target with e.Data.
            this.OpenContentWindow(e.Menu, e.Data);
        }

        /// <summary>
        /// The null-conditional gives a nullable bool, and != true counts null as true. Examples:
        /// no user manager gives true; 0 users gives false != true, which is true; 3 users gives
        /// false.
        /// </summary>
        private bool IsRegisterMode => (_userManager?.Users.Count > 0) != true;

        /// <summary>
        /// メインウインドウにコントロールウィンドウを表示する
        /// </summary>
        /// <param name="contentPresenter">表示するコントロールウィンドウのコントローラー</param>
        private void ShowContentWindow(IPresenter contentPresenter, object data)
        {
            // The content window opens at the top-left corner of the working area of the main
            // window's monitor.
            contentPresenter.Show(this.GetChildrenPosition(), data);

            Window contentWindow = contentPresenter.GetWindow();
            // Being owned by the content window keeps the main window above it;
            // OnContentWindowClosing removes this link.
            _window.Owner = contentWindow;
            _window.Activate();
            contentWindow.Activate();
        }

        /// <summary>
        /// コントロールウィンドウの位置を取得する
        /// </summary>
        /// <returns>位置座標</returns>
        private Point GetChildrenPosition()
        {
            Rect workingArea = ScreenHelper.GetScreenWorkingAreaFrom(_window);
            Console.WriteLine("WorkingRect (Forms) : " + workingArea);

            return new Point(workingArea.Left, workingArea.Top);
        }
        
        /// <summary>
        /// ランチャーモードのモデルを作成する
        /// </summary>
        /// <param name="command">ボタン押下時実行コマンド</param>
        /// <returns>作成したLauncherModeModel</returns>
        private LauncherModeModel CreateLancherModeModel(Action<LauncherControlMenus> command)
        {
            // Called only after a successful login, so LoginedUser is expected to be set.
            User loginedUser = _userManager.LoginedUser;

            // One presenter per menu, created here and reused every time that menu opens.
            _contents = new Dictionary<LauncherControlMenus, IPresenter>()
                        {
                            { LauncherControlMenus.Schedule,   new ScheduleWindowPresenter() },
                            { LauncherControlMenus.Program,    new ProgramWindowPresenter() },
                            { LauncherControlMenus.Users,      new UsersWindowPresenter() },
                            { LauncherControlMenus.Transfer,   new TransferWindowPresenter() },
                            { LauncherControlMenus.ProgramGroup, new ProgramGroupWindowPresenter() },
                            { LauncherControlMenus.DeviceGroup, new DeviceGroupWindowPresenter() },
                            { LauncherControlMenus.Interrupt, new InterruptWindowPresenter() },
                            { LauncherControlMenus.Selector, new ContentsSelectorWindowPresenter() },
                            { LauncherControlMenus.ControlLog, new ControlLogWindowPresenter() },
                            { LauncherControlMenus.ContentSplit, new CropContentWindowPresenter() },
                            { LauncherControlMenus.MultiDisplayGroup, new MultiDisplayGroupWindowPresenter() },
                        };

            return new LauncherModeModel()
            {
                Title = Resources.AppName,
                MenuButton = new RelayCommand<LauncherControlMenus>(command),
                VisibilityByUser = (loginedUser.Authority == UserAuthority.Administrator) ? Visibility.Visible : Visibility.Collapsed
            };
        }

        /// <summary>
        /// Refreshes the administrator-only visibility for a model reused after logging in again.
        /// </summary>
        private void UpdateLancherModeModel(LauncherModeModel model)
        {
            User loginedUser = _userManager.LoginedUser;
            model.VisibilityByUser = (loginedUser.Authority == UserAuthority.Administrator) ? Visibility.Visible : Visibility.Collapsed;
        }
        #endregion
    }
}
