/*
 * Edits program groups in their own window. Once the window has loaded, all programs and groups
 * are read from the project's program manager into the view model, and the first group is
 * selected. The edit buttons send a ProgramGroupEditButtonType to one command. That command
 * creates, renames or removes groups through a text dialog and the manager, and adds or removes
 * program Ids in the selected group; dropped programs are added the same way. The window size is
 * restored on showing and stored on closing, and closing saves the manager's programs file behind
 * a progress dialog.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Garlatix;

namespace AuthoringTool
{
    /// <summary>The buttons of the program group window (CommandParameter of its edit buttons).</summary>
    public enum ProgramGroupEditButtonType
    {
        AddGroup,
        EditGroup,
        RemoveGroup,
        AddProgram,
        RemoveProgram,
    }

    /// <summary>ProgramGroupWindow プレゼンタクラスです。</summary>
    public class ProgramGroupWindowPresenter : WindowPresenter<ProgramGroupWindow, ProgramGroupWindowModel>
    {
        /// <summary>Set in LoadData from the project's program manager.</summary>
        private ProgramManager _manager;

        /// <summary>
        /// Handlers are attached here; LoadData, which sets _manager, runs only on Loaded.
        /// </summary>
        protected override void OnShowing()
        {
            Window.ProgramsDropped += this.OnProgramsDropped;
            Window.Loaded += Window_Loaded;

            ViewModel.EditButton = new RelayCommand<ProgramGroupEditButtonType>(
                OnEditButtonClick,
                CanClickEditButton);

            var settings = SettingsManager.Instance.ApplicationSettings;
            // The stored size is used only when both width and height were saved; otherwise the
            // window keeps its default size.
            if (settings.ProgramGroupWidth.HasValue && settings.ProgramGroupHeight.HasValue)
            {
                Window.Width = settings.ProgramGroupWidth.Value;
                Window.Height = settings.ProgramGroupHeight.Value;
            }
        }

        /// <summary>Saves the programs file, which holds the groups; a failed save keeps the window open unless the tool is ending.</summary>
        protected override bool OnWindowClosing(bool isTerminate = false)
        {
            // The size is stored before saving, so it is kept even when the close is refused.
            var settings = SettingsManager.Instance.ApplicationSettings;
            settings.ProgramGroupWidth = Window.Width;
            settings.ProgramGroupHeight = Window.Height;

            // Stays null unless the save delegate completes, so only an explicit true counts as
            // success.
            bool? saveResult = null;
            MarqueeDialog.Show(
                Window,
                Properties.Resources.Msg_OnSaving,
                Properties.Resources.Title_SavingProject,
                dialog => saveResult = _manager.SaveAsync().Result);
            if (saveResult != true)
            {
                // When the tool is ending, the user may confirm closing despite the failed save;
                // the answer decides whether the window closes.
                if (isTerminate)
                {
                    return MessageBoxHelper.ConfirmWarning(Window, Properties.Resources.Msg_ServiceCommunicationWarning);
                }
                MessageBoxHelper.ShowError(Window, Properties.Resources.Msg_ServiceCommunicationError);
                return false;
            }
            return true;
        }

        private void LoadData()
        {
            // Every method that uses _manager depends on this assignment, which happens on Loaded.
            _manager = ProjectManager.Instance.ProgramManager;
            ViewModel.BaseProgramList = _manager.GetAllPrograms().Select(program => new ProgramItemModel(program)).ToList();

            var groups = _manager.GetAllProgramGroups();
            foreach (var group in groups)
            {
                ViewModel.AddProgramGroup(new ProgramGroupItemModel(group));
            }
            // With no groups the selected index keeps its current value.
            if (groups.Count() > 0)
            {
                ViewModel.SelectedGroupIndex = 0;
            }
        }

        private void OnEditButtonClick(ProgramGroupEditButtonType button)
        {
            switch (button)
            {
                case ProgramGroupEditButtonType.AddGroup:
                    AddProgramGroup();
                    break;

                case ProgramGroupEditButtonType.EditGroup:
                    EditProgramGroup();
                    break;

                case ProgramGroupEditButtonType.RemoveGroup:
                    RemoveProgramGroup();
                    break;

                case ProgramGroupEditButtonType.AddProgram:
                    // Only the items checked in the program list are added.
                    AddPrograms(ViewModel.ProgramList.Where(program => program is ProgramItemModel item && item.IsSelected).ToList());
                    break;

                case ProgramGroupEditButtonType.RemoveProgram:
                    RemovePrograms(ViewModel.GroupedProgramList.Where(program => program is ProgramItemModel item && item.IsSelected).ToList());
                    break;
            }
        }

        private bool CanClickEditButton(ProgramGroupEditButtonType button)
        {
            if (ViewModel == null)
            {
                return false;
            }

            switch (button)
            {
                case ProgramGroupEditButtonType.AddGroup:
                    return true;

                case ProgramGroupEditButtonType.EditGroup:
                case ProgramGroupEditButtonType.RemoveGroup:
                    // -1 means no group is selected.
                    return ViewModel.SelectedGroupIndex != -1;

                case ProgramGroupEditButtonType.AddProgram:
                    // Comparing with true makes a null program list count as nothing selected.
                    return ViewModel.SelectedGroupIndex != -1
                        && ViewModel.ProgramList?.Any(program => program is ProgramItemModel item && item.IsSelected) == true;

                case ProgramGroupEditButtonType.RemoveProgram:
                    // No group check is made here; RemovePrograms itself returns when no group is
                    // selected.
                    return ViewModel.GroupedProgramList?.Any(program => program is ProgramItemModel item && item.IsSelected) == true;

                default:
                    return false;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            LoadData();
        }

        private void OnProgramsDropped(object sender, IList items)
        {
            // Dropped items that are not IProgramListItemModel are dropped here; AddPrograms
            // further keeps only ProgramItemModel.
            AddPrograms(items.OfType<IProgramListItemModel>().ToList());
        }

        /// <summary>The default group name, numbered until no group has it: "Group", "Group (1)", ...</summary>
        private string GetNewGroupName()
        {
            string defaultName = Properties.Resources.Default_GroupName;
            string name = defaultName;
            // The first pass tests the bare default name; each later pass appends the next number.
            // With D and "D (1)" taken, the loop checks D, then "D (1)", and returns "D (2)".
            for (int number = 1; ; name = $"{defaultName} ({number++})")
            {
                if (_manager.GetProgramGroup(name) == null)
                {
                    return name;
                }
            }
        }

        private void AddProgramGroup()
        {
            var dialog = new TextBoxDialog
            {
                Title = Properties.Resources.Title_CreateGroup,
                Label = Properties.Resources.Label_GroupName,
                Text = GetNewGroupName(),
                Owner = Window,
            };
            // Passing null as the current name makes every existing group name a conflict.
            dialog.TextValidation = name => ValidateGroupName(dialog, name, null);
            // The group is added to the manager first; only when the manager accepts it is the
            // group read back by name and shown.
            if (dialog.ShowDialog() == true && _manager.AddProgramGroup(dialog.Text))
            {
                var group = _manager.GetProgramGroup(dialog.Text);
                ViewModel.AddProgramGroup(new ProgramGroupItemModel(group));
                Window.ProgramGroupListUpdated(dialog.Text);
            }
        }

        private void EditProgramGroup()
        {
            if (!(ViewModel.SelectedGroupItem is ProgramGroupItemModel model))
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
            // The group's present name is passed so that keeping it is not reported as a
            // duplicate.
            dialog.TextValidation = name => ValidateGroupName(dialog, name, model.Name);
            if (dialog.ShowDialog() == true)
            {
                // The new name goes on the item model, and its source group gets a fresh
                // LastUpdated stamp.
                model.Name = dialog.Text;
                model.SourceGroup.LastUpdated = DateTime.Now;
                ViewModel.UpdateSelectedGroup();
                Window.ProgramGroupListUpdated(model.Name);
            }
        }

        /// <summary>A group name must not be empty nor another group's name (currentName: the group's own).</summary>
        private bool ValidateGroupName(Window dialog, string name, string currentName)
        {
            if (string.IsNullOrEmpty(name))
            {
                MessageBoxHelper.ShowWarning(dialog, Properties.Resources.Msg_EmptyGroupName);
                return false;
            }
            // Renames go through GetProgramGroupEx with the current name; new groups go through a
            // plain lookup by name.
            var other = currentName == null ? _manager.GetProgramGroup(name) : _manager.GetProgramGroupEx(name, currentName);
            if (other != null)
            {
                MessageBoxHelper.ShowWarning(dialog, string.Format(Properties.Resources.Msg_DuplicatedGroupName, name));
                return false;
            }
            return true;
        }

        private void RemoveProgramGroup()
        {
            if (!(ViewModel.SelectedGroupItem is ProgramGroupItemModel model))
            {
                return;
            }
            // Removal always asks first, naming the group.
            if (!MessageBoxHelper.ConfirmWarning(Window, string.Format(Properties.Resources.Msg_DeleteGroup, model.Name)))
            {
                return;
            }
            // The list drops the group only when the manager has removed it.
            if (_manager.RemoveProgramGroup(model.Name))
            {
                ViewModel.RemoveProgramGroup(model);
            }
        }

        private void AddPrograms(IEnumerable<IProgramListItemModel> programs)
        {
            if (!(ViewModel.SelectedGroupItem is ProgramGroupItemModel model))
            {
                return;
            }
            foreach (var program in programs)
            {
                // Ids already in the group are skipped, so dropping a program twice adds it once.
                if (program is ProgramItemModel item && !model.ProgramList.Contains(item.SourceProgram.Id))
                {
                    // Unchecking the program moves it out of the selection that enables the add
                    // button.
                    item.IsSelected = false;
                    model.ProgramList.Add(item.SourceProgram.Id);
                    ViewModel.AddProgram(item);
                }
            }
        }

        private void RemovePrograms(IEnumerable<IProgramListItemModel> programs)
        {
            if (!(ViewModel.SelectedGroupItem is ProgramGroupItemModel model))
            {
                return;
            }
            foreach (var program in programs)
            {
                if (program is ProgramItemModel item)
                {
                    // Each removed item is unchecked before its Id leaves the group and the item
                    // leaves the grouped list.
                    item.IsSelected = false;
                    model.ProgramList.Remove(item.SourceProgram.Id);
                    ViewModel.RemoveProgram(item);
                }
            }
        }
    }
}
