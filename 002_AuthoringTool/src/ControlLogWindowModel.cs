/*
 * View model for the operation history screen, which works from a dictionary of log entries keyed
 * by a date string. Assigning LogListBase builds DateList from the keys sorted as strings. It then
 * selects the first date and points LogList at that date's entries. Setting SelectedDate later
 * swaps LogList to the chosen date's list. Each path raises change notifications so the bound view
 * refreshes. ControlLogItemModel wraps one ControlLog record for display, and DateItemModel wraps
 * one key.
 */
using Garlatix;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace AuthoringTool
{
    /// <summary>
    /// コントロール操作履歴画面のViewModelオブジェクト。
    /// </summary>
    public class ControlLogWindowModel : ViewModel
    {
        /// <summary>
        /// ログアイテムリスト。
        /// </summary>
        private List<ControlLogItemModel> _logList;
        /// <summary>
        /// ログアイテムリスト。
        /// </summary>
        public List<ControlLogItemModel> LogList { get { return this._logList; } }

        /// <summary>
        /// 日付アイテムリスト。
        /// </summary>
        private List<DateItemModel> _dateList;

        /// <summary>
        /// 日付アイテムリスト。
        /// </summary>
        public List<DateItemModel> DateList { get { return this._dateList; } }

        /// <summary>
        /// 選択された日付オブジェクト。
        /// </summary>
        private object _selectedDate;

        /// <summary>
        /// バッキングフィールド。
        /// </summary>
        private Dictionary<string, List<ControlLogItemModel>> _logListBase;

        /// <summary>
        /// 日付ごとのログアイテムリスト。
        /// </summary>
        public Dictionary<string, List<ControlLogItemModel>> LogListBase
        {
            get
            {
                return this._logListBase;
            }
            set
            {
                this._logListBase = value;

                // Keys are sorted by string comparison, so days appear in date order only when the
                // key format sorts that way, for example a zero-padded year-month-day.
                if (this._logListBase != null)
                {
                    // 日付リストを作成
                    this._dateList = this._logListBase.Keys.Select(key => new DateItemModel(key)).OrderBy(key => key.Date).ToList();

                    // 先頭の日付を選択
                    this._selectedDate = this._dateList.FirstOrDefault();
                    // With an empty dictionary, FirstOrDefault gives null, so DateList becomes
                    // empty and LogList keeps the list it held before.
                    if (this._selectedDate is DateItemModel date)
                    {
                        this._logList = this._logListBase[date.Date];
                    }

                    // Notifications are raised only after all three fields are updated, so a view
                    // reading any of them sees matching data.
                    OnPropertyChanged(nameof(this.DateList));
                    OnPropertyChanged(nameof(this.SelectedDate));
                    OnPropertyChanged(nameof(this.LogList));
                }
                else
                {
                    // A null dictionary goes through the SelectedDate setter so that a
                    // notification is raised, while DateList and LogList keep their previous
                    // values.
                    this.SelectedDate = null;
                }
            }
        }

        /// <summary>
        /// 選択された日付オブジェクト。
        /// </summary>
        public object SelectedDate
        {
            get
            {
                return this._selectedDate;
            }
            set
            {
                // LogList is refreshed only when SetValue reports that the selection actually
                // changed.
                if (this.SetValue(ref this._selectedDate, value, nameof(this.SelectedDate)))
                {
                    // Values other than a DateItemModel, null included, leave LogList as it is.
                    // The dictionary indexer throws if the date's key is not in the current
                    // LogListBase.
                    if (this._selectedDate is DateItemModel date)
                    {
                        this._logList = this._logListBase[date.Date];
                        OnPropertyChanged(nameof(this.LogList));
                    }
                }
            }
        }
    }

    /// <summary>
    /// 日付アイテムオブジェクト。
    /// </summary>
    public class DateItemModel
    {
        /// <summary>
        /// 日付情報。
        /// </summary>
        public string Date { get; }

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="date">日付文字列。</param>
        public DateItemModel(string date)
        {
            this.Date = date;
        }
    }

    /// <summary>
    /// ログアイテムオブジェクト。
    /// </summary>
    public class ControlLogItemModel
    {
        /// <summary>
        /// 日時。
        /// </summary>
        public string Time { get { return this.LogData.Date.ToString("HH:mm"); } }

        /// <summary>
        /// 操作したユーザ名。
        /// </summary>
        public string UserName { get { return this.LogData.UserName; } }

        /// <summary>
        /// 操作タイプ。
        /// </summary>
        public ControlLogType ControlType { get { return this.LogData.ControlType; } }

        /// <summary>
        /// 詳細コマンド。
        /// </summary>
        public ICommand DetailCommand { get; set; }

        /// <summary>
        /// 詳細アイテム表示状態。
        /// </summary>
        public Visibility DetailVisibility
        {
            get
            {
                if (this.DetailCommand == null)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Wrapped log record that Time, UserName and ControlType read on every access; Time uses
        /// 24-hour "HH:mm", so 14:05 shows as "14:05".
        /// </summary>
        public ControlLog LogData { get; }

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        public ControlLogItemModel(ControlLog logData)
        {
            this.LogData = logData;
        }
    }
}
