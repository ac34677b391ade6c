/*
 * Holds the project's schedules in a ScheduleCollection and converts them to and from the
 * SchedulesXml form. Loading goes from bytes through XmlHelper.Deserialize into ScheduleTag
 * objects, which CreateSchedule and AddTimeLines turn into Schedule objects with their timelines
 * and repeat settings. Saving runs the other way through GetSchedulesXml, CreateTimeLineTag and
 * CreateMultiInfoTag, and the result is either handed to ServiceMediator or encoded for export.
 * Callers change the set through AddSchedule, UpdateSchedule and RemoveSchedule, which look
 * schedules up by name and refuse a name already held by another schedule, while the id stays with
 * a schedule across updates.
 */
using AuthoringTool.Data;
using Garlatix;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace AuthoringTool
{
    /// <summary>
    /// The schedules of the project (the tool's side; the service's ScheduleManager runs send
    /// jobs); loaded from and saved to the service's Schedules file (Data/SchedulesXml.cs).
    /// </summary>
    public class ScheduleManager
    {
        /// <summary>
        /// Owns both the schedules and the id counter; NextId is written back to the file by
        /// GetSchedulesXml.
        /// </summary>
        private readonly ScheduleCollection _collection = new ScheduleCollection();

        private ScheduleManager(SchedulesXml xml)
        {
            // With a null or empty list the stored NextScheduleId is not read at all. Example:
            // NextScheduleId 5 and stored ids 3 and 9 give NextId = Max(5, 10) = 10, so a new
            // schedule cannot reuse id 9.
            if (xml?.ScheduleList?.Count > 0)
            {
                // Raised past the highest stored id, as the other managers do.
                _collection.NextId = Math.Max(xml.NextScheduleId, xml.ScheduleList.Max(s => s.Id) + 1);
                // Schedules are added in file order, which is the order GetAllSchedules later
                // returns.
                xml.ScheduleList.ForEach(tag => _collection.Add(CreateSchedule(tag)));
            }
        }

        public static ScheduleManager Create()
        {
            // A null SchedulesXml skips the loading branch, giving an empty manager.
            return new ScheduleManager(null);
        }

        /// <summary>
        /// Null when the data does not deserialize.
        /// </summary>
        public static ScheduleManager Create(byte[] xmlData)
        {
            // Returning null rather than an empty manager lets the caller tell unreadable data
            // apart from a project with no schedules.
            var xml = XmlHelper.Deserialize<SchedulesXml>(xmlData);
            return xml == null ? null : new ScheduleManager(xml);
        }

        /// <summary>
        /// Reads an exported (obfuscated) schedules file; null when it does not deserialize.
        /// </summary>
        public static Task<ScheduleManager> ImportAsync(string path)
        {
            // The file is read and decoded on a thread-pool thread; a read error surfaces as a
            // faulted task, not as a null result.
            return Task.Run(() => Create(ByteArrayObfuscationHelper.Decrypt(File.ReadAllBytes(path))));
        }

        /// <summary>
        /// True on success, false when serialization or the save fails, null on a communication
        /// error, like the other managers.
        /// </summary>
        public Task<bool?> SaveAsync()
        {
            // The SchedulesXml is built synchronously when SaveAsync is called, so later edits do
            // not reach this save.
            return ServiceMediator.Mediator.SaveProjectXmlAsync(ProjectFileType.Schedules, GetSchedulesXml());
        }

        public IEnumerable<Schedule> GetAllSchedules()
        {
            // Returns a new list holding the same Schedule objects, so callers can add or remove
            // schedules while walking it.
            return _collection.Collection.ToList();
        }

        public Schedule GetSchedule(long id)
        {
            return _collection.TryGet(id);
        }

        public Schedule GetSchedule(string name)
        {
            // string.Compare here is case-sensitive, so "Week" and "week" are different schedules;
            // the first match in collection order wins.
            return _collection.Collection.FirstOrDefault(schedule => string.Compare(schedule.Name, name) == 0);
        }

        /// <summary>
        /// Schedule names are unique; a name already in use is refused.
        /// </summary>
        public bool AddSchedule(Schedule schedule)
        {
            // The refused schedule is not added and the id counter is left unchanged.
            if (GetSchedule(schedule.Name) != null)
            {
                return false;
            }
            _collection.Add(schedule);
            return true;
        }

        /// <summary>
        /// Replaces the schedule called oldName in its place, keeping its id; refused when another
        /// schedule already holds the new name.
        /// </summary>
        public bool UpdateSchedule(Schedule schedule, string oldName)
        {
            var old = GetSchedule(oldName);
            // The old schedule is excluded from the name check, so keeping the same name, or
            // changing only its case, passes.
            if (schedule == null || old == null || _collection.Collection.Any(s => s != old && string.Compare(s.Name, schedule.Name) == 0))
            {
                return false;
            }
            // The index is taken before Remove so Insert puts the replacement back at the same
            // position, keeping the file order stable.
            var index = _collection.IndexOf(old);
            _collection.Remove(old);
            schedule.Id = old.Id;
            schedule.LastUpdated = DateTime.Now;
            _collection.Insert(index, schedule);
            return true;
        }

        public bool RemoveSchedule(string name)
        {
            var schedule = GetSchedule(name);
            // False both when no schedule has the name and when the collection's Remove fails.
            return schedule != null && _collection.Remove(schedule);
        }

        public IEnumerable<Schedule> GetSchedulesWhere(Func<Schedule, bool> predicate)
        {
            // The predicate runs now, against a snapshot, not lazily when the caller enumerates.
            return _collection.Collection.Where(predicate).ToList();
        }

        /// <summary>
        /// The schedules that play the program, in a time line, a repeat setting or as default.
        /// </summary>
        public IEnumerable<Schedule> GetParent(Program program)
        {
            // A schedule is listed once even when it uses the program in several of these places.
            return _collection.Collection.Where(schedule =>
                schedule.DefaultProgramID == program.Id
                || schedule.GetParent_TimeLine(program).Any()
                || schedule.GetParent_RepeatTimeLine(program).Any()
                || schedule.GetParent_RepeatSetting(program).Any()).ToList();
        }

        public SchedulesXml GetSchedulesXml()
        {
            return new SchedulesXml
            {
                NextScheduleId = _collection.NextId,
                ScheduleList = _collection.Collection.Select(schedule =>
                {
                    // A multi-display schedule without MultiDisplayInfo is written with
                    // ForMultiDisplay false, so CreateSchedule reads it back as SingleLayer.
                    var isMulti = ProgramTypeHelper.IsMultiDisplay(schedule.ProgramType) && schedule.MultiDisplayInfo != null;
                    // DefaultProgramID is stored as text, with Program.InvalidID written as null;
                    // CreateSchedule maps null or unparsable text back to InvalidID. DaysOfWeek
                    // uses DayOfWeek's numbers: Monday (1) and Wednesday (3) give 2 | 8 = 10.
                    return new ScheduleTag
                    {
                        Id = schedule.Id,
                        Name = schedule.Name,
                        LastUpdated = schedule.LastUpdated,
                        ForMultiDisplay = isMulti,
                        DefaultProgramID = schedule.DefaultProgramID == Program.InvalidID ? null : schedule.DefaultProgramID.ToString(),
                        MultiInfo = isMulti ? CreateMultiInfoTag(schedule.MultiDisplayInfo) : null,
                        TimeLineList = schedule.TimeLines.Collection.Select(CreateTimeLineTag).ToList(),
                        RepeatTimeLineList = schedule.RepeatTimeLines.Collection.Select(CreateTimeLineTag).ToList(),
                        RepeatSettingList = schedule.RepeatSettings.Collection.Select(setting => new RepeatSettingTag
                        {
                            Id = setting.Id,
                            Name = setting.Name,
                            ScheduleType = (int)setting.ScheduleType,
                            // One bit per day: bit 0 is Sunday.
                            DaysOfWeek = setting.DayOfWeeks.Aggregate(0, (bits, day) => bits | (1 << (int)day)),
                            PeriodStart = setting.PeriodStart,
                            PeriodEnd = setting.PeriodEnd,
                            TimeLineList = setting.TimeLines.Collection.Select(CreateTimeLineTag).ToList(),
                        }).ToList(),
                    };
                }).ToList(),
            };
        }

        /// <summary>
        /// The obfuscated schedules file of a project export; null when serialization fails.
        /// </summary>
        public byte[] GetSchedulesEncData()
        {
            // The same XML as SaveAsync sends, encoded with the Encrypt helper; ImportAsync
            // reverses it with Decrypt.
            return XmlHelper.Serialize(GetSchedulesXml(), out byte[] data) ? ByteArrayObfuscationHelper.Encrypt(data) : null;
        }

        private static Schedule CreateSchedule(ScheduleTag tag)
        {
            // The program type is chosen only from ForMultiDisplay; any other stored type comes
            // back as SingleLayer.
            var schedule = new Schedule
            {
                Id = tag.Id,
                Name = tag.Name,
                LastUpdated = tag.LastUpdated,
                ProgramType = tag.ForMultiDisplay ? ProgramType.MultiDisplay : ProgramType.SingleLayer,
                DefaultProgramID = long.TryParse(tag.DefaultProgramID, out var defaultId) ? defaultId : Program.InvalidID,
            };
            // A multi-display tag without MultiInfo yields a MultiDisplay schedule whose
            // MultiDisplayInfo stays unset.
            if (tag.ForMultiDisplay && tag.MultiInfo != null)
            {
                schedule.MultiDisplayInfo = new MultiDisplayInfo
                {
                    Rows = tag.MultiInfo.Rows,
                    Columns = tag.MultiInfo.Columns,
                    MonitorDirection = (LayoutDirection)Enum.ToObject(typeof(LayoutDirection), tag.MultiInfo.DirectionType),
                    MonitorResolution = Define.GetResolutionKey(tag.MultiInfo.CellWidth, tag.MultiInfo.CellHeight),
                };
            }
            // Single timelines and repeat timelines go into separate collections, each with its
            // own id counter.
            AddTimeLines(schedule.TimeLines, tag.TimeLineList);
            AddTimeLines(schedule.RepeatTimeLines, tag.RepeatTimeLineList);
            // DaysOfWeek is decoded by testing each DayOfWeek bit: 10 (binary 1010) gives Monday
            // and Wednesday, the reverse of GetSchedulesXml.
            tag.RepeatSettingList?.ForEach(settingTag =>
            {
                var setting = new RepeatSetting
                {
                    Id = settingTag.Id,
                    Name = settingTag.Name,
                    ScheduleType = (ScheduleType)Enum.ToObject(typeof(ScheduleType), settingTag.ScheduleType),
                    DayOfWeeks = Enum.GetValues(typeof(DayOfWeek)).Cast<DayOfWeek>().Where(day => (settingTag.DaysOfWeek & (1 << (int)day)) != 0).ToList(),
                    PeriodStart = settingTag.PeriodStart,
                    PeriodEnd = settingTag.PeriodEnd,
                };
                AddTimeLines(setting.TimeLines, settingTag.TimeLineList);
                schedule.RepeatSettings.Add(setting);
            });
            return schedule;
        }

        /// <summary>
        /// A null or empty tag list leaves the collection and its NextId untouched.
        /// </summary>
        private static void AddTimeLines(TimeLineCollection collection, List<TimeLineTag> tags)
        {
            if (!(tags?.Count > 0))
            {
                return;
            }
            // Same rule as the schedule ids: stored ids 2 and 7 with NextId 4 give Max(4, 8) = 8.
            collection.NextId = Math.Max(collection.NextId, tags.Max(t => t.Id) + 1);
            tags.ForEach(tag => collection.Add(new TimeLine(tag.StartTime, tag.PlayTime, tag.ProgramId) { Id = tag.Id, RepeatSettingID = tag.RepeatSettingId }));
        }

        private static TimeLineTag CreateTimeLineTag(TimeLine timeLine)
        {
            // The inverse of the TimeLine built in AddTimeLines; all five fields round-trip.
            return new TimeLineTag
            {
                Id = timeLine.Id,
                ProgramId = timeLine.ProgramID,
                PlayTime = timeLine.PlayTime,
                RepeatSettingId = timeLine.RepeatSettingID,
                StartTime = timeLine.StartTime,
            };
        }

        private static MultiDisplayInfoTag CreateMultiInfoTag(MultiDisplayInfo info)
        {
            // The cell size is stored as width and height and turned back into a resolution key by
            // Define.GetResolutionKey on load.
            var cell = Define.GetResolution(info.MonitorResolution);
            return new MultiDisplayInfoTag
            {
                Rows = info.Rows,
                Columns = info.Columns,
                DirectionType = (int)info.MonitorDirection,
                CellWidth = (decimal)cell.Width,
                CellHeight = (decimal)cell.Height,
            };
        }
    }
}
