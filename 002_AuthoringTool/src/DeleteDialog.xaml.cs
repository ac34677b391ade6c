/*
 * Builds and shows the confirmation asked before deleting a content or program that other data
 * still use. Each Show method sets the title and message, fills ItemPanel with those users, sets
 * the owner and shows the dialog modally. Plain names go into one read-only list, and each
 * multi-display schedule gets its own control listing the groups whose ScheduleId matches it. OK
 * sets DialogResult to true.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace AuthoringTool
{
    /// <summary>
    /// Asks before deleting something other data still use, and lists those users: the programs
    /// of a content; the schedules (a multi-display schedule with its groups) and selector
    /// settings of a program. OK gives true.
    /// </summary>
    public partial class DeleteDialog : Garlatix.Dialog
    {
        public DeleteDialog()
        {
            InitializeComponent();
        }

        public bool? ShowContentDialog(Window owner, SourceFile sourceFile, Program[] usingPrograms)
        {
            Title = Properties.Resources.Title_DataDelete;
            MessageText.Text = string.Format(Properties.Resources.Msg_DeleteContentInUse, sourceFile.Name);
            AddNameList(usingPrograms.Select(program => program.Name));
            Owner = owner;
            return ShowDialog();
        }

        public bool? ShowProgramDialog(Window owner, Program program, Schedule[] schedules, SelectorSetting[] selectorSettings)
        {
            Title = Properties.Resources.Title_DataDelete;
            MessageText.Text = string.Format(Properties.Resources.Msg_DeleteProgramInUse, program.Name);
            // Multi-display schedules are kept out of the plain name list because each one gets
            // its own control below, together with its groups.
            AddNameList(schedules.Where(schedule => !ProgramTypeHelper.IsMultiDisplay(schedule.ProgramType)).Select(schedule => schedule.Name)
                .Concat(selectorSettings.Select(setting => setting.Name)));

            // When there is no device manager, the group list is empty, so every multi-display
            // schedule control shows no groups.
            var groups = ProjectManager.GetDeviceManager()?.GetAllMultiDisplayGroups().ToList() ?? new List<MultiDisplayGroup>();
            foreach (var schedule in schedules.Where(schedule => ProgramTypeHelper.IsMultiDisplay(schedule.ProgramType)))
            {
                ItemPanel.Children.Add(new DeleteMultiScheduleControl
                {
                    Schedule = schedule,
                    GroupList = groups.Where(group => group.ScheduleId == schedule.Id).ToArray(),
                });
            }
            Owner = owner;
            return ShowDialog();
        }

        private void AddNameList(IEnumerable<string> names)
        {
            var list = names.ToList();
            // An empty list adds nothing, so only the message is shown.
            if (list.Count > 0)
            {
                // With IsHitTestVisible false, the list takes no clicks and only shows the names.
                ItemPanel.Children.Add(new ListBox { ItemsSource = list, IsHitTestVisible = false });
            }
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
