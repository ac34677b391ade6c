/*
 * Holds the state the calendar view binds to: the header and cell controls, the year and month
 * combo labels, the chosen year and month with their combo indices, and the selected date. Year
 * and YearIndex set each other, as do Month and MonthIndex. Each setter does nothing when the
 * value is unchanged, which ends the loop after one round. Notifications go out for the lists and
 * indices, but not for Year, Month or SelectedDate.
 */
using AuthoringTool;
using Garlatix;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace AuthoringTool
{
    public class RepeatSettingCalendarControlModel : ViewModel
    {
        #region フィールド

        private ObservableCollection<UserControl> _cells;
        private List<string> _yearComboItems;
        private List<string> _monthComboItems;
        private int _year;
        private int _month;
        private int _yearIndex;
        private int _monthIndex;

        #endregion

        #region プロパティ

        /// <summary>
        /// Has no change notification. The presenter reads it when rebuilding cells to restore the
        /// selection.
        /// </summary>
        public DateTime? SelectedDate { get; set; }

        public ObservableCollection<UserControl> Controls
        {
            get
            {
                return _cells;
            }
            set
            {
                if (_cells != value)
                {
                    _cells = value;
                    OnPropertyChanged("Controls");
                }
            }
        }

        public List<string> YearComboItems
        {
            get
            {
                return _yearComboItems;
            }
            set
            {
                if (_yearComboItems != value)
                {
                    _yearComboItems = value;
                    OnPropertyChanged("YearComboItems");
                }
            }
        }
        public List<string> MonthComboItems
        {
            get
            {
                return _monthComboItems;
            }
            set
            {
                if (_monthComboItems != value)
                {
                    _monthComboItems = value;
                    OnPropertyChanged("MonthComboItems");
                }
            }
        }

        /// <summary>
        /// The index is the year's offset from MinYear, so 2024 gives index 5. A year below
        /// MinYear, such as 2017, gives -2 and is clamped to 0. If YearIndex was not already 0, its
        /// setter then writes Year back as 2019.
        /// </summary>
        public int Year
        {
            get
            {
                return _year;
            }
            set
            {
                if (_year != value)
                {
                    _year = value;
                    var index = _year - MinYear;
                    //コンボボックスで、実体が全アイテムIndex= 0のアイテムだった時に+3して-3されるとIndex=-3とかになる
                    //-3-1のステップで-1をしてしまい、selectedItem=nullになるので-1をしてしまう
                    YearIndex = (index > 0) ? index : 0;
                }
            }
        }

        /// <summary>
        /// Month 3 gives index 2, and month 0, the initial value, clamps to index 0.
        /// </summary>
        public int Month
        {
            get
            {
                return _month;
            }
            set
            {
                if (_month != value)
                {
                    _month = value;
                    var index = _month - 1;
                    MonthIndex = (index > 0) ? index : 0;
                }
            }
        }
        /// <summary>
        /// Raises the notification before updating Year. Year then computes the same index, so
        /// YearIndex is not set a second time.
        /// </summary>
        public int YearIndex
        {
            get
            {
                return _yearIndex;
            }
            set
            {
                if (_yearIndex != value)
                {
                    _yearIndex = value;
                    OnPropertyChanged("YearIndex");
                    Year = MinYear + _yearIndex;
                }
            }
        }

        public int MonthIndex
        {
            get
            {
                return _monthIndex;
            }
            set
            {
                if (_monthIndex != value)
                {
                    _monthIndex = value;
                    OnPropertyChanged("MonthIndex");
                    Month = _monthIndex + 1;
                }
            }
        }

        /// <summary>
        /// The index arithmetic assumes the first year combo item is MinYear; the presenter builds
        /// that list from these same two values.
        /// </summary>
        public static int MinYear = 2019;
        public static int MaxYear = 2035;
        #endregion

        #region イベント

        public EventHandler<object> CalendarSelectedEvent;
        public EventHandler<EventArgs> CalendarDateChanged;

        #endregion

        #region コンストラクタ

        /// <summary>
        /// Starts with an empty collection, so the presenter can clear and add to it without a null
        /// check.
        /// </summary>
        public RepeatSettingCalendarControlModel()
        {
            Controls = new ObservableCollection<UserControl>();
        }

        #endregion
    }
}
