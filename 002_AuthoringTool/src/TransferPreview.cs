/*
 * WPF helpers for device transfer and interrupt screens. A preview item groups devices under one
 * transfer checkbox that cascades to each member. A converter turns an interrupt record into the
 * text or flag for a given grid column. A presenter downloads a device's interrupt log into a
 * scratch folder when its owner window first renders, and again after a confirmed cancellation. A
 * second converter colours calendar dates red on Sunday and blue on Saturday.
 */
using System;
using System.Collections.Generic;
using System.Windows.Data;
using System.Windows;
using System.IO;
using System.Globalization;
using System.Windows.Controls;
using Microsoft.Win32;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace AuthoringTool
{
    /// <summary>
    /// 전송 기기만 확인하는 클래스
    /// </summary>
    public class TransferPreviewItem : Garlatix.ViewModel
    {
        bool _doTransfer;

        public string Name { get; set; }
        public List<DeviceListItem> DeviceList { get; set; }
        public string IPAddress { get; set; }
        public string ScheduleName { get; set; }
        public long GroupId { get; set; }

        /// <summary>
        /// Pushes the new value to every device in DeviceList only when SetValue reports a change,
        /// so assigning the current value leaves per-device flags as they were.
        /// </summary>
        public bool DoTransfer
        {
            get { return _doTransfer; }
            set
            {
                if (SetValue(ref _doTransfer, value, "DoTransfer"))
                {
                    foreach (var device in this.DeviceList)
                    {
                        device.DoTransfer = _doTransfer;
                    }
                }
            }
        }

        public TransferPreviewItem()
        {
            DeviceList = new List<DeviceListItem>();
            // The group id starts at -1 until a caller assigns one.
            this.GroupId = -1;
        }
    }

    public class InterruptSettingConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The bound value must be an InterruptInfo and the ConverterParameter an
            // InterruptColumnType, since both are hard casts.
            var info = (InterruptInfo)value;
            var columnType = (InterruptColumnType)parameter;

            switch (columnType)
            {
                //setting date
                case InterruptColumnType.Date:
                    return info.SetDate.ToString(Properties.Resources.DateTimeToString);
                case InterruptColumnType.UserName:
                    return
                        info.UserName;
                case InterruptColumnType.Detail:
                    string interruptMessage;

                    var startTime = info.TimeLine.StartTime;
                    var endTime = info.TimeLine.EndTime;

                    // A Set record and a cancellation record use different resource messages, each
                    // filled with the program name and the start and end times.
                    if (info.Type == InterruptSettingType.Set)
                    {
                        interruptMessage = string.Format(Properties.Resources.Msg_SetInterrupt,
                            info.TimeLine.ProgramName, startTime.ToString(Properties.Resources.DateTimeToString), endTime.ToString(Properties.Resources.DateTimeToString));
                    }
                    else
                    {
                        interruptMessage = string.Format(Properties.Resources.Msg_CancelInterrupt,
                            info.TimeLine.ProgramName, startTime.ToString(Properties.Resources.DateTimeToString), endTime.ToString(Properties.Resources.DateTimeToString));
                    }

                    return interruptMessage;

                case InterruptColumnType.CanCancel:
                    // Returns a bool rather than text, true only for Set records, so only those
                    // rows offer a cancel.
                    return info.Type == InterruptSettingType.Set;
            }

            // Any column type not handled above yields null.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public class InterruptLogDialogPresenter
    {
        Window Owner
        {
            get;
            set;
        }
        public InterruptLogDialogModel ViewModel
        {
            get;
            private set;
        }

        public Device Device
        {
            get
            {
                return this.ViewModel.Device;
            }
            set
            {
                this.ViewModel.Device = value;
            }
        }
        
        public InterruptLogDialogPresenter(Window owner)
        {
            this.Owner = owner;
            ViewModel = new InterruptLogDialogModel();

            // ContentRendered fires once, after the window first draws, so the first download
            // starts only once the dialog is visible.
            owner.ContentRendered += OnContentRendered;
        }

        void DownloadInterruptLog()
        {
            // The scratch folder lives under the project directory and is removed recursively once
            // the download returns.
            var workingDir = Path.Combine(App.ProjectDirectory, "interrpt");
            if (Directory.Exists(workingDir) == false)
            {
                Directory.CreateDirectory(workingDir);
            }

            var callback = new TransferStatusUpdateCallback((device, progress, status) =>
            {
                // The status update is waited on synchronously, so each progress report blocks
                // until the device row is updated.
                ServiceMediator.Mediator.UpdateDeviceStatusAsync(device.MACAddress, TransferInfo.ConvertToRowResult(status)).Wait();
            });

            List<InterruptInfo> logInfos;
            TransferProgressDialog.DownloadInterruptLog(this.Owner, this.Device, workingDir, callback, out logInfos);
            // Logs are replaced only when the download produced a list, so a null result keeps the
            // previous list on screen.
            if (logInfos != null)
            {
                ViewModel.Logs = logInfos;
            }
            
            Directory.Delete(workingDir, true);
        }

        void OnContentRendered(object sender, EventArgs e)
        {
            DownloadInterruptLog();
        }

        public void CancelOperation(InterruptInfo info)
        {
            var dlg = new InterruptCancelDialog();
            var result = dlg.ShowDialog(this.Owner, info);

            // The log is downloaded again only when the cancel dialog returns true, so the grid
            // shows the device's state after cancellation.
            if (result == true)
            {
                DownloadInterruptLog();
            }
        }
    }

    public class HPCalendarForeColorConverter : IValueConverter
    {
        /// <summary>
        /// These two brushes are static and shared by every binding that uses this converter.
        /// </summary>
        static SolidColorBrush Sunday = new SolidColorBrush(System.Windows.Media.Colors.Red);
        static SolidColorBrush SaturDay = new SolidColorBrush(System.Windows.Media.Colors.Blue);

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string color = parameter.ToString();

            // The parameter is parsed as a colour before the value is checked, so it must be a
            // valid colour string, such as "Black", even for weekend dates.
            var col = (System.Windows.Media.Color)new System.Windows.Media.ColorConverter().ConvertFrom(color);

            switch (value)
            {
                case DateTime date:
                    if (date.DayOfWeek == System.DayOfWeek.Sunday)
                    {
                        return Sunday;
                    }
                    else if (date.DayOfWeek == System.DayOfWeek.Saturday)
                    {
                        return SaturDay;
                    }
                    break;
            }

            // Weekdays and any value that is not a DateTime get a new brush in the parameter's
            // colour.
            return new SolidColorBrush(col);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
