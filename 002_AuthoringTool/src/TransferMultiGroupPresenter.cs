/*
 * Drives a WPF view for assigning multi-display schedules to groups of devices. The constructor
 * builds a TransferMultiGroupModel over the caller's device and group lists, binds it to a new
 * TransferMultiGroupControl, and wires the view model's commands back into this presenter.
 * UpdateDeviceList rebuilds each group's device list from the base device list. The Schedule
 * button checks the selected groups, lets the user pick a multi-display schedule, and writes it
 * onto the groups whose rows and columns match and onto their devices. Every dialog and warning
 * opened here is parented to Owner.
 */
using Garlatix;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using AuthoringTool.Properties;

namespace AuthoringTool
{
    public class TransferMultiGroupPresenter
    {
        private DeviceManager _manager;
        /// <summary>
        /// Shared with the view through the control's DataContext. The presenter reads GroupList
        /// for the user's selection and BaseGroupList and BaseDeviceList for the full data.
        /// </summary>
        private TransferMultiGroupModel _viewModel;


        public TransferMultiGroupControl Control { get; private set; }
        /// <summary>
        /// Write-only from outside; used as the parent of every dialog and warning this presenter
        /// opens.
        /// </summary>
        public Window Owner {private get; set;}

#region Constructor

        public TransferMultiGroupPresenter(List<DeviceListItem> deviceList, List<MultiGroupListItem> multiGroupList)
        {
            _manager = ProjectManager.Instance.DeviceManager;
            _viewModel = CreateViewModel(deviceList, multiGroupList);

            // Command parameters that are not a MultiGroupListItem, including null, are ignored.
            _viewModel.DetailCommand = new RelayCommand((o) =>
            {
                var item = o as MultiGroupListItem;
                if (item == null) return;
                this.ShowDetail(item);
            });

            this.Control = new TransferMultiGroupControl()
            {
                DataContext = _viewModel,
            };
        }
#endregion

#region Method
        public void UpdateDeviceList()
        {
            this.UpdateGroupDevices();
        }

        public void UpdateGroupList()
        {

        }

#endregion Method

#region Produce Event
        /// <summary>
        /// Target of the view model's DeviceButton command; button types other than Schedule and
        /// Management do nothing.
        /// </summary>
        private void OnDeviceButtonClicked(TransferListControlButtonType type)
        {
            switch (type)
            {
                case TransferListControlButtonType.Schedule:
                    this.SetSchedule();
                    break;
                case TransferListControlButtonType.Management:
                    this.ShowManagementDialog();
                    break;
                default:
                    break;
            }
        }

        private bool CanDeviceButtonClick(TransferListControlButtonType type)
        {
            switch (type)
            {
                case TransferListControlButtonType.Schedule:
                    var groupList = _viewModel.GroupList;
                    if (groupList == null) return false;
                    // Schedule is enabled only when the group list exists and at least one group
                    // in it is selected; Management is always enabled.
                    return groupList.Where((item) => item.IsSelected).Count() > 0;
                case TransferListControlButtonType.Management:
                    return true;
                default:
                    return false;
            }
        }
#endregion Produce Event

#region Create ViewModel

        private TransferMultiGroupModel CreateViewModel(List<DeviceListItem> deviceList, List<MultiGroupListItem> multiGroupList)
        {
            return new TransferMultiGroupModel()
            {
                DeviceButton = new RelayCommand<TransferListControlButtonType>(OnDeviceButtonClicked, CanDeviceButtonClick),
                BaseDeviceList = deviceList,
                BaseGroupList = multiGroupList,
            };
        }

#endregion Create ViewModel

#region Update ViewModel
        /// <summary>
        /// Rebuilds each group's Devices as the BaseDeviceList entries whose Id matches the
        /// SourceDevice Id of a device the group currently holds. Example: a group holding devices
        /// with source Ids 3 and 1, checked against a base list with Ids 1, 2 and 3, ends up with
        /// the base items for 1 and 3 in base-list order, and any unmatched device is dropped.
        /// Groups that share a device then hold the same base-list object, and the Contains checks
        /// below compare against that object.
        /// </summary>
        private void UpdateGroupDevices()
        {
            foreach (var groupItem in _viewModel.BaseGroupList)
            {
                // mark devices for group
                var matched = _viewModel.BaseDeviceList.Where((dev) =>
                {
                    var matchedItem = groupItem.Devices.FirstOrDefault((gd) => gd.SourceDevice.Id == dev.Id);
                    return matchedItem != null;
                });
                
                // update group-device data
                groupItem.Devices = matched.ToList(); 
            }
        }
#endregion

#region On Event

        private void ShowDetail(MultiGroupListItem item)
        {
            var dlg = new MultiGroupDetailDialog() { Item = item };
            dlg.ShowDialog(Owner);
        }

        /// <summary>
        /// Returns true when any device of one group also appears in another group of the set, with
        /// groups told apart by Source.Id. The items sequence is enumerated again for every device
        /// checked.
        /// </summary>
        private bool IsDuplicateDevice(IEnumerable<MultiGroupListItem> items)
        {
            foreach (var item in items)
            {
                var devItem = item.Devices.FirstOrDefault((dev) =>
                {
                    var matchedDevice = items.FirstOrDefault((tmp) =>
                    {
                        if(tmp.Source.Id == item.Source.Id) return false;
                        return tmp.Devices.Contains(dev);
                    });

                    return matchedDevice != null;
                });

                if (devItem != null) return true;
            }

            return false;
        }

        private void SetSchedule()
        {
            var targetItems = _viewModel.GroupList.Where((item) => item.IsSelected);

            // The checks run in this order, and the first one that fails shows its warning and
            // stops: incomplete groups, unavailable groups, groups holding an unavailable device,
            // then a device shared by two selected groups.
            if (targetItems.Any((group) => group.Status == MultiGroupStatus.IncompleteDevices))
            {
                MessageBoxHelper.ShowWarning(Owner, Resources.Msg_SelectInCompleteGroupError);
                return;
            }
            else if (targetItems.Any((group) => group.IsAvailable == false))
            {
                MessageBoxHelper.ShowWarning(Owner, Resources.Msg_SelectTransferGroupError);
                return;
            }
            else if (targetItems.Any((group) => group.Devices.Any((device) => device.IsAvailable == false)))
            {
                MessageBoxHelper.ShowWarning(Owner, Resources.Msg_SelectTransferDeviceInGroup);
                return;
            }
            else if (IsDuplicateDevice(targetItems))
            {
                MessageBoxHelper.ShowWarning(Owner, Resources.Msg_SelectTransferDuplicateDeviceError);
                return;
            }

            var scheduleManager = ProjectManager.Instance.ScheduleManager;
            // Only multi-display schedules are offered in the selection dialog.
            var schedules = scheduleManager.GetSchedulesWhere((schedule) => ProgramTypeHelper.IsMultiDisplay(schedule.ProgramType)).ToList();
            
            var dlg = new SelectMultiScheduleDialog() { ScheduleList = schedules, Owner = Owner };
            if (dlg.ShowDialog() == true)
            {
                var schedule = dlg.SelectedSchedule;
                var multiInfo = schedule.MultiDisplayInfo;
                var isContentNotEqual = false;

                foreach (var group in targetItems)
                {
                    // A group takes the schedule only when its rows and columns match the
                    // schedule's. Other groups are left unchanged and are reported once, after the
                    // loop.
                    if (multiInfo.Rows == group.Rows && multiInfo.Columns == group.Columns)
                    {
                        var overrideDevices = new List<ConfirmOverrideMultiScheduleDialog.DeviceItem>();
                        foreach (var device in group.Devices)
                        {
                            var target = device.TargetSchedule;
                            if (target != null && ProgramTypeHelper.IsMultiDisplay(target.ProgramType))
                            {
                                // Finds another group whose TargetSchedule has the same Id as this
                                // device's target and which contains the device, so assigning the
                                // schedule here would take the device away from that group.
                                var srcGroup = _viewModel.BaseGroupList.FirstOrDefault((g) =>
                                {
                                    if(g.Source.Id == group.Source.Id) return false;

                                    if (g.TargetSchedule?.Id == target.Id)
                                    {
                                        return g.Devices.Contains(device);
                                    }

                                    return false;
                                });

                                if (srcGroup != null)
                                {
                                    var item = new ConfirmOverrideMultiScheduleDialog.DeviceItem() 
                                    { 
                                        Device = device,
                                        Group = srcGroup,
                                    };

                                    overrideDevices.Add(item);
                                }
                            }
                        }

                        if (overrideDevices.Count > 0)
                        {
                            var overrideDlg = new ConfirmOverrideMultiScheduleDialog() { Header = group.Name, DeviceItems = overrideDevices };

                            // Declining ends the whole operation, and groups handled earlier in
                            // this loop keep the schedule already written to them.
                            if (overrideDlg.ShowDialog(Owner) == false) return;

                            // Each conflicting group is cleared entirely, including its devices
                            // that are not in the current group, which leaves it with no schedule
                            // at all.
                            foreach (var item in overrideDevices)
                            {
                                foreach (var tmp in item.Group.Devices)
                                {
                                    tmp.TargetSchedule = null;
                                }

                                item.Group.TargetSchedule = null;
                            }
                        }
                        
                        // The group and each of its devices point to the same selected schedule
                        // object.
                        group.TargetSchedule = schedule;
                        foreach (var device in group.Devices)
                        {
                            device.TargetSchedule = schedule;
                        }
                    }
                    else
                    {
                        isContentNotEqual = true;
                    }
                }

                if (isContentNotEqual)
                {
                    MessageBoxHelper.ShowWarning(Owner, Resources.Msg_DifferentMultiInfo);
                }
            }
        }

        private void ShowManagementDialog()
        {
            // Receives the full BaseGroupList, not just the selected groups.
            var dlg = new TransferManagementDialog(_viewModel.BaseGroupList);
            dlg.ShowDialog(this.Owner);
        }
#endregion

    }
}
