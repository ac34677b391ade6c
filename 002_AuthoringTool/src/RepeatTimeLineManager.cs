/*
 * Runs every base TimeLineManager operation against the schedule's RepeatTimeLines instead of
 * TimeLines, by overriding the TimeLines property, and adds a lookup by repeat setting Id.
 */
using System.Linq;

namespace AuthoringTool
{
    /// <summary>
    /// タイムラインの取扱を行うクラス
    /// </summary>
    public class RepeatTimeLineManager : TimeLineManager
    {
        private Schedule _schedule;
        /// <summary>
        /// This override redirects every inherited add, update, remove and query method to
        /// RepeatTimeLines.
        /// </summary>
        protected override TimeLineCollection TimeLines { get { return _schedule.RepeatTimeLines; } }

        public RepeatTimeLineManager(Schedule schedule) : base(schedule)
        {
            _schedule = schedule;
        }

        /// <summary>
        /// リピート設定IDのタイムラインを取得する
        /// </summary>
        /// <param name="repeatSettingsID">指定リピート設定ID</param>
        public TimeLine[] GetRepeatTimeLines(long repeatSettingsID)
        {
            // Returns a new array of the lines whose RepeatSettingID equals the argument; it is
            // empty when none match.
            return TimeLines.Collection.Where(tl =>
            {
                return tl.RepeatSettingID == repeatSettingsID;
            }).ToArray();
        }
    }
}
