using Garlatix;
using System;
using System.Collections.ObjectModel;

namespace AuthoringTool
{
    /// <summary>
    /// The timelines of one day's table: single ones and those made by repeat settings.
    /// </summary>
    public class DateTimeTableItem
    {
        public TimeLineModel[] TimeLines { get; set; }

        public TimeLineModel[] RepeatTimeLines { get; set; }
    }

    /// <summary>
    /// Model of DateTimeTablePresenter: one day's table, drawn as TimeLineImages on a canvas that
    /// is RootWidth wide and one pixel high per minute.
    /// </summary>
    public class DateTimeTableModel : ViewModel
    {
        /// <summary>
        /// Height of one minute in pixels, so a whole day is 1440 pixels high.
        /// </summary>
        public const double OneMinuteHeight = 1.0;

        private DateTime? _date;
        private double _rootWidth = 120;
        private DateTimeTableItem _tableItem;

        /// <summary>
        /// The day shown; null for a table of times without a date (a repeat setting's day).
        /// </summary>
        public DateTime? Date
        {
            get { return _date; }
            set { SetValue(ref _date, value); }
        }

        public double RootWidth
        {
            get { return _rootWidth; }
            set { SetValue(ref _rootWidth, value); }
        }

        public DateTimeTableItem TableItem
        {
            get { return _tableItem; }
            set { SetValue(ref _tableItem, value); }
        }

        public ObservableCollection<TimeLineImage> TimeLineImageList { get; } = new ObservableCollection<TimeLineImage>();
    }
}
