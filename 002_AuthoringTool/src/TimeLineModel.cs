/*
 * Wraps a TimeLine for display, exposing its times and ids read-only and adding a selection flag
 * that raises a change notification.
 */
using System;
using Garlatix;

namespace AuthoringTool
{
    /// <summary>
    /// 時間割モデル
    /// </summary>
    public class TimeLineModel : ViewModel
    {
        private bool _isSelected;

        public TimeLine TimeLine { get; private set; }
        public DateTime StartTime { get { return TimeLine.StartTime; } }
        public DateTime EndTime { get { return TimeLine.EndTime; } }
        public long ProgramID { get { return TimeLine.ProgramID; } }
        public long RepeatSettingID { get { return TimeLine.RepeatSettingID; } }
        public long Id { get { return TimeLine.Id; } }
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                // Notifies only on an actual change, so setting the same value again raises
                // nothing.
                if (_isSelected != value)
                {
                    _isSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }

        public TimeLineModel(TimeLine tl)
        {
            TimeLine = tl;
        }

		public override bool Equals(object obj)
		{
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }
            // Two models are equal when they share Id and RepeatSettingID, so the same timeline
            // under different repeat settings stays distinct.
            if(Id == ((TimeLineModel)obj).Id && RepeatSettingID == ((TimeLineModel)obj).RepeatSettingID)
            {
				return true;
			}
            return false;
        }
		public override int GetHashCode()
		{
            // Hashing only Id stays consistent with Equals, because equal models always share Id.
            return Id.GetHashCode();
        }
	}
}
