/*
 * Draws one timeline on the date table canvas. The constructor fills the period text, program
 * name, tooltip and repeat-setting colour once from the model; after that, only the model's
 * IsSelected changes the image. The image subscribes to the model's PropertyChanged, so Dispose
 * must be called before the image is dropped, or the model keeps referencing it and keeps updating
 * it.
 */
using System;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Media;

namespace AuthoringTool
{
    /// <summary>
    /// A timeline drawn on a date table (DateTimeTablePresenter): its place on the canvas, its
    /// times and program, coloured by its repeat setting and framed red while selected.
    /// </summary>
    public partial class TimeLineImage : UserControl, IDisposable
    {
        public TimeLineModel TimeLineModel { get; private set; }

        /// <summary>
        /// Position and size map straight onto the Canvas attached properties and Width/Height, so
        /// the presenter places the image just by setting these four values.
        /// </summary>
        public double CanvasX
        {
            get { return Canvas.GetLeft(this); }
            set { Canvas.SetLeft(this, value); }
        }

        public double CanvasY
        {
            get { return Canvas.GetTop(this); }
            set { Canvas.SetTop(this, value); }
        }

        public double CanvasWidth
        {
            get { return Width; }
            set { Width = value; }
        }

        public double CanvasHeight
        {
            get { return Height; }
            set { Height = value; }
        }

        public TimeLineImage(TimeLineModel timeLineModel)
        {
            InitializeComponent();

            TimeLineModel = timeLineModel;
            var program = ProjectManager.GetProgramManager().GetProgram(timeLineModel.ProgramID);
            TimeText.Text = string.Format(Properties.Resources.Label_TimePeriod,
                timeLineModel.StartTime.ToString("HH:mm"), timeLineModel.EndTime.ToString("HH:mm"));
            // A program id with no matching program shows the unknown-program label instead of
            // failing.
            ProgramText.Text = program?.Name ?? Properties.Resources.Label_UnknownProgram;
            ToolTip = TimeText.Text + Environment.NewLine + ProgramText.Text;
            ImageBorder.Background = Define.GetRepeatSettingColor(timeLineModel.RepeatSettingID);

            UpdateSelection();
            TimeLineModel.PropertyChanged += OnTimeLineModelPropertyChanged;
        }

        private void UpdateSelection()
        {
            // A selected image gets a 2-pixel red frame; otherwise it gets a 1-pixel grey one.
            ImageBorder.BorderBrush = TimeLineModel.IsSelected ? Brushes.Red : Brushes.Gray;
            ImageBorder.BorderThickness = new System.Windows.Thickness(TimeLineModel.IsSelected ? 2 : 1);
        }

        private void OnTimeLineModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Other property changes are ignored, because times, program and colour are not
            // refreshed after construction.
            if (e.PropertyName == "IsSelected")
            {
                UpdateSelection();
            }
        }

        /// <summary>
        /// Stops following the model's selection; the presenter calls it before dropping the image.
        /// </summary>
        public void Dispose()
        {
            TimeLineModel.PropertyChanged -= OnTimeLineModelPropertyChanged;
        }
    }
}
