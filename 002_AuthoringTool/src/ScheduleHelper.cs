using System;
using System.Collections.Generic;
using System.Linq;

namespace AuthoringTool
{
    public static class ScheduleHelper
    {
        /// <summary>
        /// The time lines a device plays from startDate on: the single and the repeat time lines
        /// together, by start time. Where the two overlap, the kind with priority plays (repeat
        /// when OptionSettings.PriorityToRepeat, else single) and the other is cut around it; a
        /// piece whose start was cut keeps its first start in OriginalStartTime.
        /// </summary>
        public static IEnumerable<TimeLine> GetMergedTimeLines(Schedule schedule, DateTime startDate)
        {
            var repeatFirst = SettingsManager.Instance.OptionSettings.PriorityToRepeat;
            var singles = schedule.TimeLines.Collection.Where(tl => tl.EndTime > startDate);
            var repeats = schedule.RepeatTimeLines.Collection.Where(tl => tl.EndTime > startDate);

            var first = (repeatFirst ? repeats : singles).Select(tl => Copy(tl, tl.StartTime, tl.EndTime)).ToList();
            var merged = new List<TimeLine>(first);
            foreach (var timeLine in repeatFirst ? singles : repeats)
            {
                IEnumerable<TimeLine> pieces = new[] { timeLine };
                foreach (var prior in first)
                {
                    pieces = pieces.SelectMany(piece => Cut(piece, prior)).ToList();
                }
                merged.AddRange(pieces.Select(piece => Copy(piece, piece.StartTime, piece.EndTime)));
            }
            return merged.OrderBy(tl => tl.StartTime).ToList();
        }

        /// <summary>
        /// Checks a schedule before it is sent: NoProgram (with the schedule's name) when it plays
        /// nothing from yesterday on or names a program that is gone, else the first program
        /// check that fails (with the name that check gives).
        /// </summary>
        public static ValidCheckResult IsValidSchedule(this Schedule schedule, out string targetName)
        {
            targetName = schedule.Name;
            var programIds = GetMergedTimeLines(schedule, DateTime.Now.Date.AddDays(-1)).Select(tl => tl.ProgramID);
            if (schedule.DefaultProgramID != Program.InvalidID)
            {
                programIds = programIds.Concat(new[] { schedule.DefaultProgramID });
            }
            var programs = programIds.Distinct().Select(id => ProjectManager.GetProgramManager().GetProgram(id)).ToList();
            if (programs.Count == 0 || programs.Contains(null))
            {
                return ValidCheckResult.NoProgram;
            }
            var checkedSources = new Dictionary<long, ValidCheckResult>();
            foreach (var program in programs)
            {
                var result = program.IsValidProgram(checkedSources, out targetName);
                if (result != ValidCheckResult.OK)
                {
                    return result;
                }
            }
            return ValidCheckResult.OK;
        }

        private static IEnumerable<TimeLine> Cut(TimeLine piece, TimeLine prior)
        {
            if (TimeLine.PeriodCompare(piece, prior) == TimeLineCompareResult.None)
            {
                yield return piece;
                yield break;
            }
            if (piece.StartTime < prior.StartTime)
            {
                yield return Copy(piece, piece.StartTime, prior.StartTime);
            }
            if (piece.EndTime > prior.EndTime)
            {
                var rest = Copy(piece, prior.EndTime, piece.EndTime);
                rest.OriginalStartTime = piece.OriginalStartTime ?? piece.StartTime;
                yield return rest;
            }
        }

        private static TimeLine Copy(TimeLine source, DateTime start, DateTime end)
        {
            var copy = new TimeLine(start, 0, source.ProgramID)
            {
                Id = source.Id,
                RepeatSettingID = source.RepeatSettingID,
                OriginalStartTime = source.OriginalStartTime,
            };
            copy.EndTime = end;
            return copy;
        }
    }
}
