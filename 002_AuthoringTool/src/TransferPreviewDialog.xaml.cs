using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Garlatix;

namespace AuthoringTool
{
    /// <summary>
    /// TransferPreviewDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class TransferPreviewDialog : Garlatix.Dialog, INotifyPropertyChanged
    {
        public ICommand OKButton { get; }

        public ICommand CancelButton { get; }

        private List<DeviceListItem> _deviceList;

        public List<DeviceListItem> DeviceList
        {
            get => _deviceList;
            set
            {
                if (_deviceList == value)
                {
                    return;
                }

                _deviceList = value;
                OnPropertyChanged();

                // Assigning the same list instance is ignored, so changing the list in place does
                // not rebuild ItemList. A new list must be assigned.
                CreateItemList();
            }
        }

        private List<TransferPreviewItem> _itemList;
        public List<TransferPreviewItem> ItemList
        {
            get => _itemList;
            set
            {
                if (_itemList == value)
                {
                    return;
                }

                _itemList = value;
                OnPropertyChanged();
            }
        }

        public bool IsReserved { get; set; }

        public DateTime? StartDate { get; set; }

        public int StartHours { get; set; }

        public int StartMinutes { get; set; }

        /// <summary>
        /// Null when not reserved or when no date is chosen. For example, StartDate at midnight
        /// with StartHours 9 and StartMinutes 30 gives 09:30 on that day.
        /// </summary>
        public DateTime? ReservedDate => IsReserved ? StartDate?.AddHours(StartHours).AddMinutes(StartMinutes) : null;

        public TransferPreviewDialog()
        {
            InitializeComponent();

            OKButton = new RelayCommand((object o) => OnOkClick(),
                                        (object o) =>
                                        {
                                            // OK stays disabled until at least one device is
                                            // marked for transfer.
                                            var sendable_list = DeviceList.Any(device => device.DoTransfer);
                                            if (!sendable_list)
                                            {
                                                return false;
                                            }

                                            return true;
                                        });

            CancelButton = new RelayCommand((object o) => {
                DialogResult = false;
                Close();
            });

            // 初期日時
            var time = DateTime.Now;
            // StartDate holds only the date. The time of day lives in StartHours and StartMinutes,
            // and ReservedDate and Validate add them back.
            StartDate = new DateTime(time.Year, time.Month, time.Day);
            StartHours = time.Hour;
            StartMinutes = time.Minute;

            this.DataContext = this;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        // プロパティ変更を他のオブジェクトに通知する
        private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private bool Validate()
        {
            // 予約送信が指定されている場合、日時が現在時刻以降か確認する
            if (IsReserved)
            {
                // When reserved, StartDate must hold a value.
                if (!StartDate.HasValue)
                {
                    MessageBoxHelper.ShowWarning(this, Properties.Resources.Msg_OldDate);
                    return false;
                }
                var target = StartDate.Value.AddHours(StartHours).AddMinutes(StartMinutes);
                var now = DateTime.Now;
                // A time equal to now is rejected as well as one in the past.
                if (DateTime.Compare(target, now) <= 0)
                {
                    MessageBoxHelper.ShowWarning(this, Properties.Resources.Msg_OldDate);
                    return false;
                }
            }

            return true;
        }

        private void OnOkClick()
        {
            if (!Validate())
            {
                return;
            }

            DialogResult = true;
            Close();
        }

        /// <summary>
        /// ItemListを作成する
        /// </summary>
        private void CreateItemList()
        {
            // 対象のスケジュールを表示する前提となるため、TransferPreviewItemを作る時点の未送信リストに含まれているデバイスがマルチスケジュールのディスプレイ構成に含まれている場合は合成する
            List<TransferPreviewItem> items = new List<TransferPreviewItem>();
            var groupList = ProjectManager.GetDeviceManager().GetAllMultiDisplayGroups();
            for (var i = 0; i < DeviceList.Count; i++)
            {
                var device = DeviceList[i];

                // スケジュールを取得する
                var schedule = ProjectManager.GetScheduleManager().GetSchedule(device.TargetSchedule.Id);
                if (ProgramTypeHelper.IsMultiDisplay(schedule.ProgramType))
                {
                    // マルチスケジュールの場合
                    var multiDisplayGroup = groupList.FirstOrDefault(g => g.ScheduleId == schedule.Id && g.DeviceList.FirstOrDefault(d => d.DeviceID == device.Id) != null && items.FirstOrDefault(item => item.GroupId == g.Id) == null);
                    if (multiDisplayGroup == null)
                    {
                        continue;
                    }

                    // マルチモニターでの送信の場合
                    List<DeviceListItem> itemDevicelist = new List<DeviceListItem>();
                    foreach (var info in multiDisplayGroup.DeviceList)
                    {
                        // マルチスケジュールで参照しているスケジュール・デバイス一覧を取得する
                        var tDevice = DeviceList.FirstOrDefault(d => d.Id == info.DeviceID);
                        if (tDevice != null)
                        {
                            itemDevicelist.Add(tDevice);
                        }
                    }

                    items.Add(new TransferPreviewItem
                    {
                        Name = multiDisplayGroup.Name,
                        IPAddress = "-",
                        DeviceList = itemDevicelist,
                        GroupId = multiDisplayGroup.Id,
                        ScheduleName = device.Schedule,
                        DoTransfer = true
                    });

                    continue;
                }
                else
                {
                    // 通常送信の場合
                    var itemDevicelist = new List<DeviceListItem>();
                    itemDevicelist.Add(device);
                    items.Add(new TransferPreviewItem
                    {
                        Name = device.Name,
                        IPAddress = device.IPAddress,
                        DeviceList = itemDevicelist,
                        ScheduleName = device.Schedule,
                        DoTransfer = true
                    });
                }
            }

            ItemList = items;
        }
    }
}
