namespace AuthoringTool
{
    using AuthoringTool.Properties;
    using Garlatix;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// SelectDeviceControl.xaml の相互作用ロジック
    /// </summary>
    public partial class SelectDeviceControl : UserControl
    {
        /// <summary>
        /// DeviceSelectionChanged プロパティ
        /// </summary>
        public static RoutedEvent DeviceSelectionChangedEvent =
            EventManager.RegisterRoutedEvent("DeviceSelectionChanged", RoutingStrategy.Tunnel, typeof(RoutedEventHandler), typeof(SelectDeviceControl));

        /// <summary>
        /// DeviceStatusUpdated プロパティ
        /// </summary>
        public static RoutedEvent DeviceStatusUpdatedEvent =
            EventManager.RegisterRoutedEvent("DeviceStatusUpdated", RoutingStrategy.Tunnel, typeof(RoutedEventHandler), typeof(SelectDeviceControl));

        /// <summary>
        /// 装置のプロパティ一覧
        /// </summary>
        List<DeviceListItem> _allDeviceItems = null;

        /// <summary>
        /// 画面に表示されるデバイスの一覧
        /// </summary>
        List<DeviceListItem> _groupedDevices = null;

        /// <summary>
        /// グループの一覧
        /// </summary>
        List<DeviceGroup> _deviceGroupList = null;

        /// <summary>
        /// 配信の対象機器の一覧を取得する
        /// </summary>
        public List<Device> SelectedDevices
        {
            get
            {
                return GetSelectedDevices();
            }
        }

        /// <summary>
        /// ヘッダーに表示するテキストを取得、設定します
        /// </summary>
        public string HeaderText
        {
            get
            {
                return HeaderLabel.Content.ToString();
            }
            set
            {
                HeaderLabel.Content = value;
            }
        }

        /// <summary>
        /// SelectDeviceControl クラスの新しいインスタンスを初期化します。
        /// </summary>
        public SelectDeviceControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 機器と機器のグループの一覧を初期化する
        /// </summary>
        private void Initialize()
        {
            var searchTargetList = new List<string>();
            searchTargetList.Add(Properties.Resources.DeviceColumn_All);
            searchTargetList.Add(Properties.Resources.DeviceColumn_NickName);
            searchTargetList.Add(Properties.Resources.DeviceColumn_IPAddress);
            SearchTargetCombo.ItemsSource = searchTargetList;
            SearchTargetCombo.SelectedIndex = 0;

            var manager = ProjectManager.Instance.DeviceManager;

            var allDeviceList = manager.GetAllDevices().ToArray();
            var transferTargetItems = new List<DeviceListItem>();
            foreach (var device in allDeviceList)
            {
                transferTargetItems.Add(new DeviceListItem(device));
            }
            _allDeviceItems = transferTargetItems;

            _deviceGroupList = manager.GetAllDeviceGroups().ToList();
            _deviceGroupList = _deviceGroupList.OrderBy(d => d.Name).ToList();
            // The show-all entry is inserted after sorting so it always stays first. The group
            // filter relies on index 0 meaning every device.
            _deviceGroupList.Insert(0, DeviceManager.ShowAllGroup);
            DeviceGroupCombo.ItemsSource = _deviceGroupList;
            // Setting the index raises SelectionChanged, which fills the list for the first time.
            DeviceGroupCombo.SelectedIndex = 0;

            if (allDeviceList.Length == 0)
            {
                UpdateButton.IsEnabled = false;
            }

            // This also runs when there are no devices, even though the update button is disabled.
            UpdateDeviceStatus();
        }

        /// <summary>
        /// グループの状態に合わせて、表示する機器一覧を切り替える
        /// </summary>
        private void GroupSelectionChanged()
        {
            var selectedGroup = DeviceGroupCombo.SelectedItem as DeviceGroup;

            if (selectedGroup == null || DeviceGroupCombo.SelectedIndex == 0)
            {
                // Index 0 shares the full list itself, not a copy.
                _groupedDevices = _allDeviceItems;
            }
            else
            {
                _groupedDevices = _allDeviceItems.Where(device => selectedGroup.DeviceList.Contains(device.Id)).ToList();
            }

            this.DeviceList.ItemsSource = _groupedDevices;
        }

        /// <summary>
        /// 検索状態に合わせて、表示する機器一覧を切り替える
        /// </summary>
        private void SearchStatusChanged()
        {
            string searchText = this.SearchText.Text;

            // An empty search shows the current group's list unchanged.
            if (string.IsNullOrEmpty(searchText))
            {
                this.DeviceList.ItemsSource = _groupedDevices;
                return;
            }

            // These indices follow the order the search targets were added in Initialize. Contains
            // matches case-sensitively.
            switch (SearchTargetCombo.SelectedIndex)
            {
                case 1:
                    this.DeviceList.ItemsSource = _groupedDevices?.Where(dev => dev.Name.Contains(searchText)).ToList();
                    break;

                case 2:
                    this.DeviceList.ItemsSource = _groupedDevices?.Where(dev => dev.IPAddress.Contains(searchText)).ToList();
                    break;

                case 0:
                default:
                    this.DeviceList.ItemsSource = _groupedDevices?.Where(dev => dev.Name.Contains(searchText) || dev.IPAddress.Contains(searchText)).ToList();
                    break;
            }
        }

        /// <summary>
        /// 配信対象一覧の選択状態に変化があったことを上位に通知する
        /// </summary>
        private void RaiseDeviceSelectionChangedEvent()
        {
            RoutedEventArgs args = new RoutedEventArgs(DeviceSelectionChangedEvent);
            this.RaiseEvent(args);
        }

        /// <summary>
        /// 機器の状態が更新されたことを上位に通知する
        /// </summary>
        private void RaiseDeviceStatusChangedEvent()
        {
            RoutedEventArgs args = new RoutedEventArgs(DeviceStatusUpdatedEvent);
            this.RaiseEvent(args);
        }

        /// <summary>
        /// 可存デバイスの現在の状態を更新し、表示する
        /// </summary>
        public void UpdateDeviceStatus()
        {
            MarqueeDialog dialog = new MarqueeDialog()
            {
                Owner = this.GetVisualParent<Window>(),
                Title = Properties.Resources.Transfer_Prepare_Title,
                MessageText = Properties.Resources.Transfer_Prepare_Message,
            };

            Task.Run(() =>
            {
                object lockObject = new object();
                bool serviceErrorOccred = false;
                ServiceMediator mediator = ServiceMediator.Mediator;

                // Every device starts in this map, keyed by MAC address. Each device found during
                // the search removes its entry, and whatever is left afterwards is marked as a
                // network error. Devices sharing a MAC address share the first device's entry.
                var networkErrorList = _allDeviceItems.GroupBy(dev => dev.MACAddress).ToDictionary(group => group.Key, group => group.First());

                var statusRequestingList = new Dictionary<string, bool>();

                mediator.NodeFound += DeviceNodeAccepted;

                Task<ServiceMediator.PipeResultCode> autoTask = mediator.RequestSearchAsync();

                // This runs for each node the service reports. Devices are matched by MAC address,
                // ignoring case. The ContainsKey check means a device reported by both searches is
                // handled only once.
                void DeviceNodeAccepted(object s, DeviceNode node)
                {
                    var device = _allDeviceItems.FirstOrDefault(item =>
                        string.Compare(item.MACAddress, node.EthernetAddress, true) == 0);
                    if (device != null && networkErrorList.ContainsKey(device.MACAddress))
                    {
                        networkErrorList.Remove(device.MACAddress);
                        lock (lockObject)
                        {
                            // False means a status request was sent and no reply has come back
                            // yet. The callback sets it to true, and the wait loop below checks
                            // these flags.
                            statusRequestingList.Add(device.MACAddress, false);
                        }
                        device.UpdateDeviceInfo(node.IPAddress, node.HostName);
                        if (device.SourceDevice.Status == TransferInfo.TransferStatus.NetworkError)
                        {
                            device.SourceDevice.Status = TransferInfo.TransferStatus.Nothing;
                        }
                        device.SourceDevice.CanInitStorage = node.CanInitStorage;
                        device.SourceDevice.FirmVersion = node.FirmVersion;
                        // Result blocks this handler until the request returns its result code.
                        // Any code other than Successful sets the error flag, which ends the wait
                        // loop early and shows the error message.
                        var statusResult = mediator.RequestDeviceStatusAsync(device.MACAddress, status =>
                        {
                            lock (lockObject)
                            {
                                statusRequestingList[device.MACAddress] = true;
                            }
                            var convertedStatus = TransferInfo.ConvertStatus(status.Result);
                            // -1 means there is no progress value. It stays -1 for every status
                            // except InProgress.
                            int progLevel = -1;
                            // A Nothing status replaces the current state only when the device
                            // still shows Offline. Otherwise the displayed state is kept, and the
                            // transfer date is not touched.
                            if (convertedStatus == TransferInfo.TransferStatus.Nothing)
                            {
                                if (device.Status == TransferStatus.Offline)
                                {
                                    // 配信対象機器リストで、ステータスが取得できていない機器
                                    device.UpdateTransferStatus(progLevel, convertedStatus);
                                }
                                return;
                            }
                            switch (convertedStatus)
                            {
                                case TransferInfo.TransferStatus.Reserved:
                                    // For Reserved, the tag holds the schedule id as a long
                                    // integer.
                                    device.TargetSchedule = ProjectManager.Instance.ScheduleManager.GetSchedule(long.Parse(status.Tag));
                                    break;
                                case TransferInfo.TransferStatus.InProgress:
                                    // The tag is parsed as a double and then truncated, so "42.7"
                                    // gives a progress of 42.
                                    progLevel = (int)double.Parse(status.Tag);
                                    device.TransferProgress = progLevel;
                                    break;
                            }
                            device.SourceDevice.TransferDate = status.LastUpdated;
                            device.UpdateTransferStatus(progLevel, convertedStatus);
                        }).Result;

                        if (statusResult != ServiceMediator.PipeResultCode.Success)
                        {
                            serviceErrorOccred = true;
                        }
                    }
                }

                // After the first search finishes, a second search is sent to the known addresses.
                // Addresses that convert to uint.MaxValue are left out.
                autoTask.ContinueWith(task =>
                {
                    var ipAddressList = _allDeviceItems.Select(device => device.IPAddress.ToIpAddressValue())
                        .Where(ip => ip != uint.MaxValue);
                    mediator.RequestSearchAsync(ipAddressList.ToArray());
                });

                // Nodes are accepted for 3 seconds in total. Anything reported after the handler
                // is removed is ignored, so that device ends up as a network error.
                Task.Delay(3000).Wait();

                mediator.NodeFound -= DeviceNodeAccepted;

                // 通信に必要な時間と、Asyncのコールバックが来る順番が前後するケースを避けるため、
                // ステータスを要求した機器の個数を記録しておき、応答を受け取った機器の個数がすべて処理し終わったことを確認する
                for (int count = 0; (!serviceErrorOccred) && count < 10; count++)
                {
                    lock (lockObject)
                    {
                        if (statusRequestingList.Values.All(finished => finished))
                        {
                            break;
                        }
                    }

                    Task.Delay(500).Wait();
                }

                foreach (var device in networkErrorList.Values)
                {
                    // 応答が帰ってこなかった機器はネットワークエラー扱い
                    device.UpdateTransferStatus(-1, TransferInfo.TransferStatus.NetworkError);
                }

                // This code runs on a thread-pool thread, so the dialog is closed through its
                // dispatcher. Closing it ends the ShowDialog call below.
                dialog.Dispatcher.Invoke(() =>
                {
                    if (serviceErrorOccred)
                    {
                        AuthoringTool.MessageBoxHelper.ShowError(dialog, Properties.Resources.Msg_ServiceCommunicationError);
                    }
                    dialog.Close();
                });
            }).ContinueWith(task =>
            {
                dialog.Dispatcher.Invoke(() => dialog.Close());
            }, TaskContinuationOptions.OnlyOnFaulted);

            // ShowDialog blocks the caller until the background task closes the dialog. Because of
            // this, the status event below is raised only after every device has been updated.
            dialog.ShowDialog();
            RaiseDeviceStatusChangedEvent();
        }

        /// <summary>
        /// 機器の選択状況が変化した時のイベントを発行する
        /// </summary>
        public event RoutedEventHandler DeviceSelectionChanged
        {
            add
            {
                this.AddHandler(DeviceSelectionChangedEvent, value);
            }
            remove
            {
                this.RemoveHandler(DeviceSelectionChangedEvent, value);
            }
        }

        /// <summary>
        /// 機器の状態が更新された
        /// </summary>
        public event RoutedEventHandler DeviceStatusUpdated
        {
            add
            {
                this.AddHandler(DeviceStatusUpdatedEvent, value);
            }
            remove
            {
                this.RemoveHandler(DeviceStatusUpdatedEvent, value);
            }
        }

        /// <summary>
        /// 機器情報を取得する
        /// </summary>
        /// <returns>選択されている配信対象の機器情報の一覧</returns>
        List<Device> GetSelectedDevices()
        {
            var transferTargets = new List<Device>();
            // Ticks are read from the group-filtered list, not from the searched view. A ticked
            // device hidden by the search text still counts, but ticked devices outside the
            // current group do not.
            var selectedDevices = _groupedDevices?.Where(item => item.IsSelected).Select(item => item.SourceDevice);
            if (selectedDevices != null && selectedDevices.Count() > 0)
            {
                transferTargets.AddRange(selectedDevices);
            }
            return transferTargets;
        }

        /// <summary>
        /// 画面ロード時の初期化
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again when the control is put back into the tree. Each time, the
            // items are rebuilt and all ticks are cleared.
            Initialize();
        }
        /// <summary>
        /// 機器のグループが変更された。
        /// 選択中のグループに合わせて、一覧を再生成する
        /// </summary>
        private void DeviceGroupCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            GroupSelectionChanged();
            // The group filter must run first, so that the search filters the newly chosen group.
            SearchStatusChanged();
        }

        /// <summary>
        /// 検索対象が変更された。
        /// 選択中のグループに合わせて、一覧を再抽出する
        /// </summary>
        private void SearchTargetCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SearchStatusChanged();
        }

        /// <summary>
        /// 検索に合わせて、一覧を再生成する
        /// </summary>
        private void SearchText_TextChanged(object sender, TextChangedEventArgs e)
        {
            SearchStatusChanged();
        }

        /// <summary>
        /// チェックボックスの状態が変わったことを検知して、上位に通知
        /// </summary>
        private void DataGridAllCheckableColumn_CheckStateChanged(object sender, System.EventArgs e)
        {
            RaiseDeviceSelectionChangedEvent();
        }

        /// <summary>
        /// 更新ボタンを押す
        /// </summary>
        private void UpdateClick(object sender, RoutedEventArgs e)
        {
            UpdateDeviceStatus();
        }
    }
}
