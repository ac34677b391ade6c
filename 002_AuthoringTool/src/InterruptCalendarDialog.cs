/*
 * Supplies the data and logic for a calendar of scheduled interrupt settings, one row per device
 * and one slot per day. The presenter creates a view model whose base date is yesterday and whose
 * cancel command is enabled only while the selected cell holds a timeline. CreateCalendar
 * downloads each device's settings into a temporary folder and fills each day slot with the first
 * setting that starts on that date, provided it is valid. Cancelling a cell sends a cancel request
 * for its timeline to that device and rebuilds the whole calendar on success. Dispose deletes the
 * temporary folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Garlatix;
using System.IO;

namespace AuthoringTool
{
    /// <summary>
    /// カレンダーで表示する型
    /// </summary>
    public class HPCalendarSelectedCellData
    {
        /// <summary>
        /// 端末
        /// </summary>
        public Device Device { get; }

        /// <summary>
        /// 選択セルのタイムライン
        /// </summary>
        public InterruptTimeLine TimeLine { get; }

        public InterruptInfo Setting { get; }

        /// <summary>
        /// Stores its three values unchanged; a null timeline marks an empty cell, which the text
        /// converter shows as not set and the cancel command treats as disabled.
        /// </summary>
        public HPCalendarSelectedCellData(Device device, InterruptTimeLine timeline,InterruptInfo setting)
        {
            this.Device = device;
            this.TimeLine = timeline;
            this.Setting = setting;
        }
    }
   
    /// <summary>
    /// 時刻指定画面の行型
    /// </summary>
    public class HPCalendarRowData
    {
        /// <summary>
        /// 表示端末
        /// </summary>
        public Device Device { get; private set; }

        /// <summary>
        /// 時刻指定が紐付いたセル
        /// </summary>
        public InterruptTimeLine[] TimeLines { get; set; }

        /// <summary>
        /// 時刻指定が紐付いたセル
        /// </summary>
        public InterruptInfo[] Settings { get; set; }

        /// <summary>
        /// 時刻指定1日目
        /// </summary>
        public InterruptTimeLine TL_First => TimeLines?.Count() > 0 ? TimeLines[0] : null;

        /// <summary>
        /// 時刻指定2日目
        /// </summary>
        public InterruptTimeLine TL_Second => TimeLines?.Count() > 1 ? TimeLines[1] : null;

        /// <summary>
        /// 時刻指定3日目
        /// </summary>
        public InterruptTimeLine TL_Third => TimeLines?.Count() > 2 ? TimeLines[2] : null;

        /// <summary>
        /// 時刻指定4日目
        /// </summary>
        public InterruptTimeLine TL_Fourth => TimeLines?.Count() > 3 ? TimeLines[3] : null;

        /// <summary>
        /// 時刻指定5日目
        /// </summary>
        public InterruptTimeLine TL_Fifth => TimeLines?.Count() > 4 ? TimeLines[4] : null;

        /// <summary>
        /// 時刻指定6日目
        /// </summary>
        public InterruptTimeLine TL_Sixth => TimeLines?.Count() > 5 ? TimeLines[5] : null;

        /// <summary>
        /// 時刻指定7日目
        /// </summary>
        public InterruptTimeLine TL_Seventh => TimeLines?.Count() > 6 ? TimeLines[6] : null;

        /// <summary>
        /// 時刻指定8日目
        /// </summary>
        public InterruptTimeLine TL_Eightth => TimeLines?.Count() > 7 ? TimeLines[7] : null;

        /// <summary>
        /// Either array may be null for a device without downloaded settings, and the TL_ accessors
        /// then return null for every day; when filled, index i stands for the base date plus i
        /// days.
        /// </summary>
        public HPCalendarRowData(Device device, InterruptTimeLine[] timeLines,InterruptInfo[] settings)
        {
            this.Device = device;
            this.TimeLines = timeLines;
            this.Settings = settings;
        }
    }

    /// <summary>
    /// 時刻表示カレンダーのプレゼンター
    /// </summary>
    public class InterruptCalendarDialogPresenter : IDisposable
    {
        /// <summary>
        /// ViewModel
        /// </summary>
        public InterruptCalendarDialogModel ViewModel { get; private set; }

        /// <summary>
        /// 画面
        /// </summary>
        public Window Dialog { get; set; }

        /// <summary>
        /// シリアル化した時刻指定設定を保存するフォルダ
        /// </summary>
        private readonly string TemporaryPath = Path.Combine(App.ProjectDirectory, "intrrupt");


        public InterruptCalendarDialogPresenter()
        {
            // DeviceList is not set here; callers must fill it before CreateCalendar, which
            // iterates over it.
            this.ViewModel = new InterruptCalendarDialogModel();
            //前日を基準日とする
            this.ViewModel.BaseDate = DateTime.Now.AddDays(-1).Date;
            this.ViewModel.HPCancelButton = new RelayCommand(o =>
            {
                this.CancelInterruptSeting();
            },
            p => (this.ViewModel.SelectedCell?.TimeLine != null));
            //テンポプロジェクトを作成する
            Directory.CreateDirectory(this.TemporaryPath);


        }

        /// <summary>
        /// カレンダーを作成する
        /// </summary>
        public void CreateCalendar()
        {
            //端末状態更新のコールバック
            TransferStatusUpdateCallback status = (dev, progress, stat) =>
            {
                //更新
                ServiceMediator.Mediator.UpdateDeviceStatusAsync(
                    dev.MACAddress,
                    TransferInfo.ConvertToRowResult(stat)).Wait();
            };
            //ダウンロードする
            Dictionary<string, List<InterruptInfo>> settingDict;
            // The download fills settingDict keyed by MAC address; the loop treats a null
            // dictionary as no settings for any device, and the status callback blocks on each
            // device status update.
            TransferProgressDialog.DownloadInterruptSchedules(this.Dialog,this.ViewModel.DeviceList, this.TemporaryPath, status, out settingDict);
            //行データ
            var rows = new List<HPCalendarRowData>();
            //カレンダーを作成
            foreach (var device in this.ViewModel.DeviceList)
            {
                //指定がない場合
                if (settingDict == null || !settingDict.ContainsKey(device.MACAddress))
                {
                    // A row with null arrays shows every day as empty.
                    rows.Add(new HPCalendarRowData(device, null,null));
                    continue;
                }
                //解析する
                var settings = settingDict[device.MACAddress];
                //表示用タイムラインを作成する
                var timelines = new InterruptTimeLine[Define.InterruptCalendarDateNum];
                // Both arrays hold one slot per calendar day and stay aligned by index.
                var validSettings = new InterruptInfo[Define.InterruptCalendarDateNum];
                for (int i = 0; i < Define.InterruptCalendarDateNum; i++)
                {
                    // Example: with BaseDate at yesterday as set by the constructor, i = 0 is
                    // yesterday, i = 1 is today and i = 2 is tomorrow.
                    DateTime date = this.ViewModel.BaseDate.AddDays(i);
                    //日付が一致し
                    var setting = settings.Where(info => info.TimeLine.StartTime.Date.CompareTo(date.Date) == 0).FirstOrDefault();
                    //有効にチェック
                    if (setting != null)
                    {
                        //有効か
                        if (!setting.IsValidate)
                        {
                            // Only the first setting for the date is checked, so if it is invalid
                            // the day shows empty even when a later setting for the same date is
                            // valid.
                            setting = null;
                        }
                    }
                    //メインスケジュールを追加
                    timelines[i] = setting?.TimeLine;
                    // A missing or invalid setting leaves both slots null, keeping timelines and
                    // settings in step.
                    validSettings[i] = setting;
                }
                rows.Add(new HPCalendarRowData(device, timelines, validSettings));
            }
            //反映
            this.ViewModel.Items = rows;
        }

        /// <summary>
        /// カレンダーを再読み込みする
        /// </summary>
        public void ReloadCalendarCell()
        {
           // Reloading downloads the schedules of every device again and replaces all rows, rather
           // than updating a single cell.
           this.CreateCalendar();
        }


        /// <summary>
        /// 破棄する
        /// </summary>
        public void Dispose()
        {
            //一時ファイルを削除する
            if (Directory.Exists(this.TemporaryPath))
            {
                // The recursive delete also removes the downloaded files; nothing happens if the
                // folder is already gone.
                Directory.Delete(this.TemporaryPath, true);
            }
        }

        //時刻指定セルを削除する
        private void CancelInterruptSeting()
        {
            //確認ダイアログを表示
            if (!MessageBoxHelper.ConfirmWarning(this.Dialog, Properties.Resources.Msg_ConfirmCancelInterrupt))
            {
                // Declining the confirmation leaves the device and the calendar unchanged.
                return;
            }
            //設定を削除
            var timeline = this.ViewModel.SelectedCell.TimeLine;
            // Reached only from the cancel command, whose enable check requires a selected cell
            // with a timeline.
            var dev = this.ViewModel.SelectedCell.Device;
            // A separate working folder under the project directory is used for the cancel
            // transfer and deleted afterwards, whatever the result.
            string renew = Path.Combine(App.ProjectDirectory, "_interrupt_cancel");
            //端末状態更新のコールバック
            TransferStatusUpdateCallback status = (d, progress, stat) =>
            {
                //更新
                ServiceMediator.Mediator.UpdateDeviceStatusAsync(
                    dev.MACAddress,
                    TransferInfo.ConvertToRowResult(stat)).Wait();
            };
            // The status callback ignores its device argument and always reports against the
            // selected device's MAC address; ret is true when the cancel succeeded.
            bool ret = TransferProgressDialog.CancelInterrupt(this.Dialog, new List<Device> { dev }, timeline, renew, status);
            //削除する
            try
            {
                Directory.Delete(renew, true);
            }
            catch(Exception ex)
            {
                // A failed delete is only logged and does not stop the reload below.
                SystemLog.Error(ex.Message);
            }
            //リロード
            if (ret)
            {
                // Only a successful cancel triggers a full rebuild of the calendar.
                ReloadCalendarCell();
            }
        }

    }
}
