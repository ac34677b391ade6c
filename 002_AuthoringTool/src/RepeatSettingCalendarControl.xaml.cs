/*
 * Shows a month calendar whose header and day cells are UserControls held by a presenter's view
 * model, which is also the DataContext. Assigning ScheduleModel hooks its PropertyChanged event,
 * so a change to its repeat setting rebuilds the cells. The year and month combo boxes rebuild
 * them too. A left click on the panel is hit-tested against the controls, and the hit cell becomes
 * the only selected one. A tunnelling CalendarDateSelectionChanged routed event then reports that
 * cell's date, or null.
 */
using AuthoringTool;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace AuthoringTool
{
    public partial class RepeatSettingCalendarControl : UserControl
    {
        /// <summary>
        /// Created first in the constructor, because ViewModel and every handler below go through
        /// it.
        /// </summary>
        private RepeatSettingCalendarControlPresenter _presenter;

        private RepeatSettingCalendarControlModel ViewModel
        {
            get
            {
                return _presenter.ViewModel;
            }
        }

        /// <summary>
        /// Tunnel routing carries the event from the root of the element tree down to this control,
        /// so ancestors get it before handlers attached here.
        /// </summary>
        public static RoutedEvent CalendarDateSelectionChangedEvent = EventManager.RegisterRoutedEvent(
            "CalendarDateSelectionChanged", RoutingStrategy.Tunnel, typeof(RoutedEventHandler), typeof(RepeatSettingCalendarControl));

        public static readonly DependencyProperty ScheduleModelProperty = DependencyProperty.Register(
            "ScheduleModel", typeof(ScheduleModel), typeof(RepeatSettingCalendarControl),
            new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnScheduleChanged)));

        public event RoutedEventHandler CalendarDateSelectionChanged
        {
            add
            {
                AddHandler(CalendarDateSelectionChangedEvent, value);
            }
            remove
            {
                RemoveHandler(CalendarDateSelectionChangedEvent, value);
            }
        }

        /// <summary>
        /// The date is null when no cell ended up selected.
        /// </summary>
        private void RaiseSelectedDateChangedEvent(DateTime? date)
        {
            var args = new CalendarDateSelectionChanged(date);
            args.RoutedEvent = CalendarDateSelectionChangedEvent;
            RaiseEvent(args);
        }

        public ScheduleModel ScheduleModel
        {
            get
            {
                return (ScheduleModel)GetValue(ScheduleModelProperty);
            }
            // The old model is unhooked here, and the new one is hooked in OnScheduleChanged.
            // Setting the value straight through SetValue or a binding skips this unhook, so
            // OnScheduleChanged also unhooks the old model.
            set
            {
                if (ScheduleModel != null)
                {
                    ScheduleModel.PropertyChanged -= ScheduleModel_PropertyChanged;
                }
                SetValue(ScheduleModelProperty, value);
            }
        }

        /// <summary>
        /// Runs for every change, whichever way the value was set. Removing a handler that is not
        /// attached does nothing in C#, so unhooking again after the setter has done so is
        /// harmless. Passing the model to the presenter reloads the cells. A null model leaves the
        /// old cells in place, because ReloadCalendar returns early.
        /// </summary>
        private static void OnScheduleChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var control = obj as RepeatSettingCalendarControl;
            if (control != null)
            {
                var oldModel = e.OldValue as ScheduleModel;
                if (oldModel != null)
                {
                    oldModel.PropertyChanged -= control.ScheduleModel_PropertyChanged;
                }
                if (control.ScheduleModel != null)
                {
                    control.ScheduleModel.PropertyChanged += control.ScheduleModel_PropertyChanged;
                }
                control._presenter.ScheduleModel = control.ScheduleModel;
            }
        }

        /// <summary>
        /// The presenter must exist before DataContext is set, and DataContext is set before
        /// InitializeComponent so the XAML content is created with the view model already in place.
        /// By then the presenter has chosen the current year and month and built the combo items.
        /// </summary>
        public RepeatSettingCalendarControl()
        {
            _presenter = new RepeatSettingCalendarControlPresenter();
            DataContext = ViewModel;
            InitializeComponent();
        }

        /// <summary>
        /// Only a change to the repeat setting property rebuilds the calendar; changes to other
        /// properties of the model are ignored.
        /// </summary>
        private void ScheduleModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (string.Compare(e.PropertyName, AuthoringTool.ScheduleModel.RepeatSettingProperty) == 0)
            {
                _presenter.ReloadCalendar();
            }
        }

        /// <summary>
        /// Uses the panel's actual size, truncated to whole units, rather than the control's new
        /// size. The presenter resizes every cell on each call.
        /// </summary>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            _presenter.ParentSize = new System.Drawing.Size((int)CalendarPanel.ActualWidth, (int)CalendarPanel.ActualHeight);
        }

        /// <summary>
        /// Each control's top-left corner is converted through screen coordinates into panel
        /// coordinates and compared with the click, edges included. The first hit wins. A header
        /// column is not a CalendarCellControl, so hitting one passes null and clears the
        /// selection. A click that hits no control changes nothing.
        /// </summary>
        private void CalendarPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Point position = e.GetPosition(CalendarPanel);
            foreach (UserControl control in ViewModel.Controls)
            {
                Point origin = control.PointToScreen(new Point(0, 0));
                origin = CalendarPanel.PointFromScreen(origin);
                if (position.X >= origin.X && position.X <= origin.X + control.Width
                    && position.Y >= origin.Y && position.Y <= origin.Y + control.Height)
                {
                    var cell = control as CalendarCellControl;
                    ChangeSelectionCell(cell);
                    return;
                }
            }
        }

        /// <summary>
        /// SelectedDate is cleared first, so it stays null when selectedCell is null or not among
        /// the controls. The event is raised on every call, even if the same cell was already
        /// selected.
        /// </summary>
        public void ChangeSelectionCell(CalendarCellControl selectedCell)
        {
            ViewModel.SelectedDate = null;
            foreach (UserControl control in ViewModel.Controls)
            {
                var cell = control as CalendarCellControl;
                if (cell != null)
                {
                    if (selectedCell == cell)
                    {
                        cell.IsSelected = true;
                        ViewModel.SelectedDate = cell.Date;
                    }
                    else
                    {
                        cell.IsSelected = false;
                    }
                }
            }
            RaiseSelectedDateChangedEvent(ViewModel.SelectedDate);
        }

        /// <summary>
        /// Both combo boxes rebuild the cells from the view model's Year and Month.
        /// </summary>
        private void YearCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            _presenter.ReloadCalendar();
        }

        private void MonthCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            _presenter.ReloadCalendar();
        }
    }

    public class CalendarDateSelectionChanged : RoutedEventArgs
    {
        public DateTime? Date { get; private set; }

        public CalendarDateSelectionChanged(DateTime? date)
        {
            Date = date;
        }
    }
}
