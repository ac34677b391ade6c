/*
 * Makes the timeline collection XML-serializable, with NextId as an attribute and each entry as a
 * TimeLine element. The enumerable constructor sets NextId to the highest Id plus one before
 * adding, so Ids 3 and 7 give 8. Null or empty input leaves the base defaults.
 */
using Garlatix;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Serialization;

namespace AuthoringTool
{
    [Serializable]
    [XmlRoot]
    public class TimeLineCollection : AutoIncrementCollection<TimeLine>
    {
        [XmlAttribute]
        public override long NextId { get; set; }

        [XmlElement("TimeLine")]
        public override KeyedCollection<long, TimeLine> Collection { get; set; }

        public TimeLineCollection() : base() { }
        public TimeLineCollection(System.Collections.Generic.IEnumerable<TimeLine> timelines)
        {
            if (timelines != null && 0 < timelines.Count())
            {
                this.NextId = timelines.Max(timeline => timeline.Id) + 1;
                foreach (TimeLine tl in timelines) { this.Add(tl); }
            }
        }
    }
}
