using System;
using System.Windows;
using System.Windows.Controls;
using AuthoringTool.Properties;

namespace AuthoringTool
{
    /// <summary>
    /// Interaction logic for ContentScheduleTimeBorder.xaml
    /// </summary>
    public partial class ContentScheduleTimeBorder : UserControl
    {
        public static readonly DependencyProperty ProgramPlayTimeProperty =
            DependencyProperty.Register(
                "ProgramPlayTime",
                typeof(int),
                typeof(ContentScheduleTimeBorder),
                new FrameworkPropertyMetadata(
                    0,
                    OnProgramTimeChanged));

        public int ProgramPlayTime
        {
            get { return (int)GetValue(ProgramPlayTimeProperty); }
            set { SetValue(ProgramPlayTimeProperty, value); }
        }

        public ContentScheduleTimeBorder()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs only when the value changes, so the default of 0 never fills PlayTimeText until a
        /// different value is assigned.
        /// </summary>
        private static void OnProgramTimeChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var contentScheduleTimeBorder = obj as ContentScheduleTimeBorder;
            if (contentScheduleTimeBorder != null)
            {
                // ProgramPlayTime is taken as seconds, e.g. 3725 gives "01:02:05".
                var duration = new TimeSpan(0, 0, contentScheduleTimeBorder.ProgramPlayTime);
                var hourMinSecText = duration.ToString(@"hh\:mm\:ss");
                contentScheduleTimeBorder.PlayTimeText.Text = 
                    string.Format("{0}:{1}", 
                    Properties.Resources.Label_ProgramPlayTime,
                    hourMinSecText);
            }
        }

        /// <summary>
        /// Line coordinates do not follow layout, so the line is stretched to the new width on each
        /// resize.
        /// </summary>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            MyBorder.X1 = 0;
            MyBorder.X2 = ActualWidth;
            // Both Y values stay 0, keeping the line flat along the top edge.
            MyBorder.Y1 = 0;
            MyBorder.Y2 = 0;
        }
    }
}
