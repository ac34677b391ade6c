/*
 * Presents a window for sorting devices into named groups. When the window loads, every device and
 * group is read from the project's device manager into the view model. Edit-button commands and
 * dropped items then change both the manager's groups and the view model's lists. Creating or
 * renaming a group goes through a text dialog whose validator rejects empty or already-used names.
 * Window size is restored from application settings when shown and stored on closing, where a
 * failed save of the device manager can stop the close.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Garlatix;

namespace AuthoringTool
{
    /// <summary>DeviceGroupWindow プレゼンタクラスです。</summary>
    public class DeviceGroupWindowPresenter : WindowPresenter<DeviceGroupWindow, DeviceGroupWindowModel>
    {
        /// <summary>
        /// Assigned only in LoadData, which runs on the window's Loaded event; until then it is
        /// null, and the closing save, the name lookups and every group edit rely on it.
        /// </summary>
        private DeviceManager _manager;

        /// <summary>
        /// Data loading is left to the Loaded handler; here only events, the edit command and the
        /// saved size are set up.
        /// </summary>
        protected override void OnShowing()
        {
            Window.DevicesDropped += this.OnDevicesDropped;
            Window.Loaded += Window_Loaded;

            // The same command serves every edit button, with the button type as parameter
            // choosing both the action and whether it is enabled.
            ViewModel.EditButton = new RelayCommand<DeviceGroupEditButtonType>(
                OnEditButtonClick,
                CanClickEditButton);

            var settings = SettingsManager.Instance.ApplicationSettings;
            // Saved size is applied only when both width and height are stored, so a missing value
            // keeps the window's own default size.
            if (settings.DeviceGroupWidth.HasValue && settings.DeviceGroupHeight.HasValue)
            {
                Window.Width = settings.DeviceGroupWidth.Value;
                Window.Height = settings.DeviceGroupHeight.Value;
            }
        }

        protected override bool OnWindowClosing(bool isTerminate = false)
        {
            var settings = SettingsManager.Instance.ApplicationSettings;
            // The size is stored before saving and is kept even if the save fails and the close is
            // cancelled.
            settings.DeviceGroupWidth = Window.Width;
            settings.DeviceGroupHeight = Window.Height;

            // A null or false result is treated as a communication failure; only true lets the
            // close go ahead.
            bool? saveResult = null;
            // The save runs inside the marquee dialog's callback and blocks on Result until
            // SaveAsync completes.
            MarqueeDialog.Show(
                Window,
                Properties.Resources.Msg_OnSaving,
                Properties.Resources.Title_SavingProject,
                dialog => saveResult = _manager.SaveAsync().Result);
            if (saveResult != true)
            {
                // When the application is terminating, the user may choose to close anyway and the
                // confirmation result is returned; otherwise an error is shown and the close is
                // cancelled.
                if (isTerminate)
                {
                    return MessageBoxHelper.ConfirmWarning(Window, Properties.Resources.Msg_ServiceCommunicationWarning);
                }
                else
                {
                    MessageBoxHelper.ShowError(Window, Properties.Resources.Msg_ServiceCommunicationError);
                    return false;
                }
            }
            return true;
        }

        private void LoadData()
        {
            _manager = ProjectManager.Instance.DeviceManager;
            // The base list wraps every device, grouped or not.
            ViewModel.BaseDeviceList = _manager.GetAllDevices().Select(device => new DeviceListItemModel(device)).ToList();

            var groups = _manager.GetAllDeviceGroups();
            foreach (var group in groups)
            {
                ViewModel.AddDeviceGroup(new DeviceGroupItemModel(group));
            }
            // With no groups the selected index is left unchanged.
            if (groups.Count() > 0)
            {
                ViewModel.SelectedGroupIndex = 0;
            }
        }

        private void OnEditButtonClick(DeviceGroupEditButtonType button)
        {
            switch (button)
            {
                case DeviceGroupEditButtonType.AddGroup:
                    AddDeviceGroup();
                    break;

                case DeviceGroupEditButtonType.EditGroup:
                    EditDeviceGroup();
                    break;

                case DeviceGroupEditButtonType.RemoveGroup:
                    RemoveDeviceGroup();
                    break;

                case DeviceGroupEditButtonType.AddDevice:
                    // Only items marked selected in the device list are added; AddDevices clears
                    // each one's selection as it goes.
                    AddDevices(ViewModel.DeviceList.Where(dev => dev.IsSelected));
                    break;

                case DeviceGroupEditButtonType.RemoveDevice:
                    // The selected grouped items are copied to a list before RemoveDevices walks
                    // them.
                    RemoveDevices(ViewModel.GroupedDeviceList.Where(dev => dev.IsSelected).ToList());
                    break;
            }
        }

        private bool CanClickEditButton(DeviceGroupEditButtonType button)
        {
            // Commands can be queried before a view model is attached, so every button is disabled
            // then.
            if (ViewModel == null)
            {
                return false;
            }

            switch (button)
            {
                case DeviceGroupEditButtonType.AddGroup:
                    return true;

                case DeviceGroupEditButtonType.EditGroup:
                case DeviceGroupEditButtonType.RemoveGroup:
                    // An index of -1 means no group is selected.
                    return ViewModel.SelectedGroupIndex != -1;

                case DeviceGroupEditButtonType.AddDevice:
                    return ViewModel.SelectedGroupIndex != -1
                        && ViewModel.DeviceList?.Any(dev => dev.IsSelected) == true;

                case DeviceGroupEditButtonType.RemoveDevice:
                    return ViewModel.GroupedDeviceList?.Any(dev => dev.IsSelected) == true;

                default:
                    return false;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            LoadData();
        }

        private void OnDevicesDropped(object sender, IList items)
        {
            var devices = new List<IDeviceListItemModel>();
            // Dropped items that are not device list items are ignored; AddDevices further keeps
            // only DeviceListItemModel instances.
            foreach (var item in items)
            {
                if (item is IDeviceListItemModel dev)
                {
                    devices.Add(dev);
                }
            }
            AddDevices(devices);
        }

        private string GetNewGroupName()
        {
            string defaultName = Properties.Resources.Default_GroupName;
            string name = defaultName;
            // The number is used in the name and then incremented, so if the default name and the
            // default name with " (1)" are both taken, the third check returns the default name
            // with " (2)". The loop has no bound and ends at the first unused name.
            for (int number = 1; ; name = $"{defaultName} ({number++})")
            {
                if (_manager.GetDeviceGroup(name) == null)
                {
                    return name;
                }
            }
        }

        private void AddDeviceGroup()
        {
            var dialog = new TextBoxDialog
            {
                Title = Properties.Resources.Title_CreateGroup,
                Label = Properties.Resources.Label_GroupName,
                Text = GetNewGroupName(),
                Owner = Window,
            };
            // The validator shows its warning over the dialog itself and returns false to keep the
            // dialog open.
            dialog.TextValidation = name =>
            {
                if (string.IsNullOrEmpty(name))
                {
                    MessageBoxHelper.ShowWarning(dialog, Properties.Resources.Msg_EmptyGroupName);
                    return false;
                }
                if (_manager.GetDeviceGroup(name) != null)
                {
                    MessageBoxHelper.ShowWarning(dialog, string.Format(Properties.Resources.Msg_DuplicatedGroupName, name));
                    return false;
                }
                return true;
            };
            if (dialog.ShowDialog() == true)
            {
                _manager.AddDeviceGroup(dialog.Text);
                // The group is looked up again by name after adding, so the new item wraps the
                // manager's own group object.
                var group = _manager.GetDeviceGroup(dialog.Text);
                ViewModel.AddDeviceGroup(new DeviceGroupItemModel(group));
                DeviceGroupListUpdated(dialog.Text);
            }
        }

        private void EditDeviceGroup()
        {
            // The pattern check also returns early when nothing is selected.
            if (!(ViewModel.SelectedGroupItem is DeviceGroupItemModel model))
            {
                return;
            }
            var dialog = new TextBoxDialog
            {
                Title = Properties.Resources.Title_EditGroupName,
                Label = Properties.Resources.Label_GroupName,
                Text = model.Name,
                Owner = Window,
            };
            dialog.TextValidation = name =>
            {
                if (string.IsNullOrEmpty(name))
                {
                    MessageBoxHelper.ShowWarning(dialog, Properties.Resources.Msg_EmptyGroupName);
                    return false;
                }
                // 元のグループ名の重複のみチェックするためGetDeviceGroupExを呼ぶ
                if (_manager.GetDeviceGroupEx(name, model.Name) != null)
                {
                    MessageBoxHelper.ShowWarning(dialog, string.Format(Properties.Resources.Msg_DuplicatedGroupName, name));
                    return false;
                }
                return true;
            };
            if (dialog.ShowDialog() == true)
            {
                // The new name goes through the item model's Name setter; the selected list entry
                // is refreshed and the name passed on to the window.
                model.Name = dialog.Text;
                ViewModel.UpdateSelectedGroup();
                DeviceGroupListUpdated(model.Name);
            }
        }

        private void RemoveDeviceGroup()
        {
            if (!(ViewModel.SelectedGroupItem is DeviceGroupItemModel model))
            {
                return;
            }
            // Nothing is removed unless the user confirms.
            if (!MessageBoxHelper.ConfirmWarning(Window, string.Format(Properties.Resources.Msg_DeleteGroup, model.Name)))
            {
                return;
            }
            // The view model item is removed only when the manager reports success, keeping the
            // two lists in step.
            if (_manager.RemoveDeviceGroup(model.Name))
            {
                ViewModel.RemoveDeviceGroup(model);
            }
        }

        private void AddDevices(IEnumerable<IDeviceListItemModel> devices)
        {
            // Without a selected group nothing is added, which also makes drops onto the window do
            // nothing.
            if (!(ViewModel.SelectedGroupItem is DeviceGroupItemModel model))
            {
                return;
            }
            var group = model.SourceGroup;
            foreach (var device in devices)
            {
                if (device is DeviceListItemModel devModel)
                {
                    // 追加されていない事を分かりやすくするため選択を外す
                    devModel.IsSelected = false;

                    // The manager's group is changed first, then the view model's lists.
                    DeviceGroupHelper.AddDevice(group, devModel.SourceDevice);
                    ViewModel.AddDevice(device);
                }
            }
        }

        private void RemoveDevices(IEnumerable<IDeviceListItemModel> devices)
        {
            if (!(ViewModel.SelectedGroupItem is DeviceGroupItemModel model))
            {
                return;
            }
            // Each removal updates the source group through DeviceGroupHelper before the view
            // model, as in AddDevices; items of other types are skipped.
            var group = model.SourceGroup;
            foreach (var device in devices)
            {
                if (device is DeviceListItemModel devModel)
                {
                    // 削除されていない事を分かりやすくするため選択を外す
                    devModel.IsSelected = false;

                    DeviceGroupHelper.RemoveDevice(group, devModel.SourceDevice);
                    ViewModel.RemoveDevice(device);
                }
            }
        }
        private void DeviceGroupListUpdated(string nextGroupName)
        {
            // Hands the name of the group just added or renamed to the window.
            Window.DeviceGroupListUpdated(nextGroupName);
        }
    }
}
