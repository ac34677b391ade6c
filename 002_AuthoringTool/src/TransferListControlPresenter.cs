/*
 * Drives the transfer device list: it builds the view model and the TransferListControl bound to
 * it, then handles every toolbar button through one RelayCommand keyed by
 * TransferListControlButtonType. Each action works on the rows selected in the displayed, filtered
 * list. Changes go to the project's DeviceManager and to the multi-display groups, then reach the
 * view model. After the list changes, the presenter raises DeviceListUpdated for outside listeners
 * and calls Control.DeviceListUpdated to refresh the control. Owner is the parent of every dialog
 * it opens.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Garlatix;

namespace AuthoringTool
{
   public class TransferListControlPresenter
   {
      #region Field

      private DeviceManager _manager;
      private TransferListControlModel _viewModel;

      #endregion

      #region Public Property

      public TransferListControl Control { get; private set; }
      public Window Owner { private get; set; }

      #endregion

      public event EventHandler DeviceListUpdated;

      public TransferListControlPresenter (List<DeviceListItem> deviceList, List<MultiGroupListItem> multiGroupList)
      {
         _manager = ProjectManager.Instance.DeviceManager;
         _viewModel = CreateViewModel(deviceList, multiGroupList);

         Control = new TransferListControl() {
            DataContext = _viewModel
         };
      }

      /// <summary>
      /// A "Show all" group with member string "-1" is put first, so group index 0 shows every
      /// device.
      /// </summary>
      private TransferListControlModel CreateViewModel (List<DeviceListItem> deviceList, List<MultiGroupListItem> multiGroupList)
      {
         var groupList = ProjectManager.Instance.DeviceManager.GetAllDeviceGroups().ToList();
         groupList.Insert(0, new DeviceGroup() {
            Name = Properties.Resources.ShowAll,
            DeviceListString = "-1"
         });

         // Initializer order matters. Setting SelectedColumnIndex turns the search text from null
         // into empty, which runs UpdateFilter over DeviceListBase. Setting SelectedGroupIndex
         // then runs UpdateGroupedList, which reads DeviceGroupList. Both need the lists assigned
         // above.
         return new TransferListControlModel() {
            DeviceButton = new RelayCommand<TransferListControlButtonType>(OnDeviceButtonClicked, CanDeviceButtonClick),
            DeviceListBase = deviceList,
            DeviceGroupList = groupList,
            SelectedColumnIndex = 0,
            SelectedGroupIndex = 0,
            MultiGroupItemList = multiGroupList
         };
      }

      #region Private Methods

      /// <summary>
      /// Only a dialog result of true adds devices. Each found device is registered with the
      /// manager first, then wrapped as a list item and added to the view model.
      /// </summary>
      private void ShowAddDialog ()
      {
         var dialogPresenter = new AddDeviceDialogPresenter();
         var result = dialogPresenter.ShowDialog(Owner);

         if (result == true) {
            var newDevices = dialogPresenter.SearchResult;
            var itemList = new List<DeviceListItem>();
            foreach (var newDevice in newDevices) {
               _manager.AddNewDevice(newDevice);
               itemList.Add(new DeviceListItem(newDevice));
            }

            _viewModel.AddDevices(itemList);
            DeviceListUpdated?.Invoke(this, new EventArgs());
            Control.DeviceListUpdated();
         }
      }

      /// <summary>
      /// Deletion stops without changes if any selected row is unavailable or the user declines.
      /// Devices that belong to multi-display groups need a second confirmation in DeleteDialog.
      /// They are removed from those groups before the manager deletes anything.
      /// </summary>
      private void DeleteDevices ()
      {
         var removedItems = _viewModel.DeviceList.Where(item => item.IsSelected).ToList();

         // Check is selected tmp devices
         if (removedItems.Any(device => !device.IsAvailable)) {
            MessageBoxHelper.ShowWarning(Owner, Properties.Resources.Msg_SelectTransferDeviceError);
            return;
         }

         if (!MessageBoxHelper.ConfirmWarning(Owner, Properties.Resources.Msg_ConfirmDeleteDevices)) {
            return;
         }

         // One entry for each device-and-group pair, so a device in two groups appears twice.
         var deleteDeviceGroupList = new List<DeleteDeviceControl.ItemModel>();
         foreach (var item in removedItems) {
            foreach (var group in _viewModel.MultiGroupItemList.Where(
               group => group.Source.DeviceList.FirstOrDefault(info => info.DeviceID == item.Id) != null)) {
               deleteDeviceGroupList.Add(new DeleteDeviceControl.ItemModel() {
                  Group = group,
                  Device = item.SourceDevice
               });
            }
         }

         if (deleteDeviceGroupList.Count > 0) {
            var dialog = new DeleteDialog();
            var result = dialog.ShowDeviceDialog(Owner, deleteDeviceGroupList);
            if (result == false) {
               return;
            }

            foreach (var item in deleteDeviceGroupList) {
               var group = item.Group;
               var device = item.Device;
               // A group that loses a device also loses its schedule. Any member device still
               // showing that same schedule has it cleared too, so no member keeps a stale group
               // schedule.
               if (group.TargetSchedule != null) {
                  foreach (var info in group.Source.DeviceList) {
                     var deviceItem = _viewModel.DeviceListBase.FirstOrDefault(listItem => listItem.Id == info.DeviceID);
                     if (deviceItem?.TargetSchedule != null && deviceItem.TargetSchedule.Id == group.TargetSchedule.Id) {
                        deviceItem.TargetSchedule = null;
                     }
                  }
                  group.TargetSchedule = null;
               }
               group.RemoveDevice(device.Id);
            }
         }

         // Devices are deleted by MAC address. Only those the manager reports as deleted leave the
         // view model; the others stay listed. DeviceListUpdated is raised once for each success.
         var deleteSuccessedItems = new List<DeviceListItem>();
         foreach (var item in removedItems) {
            var ret = _manager.DeleteDevice(item.MACAddress);
            if (ret) {
               deleteSuccessedItems.Add(item);
               DeviceListUpdated?.Invoke(this, new EventArgs());
            }
         }

         _viewModel.RemoveDevices(deleteSuccessedItems);
         Control.DeviceListUpdated();
      }

      /// <summary>
      /// Exports every device the manager holds, not just the filtered or grouped rows. The
      /// completion message follows the returned flag.
      /// </summary>
      private void Export ()
      {
         var sfd = new Microsoft.Win32.SaveFileDialog() {
            Filter = CSVControl.GetCSVFilterString()
         };

         bool? result = sfd.ShowDialog();
         if (result == true) {
            var deviceList = _manager.GetAllDevices().ToList();
            var ret = CSVControl.Export_DeviceList(deviceList, sfd.FileName);
            if (ret) {
               MessageBoxHelper.ShowInformation(Owner, Properties.Resources.Msg_ExportComplete);
            }
         }
      }

      /// <summary>
      /// Only single-display schedules are offered. A selected device that currently follows a
      /// multi-display group schedule is reassigned only after the user agrees to break that group.
      /// The whole group, including its other devices, then loses its schedule.
      /// </summary>
      private void SetSchedule ()
      {
         // A deferred query, enumerated again by the availability check and by the assignment loop
         // below.
         var targetItems = _viewModel.DeviceList.Where(item => item.IsSelected);

         // Check is selected tmp devices
         if (targetItems.Any(device => !device.IsAvailable)) {
            MessageBoxHelper.ShowWarning(Owner, Properties.Resources.Msg_SelectTransferDeviceError);
            return;
         }

         var scheduleList = ProjectManager.Instance.ScheduleManager
            .GetSchedulesWhere(schedule => ProgramTypeHelper.IsSingleDisplay(schedule.ProgramType))
            .ToList();

         var selectDialog = new SelectScheduleDialog() {
            ScheduleList = scheduleList,
            Owner = Owner
         };

         if (selectDialog.ShowDialog() == true) {
            foreach (var listItem in targetItems) {
               if (listItem.TargetSchedule != null && ProgramTypeHelper.IsMultiDisplay(listItem.TargetSchedule.ProgramType)) {
                  var group = _viewModel.MultiGroupItemList.FirstOrDefault(
                     g => g.TargetSchedule?.Id == listItem.TargetSchedule.Id);

                  // When no group holds that schedule, or the user declines, the device keeps its
                  // current schedule.
                  if (group != null) {
                     if (MessageBoxHelper.ConfirmWarning(Owner,
                        string.Format(Properties.Resources.Msg_ScheduleOverride_Single, listItem.Name, group.Name))) {

                        foreach (var item in group.Devices) {
                           item.TargetSchedule = null;
                        }
                        group.TargetSchedule = null;
                        listItem.TargetSchedule = selectDialog.SelectedSchedule;
                     }
                  }
               } else {
                  listItem.TargetSchedule = null; //invoke PropertyChanged event
                  listItem.TargetSchedule = selectDialog.SelectedSchedule;
               }
            }

            Control.DeviceListUpdated();
         }
      }

      /// <summary>
      /// Uses only the first selected row. The log dialog is refused while
      /// TransferStatusHelper.CanTransfer reports the device busy.
      /// </summary>
      private void ShowInterruptLog ()
      {
         var item = _viewModel.DeviceList.Where(dev => dev.IsSelected).FirstOrDefault();
         if (item == null) {
            return;
         }

         if (!TransferStatusHelper.CanTransfer(item.Status)) {
            MessageBoxHelper.ShowError(Owner, Properties.Resources.Msg_Target_is_Transfering);
            return;
         }

         var dialog = new InterruptLogDialog();
         dialog.ShowDialog(Owner, item.SourceDevice);
      }

      /// <summary>
      /// Devices are kept only if they are available, not offline and able to initialise storage.
      /// The warning and the dialog can both appear: with three selected and one invalid, the user
      /// is warned and the dialog opens for the other two.
      /// </summary>
      private void ShowDeleteData ()
      {
         var targetItems = _viewModel.DeviceList.Where(dev => dev.IsSelected);
         var validTargetItems = targetItems
            .Where(dev => CanDeleteData(dev) && dev.SourceDevice.CanInitStorage)
            .ToList();

         if (validTargetItems.Count < targetItems.Count()) {
            MessageBoxHelper.ShowWarning(Owner, Properties.Resources.Msg_DeleteData_InvalidDevice);
         }

         if (validTargetItems.Count > 0) {
            var dialog = new DeleteDataDialog(validTargetItems);
            dialog.ShowDialog(Owner);
         }
      }

      private void ShowManagementDialog ()
      {
         var dialog = new TransferManagementDialog(_viewModel.MultiGroupItemList);
         dialog.ShowDialog(Owner);
      }

      private bool CanDeleteData (DeviceListItem item)
      {
         return item.IsAvailable && item.Status != TransferStatus.Offline;
      }

      #endregion

      #region Commands
      private void OnDeviceButtonClicked (TransferListControlButtonType type)
      {
         switch (type) {
            case TransferListControlButtonType.AddDevices:
               ShowAddDialog();
               break;
            case TransferListControlButtonType.RemoveDevices:
               DeleteDevices();
               break;
            case TransferListControlButtonType.Export:
               Export();
               break;
            case TransferListControlButtonType.Schedule:
               SetSchedule();
               break;
            case TransferListControlButtonType.Log:
               ShowInterruptLog();
               break;
            case TransferListControlButtonType.DeleteData:
               ShowDeleteData();
               break;
            case TransferListControlButtonType.Management:
               ShowManagementDialog();
               break;
         }
      }

      /// <summary>
      /// Add and Management are always enabled. Export needs at least one device in DeviceListBase.
      /// The other actions need at least one selected row in the displayed list, and are disabled
      /// while that list is null.
      /// </summary>
      private bool CanDeviceButtonClick (TransferListControlButtonType type)
      {
         switch (type) {
            case TransferListControlButtonType.AddDevices:
               return true;
            case TransferListControlButtonType.RemoveDevices:
               var removedItems = _viewModel.DeviceList;
               return (removedItems == null) ? false : removedItems.Where(item => item.IsSelected).Count() > 0;
            case TransferListControlButtonType.Export:
               return _viewModel.DeviceListBase.Count > 0;
            case TransferListControlButtonType.Schedule:
               var items = _viewModel.DeviceList;
               return (items == null) ? false : items.Where(item => item.IsSelected).Count() > 0;
            case TransferListControlButtonType.Log:
               var targetItems1 = _viewModel.DeviceList;
               return (targetItems1 == null) ? false : targetItems1.Where(item => item.IsSelected).Count() > 0;
            case TransferListControlButtonType.DeleteData:
               var targetItems = _viewModel.DeviceList;
               return (targetItems == null) ? false : targetItems.Where(item => item.IsSelected).Count() > 0;
            case TransferListControlButtonType.Management:
               return true;
            default:
               return false;
         }
      }
      #endregion
   }

}
