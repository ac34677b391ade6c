/*
 * Drives the control-log window. It restores and saves the window size, loads the control log in
 * the background once the window has rendered, and groups the entries by formatted date for the
 * view model. OnShowing must run before loading, because it creates the shared detail command that
 * PrepareViewModel attaches to entries. The ContentRendered handler it subscribes is removed again
 * when the window closes. While loading, a modal marquee dialog is shown; the continuation closes
 * it on the UI thread and publishes either the grouped list or an error. An entry's detail command
 * builds a view for that log's concrete type and opens it near the mouse.
 */
using AuthoringTool.ControlLogs;
using Garlatix;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;

namespace AuthoringTool
{
    public class ControlLogWindowPresenter : WindowPresenter<ControlLogWindow, ControlLogWindowModel>
    {
        /// <summary>
        /// One command instance shared by every entry that offers details. It is created in
        /// OnShowing and handed out by GetCommand, so it is null until the window has been shown.
        /// </summary>
        private RelayCommand _detailCommand;

        protected override void OnShowing()
        {
            // ウィンドウサイズ復元
            var settings = SettingsManager.Instance.ApplicationSettings;
            // The size is restored only when both width and height were saved; if either is
            // missing, the window keeps its default size.
            if (settings.ControlLogWidth.HasValue &&
                settings.ControlLogHeight.HasValue)
            {
                Window.Width  = settings.ControlLogWidth.Value;
                Window.Height = settings.ControlLogHeight.Value;
            }

            // The command parameter must be the clicked ControlLogItemModel itself, because
            // ShowDetail reads its LogData directly.
            _detailCommand = new RelayCommand(o => ShowDetail(o as ControlLogItemModel));

            // ロード完了イベントはハンドラーで処理する
            Window.ContentRendered += WindowContentRendered;
        }

        protected override bool OnWindowClosing(bool isTerminate = false)
        {
            // ウィンドウサイズ保存
            var settings = SettingsManager.Instance.ApplicationSettings;
            settings.ControlLogWidth  = Window.Width;
            settings.ControlLogHeight = Window.Height;

            // Pairs with the subscription made in OnShowing, so this presenter stops receiving
            // render events after close.
            Window.ContentRendered -= WindowContentRendered;

            return true;
        }

        /// <summary>
        /// Maps the changed field of a user-modify log to its display label. Any value outside the
        /// three known fields yields null.
        /// </summary>
        private string GetModifyParameterName(ModifyUserInfoLog.ParameterType type)
        {
            switch (type)
            {
                case ModifyUserInfoLog.ParameterType.Name:
                    return Properties.Resources.ControlLog_Label_UserName;
                case ModifyUserInfoLog.ParameterType.Password:
                    return Properties.Resources.ControlLog_Label_Password;
                case ModifyUserInfoLog.ParameterType.Authority:
                    return Properties.Resources.ControlLog_Label_Authority;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Only authority changes are translated: the stored string is parsed into UserAuthority,
        /// by member name or number, and turned into display text. A string that is neither makes
        /// Enum.Parse throw. Names pass through unchanged, and a password arrives already masked by
        /// ModifyUserInfoLog.NewValue.
        /// </summary>
        private string GetModifyParameterValue(string value, ModifyUserInfoLog.ParameterType type)
        {
            switch (type)
            {
                case ModifyUserInfoLog.ParameterType.Authority:
                    return User.GetAuthString((UserAuthority)Enum.Parse(typeof(UserAuthority), value));
                default:
                    return value;
            }
        }

        /// <summary>
        /// Builds a detail view for the log's concrete type and shows it in a non-modal window
        /// owned by the log window. When the log is null or its type has no case, detailControl
        /// stays null and nothing opens.
        /// </summary>
        private void ShowDetail(ControlLogItemModel item)
        {
            UserControl detailControl = null;

            var log = item.LogData;
            if (null != log)
            {
                switch (log)
                {
                    case AddUserInfoLog addUser:
                        detailControl = new DetailAddUser
                        {
                            UserName = addUser.NewUserName,
                            AuthType = User.GetAuthString(addUser.AuthType)
                        };
                        break;

                    case ModifyUserInfoLog modifyUser:
                        detailControl = new DetailModifyUser
                        {
                            UserName  = modifyUser.TargetUserName,
                            ItemName  = GetModifyParameterName(modifyUser.ModifyParameter),
                            NewValue  = GetModifyParameterValue(modifyUser.NewValue, modifyUser.ModifyParameter)
                        };
                        break;

                    case DeleteUserInfoLog deleteUser:
                        // Deleted users reuse the add-user view, since both show a user name with
                        // its authority.
                        detailControl = new DetailAddUser
                        {
                            UserName = deleteUser.TargetUser,
                            AuthType = User.GetAuthString(deleteUser.Authority)
                        };
                        break;

                    case SendScheduleLog sendSchedule:
                        // A schedule log with no reserved time shows the ControlLog_Immediately
                        // text. The cancel case below always formats a time, because
                        // CancelScheduleLog.ReservedTime is not nullable.
                        var detailSchedule = new DetailSendSchedule()
                        {
                            ReservedDate = sendSchedule.ReservedTime?.ToString(Properties.Resources.DateTimeToString) ?? Properties.Resources.ControlLog_Immediately
                        };
                        detailSchedule.SetItemsSource(sendSchedule.DeviceScheduleList);
                        detailControl = detailSchedule;
                        break;

                    case ExportScheduleLog exportSchedule:
                        detailControl = new DetailExport
                        {
                            ExportItemLabel = Properties.Resources.Label_ScheduleName2,
                            ExportItemName  = exportSchedule.ScheduleName,
                            OutputPath      = exportSchedule.DestinationPath
                        };
                        break;

                    case CancelScheduleLog cancelSchedule:
                        var detailScheduleList = new DetailSendSchedule()
                        {
                            ReservedDate = cancelSchedule.ReservedTime.ToString(Properties.Resources.DateTimeToString)
                        };
                        detailScheduleList.SetItemsSource(cancelSchedule.DeviceScheduleList);
                        detailControl = detailScheduleList;
                        break;

                    case SendInterruptLog sendInterrupt:
                        var detailSentInt = new DetailSendInterrupt
                        {
                            ProgramName = sendInterrupt.ProgramName,
                            StartDate   = sendInterrupt.StartTime.ToString(Properties.Resources.DateTimeToString),
                            EndDate     = sendInterrupt.EndTime.ToString(Properties.Resources.DateTimeToString)
                        };
                        // The interrupt view takes only device names, so each DeviceInfo is
                        // projected to its DeviceName.
                        detailSentInt.SetItemsSouorce(sendInterrupt.DeviceList.Select(info => info.DeviceName));
                        detailControl = detailSentInt;
                        break;

                    case ExportInterruptLog exportInterrupt:
                        detailControl = new DetailExportInterrupt
                        {
                            ProgramName = exportInterrupt.ProgramName,
                            StartDate   = exportInterrupt.StartTime.ToString(Properties.Resources.DateTimeToString),
                            EndDate     = exportInterrupt.EndTime.ToString(Properties.Resources.DateTimeToString),
                            OutputPath  = exportInterrupt.DestinationPath
                        };
                        break;

                    case CancelInterruptLog cancelInterrupt:
                        // Cancelled interrupts reuse the send-interrupt view, because both carry
                        // program name, start, end and device list.
                        var detailCanInt = new DetailSendInterrupt()
                        {
                            ProgramName = cancelInterrupt.ProgramName,
                            StartDate   = cancelInterrupt.StartTime.ToString(Properties.Resources.DateTimeToString),
                            EndDate     = cancelInterrupt.EndTime.ToString(Properties.Resources.DateTimeToString)
                        };
                        detailCanInt.SetItemsSouorce(cancelInterrupt.DeviceList.Select(info => info.DeviceName));
                        detailControl = detailCanInt;
                        break;

                    case SendSelectorSettingLog sendSelector:
                        var detailSelSend = new DetailSendSelector()
                        {
                            SettingName = sendSelector.SettingName
                        };
                        detailSelSend.SetItemsSouorce(sendSelector.DeviceList.Select(info => info.DeviceName));
                        detailControl = detailSelSend;
                        break;

                    case ExportSelectorSettingLog exportSelector:
                        detailControl = new DetailExport
                        {
                            ExportItemLabel = Properties.Resources.Label_SelectorName,
                            ExportItemName  = exportSelector.SettingName,
                            OutputPath      = exportSelector.DestinationPath
                        };
                        break;

                    case ExportProjectLog exportProject:
                        // A project export has no item name, so the label row is turned off and
                        // only the output path is shown.
                        detailControl = new DetailExport
                        {
                            UseItemLabel = false,
                            OutputPath   = exportProject.DestinationPath
                        };
                        break;

                    case DeleteDeviceDataLog deleteDevice:
                        var detailDeviceList = new DetailDevices();
                        detailDeviceList.SetItemsSource(deleteDevice.DeviceList);
                        detailControl = detailDeviceList;
                        break;

                    default:
                        break;
                }
            }

            if (null == detailControl)
            {
                return;
            }

            // The mouse position is relative to the log window, so adding the window's screen
            // origin gives a screen position. For example, a window at Left 100, Top 50 with the
            // mouse at (20, 30) places the detail window at (120, 80).
            var pos = Mouse.GetPosition(Window);
            double left = Window.Left;
            double top  = Window.Top;
            // For a maximized window, Left and Top hold the restore position rather than the
            // visible origin. The working area of the window's monitor is used instead.
            if (Window.WindowState == System.Windows.WindowState.Maximized)
            {
                // ウィンドウのあるモニタの作業領域の位置を持ってくる
                var monitor = ScreenHelper.GetScreenWorkingAreaFrom(Window);
                left = monitor.Left;
                top  = monitor.Top;
            }

            var window = new DetailWindow
            {
                Owner = Window,
                DataContext = detailControl,
                Left = pos.X + left,
                Top  = pos.Y + top
            };
            window.Show();
        }

        /// <summary>
        /// Login and logout entries get no command: their logs carry only the base fields, and
        /// ShowDetail has no case for them.
        /// </summary>
        private RelayCommand GetCommand(ControlLogType type)
        {
            switch (type)
            {
                case ControlLogType.UserLogin:
                case ControlLogType.UserLogout:
                    return null;
                default:
                    return _detailCommand;
            }
        }

        /// <summary>
        /// Groups entries by their date formatted with the DateFormat resource, so that format sets
        /// how coarse the groups are. If it shows only the day, three logs from one day become one
        /// key holding three items. Inside a group, entries keep their order from logList, and each
        /// is wrapped with the command chosen by GetCommand.
        /// </summary>
        private Dictionary<string, List<ControlLogItemModel>> PrepareViewModel(List<ControlLog> logList)
        {
            return logList.GroupBy(log => log.Date.ToString(Properties.Resources.DateFormat)).ToDictionary(group => group.Key, group => group.Select(log => new ControlLogItemModel(log){ DetailCommand = GetCommand(log.ControlType) }).ToList());
        }

        /// <summary>
        /// ロードが全て完了したときのイベント
        /// </summary>
        void WindowContentRendered(object sender, EventArgs e)
        {
            // The dialog is created before the load starts so the continuation can close it. The
            // ShowDialog call at the end blocks this handler until that happens.
            var dialog = new MarqueeDialog
            {
                MessageText = Properties.Resources.MarqueeDialog_ControlLog,
                Title       = Properties.Resources.Title_ControlLogLoading,
                Owner       = Window
            };

            // The grouping is done inside the continuation. Only the steps that touch the dialog,
            // window or view model are marshalled through the window's dispatcher.
            ControlLogManager.GetControlLogManager().LoadControlLogAsync().ContinueWith(task =>
            {
                Dictionary<string, List<ControlLogItemModel>> logMap = null;
                // A null result, or a faulted task, is treated as a failed load.
                var data = task.IsFaulted ? null : task.Result;
                if (null != data)
                {
                    logMap = PrepareViewModel(data);
                }

                Window.Dispatcher.Invoke(new Action(() =>
                {
                    dialog.Close();

                    // On failure the view model receives null before the error message is shown.
                    ViewModel.LogListBase = logMap;

                    // ロード失敗表示
                    if (null == data)
                    {
                        MessageBoxHelper.ShowError(Window, Properties.Resources.Msg_ServiceCommunicationError);
                        return;
                    }
                }));
            });

            // 更新中ダイアログを表示
            dialog.ShowDialog();
        }
    }
}
