/*
 * Drives the device transfer screen. It loads the project's devices and multi-display groups with
 * their assigned schedules, shares those lists among the list, map and multi-group sub-presenters,
 * and swaps which sub-view the TransferControlModel shows. After the owner window first renders,
 * and again on the update command, it queries the device service in the background behind a modal
 * progress dialog, fills in addresses and transfer states, and marks devices that never answered
 * as network errors. TransferManager events keep item states current until Closing unsubscribes,
 * and the transfer command filters, previews and uploads schedules while reporting each device's
 * progress back to the service.
 */
using static AuthoringTool.TransferStatusHelper;
using Garlatix;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace AuthoringTool
{
    public class TransferControlPresenter
    {
        public TransferControl Control { get; }

        private TransferControlModel _viewModel;

        private TransferListControlPresenter _listCtrlPre;
        private TransferMapControlPresenter _mapCtrlPre;
        private TransferMultiGroupPresenter _multiCtrlPre;

        /// <summary>
        /// One item per project device, passed to all three sub-presenters and used to build the
        /// group items, so changes made to an item reach each of them.
        /// </summary>
        private List<DeviceListItem> _deviceList;
        private List<MultiGroupListItem> _multiGroupList;

        private Window _owner;
        public Window Owner
        {
            private get { return _owner; }
            // Forwards the window to the three sub-presenters, so it must not run before they
            // exist; the constructor sets it only after building them.
            set
            {
                _owner = value;
                _listCtrlPre.Owner = _owner;
                _mapCtrlPre.Owner = _owner;
                _multiCtrlPre.Owner = _owner;
            }
        }

        public TransferControlPresenter(Window owner)
        {
            var settings = SettingsManager.Instance.ApplicationSettings;

            _deviceList = ProjectManager.Instance.DeviceManager.GetAllDevices().Select(device => new DeviceListItem(device)).ToList();
            var scheduleManager = ProjectManager.GetScheduleManager();
            _deviceList.ForEach(device =>
            {
                // A ScheduleId of -1 means no schedule is assigned, which leaves TargetSchedule
                // unset for that item.
                if (device.SourceDevice.ScheduleId != -1)
                {
                    device.TargetSchedule = scheduleManager.GetSchedule(device.SourceDevice.ScheduleId);
                }
            });

            // Built after _deviceList is filled, because each group item picks its members from
            // that list.
            _multiGroupList = CreateMultiGroupList();
            _multiGroupList.ForEach(group => {
                if (group.Source.ScheduleId != -1)
                {
                    group.TargetSchedule = scheduleManager.GetSchedule(group.Source.ScheduleId);
                }
            });

            _listCtrlPre = new TransferListControlPresenter(_deviceList, _multiGroupList);
            // The handler reads _mapCtrlPre and _multiCtrlPre when the event fires, which is why
            // they can be assigned below this line.
            _listCtrlPre.DeviceListUpdated += (s, e) =>
            {
                _mapCtrlPre.UpdateDeviceList();
                _multiCtrlPre.UpdateDeviceList();
            };
            _mapCtrlPre = new TransferMapControlPresenter(_deviceList)
            {
                Control =
                {
                    MapScale = settings.MAPScale
                }
            };
            _multiCtrlPre = new TransferMultiGroupPresenter(_deviceList, _multiGroupList);

            // Every command calls back into this presenter; the transfer command's can-execute
            // check is CanClickTransferButton.
            _viewModel = new TransferControlModel {
                UpdateButton = new RelayCommand(OnUpdateButtonClick),
                SwitchButton = new RelayCommand(OnSwitchButtonClicked),
                TransferButton = new RelayCommand<TransferButtonType>(OnTransferButtonClick, CanClickTransferButton)
            };

            // Needs both _viewModel and _listCtrlPre, and makes the list the initial sub-view.
            ShowDeviceList();

            Control = new TransferControl
            {
                DataContext = _viewModel
            };

            // This subscription stays active until Closing removes it.
            TransferManager.GetTransferManager().DeviceTransferUpdated += OnTransferChanged;
            Owner = owner;
            // The first status query waits until the window has rendered, so the modal progress
            // dialog opens over a window that is already on screen.
            owner.ContentRendered += OnWindowRendered;
        }

        /// <summary>
        /// Refreshes addresses and transfer state for the devices while a modal MarqueeDialog
        /// blocks the UI and a background task searches the network. ShowDialog at the end returns
        /// once that task closes the dialog, whether the task finishes normally or faults.
        /// </summary>
        private void UpdateDeviceStatus()
        {
            // With no devices there is nothing to search, and no dialog is shown.
            if (_deviceList.Count == 0)
            {
                return;
            }
            // The closed check applies only when Owner is a TransferWindow; for any other window
            // the refresh goes ahead.
            var window = Owner as TransferWindow;
            if (window != null && window.IsClosed)
            {
                return;
            }

            var dialog = new MarqueeDialog()
            {
                Owner = Owner,
                Title = global::AuthoringTool.Properties.Resources.Transfer_Prepare_Title,
                MessageText = global::AuthoringTool.Properties.Resources.Transfer_Prepare_Message,
            };

            Task.Run(() =>
            {
                // Guards statusRequestingList, which the search handler, the status callbacks and
                // the wait loop below all touch.
                object lockObject = new object();

                var mediator = ServiceMediator.Mediator;
                // Holds every device at the start; each device the search finds is removed, so
                // whatever is left at the end never answered. Devices sharing a MAC address share
                // the first device's entry.
                var networkErrorList = _deviceList.GroupBy(dev => dev.MACAddress).ToDictionary(group => group.Key, group => group.First());
                // Maps each MAC address to whether its status answer has arrived: false when the
                // request is made, true once the callback runs.
                var statusRequestingList = new Dictionary<string, bool>();
                bool serviceErrorOccred = false;

                // Matches the reported Ethernet address case-insensitively. It acts only on the
                // first report for each MAC, because that MAC's entry is then removed from
                // networkErrorList.
                EventHandler<DeviceNode> nodeFoundHandler = (s, node) => {
                    var device = _deviceList.FirstOrDefault(item => string.Compare(item.MACAddress, node.EthernetAddress, true) == 0);
                    if (device != null && networkErrorList.ContainsKey(device.MACAddress))
                    {
                        networkErrorList.Remove(device.MACAddress);
                        lock (lockObject)
                        {
                            statusRequestingList.Add(device.MACAddress, false);
                        }
                        device.UpdateDeviceInfo(node.IPAddress, node.HostName);

                        // Being found clears an earlier NetworkError, so the status reply can set
                        // the real state.
                        if(device.SourceDevice.Status == TransferInfo.TransferStatus.NetworkError)
                        {
                            device.SourceDevice.Status = TransferInfo.TransferStatus.Nothing;
                        }
                        device.SourceDevice.CanInitStorage = node.CanInitStorage;
                        device.SourceDevice.FirmVersion = node.FirmVersion;

                        Console.WriteLine("Request Device Status of " + device.MACAddress);
                        // .Result blocks this handler until the request call returns, and the
                        // status itself is delivered to the callback. Any result other than
                        // Success sets serviceErrorOccred, which ends the wait loop early and
                        // shows an error at the end.
                        var reqResult = mediator.RequestDeviceStatusAsync(device.MACAddress, status => {
                            Console.WriteLine(string.Format("RequestDeviceStatusAsync Get {0} Status {1}", status.EthernetAddress, status.Result));
                            lock (lockObject)
                            {
                                statusRequestingList[device.MACAddress] = true;
                            }

                            var st = TransferInfo.ConvertStatus(status.Result);
                            int progress = -1;
                            // A Nothing status matters only for a device shown as Offline, which
                            // gets reset. For any other device the current display is kept and no
                            // date is written.
                            if (st == TransferInfo.TransferStatus.Nothing)
                            {
                                if (device.Status == TransferStatus.Offline)
                                {
                                    device.UpdateTransferStatus(progress, st);
                                }
                                return;
                            }
                            switch (st)
                            {
                                case TransferInfo.TransferStatus.Reserved:
                                    // For a reservation, the Tag carries the reserved schedule id;
                                    // for example, "12" looks up schedule 12.
                                    device.TargetSchedule = ProjectManager.Instance.ScheduleManager.GetSchedule(long.Parse(status.Tag));
                                    break;
                                case TransferInfo.TransferStatus.InProgress:
                                    // For a transfer in progress, the Tag holds a number that is
                                    // truncated, so "42.7" becomes progress 42. Other states keep
                                    // progress at -1.
                                    progress = (int)double.Parse(status.Tag);
                                    device.TransferProgress = progress;
                                    break;
                            }

                            device.SourceDevice.TransferDate = status.LastUpdated;
                            device.UpdateTransferStatus(progress, st);
                        }).Result;
                        if(reqResult != ServiceMediator.PipeResultCode.Success)
                        {
                            serviceErrorOccred = true;
                        }
                    }
                };
                mediator.NodeFound += nodeFoundHandler;
                // Addresses that convert to UInt32.MaxValue are dropped. The query is lazy and
                // runs only at ToArray inside the continuation.
                var ipList = _deviceList.Select(device => device.IPAddress.ToIpAddressValue()).Where(ip => ip != UInt32.MaxValue);
                // An unfiltered search runs first; the search by known addresses starts only after
                // that task completes.
                mediator.RequestSearchAsync().ContinueWith(task => {
                    mediator.RequestSearchAsync(ipList.ToArray());
                });
                // Nodes reported after these 3 seconds are ignored because the handler is removed,
                // and any device not found by then stays in networkErrorList.
                Task.Delay(3000).Wait();
                mediator.NodeFound -= nodeFoundHandler;

                //wait for requesting complete
                for (var i = 0; !serviceErrorOccred && i < 10; ++i)
                {
                    // The loop polls at most 10 times, 500 ms apart, giving status replies about 5
                    // more seconds. All is true on an empty dictionary, so when no node was found
                    // the loop exits at once.
                    lock (lockObject)
                    {
                        if (statusRequestingList.Values.All(finished => finished))
                        {
                            break;
                        }
                    }
                    Task.Delay(500).Wait();
                }

                //all no response device is network Error
                foreach (var dev in networkErrorList.Values)
                {
                    dev.UpdateTransferStatus(-1, TransferInfo.TransferStatus.NetworkError);
                }

                // The dialog belongs to the UI thread, so the error box and Close go through its
                // Dispatcher. The error box uses the dialog as its owner, so it has to come before
                // Close.
                dialog.Dispatcher.Invoke(() => {
                    if (serviceErrorOccred)
                    {
                        MessageBoxHelper.ShowError(dialog, global::AuthoringTool.Properties.Resources.Msg_ServiceCommunicationError);
                    }
                    dialog.Close();
                });
            }).ContinueWith(t => dialog.Dispatcher.Invoke(() => dialog.Close()), TaskContinuationOptions.OnlyOnFaulted);
            dialog.ShowDialog();
        }

        private void OnWindowRendered(object sender, EventArgs e)
        {
            UpdateDeviceStatus();
        }

        private void OnTransferChanged(object sender, DeviceTransferInfoArgs arg)
        {
            if(arg.Device == null)
            {
                return;
            }

            // Here the MAC match is exact and case-sensitive, unlike in the search handler, and
            // events for devices not in this screen's list are dropped.
            var device = _deviceList.FirstOrDefault(item=>item.MACAddress == arg.Device.MACAddress);
            if(device != null)
            {
                device.UpdateTransferStatus(arg.TransferInfo.Progress, arg.TransferInfo.Status);
            }
        }

        private void ShowDeviceList()
        {
            // Setting MainControl also sets the model's ControlType, which the view converters
            // read.
            _viewModel.MainControl = _listCtrlPre.Control;
        }

        private void ShowDeviceMap()
        {
            _viewModel.MainControl = _mapCtrlPre.Control;
        }

        private void ShowMultiGroupList()
        {
            _viewModel.MainControl = _multiCtrlPre.Control;
        }

        public bool Closing()
        {
            // Unsubscribes so the TransferManager stops calling into this presenter. The method
            // always returns true, so it never holds up closing by itself.
            TransferManager.GetTransferManager().DeviceTransferUpdated -= OnTransferChanged;

            var settings = SettingsManager.Instance.ApplicationSettings;
            // The map zoom is stored here and applied to the map control's MapScale the next time
            // the constructor runs.
            settings.MAPScale = _mapCtrlPre.Control.MapScale;

            return true;
        }

        private List<MultiGroupListItem> CreateMultiGroupList()
        {
            var groupList = new List<MultiGroupListItem>();
            foreach (var group in ProjectManager.GetDeviceManager().GetAllMultiDisplayGroups())
            {
                // Each group's Devices keeps _deviceList order and holds only the items whose Id
                // appears in the group's DeviceList; group entries with no matching item are
                // dropped.
                var devices = _deviceList.Where(dev => group.DeviceList.FirstOrDefault(gd => gd.DeviceID == dev.Id) != null);
                var groupItem = new MultiGroupListItem
                {
                    Source = group,
                    Devices = devices.ToList(),
                };
                groupList.Add(groupItem);
            }

            return groupList;
        }

        private void OnSwitchButtonClicked(object param)
        {
            // Matching is exact, so null or unknown names change nothing.
            var command = param?.ToString();

            if (command == null)
            {
                return;
            }
            if (command == "List")
            {
                ShowDeviceList();
            }
            else if (command == "Map")
            {
                ShowDeviceMap();
            }
            else if (command == "MultiDisplay")
            {
                ShowMultiGroupList();
            }
        }

        private void OnUpdateButtonClick(object param)
        {
            UpdateDeviceStatus();
        }

        private long GetMultiDisplayGroupId(DeviceListItem device)
        {
            // Picks the first multi-display group that contains the device and whose schedule is
            // the device's target schedule, or -1 when there is none. TargetSchedule must not be
            // null; the transfer path filters on it before calling this.
            var groupInfo = ProjectManager.GetDeviceManager().GetAllMultiDisplayGroups().Where(g => g.DeviceList.Any(md => md.DeviceID == device.Id)).FirstOrDefault(g => g.ScheduleId == device.TargetSchedule.Id);
            return groupInfo != null ? groupInfo.Id : -1;
        }
        private void StartTransfer(IEnumerable<DeviceListItem> targetList, DateTime? reservedDate)
        {
            // Keyed by MAC so the progress callback can find the UI item for each reported device;
            // two targets with the same MAC would make ToDictionary throw.
            var targetMap = targetList.ToDictionary(item => item.MACAddress, item => item);

            // Each progress report first updates the item's displayed status, then pushes the
            // converted status to the service and waits for that call before returning to
            // TransferSchedules.
            TransferProgressDialog.TransferSchedules(Owner, targetList.Select(device => new UploadDeviceInfo { Device = device.SourceDevice, Schedule = device.TargetSchedule, MultiDisplayGroupId = GetMultiDisplayGroupId(device) }), reservedDate, (device, progress, status) => {
                targetMap[device.MACAddress].UpdateTransferStatus(progress, status);
                var t =ServiceMediator.Mediator.UpdateDeviceStatusAsync(device.MACAddress, TransferInfo.ConvertToRowResult(status));
                t.Wait();
            });
        }

        private void OnTransferButtonClick(TransferButtonType button)
        {
            // Only the All button is handled; any other TransferButtonType does nothing.
            if(button == TransferButtonType.All)
            {
                var targetList = _deviceList.Where(device => device.TargetSchedule != null).ToList();
                if(targetList.Count == 0)
                {
                    MessageBoxHelper.ShowWarning(Owner, global::AuthoringTool.Properties.Resources.Msg_NoTargetSchedule);
                    return;
                }

                DeviceListItem[] unavaliablDeviceList, avaliableDeviceList;
                // Splits the scheduled devices into those that cannot take a transfer and those
                // that can.
                SelectTransferableDevices(targetList.ToArray(), out unavaliablDeviceList, out avaliableDeviceList);

                if(avaliableDeviceList.Count() == 0)
                {
                    MessageBoxHelper.ShowWarning(Owner, global::AuthoringTool.Properties.Resources.Msg_NoTargetDevices);
                    return;
                }

                // Unavailable devices are listed for the user but do not stop the transfer to the
                // rest.
                if (unavaliablDeviceList.Count() > 0)
                {
                    var unavaliableDialog = new TransferingDeviceDialog
                    {
                        Message = global::AuthoringTool.Properties.Resources.Msg_InvalidDevice_Transfer,
                        Devices = unavaliablDeviceList
                    };
                    unavaliableDialog.ShowDialog(Owner);
                }
                targetList = avaliableDeviceList.ToList();
                // Every remaining device starts marked, and only the devices still marked
                // DoTransfer after the preview are sent.
                targetList.ForEach(device => device.DoTransfer = true);
                var window = new TransferPreviewDialog
                {
                    Owner = Owner,
                    DeviceList = targetList
                };

                var result = window.ShowDialog();
                // ShowDialog returns a nullable bool, so only an explicit true starts the
                // transfer; the dialog's ReservedDate is passed on unchanged.
                if (result == true)
                {
                    var selectedList = targetList.Where(device => device.DoTransfer).ToList();
                    StartTransfer(selectedList, window.ReservedDate);
                }
            }
        }

        private bool CanClickTransferButton(TransferButtonType button)
        {
            // Always true, so this check never disables the transfer command.
            return true;
        }
    }
}
