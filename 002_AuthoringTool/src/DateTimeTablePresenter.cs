using System;
using System.Linq;
using System.Windows;

namespace AuthoringTool
{
    /// <summary>
    /// Lays out one day's timelines as canvas rectangles, with repeating and one-off items in two
    /// side-by-side columns.
    /// </summary>
    public class DateTimeTablePresenter
    {
        private bool _repeatPriority;
        private double _repeatLineRatio;

        //Presenter
        public DateTimeTableModel ViewModel { get; private set; }
        //TimelineList
        public TimeLineModel[] TimeLines { get { return this.ViewModel.TableItem?.TimeLines; } }
        public TimeLineModel[] RepeatTimeLines { get { return this.ViewModel.TableItem?.RepeatTimeLines; } }
        public TimeLineImage SelectedTimeline { get; private set; }        

        public EventHandler<EventArgs> SelectedTimelineChanged;

        public DateTimeTablePresenter()
        {
            this.ReloadRepatLineRatio();
            this.ViewModel = new DateTimeTableModel();
            NotificationCenter.NotifyOptionSettngUpdated += OnOptionSettingUpdated;
        }

        private void ReloadRepatLineRatio()
        {
            this._repeatPriority = SettingsManager.Instance.OptionSettings.PriorityToRepeat;
            // With RootWidth 1000 and repeat priority, the repeat column is 600 px at X 400 and
            // the one-off column 400 px at X 0. Without priority, repeat is 400 px at X 0 and
            // one-off 600 px at X 400.
            if (_repeatPriority)
                this._repeatLineRatio = 0.6;
            else
                this._repeatLineRatio = 0.4;
        }

        public void CreateTimeLineImages()
        {
            // Images are rebuilt from scratch, so the old ones are disposed before the list is
            // cleared.
            foreach (var timeLineImage in this.ViewModel.TimeLineImageList)
                timeLineImage.Dispose();
            this.ViewModel.TimeLineImageList.Clear();
            if (this.RepeatTimeLines != null)
                this.CreateImageList(this.RepeatTimeLines, this.GetRepeatTimeLineX(), this.GetRepeatTimeLineWidth());
            if (this.TimeLines != null)
                this.CreateImageList(this.TimeLines, this.GetTimeLineX(), this.GetTimeLineWidth());
        }

        private void CreateImageList(TimeLineModel[] timeLines, double xPos, double width)
        {
            double pixelPerMin = DateTimeTableModel.OneMinuteHeight;
            foreach (TimeLineModel timeLine in timeLines)
            {
                int startHour = timeLine.StartTime.Hour;
                int startMin = timeLine.StartTime.Minute;
                int playTime = timeLine.TimeLine.PlayTime; //Minutes.
                DateTime? selectedDate = this.ViewModel.Date?.Date;
                if (selectedDate != null)
                {
                    // A timeline that began on an earlier day is drawn from midnight to its end
                    // time; ending at 02:30 gives 150 minutes.
                    if (timeLine.StartTime.Date.CompareTo(selectedDate.Value) < 0)
                    {
                        //曆時間軸 -> 開始時間固位
                        startHour = 0;
                        startMin = 0;
                        playTime = (int)(new TimeSpan(timeLine.EndTime.Hour, timeLine.EndTime.Minute, 0)).TotalMinutes;
                    }
                    else if (timeLine.EndTime.Date.CompareTo(selectedDate.Value) > 0)
                    {
                        //曆時間軸 -> 結束時間固定
                        playTime = (int)(24 * 60 - (new TimeSpan(startHour, startMin, 0)).TotalMinutes);
                    }
                }

                // Y is minutes since midnight times the per-minute height, so 09:30 sits 570
                // minutes down.
                double startYPos = ((startHour * 60) + startMin) * pixelPerMin;
                double height = playTime * pixelPerMin;
                TimeLineImage timeLineImage = new TimeLineImage(timeLine)
                {
                    CanvasX = xPos,
                    CanvasY = startYPos,
                    CanvasWidth = width,
                    CanvasHeight = height
                };

                this.ViewModel.TimeLineImageList.Add(timeLineImage);
            }
        }

        public void ResetImageWidth()
        {
            double repeatImageWidth, timelineImageWidth;
            repeatImageWidth = this.GetRepeatTimeLineWidth();
            timelineImageWidth = this.GetTimeLineWidth();
            foreach (var timeLineImage in this.ViewModel.TimeLineImageList)
            {
                // Items are sorted into columns here by repeat setting ID, not by which array they
                // came from.
                if (timeLineImage.TimeLineModel.RepeatSettingID == Define.RepeatSettingUnsetID)
                {
                    timeLineImage.CanvasX = this.GetTimeLineX();
                    timeLineImage.CanvasWidth = timelineImageWidth;
                }
                else
                {
                    timeLineImage.CanvasX = this.GetRepeatTimeLineX();
                    timeLineImage.CanvasWidth = repeatImageWidth;
                }
            }
        }

        private double GetRepeatTimeLineWidth()
        {
            if (this.TimeLines == null || this.TimeLines.Count() <= 0)
                return ViewModel.RootWidth;
            return ViewModel.RootWidth * this._repeatLineRatio;
        }

        private double GetTimeLineWidth()
        {
            if (this.RepeatTimeLines == null || this.RepeatTimeLines.Count() <= 0)
                return ViewModel.RootWidth;
            return ViewModel.RootWidth * (1 - this._repeatLineRatio);
        }

        private double GetRepeatTimeLineX()
        {
            double repeatX;
            if (this._repeatPriority)
                repeatX = this.ViewModel.RootWidth * (1 - this._repeatLineRatio);
            else
                repeatX = 0;
            // With no one-off items the repeat column fills the width, so it starts at 0.
            if (this.TimeLines == null || this.TimeLines.Count() <= 0)
                return 0;
            return repeatX;
        }

        private double GetTimeLineX()
        {
            double timelinex;
            if (this._repeatPriority)
                timelinex = 0;
            else
                timelinex = this.ViewModel.RootWidth * this._repeatLineRatio;
            if (this.RepeatTimeLines == null || this.RepeatTimeLines.Count() <= 0)
                return 0;
            return timelinex;
        }

        /// <summary>
        /// The view's table hands on its Loaded and SizeChanged, so its timelines are drawn once
        /// it is loaded and follow its width (RootWidth).
        /// </summary>
        public void SetView(FrameworkElement table)
        {
            table.Loaded += ControlLoaded;
            table.SizeChanged += ControlSizeChanged;
        }

        private void ControlLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            this.CreateTimeLineImages();
        }

        /// <summary>
        /// Y and heights don't depend on the root width, so only X and width are updated.
        /// </summary>
        private void ControlSizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            this.ResetImageWidth();
        }

        private void OnOptionSettingUpdated(object sender, EventArgs e)
        {
            // The ratio must be reloaded first, because the rebuild reads it for every width and
            // X.
            this.ReloadRepatLineRatio();
            this.CreateTimeLineImages();
        }
    }
}
