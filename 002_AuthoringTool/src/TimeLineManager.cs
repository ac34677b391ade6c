/*
 * Adds, replaces, removes and looks up the schedule's timelines. All of them read and write one
 * TimeLineCollection obtained from the Schedule through the virtual TimeLines property. Adding or
 * replacing a line calls AfterTimeLineAdded, which makes every other line give way to the new one.
 * Depending on what TimeLine.Compare reports, another line is removed, has its start moved to the
 * new line's end, is shortened to end at the new line's start, or is split into two pieces around
 * it. Play times are computed in whole minutes, and hours that fall on a following date are offset
 * by Define.DateHourMax.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace AuthoringTool
{
    /// <summary>
    /// タイムラインの取扱を行うクラス
    /// </summary>
    public class TimeLineManager
    {
        /// <summary>
        /// Read only by the base TimeLines getter; RepeatTimeLineManager keeps its own reference.
        /// </summary>
        private Schedule _schedule;
        /// <summary>
        /// Every method works through this property, so an override moves all of them to another
        /// collection.
        /// </summary>
        protected virtual TimeLineCollection TimeLines { get { return _schedule.TimeLines; } }

        public TimeLineManager(Schedule schedule)
        {
            _schedule = schedule;
        }

        /// <summary>
        /// タイムライン(リピート以外)の一覧を取得する
        /// </summary>
        public IEnumerable<TimeLine> GetAllTimeLines()
        {
            // Returns a copy, which AfterTimeLineAdded relies on while it edits the collection.
            return TimeLines.Collection.ToList();
        }

        /// <summary>
        /// タイムラインを追加する
        /// </summary>
        /// <param name="newTimeLine">追加するタイムライン</param>
        /// <returns>正否</returns>
        public bool AddTimeLine(TimeLine newTimeLine)
        {
            // Always reports success. Overlaps with the new line are reconciled after the insert.
            TimeLines.Add(newTimeLine);
            AfterTimeLineAdded(newTimeLine);
            return true;
        }

        /// <summary>
        /// タイムラインを更新する
        /// </summary>
        /// <param name="newTimeLine">更新後のタイムライン</param>
        /// <param name="oldTimeLine">更新の対象となるタイムライン</param>
        /// <returns>正否</returns>
        public bool UpdateTimeLine(TimeLine newTimeLine, TimeLine oldTimeLine)
        {
            if (!TimeLines.Contains(oldTimeLine))
            {
                return false;
            }

            // The replacement takes the old line's position and Id before overlaps are resolved.
            // The method returns false when oldTimeLine is not in the collection.
            int index = TimeLines.IndexOf(oldTimeLine);
            newTimeLine.Id = oldTimeLine.Id;
            TimeLines.Remove(oldTimeLine);
            TimeLines.Insert(index, newTimeLine);
            AfterTimeLineAdded(newTimeLine);
            return true;
        }

        /// <summary>
        /// タイムラインを取り除く
        /// </summary>
        /// <param name="timeLine">取り除く対象となるタイムライン</param>
        /// <returns>正否</returns>
        public bool RemoveTimeLine(TimeLine timeLine)
        {
            if (!TimeLines.Contains(timeLine))
            {
                return false;
            }
            return TimeLines.Remove(timeLine);
        }
        /// <summary>
        /// 日付からタイムラインを取り除く
        /// </summary>
        /// <param name="date">タイムラインを取り除く</param>
        public void RemoveTimeLines(DateTime date)
        {
            // Matches lines whose start falls on the given date at any time of day. A line that
            // starts the day before and ends on this date is kept.
            IEnumerable<TimeLine> removeTimeLines = TimeLines.Collection.Where(tl =>
            {
                return tl.StartTime.Date.CompareTo(date.Date) == 0;
            });

            if (removeTimeLines != null && removeTimeLines.Any())
            {
                // ToArray runs the query to completion first, because the query reads the same
                // collection that RemoveTimeLine changes.
                foreach (var timeLine in removeTimeLines.ToArray())
                {
                    RemoveTimeLine(timeLine);
                }
            }
        }
        /// <summary>
        /// プログラムIDからタイムラインを取り除く
        /// </summary>
        /// <param name="programId">タイムラインを取り除くプログラムのID</param>
        public void RemoveTimeLines(long programId)
        {
            // Removes every line of the given program; the query is likewise copied before any
            // removal.
            IEnumerable<TimeLine> removeTimeLines = TimeLines.Collection.Where(tl =>
            {
                return tl.ProgramID == programId;
            });

            if (removeTimeLines != null && removeTimeLines.Any())
            {
                foreach (var timeLine in removeTimeLines.ToArray())
                {
                    RemoveTimeLine(timeLine);
                }
            }
        }

        /// <summary>
        /// リピート設定IDからタイムラインを取り除く
        /// </summary>
        /// <param name="repeatSettingID">タイムラインを取り除くリピート設定のID</param>
        public void RemoveRepeatTimeLines(long repeatSettingID)
        {
            // Removes every line of the given repeat setting; the query is likewise copied before
            // any removal.
            IEnumerable<TimeLine> removeTimeLines = TimeLines.Collection.Where(tl =>
            {
                return tl.RepeatSettingID == repeatSettingID;
            });

            if (removeTimeLines != null && removeTimeLines.Any())
            {
                foreach (var timeLine in removeTimeLines.ToArray())
                {
                    RemoveTimeLine(timeLine);
                }
            }
        }


        /// <summary>
        /// 指定タイムラインの前にあるタイムラインを取得する
        /// </summary>
        /// <param name="tl">指定タイムライン</param>
        public TimeLine GetPrevTimeLine(TimeLine tl)
        {
            TimeLine retVal = null;
            var filteredTimeLines = TimeLines.Collection.Where(line =>
            {
                // Candidates end at or before tl's start and are not tl itself, compared by Id.
                // The candidate with the latest EndTime is returned, or null if there is none.
                return line.EndTime.CompareTo(tl.StartTime) <= 0 && line.Id != tl.Id;
            });
            if (filteredTimeLines.Any())
            {
                var ftArray = filteredTimeLines.ToList();
                ftArray.Sort((a, b) => a.EndTime.CompareTo(b.EndTime));
                ftArray.Reverse();
                retVal = ftArray[0];
            }

            return retVal;
        }


        /// <summary>
        /// 指定タイムラインの後にあるタイムラインを取得する
        /// </summary>
        /// <param name="tl">指定タイムライン</param>
        public TimeLine GetNextTimeLine(TimeLine tl)
        {
            TimeLine retVal = null;
            var filteredTimeLines = TimeLines.Collection.Where(line =>
            {
                // Candidates start at or after tl's end. They are ordered by EndTime, so the
                // earliest-ending candidate is returned, or null if there is none.
                return line.StartTime.CompareTo(tl.EndTime) >= 0 && line.Id != tl.Id;
            });
            if (filteredTimeLines.Any())
            {
                var ftArray = filteredTimeLines.ToList();
                ftArray.Sort((a, b) => a.EndTime.CompareTo(b.EndTime));
                retVal = ftArray[0];
            }

            return retVal;
        }


        /// <summary>
        /// 日付のタイムラインを取得する
        /// </summary>
        /// <param name="date">指定日付</param>
        public TimeLine[] GetTimeLines(DateTime date)
        {
            IEnumerable<TimeLine> timeLines = TimeLines.Collection.Where(tl =>
            {
                // A line matches when it starts or ends on the date, so a line that crosses
                // midnight appears on both days.
                return tl.StartTime.Date.CompareTo(date.Date) == 0
                    || tl.EndTime.Date.CompareTo(date.Date) == 0;
            });
            if (timeLines == null)
            {
                return null;
            }
            return timeLines.ToArray();
        }

        /// <summary>
        /// タイムラインを取得する
        /// </summary>
        /// <param name="id">タイムラインのID</param>
        public TimeLine GetTimeLine(long id)
        {
            return TimeLines.Collection.Where(tl => tl.Id == id).FirstOrDefault();
        }

        /// <summary>
        /// 指定日時以降のタイムラインを取得する
        /// </summary>
        /// <param name="date">指定日時</param>
        public TimeLine[] GetTimeLinesFrom(DateTime date)
        {
            // Lines still running at date are included, since an end at or after date is enough.
            // Results are ordered by StartTime.
            return TimeLines.Collection
                .Where(tl => tl.StartTime.CompareTo(date) >= 0 || tl.EndTime.CompareTo(date) >= 0)
                .OrderBy(tl => tl.StartTime)
                .ToArray();
        }

        /// <summary>
        /// タイムライン作成後に新規作成タイムラインによってスケジュール全体を変更する
        /// </summary>
        private void AfterTimeLineAdded(TimeLine target)
        {
            // 新規作成タイムライン以外について削る
            var calcTimeLines = GetAllTimeLines().ToList();
            // Walks the snapshot backwards. Removals happen at index i and splits append at the
            // end, so the lower indexes still to be visited are not shifted.
            for (int i = calcTimeLines.Count - 1; i >= 0; i--)
            {
                var timeLine = calcTimeLines[i];
                // The new line is matched by Id and never trims itself.
                if (target.Id == timeLine.Id)
                {
                    continue;
                }
                var rel = target.Compare(timeLine);
                if (rel == TimeLineCompareResult.Cover)
                {
                    TimeLines.Remove(timeLine);
                }
                else if (rel == TimeLineCompareResult.CoverFront)
                {
                    // The other line now starts where the target ends, keeping its own end. For
                    // example, a target of 10:00–12:00 and another line of 11:00–14:00 leave the
                    // other line starting at 12:00 with PlayTime 14*60 - 12*60 = 120 minutes.
                    DateTime adjustedStartTime = target.EndTime;
                    TimeSpan newStartTimeSpan = new TimeSpan(adjustedStartTime.Hour, adjustedStartTime.Minute, 0);
                    // When the other line ends on a later date than the new start, its end hour is
                    // offset by Define.DateHourMax so the subtraction stays positive.
                    int endOtherDateHourValue = (adjustedStartTime.Date < timeLine.EndTime.Date) ? Define.DateHourMax : 0;
                    TimeSpan endOtherTimeSpan = new TimeSpan(timeLine.EndTime.Hour + endOtherDateHourValue, timeLine.EndTime.Minute, 0);
                    timeLine.PlayTime = (int)(endOtherTimeSpan.TotalMinutes - newStartTimeSpan.TotalMinutes);
                    timeLine.StartTime = adjustedStartTime;
                }
                else if (rel == TimeLineCompareResult.CoverBehind)
                {
                    // The start stays where it is, and PlayTime becomes the minutes from it to the
                    // target's start. If the target starts on a later date, the target's hour is
                    // offset by Define.DateHourMax.
                    DateTime adjustedStartTime = target.StartTime;
                    int startOtherDateHourValue = (timeLine.StartTime.Date < adjustedStartTime.Date) ? Define.DateHourMax : 0;
                    TimeSpan newStartTimeSpan = new TimeSpan(adjustedStartTime.Hour + startOtherDateHourValue, adjustedStartTime.Minute, 0);
                    TimeSpan startOtherTimeSpan = new TimeSpan(timeLine.StartTime.Hour, timeLine.StartTime.Minute, 0);
                    timeLine.PlayTime = (int)(newStartTimeSpan.TotalMinutes - startOtherTimeSpan.TotalMinutes);
                }
                else if (rel == TimeLineCompareResult.Include)
                {
                    // Two deep copies are built while the original stays untouched. tl1 keeps the
                    // original start and Id and ends at the target's start. tl2 starts at the
                    // target's end and runs to the original end.
                    TimeLine tl1 = SerializationHelper.DeepCopy(timeLine);
                    TimeLine tl2 = SerializationHelper.DeepCopy(timeLine);
                    // The second piece gets Id -1, so it does not share tl1's Id.
                    tl2.Id = -1;

                    DateTime adjustedStartTime = target.StartTime;
                    int startOtherDateHourValue = (tl1.StartTime.Date < adjustedStartTime.Date) ? Define.DateHourMax : 0;
                    TimeSpan newStartTimeSpan = new TimeSpan(adjustedStartTime.Hour + startOtherDateHourValue, adjustedStartTime.Minute, 0);
                    TimeSpan startOtherTimeSpan = new TimeSpan(tl1.StartTime.Hour, tl1.StartTime.Minute, 0);
                    tl1.PlayTime = (int)(newStartTimeSpan.TotalMinutes - startOtherTimeSpan.TotalMinutes);

                    DateTime adjustedEndTime = target.EndTime;
                    TimeSpan newStartTimeSpan2 = new TimeSpan(adjustedEndTime.Hour, adjustedEndTime.Minute, 0);
                    int endOtherDateHourValue2 = (adjustedEndTime.Date < tl2.EndTime.Date) ? Define.DateHourMax : 0;
                    TimeSpan endOtherTimeSpan = new TimeSpan(tl2.EndTime.Hour + endOtherDateHourValue2, tl2.EndTime.Minute, 0);
                    tl2.PlayTime = (int)(endOtherTimeSpan.TotalMinutes - newStartTimeSpan2.TotalMinutes);
                    tl2.StartTime = adjustedEndTime;

                    // The original is removed at its index and both pieces are appended after it,
                    // so the backward loop never visits them.
                    TimeLines.RemoveAt(i);
                    TimeLines.Add(tl1);
                    TimeLines.Add(tl2);
                }
            }
        }

        public List<TimeLine> GetDuplicateLines(TimeLine target)
        {
            List<TimeLine> duplicateLines = new List<TimeLine>();
            foreach (TimeLine timeLine in TimeLines.Collection.ToList())
            {
                // Collects every line that Compare does not report as NoOverlap with target,
                // working from a copy of the collection.
                if (timeLine.Compare(target) == TimeLineCompareResult.NoOverlap)
                {
                    continue;
                }
                duplicateLines.Add(timeLine);
            }
            return duplicateLines;
        }

        /// <summary>
        /// 指定タイムラインのタイムテーブル上終了時間を取得する
        /// </summary>
        /// <param name="timelines">指定タイムライン</param>
        /// <returns>タイムテーブル上終了時間(時単位)</returns>
        public static int GetTimeTableEndHour(TimeLine[] timelines)
        {
            // Starts at Define.DateHourMax, so the result is never smaller than that.
            int endTime = Define.DateHourMax;
            if (timelines != null && timelines.Count() > 0)
            {
                var ary = timelines.ToList();
                // Sorted by start minute, latest first, so ary[0] is the latest-starting line. Its
                // end is its start hour and minute plus PlayTime minutes, with the date ignored.
                ary.Sort((a, b) => b.GetStartTime_TotalMinute() - a.GetStartTime_TotalMinute());
                TimeLine lastDurationTL = ary[0];
                TimeSpan lastEndTS = new TimeSpan(lastDurationTL.StartTime.Hour, lastDurationTL.StartTime.Minute, 0);
                lastEndTS += new TimeSpan(0, lastDurationTL.PlayTime, 0);
                var newEndTime = (int)lastEndTS.TotalHours;
                // Partial hours round up. A start of 23:30 with PlayTime 100 ends at 25:10;
                // TotalHours truncates to 25 and the remainder raises it to 26. PlayTime 90 ends
                // at exactly 25:00 and stays 25.
                if (lastEndTS.TotalMinutes % 60 != 0)
                {
                    newEndTime++;
                }
                endTime = (endTime > newEndTime) ? endTime : newEndTime;
            }
            return endTime;
        }
    }
}
