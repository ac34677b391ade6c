/*
 * Defines a schedule of programs and the collection type that serializes a list of schedules to
 * XML. A schedule holds three timeline sets: plain timelines, repeat timelines and the timelines
 * inside each repeat setting. Each timeline points to a program by ProgramID, and the schedule
 * also holds a default program Id. Editing goes through manager objects that are not serialized,
 * so the getters rebuild them on demand. AfterProgramDeleted strips a deleted program's Id from
 * all three sets and from the default.
 */
using AuthoringTool.Properties;
using System;
using System.Linq;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace AuthoringTool
{
    /// <summary>
    /// Overrides the auto-increment base so that NextId becomes an XML attribute and each schedule
    /// becomes a repeated Schedule element.
    /// </summary>
    [Serializable]
    [XmlRoot]
    public class ScheduleCollection : AutoIncrementCollection<Schedule>
    {
        [XmlAttribute]
        public override long NextId { get; set; }

        [XmlElement("Schedule")]
        public override System.Collections.ObjectModel.KeyedCollection<long, Schedule> Collection { get; set; }
    }
    
    [Serializable]
    [XmlRoot("Schedule")]
    public class Schedule : IDeepCopieable, IIdentifiable
    {
        /// <summary>
        /// [NonSerialized] keeps the managers out of binary serialization. Binary deserialization
        /// runs no constructor, so these fields arrive null and the Get...Manager methods recreate
        /// them. XmlSerializer calls the parameterless constructor, which creates them directly.
        /// </summary>
        [NonSerialized]
        [XmlIgnore]
        private RepeatSettingManager _repeatSettingManager;

        [NonSerialized]
        [XmlIgnore]
        private TimeLineManager _timeLineManager;

        [NonSerialized]
        [XmlIgnore]
        private RepeatTimeLineManager _repeatTimeLineManager;

        [XmlAttribute("Id")]
        public long Id { get; set; }

        [XmlElement("Name")]
        public string Name { get; set; }

        [XmlElement("TimeLines")]
        public TimeLineCollection TimeLines { get; set; }

        [XmlElement("RepeatTimeLines")]
        public TimeLineCollection RepeatTimeLines { get; set; }

        [XmlElement("RepeatSettings")]
        public RepeatSettingCollection RepeatSettings { get; set; }

        [XmlElement("LastUpdated")]
        public DateTime LastUpdated { get; set; }

        [XmlElement("ProgramType")]
        public ProgramType ProgramType { get; set; }

        [XmlElement("MultiDisplayInfo")]
        public MultiDisplayInfo MultiDisplayInfo { get; set; }

        [XmlElement("DefaultProgramID")]
        public long DefaultProgramID { get; set; }


        [XmlIgnore]
        public string LastUpdatedText
        {
            get { return LastUpdated.ToString(Resources.DateTimeToString2); }
        }
        [XmlIgnore]
        public int RepeatSettingCount { get { return RepeatSettings.Count; } }
        
        /// <summary>
        /// Chains to the parameterless constructor first, so the collections and managers exist
        /// before the name, type and multi-display info are set.
        /// </summary>
        public Schedule(string name, ProgramType type, MultiDisplayInfo multiDisplayInfo)
            :this()
        {
            Name = name;
            ProgramType = type;
            MultiDisplayInfo = multiDisplayInfo;
        }

        /// <summary>
        /// Starts with Id -1, an empty name and empty collections, a SingleLayer type and no
        /// default program (Program.InvalidID).
        /// </summary>
        public Schedule()
        {
            Id = -1;
            Name = string.Empty;

            RepeatSettings = new RepeatSettingCollection();
            TimeLines = new TimeLineCollection();
            RepeatTimeLines = new TimeLineCollection();

            LastUpdated = DateTime.Now;
            ProgramType = ProgramType.SingleLayer;
            DefaultProgramID = Program.InvalidID;

            _timeLineManager = new TimeLineManager(this);
            _repeatTimeLineManager = new RepeatTimeLineManager(this);
            _repeatSettingManager = new RepeatSettingManager(this);
        }

        public TimeLineManager GetTimeLineManager()
        {
            if (_timeLineManager == null)
            {
                _timeLineManager = new TimeLineManager(this);
            }

            return _timeLineManager;
        }
        
        /// <summary>
        /// Returns the RepeatTimeLineManager typed as TimeLineManager, so repeat timelines are
        /// edited through the same API as plain ones.
        /// </summary>
        public TimeLineManager GetRepeatTimeLineManager()
        {
            if (_repeatTimeLineManager == null)
            {
                _repeatTimeLineManager = new RepeatTimeLineManager(this);
            }

            return _repeatTimeLineManager;
        }
        
        public RepeatSettingManager GetRepeatSettingManager()
        {
            if (_repeatSettingManager == null)
            {
                _repeatSettingManager = new RepeatSettingManager(this);
            }

            return _repeatSettingManager;
        }
        
        /// <summary>
        /// Equality uses Name alone with a culture-aware, case-sensitive compare, so two schedules
        /// with different Ids but the same name are equal. GetHashCode also uses Name to stay
        /// consistent.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }
            
            if (string.Compare(Name, ((Schedule)obj).Name) == 0)
            {
                return true;
            }
            return false;
        }

        public override int GetHashCode()
        {
            return Name.GetHashCode();
        }
        
        public IEnumerable<TimeLine> GetParent_TimeLine(Program pg)
        {
            return TimeLines.Collection.Where(tl => tl.ProgramID == pg.Id);
        }

        public IEnumerable<TimeLine> GetParent_RepeatTimeLine(Program pg)
        {
            return RepeatTimeLines.Collection.Where(tl => tl.ProgramID == pg.Id);
        }

        public IEnumerable<RepeatSetting> GetParent_RepeatSetting(Program pg)
        {
            // A repeat setting is returned if any of its own timelines uses the program.
            return RepeatSettings.Collection.Where(setting => setting.TimeLines.Collection.Where(tl => tl.ProgramID == pg.Id).Count() > 0);
        }

        /// <summary>
        /// Uses GetTimeLineManager, so the manager is recreated if it is not yet set.
        /// </summary>
        public bool RemoveTimeLine(TimeLine timeline)
        {
            return GetTimeLineManager().RemoveTimeLine(timeline);
        }

        /// <summary>
        /// Removes the setting by its Name, not by reference.
        /// </summary>
        public bool RemoveRepeatSetting(RepeatSetting setting)
        {
            return GetRepeatSettingManager().RemoveSetting(setting.Name);
        }

        /// <summary>
        /// Each match set is copied with ToList before removal, because removing from a collection
        /// while enumerating a Where query over it would throw.
        /// </summary>
        public void AfterProgramDeleted(Program pg)
        {
            // time line
            foreach (var tl in TimeLines.Collection.Where(tl => tl.ProgramID == pg.Id).ToList())
            {
                TimeLines.Remove(tl);
            }

            // repeat time line
            foreach (var tl in RepeatTimeLines.Collection.Where(tl => tl.ProgramID == pg.Id).ToList())
            {
                RepeatTimeLines.Remove(tl);
            }

            foreach (var setting in RepeatSettings)
            {
                foreach (var tl in setting.TimeLines.Collection.Where(tl => tl.ProgramID == pg.Id).ToList())
                {
                    setting.TimeLines.Remove(tl);
                }
            }

            // default prog
            if (DefaultProgramID == pg.Id)
            {
                // Falls back to Program.InvalidID, the same value a new schedule starts with.
                DefaultProgramID = Program.InvalidID;
            }
        }
    }
}
