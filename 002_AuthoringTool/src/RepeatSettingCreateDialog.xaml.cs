using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Garlatix;

namespace AuthoringTool
{
    /// <summary>
    /// Creates a repeat setting, or edits one (baseSetting): its period, days and the timelines of
    /// its day, which are made by dropping programs on the day's table. RepeatSetting holds the
    /// result once OK returns true; the caller stores it in the schedule.
    /// </summary>
    public partial class RepeatSettingCreateDialog : Dialog
    {
        private RepeatSettingCreateDialogPresenter _presenter;
        private DateTimeTablePresenter _table;

        private RepeatSettingCreateDialogModel ViewModel => _presenter.ViewModel;

        public RepeatSetting RepeatSetting => ViewModel.RepeatSetting;

        public RepeatSettingCreateDialog(ScheduleModel scheduleModel, RepeatSetting baseSetting)
        {
            InitializeComponent();

            _table = new DateTimeTablePresenter();
            TimeTable.ItemsSource = _table.ViewModel.TimeLineImageList;
            _table.SetView(TimeTable);

            // The presenter loads an edited setting's timelines in its constructor, so the table
            // is drawn once after the model is followed.
            _presenter = new RepeatSettingCreateDialogPresenter(this, scheduleModel, baseSetting);
            DataContext = ViewModel;
            ViewModel.PropertyChanged += OnViewModelPropertyChanged;
            UpdateTimeTable();
        }

        public bool? ShowDialog(Window owner)
        {
            Owner = owner;
            return ShowDialog();
        }

        private void UpdateTimeTable()
        {
            _table.ViewModel.TableItem = new DateTimeTableItem { TimeLines = ViewModel.TimeLines };
            _table.CreateTimeLineImages();
            TimeTable.Height = ViewModel.TableEndHour * 60 * DateTimeTableModel.OneMinuteHeight;
        }

        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(RepeatSettingCreateDialogModel.TimeLines):
                    UpdateTimeTable();
                    break;
                case nameof(RepeatSettingCreateDialogModel.StartHours):
                case nameof(RepeatSettingCreateDialogModel.StartMinutes):
                case nameof(RepeatSettingCreateDialogModel.EndHours):
                case nameof(RepeatSettingCreateDialogModel.EndMinutes):
                case nameof(RepeatSettingCreateDialogModel.UntilNextDay):
                    _presenter.PlayTimeValueChanged();
                    break;
            }
        }

        /// <summary>
        /// Runs before the table presenter's own SizeChanged handler (SetView), which lays the
        /// timelines out again at this width.
        /// </summary>
        private void TimeTable_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            _table.ViewModel.RootWidth = TimeTable.ActualWidth;
        }

        private void TimeTable_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetData("ProgramDragDropData") is Program program)
            {
                _presenter.ProgramDroped(program, (int)(e.GetPosition(TimeTable).Y / DateTimeTableModel.OneMinuteHeight));
            }
        }

        /// <summary>
        /// A click on a timeline selects it; a click beside the timelines clears the selection.
        /// </summary>
        private void TimeTable_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var image = e.OriginalSource as TimeLineImage ?? (e.OriginalSource as DependencyObject)?.GetVisualParent<TimeLineImage>();
            _presenter.TimelineSelectionChange(image?.TimeLineModel.Id ?? Define.RepeatSettingUnsetID);
        }

        private void ProgramRow_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                _presenter.ProgramDragMove(sender, ((DataGridRow)sender).Item);
            }
        }

        private void CopyButton_Click(object sender, RoutedEventArgs e)
        {
            if (CopyDate.SelectedDate.HasValue)
            {
                _presenter.CopyDateSchedule(CopyDate.SelectedDate.Value);
            }
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            if (_presenter.SaveRepeatSetting())
            {
                DialogResult = true;
            }
        }
    }
}
