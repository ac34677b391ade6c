using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Garlatix;

namespace AuthoringTool
{
    /// <summary>
    /// The schedule window (ScheduleWindowPresenter): the schedules, and the week of the selected
    /// one, where programs are dropped on a day to add timelines.
    /// </summary>
    public partial class ScheduleWindow : Window
    {
        /// <summary>
        /// The data format of a program dragged from the program list.
        /// </summary>
        public const string PROGRAM_DRAG_DATA_FMT = "ProgramDragDropData";

        public event EventHandler<object> ScheduleSelectionChanged;

        /// <summary>
        /// A program row is dragged: the sender is the row, the data its Program.
        /// </summary>
        public event EventHandler<object> ProgramListDragMove;

        /// <summary>
        /// A program is dropped on a day, at the date and time it was dropped at.
        /// </summary>
        public event EventHandler<KeyValuePair<DateTime, Program>> ProgramDropped;

        /// <summary>
        /// A timeline is clicked, or null when a day is clicked beside its timelines.
        /// </summary>
        public event EventHandler<TimeLineModel> TimeLineSelected;

        public ScheduleWindow()
        {
            InitializeComponent();
        }

        private void ScheduleList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ScheduleSelectionChanged?.Invoke(this, e);
        }

        private void ProgramRow_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                ProgramListDragMove?.Invoke(sender, ((DataGridRow)sender).Item);
            }
        }

        private void DayTable_Drop(object sender, DragEventArgs e)
        {
            var table = (FrameworkElement)sender;
            var day = table.DataContext as DateTimeTableModel;
            if (day?.Date != null && e.Data.GetData(PROGRAM_DRAG_DATA_FMT) is Program program)
            {
                var minute = (int)(e.GetPosition(table).Y / DateTimeTableModel.OneMinuteHeight);
                ProgramDropped?.Invoke(this, new KeyValuePair<DateTime, Program>(day.Date.Value.Date.AddMinutes(minute), program));
            }
        }

        private void DayTable_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var image = e.OriginalSource as TimeLineImage ?? (e.OriginalSource as DependencyObject)?.GetVisualParent<TimeLineImage>();
            TimeLineSelected?.Invoke(this, image?.TimeLineModel);
        }
    }
}
