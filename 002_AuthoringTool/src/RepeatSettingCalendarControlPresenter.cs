/*
 * Builds and sizes the calendar grid for the view model's year and month. ReloadCalendar clears
 * Controls, adds seven weekday headers, then adds 42 day cells in row order. Cells inside the
 * month carry their date and the ScheduleModel's repeat settings for it. Finally everything is
 * sized from the last ParentSize. Setting ScheduleModel reloads the grid, setting ParentSize
 * resizes it, and nothing is built until a ScheduleModel is assigned.
 */
using AuthoringTool.Properties;
using System;
using System.Collections.Generic;
using System.Drawing;
using Color = System.Windows.Media.Color;
using ColorConverter = System.Windows.Media.ColorConverter;

namespace AuthoringTool
{
    public class RepeatSettingCalendarControlPresenter
    {
        #region 定数とフィールド

        private const int HeaderColumnHeight = 32;
        /// <summary>
        /// DayOfWeek.Saturday is 6, so a week has 7 columns and CellCount is 42. Six rows are
        /// enough for any month: a 31-day month starting on Saturday ends in cell 36.
        /// </summary>
        private const int DaysInWeek = (int)DayOfWeek.Saturday + 1;
        private const int CellCount = 6 * DaysInWeek;

        /// <summary>
        /// Null until the control assigns one, and ReloadCalendar does nothing while it is null.
        /// </summary>
        private ScheduleModel _scheduleModel;

        private Size _parentSize;

        #endregion

        #region プロパティ

        private int MaxYear
        {
            get
            {
                return RepeatSettingCalendarControlModel.MaxYear;
            }
        }
        private int MinYear
        {
            get
            {
                return RepeatSettingCalendarControlModel.MinYear;
            }
        }


        public RepeatSettingCalendarControlModel ViewModel { get; private set; }

        /// <summary>
        /// The setter resizes on every assignment, even when the size is unchanged.
        /// </summary>
        public Size ParentSize
        {
            get
            {
                return _parentSize;
            }
            set
            {
                _parentSize = value;
                ResizeControls();
            }
        }

        public ScheduleModel ScheduleModel
        {
            get
            {
                return _scheduleModel;
            }
            set
            {
                _scheduleModel = value;
                ReloadCalendar();
            }
        }
        #endregion

        #region メソッド

        /// <summary>
        /// The year and month come from the current clock, and the combo labels are built after
        /// them.
        /// </summary>
        public RepeatSettingCalendarControlPresenter()
        {
            ViewModel = new RepeatSettingCalendarControlModel();
            ViewModel.Year = DateTime.Now.Year;
            ViewModel.Month = DateTime.Now.Month;
            CreateComboItems();
        }

        /// <summary>
        /// After a reload, Controls holds the headers at indices 0 to 6 and the day cells at 7 to
        /// 48. The old controls are discarded, so SetCalendarCells restores the selection from
        /// SelectedDate.
        /// </summary>
        public void ReloadCalendar()
        {
            if (ScheduleModel == null)
            {
                return; 
            }
            ViewModel.Controls.Clear();
            SetWeekColumns();
            SetCalendarCells();
        }

        /// <summary>
        /// Every control is one seventh of the parent width, and headers are 32 high. Day cells
        /// split the remaining height over six rows. This Size is System.Drawing.Size, so the
        /// arithmetic is on integers: 705 by 500 gives width 100 and cell height (500 - 32) / 6 =
        /// 78. A parent under 32 high makes the cell height 0 rather than negative.
        /// </summary>
        public void ResizeControls()
        {
            var cellWidthCount = DaysInWeek;
            var cellHeightCount = CellCount / cellWidthCount;

            var size = _parentSize;

            var width = size.Width;
            var height = size.Height;

            for (int cnt = 0; cnt < ViewModel.Controls.Count; cnt++)
            {
                var item = ViewModel.Controls[cnt];
                item.Width = width / DaysInWeek;

                double cellHeight = 0;
                if (item is CalendarColumnControl)
                {
                    cellHeight = HeaderColumnHeight; 
                }
                else
                {
                    cellHeight = (height - HeaderColumnHeight) / cellHeightCount;
                }
                item.Height = (cellHeight >= 0) ? cellHeight : 0;
            }
        }

        /// <summary>
        /// Year labels run from MinYear to MaxYear, 17 items for 2019 to 2035, each with the Year
        /// resource appended. Month labels are the twelve full month names of the current culture,
        /// January first. Item k therefore matches year MinYear + k and month k + 1, which the view
        /// model's index arithmetic relies on.
        /// </summary>
        private void CreateComboItems()
        {
            List<string> yearItems = new List<string>();
            DateTime? calcYear = null;
            for (int i = MinYear; i <= MaxYear; i++)
            {
                if (calcYear == null)
                {
                    calcYear = new DateTime(MinYear, 1, 1);
                }
                else
                {
                    calcYear = calcYear.Value.AddYears(1);
                }
                //年表示
                yearItems.Add(calcYear.Value.ToString("yyyy") + Resources.Year);
            }

            List<string> monthItems = new List<string>();
            DateTime? calcMonth = null;
            for (int i = 1; i <= 12; i++)
            {
                if (calcMonth == null)
                {
                    calcMonth = new DateTime(MinYear, i, 1);
                }
                else
                {
                    calcMonth = calcMonth.Value.AddMonths(1);
                }
                //月表示
                monthItems.Add(calcMonth.Value.ToString("MMMM"));
            }
            ViewModel.YearComboItems = yearItems;
            ViewModel.MonthComboItems = monthItems;
        }

        #endregion

        #region privateメソッド

        //曜日表示
        //sun:0 mon:1 tue:2 wed:3 thu:4 fri:5 sat:6
        private string[] WeekStrings =
        {
            Resources.SunDay_Char,
            Resources.MonDay_Char,
            Resources.TuesDay_Char,
            Resources.WednesDay_Char,
            Resources.ThursDay_Char,
            Resources.FriDay_Char,
            Resources.SaturDay_Char
        };

        //7列のCalendarColumnControlを作成
        private void SetWeekColumns()
        {
            for (int i = 0; i < DaysInWeek; i++)
            {
                var control = new CalendarColumnControl();
                // Thickness runs left, top, right, bottom. Only the last column draws a right
                // edge, so neighbouring borders do not double up.
                if (IsRightEnd(i))
                {
                    control.Border.BorderThickness = new System.Windows.Thickness(1, 1, 1, 1);
                }
                else
                {
                    control.Border.BorderThickness = new System.Windows.Thickness(1, 1, 0, 1);
                }
                var label = control.Label;
                label.Content = WeekStrings[i];
                // Column 0 is Sunday and column 6 is Saturday, matching DayOfWeek.
                if (i == 0)
                {
                    label.Background = System.Windows.Media.Brushes.Pink;
                    label.Foreground = System.Windows.Media.Brushes.Red;
                }
                else if (i == 6)
                {
                    label.Background = System.Windows.Media.Brushes.SkyBlue;
                    label.Foreground = System.Windows.Media.Brushes.Blue;
                }
                else
                {
                    label.Background = System.Windows.Media.Brushes.White;
                    label.Foreground = System.Windows.Media.Brushes.Black;
                }
                ViewModel.Controls.Add(control);
            }
        }

        //42個のCalendarCellControlを作成
        private void SetCalendarCells()
        {
            //年,指定月の最初日の座標
            DateTime? firstDayState = new DateTime(ViewModel.Year, ViewModel.Month, 1);
            //その月の最初の日の曜日座標
            int firstday = (int)firstDayState.Value.DayOfWeek;
            //その月の最終日
            int lastDayCount = firstday + DateTime.DaysInMonth(ViewModel.Year, ViewModel.Month) - 1;
            // Example: a 30-day month starting on Wednesday has firstday 3 and lastDayCount 3 + 30
            // - 1 = 32. Cells 3 to 32 hold days 1 to 30, so cell 10 is day 8. Cells 0 to 2 and 33
            // to 41 are disabled, with no date or settings.
            for (int i = 0; i < CellCount; i++)
            {
                //0~41
                //0~6が上段・・・35~41の下段まで
                bool isEnable = true;
                DateTime? currentDate = null;
                List<RepeatSetting> currtRepeatSettings = null;

                if (i < firstday || i > lastDayCount)
                {
                    isEnable = false;
                }
                else
                {
                    //1を加算しないとカレンダー上と一日ずれる
                    int currentDay = i - firstday + 1;
                    var nextDate = new DateTime(ViewModel.Year, ViewModel.Month, currentDay);
                    currentDate = nextDate.Date;
                    currtRepeatSettings = ScheduleModel.GetRepeatSettings(currentDate.Value);
                }
                var control = new CalendarCellControl(currentDate, currtRepeatSettings);
                // Reselects the cell whose date equals the stored selection. Disabled cells have a
                // null date and never match.
                if (ViewModel.SelectedDate != null && ViewModel.SelectedDate.Value == currentDate)
                {
                    control.IsSelected = true;
                }
                control.IsEnabled = isEnable;
                if (IsRightEnd(i))
                {
                    // Day cells have no top edge, because the header or the row above supplies
                    // that line.
                    control.Border.BorderThickness = new System.Windows.Thickness(1, 0, 1, 1);
                }
                else
                {
                    control.Border.BorderThickness = new System.Windows.Thickness(1, 0, 0, 1);
                }
                ViewModel.Controls.Add(control);
            }
            // New cells take their sizes from the last ParentSize at once, without waiting for a
            // resize event.
            ResizeControls();
        }

        //行末のセルならtrueを返す
        private bool IsRightEnd(int cellIndex)
        {
            // Index 0 would fail the column test below anyway. The test is the same as cellIndex %
            // 7 == 6: cell 13 is in row 1, and 13 - 7 = 6, so it is a right end.
            if (cellIndex == 0)
            {
                return false;
            }
            // 左からn番目の列(右端0)
            int rightCellIndex = 6;
            // y番目の行(上端0)
            int currentRow = (int)Math.Floor(cellIndex / 7.0);
            // cellIndex - 7 * currentRow(左端から数えた時のセルの位置)
            if (cellIndex - DaysInWeek * currentRow == rightCellIndex)
            {
                return true;
            }
            return false;
        }
        #endregion
    }
}
