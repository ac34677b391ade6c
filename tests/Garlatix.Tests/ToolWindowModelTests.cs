/*
 * Exercises the schedule editing model and the interrupt wizard model without any window. The
 * first fact adds a weekly repeat to a deep copy held by ScheduleModel. It checks the change
 * notice and the per-day lines, and shows that the manager's stored XML stays unchanged until
 * UpdateSchedule receives the edited schedule. The second fact steps the interrupt model through
 * choosing a program, validating the period and picking targets, checking CanNext after each step.
 */
using System;
using System.Linq;
using AuthoringTool;
using Xunit;
using ScheduleManager = AuthoringTool.ScheduleManager;

namespace Garlatix.Tests
{
    /// <summary>
    /// The models behind the schedule and interrupt windows (nothing is started): a repeat setting
    /// made on the edited copy of a schedule reaches the schedules file only through the manager,
    /// and the interrupt wizard's period and targets.
    /// </summary>
    public class ToolWindowModelTests
    {
        /// <summary>
        /// Days to the next Monday (0 when today is Monday) plus 7, so always a future Monday 7 to
        /// 13 days away; on a Wednesday, (1 - 3 + 7) % 7 = 5, plus 7 gives 12.
        /// </summary>
        private static readonly DateTime Monday = DateTime.Today.AddDays(((int)DayOfWeek.Monday - (int)DateTime.Today.DayOfWeek + 7) % 7 + 7);

        [Fact]
        public void RepeatSettingMadeOnTheEditedCopyIsSavedOnlyThroughTheManager()
        {
            var manager = ScheduleManager.Create();
            var stored = new Schedule("lobby", ProgramType.SingleLayer, null);
            Assert.True(manager.AddSchedule(stored));

            var model = new ScheduleModel(stored.DeepCopy(), Monday);
            var changes = 0;
            // Counts only notifications naming the repeat setting property.
            model.PropertyChanged += (s, e) => changes += e.PropertyName == ScheduleModel.RepeatSettingProperty ? 1 : 0;
            // Tuesdays only, over the 14 days from that Monday, with one line at 8:00 playing 90
            // with program id 7.
            var setting = new RepeatSetting { Name = "mornings", ScheduleType = ScheduleType.EveryWeek, DayOfWeeks = { DayOfWeek.Tuesday }, PeriodStart = Monday, PeriodEnd = Monday.AddDays(13) };
            setting.TimeLines.Add(new TimeLine(Define.DefaultDate.AddHours(8), 90, 7));
            model.AddRepeatSetting(setting);

            Assert.Equal(1, changes);
            TimeLineModel[] lines = null, repeats = null;
            // The Tuesday after Monday yields that one repeat line, while Monday itself yields
            // none.
            model.GetLines_FromWeeklyData(ref lines, ref repeats, Monday.AddDays(1));
            Assert.Equal((8, 90, 7L), repeats.Select(l => (l.StartTime.Hour, l.TimeLine.PlayTime, l.ProgramID)).Single());
            model.GetLines_FromWeeklyData(ref lines, ref repeats, Monday);
            Assert.Empty(repeats);
            // The stored schedule still has no repeat, because the model edited a deep copy.
            Assert.Empty(manager.GetSchedulesXml().ScheduleList.Single().RepeatSettingList);

            Assert.True(manager.UpdateSchedule(model.Schedule, stored.Name));
            var tag = manager.GetSchedulesXml().ScheduleList.Single();
            Assert.Equal("mornings", tag.RepeatSettingList.Single().Name);
            // Days are stored as a bit mask, Tuesday being bit 2, value 4.
            Assert.Equal(1 << (int)DayOfWeek.Tuesday, tag.RepeatSettingList.Single().DaysOfWeek);
            // The 14-day period holds two Tuesdays, Monday+1 and Monday+8, each expanded to a line
            // at 8:00.
            Assert.Equal(new[] { Monday.AddDays(1).AddHours(8), Monday.AddDays(8).AddHours(8) }, tag.RepeatTimeLineList.Select(t => t.StartTime).OrderBy(t => t));
        }

        [Fact]
        public void InterruptGoesOnOnlyWithAProgramAFuturePeriodAndTargetsOfItsKind()
        {
            var model = new InterruptWindowModel();
            var program = new Program("news") { Id = 4 };
            Assert.False(model.CanNext);

            model.Program = program;
            model.StartDate = model.EndDate = DateTime.Today.AddDays(1);
            model.StartHours = 10;
            model.StartMinutes = 30;
            model.EndHours = 9;
            model.EndMinutes = 0;
            // An end of 9:00 before a 10:30 start on the same day gives an error, kept to compare
            // with the past-date error.
            var reversed = model.PeriodErrorMessage;
            Assert.NotEmpty(reversed);
            Assert.False(model.CanNext);

            model.EndHours = 12;
            Assert.True(model.CanNext);
            // 10:30 to 12:00 gives a start 10.5 hours into the day, a PlayTime of 90 and program
            // id 4.
            Assert.Equal((DateTime.Today.AddDays(1).AddHours(10.5), 90, 4L), (model.TimeLine.StartTime, model.TimeLine.PlayTime, model.TimeLine.ProgramID));

            // A period set yesterday gives a different error and blocks export.
            model.StartDate = model.EndDate = DateTime.Today.AddDays(-1);
            Assert.NotEmpty(model.PeriodErrorMessage);
            Assert.NotEqual(reversed, model.PeriodErrorMessage);
            Assert.False(model.CanExport);
            model.StartDate = model.EndDate = DateTime.Today.AddDays(1);

            model.Status = InterruptWindowStatus.SelectTarget;
            // With a single-screen program, a multi group alone does not allow going on; a device
            // target does.
            Assert.False(model.CanNext);
            model.MultiGroups = new System.Collections.Generic.List<MultiDisplayGroup> { new MultiDisplayGroup("wall") };
            Assert.False(model.CanNext);
            model.Devices = new System.Collections.Generic.List<Device> { new Device() };
            Assert.True(model.CanNext);

            // Switching to a 2x2 multi-display program clears the chosen multi groups, so CanNext
            // is false again even with devices set.
            model.Program = new Program("wall", new MultiDisplayInfo { Rows = 2, Columns = 2 }) { Id = 5 };
            Assert.Null(model.MultiGroups);
            Assert.False(model.CanNext);
        }
    }
}
