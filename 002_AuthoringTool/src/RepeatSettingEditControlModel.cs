/*
 * Holds the bindable state for editing repeat settings on one selected date, plus a converter used
 * by that view. Each setter raises PropertyChanged only when the value actually changes, except
 * SelectedDate, which raises nothing. Assigning SettingList rebuilds the combo items as an All
 * entry followed by each setting name, then resets the selected index. So index 0 means all
 * settings and index i means SettingList[i - 1]. Setting SelectAll to true also turns on
 * CheckDelete, and Initialize seeds the daily schedule type and a date window that starts
 * yesterday.
 */
using AuthoringTool.Properties;
using Garlatix;
using Garlatix.Renrenia;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace AuthoringTool
{
	/// <summary>
	/// RepeatSettingListControlModel.SelectedIndex を比較して、表示をTrue または Falseに切り替える
	/// </summary>
	public class RepeatSettingComboStatusConverter : IValueConverter
	{
		/// <summary>
		/// 派生情報表示変更を行います
		/// </summary>
		/// <param name="value">現在表示されているitemで設定された、選択中のSelectedIndex</param>
		/// <param name="targetType">ターゲットのタイプ</param>
		/// <param name="parameter">コンバータのパラメータ</param>
		/// <param name="culture">コンバータで使用される culture</param>
		/// <returns></returns>
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// The value must be a boxed int or the cast throws. Index 0 (the All entry) and -1
			// (nothing selected) both give false, so only a single named setting gives true.
			int index = (int)value;
			if (index > 0) return true;
			else return false;
		}
		/// <summary>
		/// ConvertBack は実装していません。
		/// </summary>
		/// <param name="value"></param>
		/// <param name="targetType"></param>
		/// <param name="parameter"></param>
		/// <param name="culture"></param>
		/// <returns></returns>
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}

	/// <summary>
	/// The string passed to each OnPropertyChanged call must match its property name exactly,
	/// because bindings match on that name.
	/// </summary>
	public class RepeatSettingEditControlModel : ViewModel
	{
		#region member variables

		bool _checkEveryDay;
		bool _checkEveryWeek;

		bool _checkMonday;
		bool _checkTuesday;
		bool _checkWednesay;
		bool _checkThursday;
		bool _checkFriday;
		bool _checkSaturday;
		bool _checkSunday;

		bool _checkDelete;
		bool _selectAll;

		Visibility _deleteVisible;

		DateTime _startDateMin;
		DateTime _startDateMax;
		DateTime _startDate;
		DateTime _endDate;

		DateTime? _selectedDate;
		ScheduleModel _scheduleModel;

		List<RepeatSetting> _settingList;
		/// <summary>
		/// Holds the editable copy the presenter makes, or null while All is selected. Edits here
		/// do not reach the stored schedule until the presenter writes them back.
		/// </summary>
		RepeatSetting _selectedSetting;

		List<string> _settingsComboItems;
		/// <summary>
		/// TimeLineModel wrappers shown in the grid; null right after a reload until a selection
		/// loads them.
		/// </summary>
		TimeLineModel[] _timelines;

		string _errMsg;
		string _comboText;	//選択した繰り返し設定のテキスト

		int _selectedIndex;

		int _tableEndHour;

		#endregion

		#region conmands

		public ICommand OKButton { get; set; }

		#endregion

		#region properties

		/// <summary>
		/// リストの件数が0より多ければ有効
		/// </summary>
		public bool IsEnabled
		{
			// Has no backing field and is recomputed on each read, which is why the SettingList
			// setter raises its notification as well.
			get
			{
				return (SettingList != null && SettingList.Count > 0);
			}
		}

		public bool SelectAll
		{
			get { return _selectAll; }
			set
			{
				if (_selectAll != value)
				{
					_selectAll = value;
					OnPropertyChanged("SelectAll");
				}
				// Sits outside the equality check, so assigning true again still forces
				// CheckDelete on; assigning false leaves CheckDelete as it is.
				if (_selectAll)
				{
					CheckDelete = true;
				}
			}
		}

		public ScheduleModel ScheduleModel
		{
			get { return _scheduleModel; }
			set
			{
				if (_scheduleModel != value)
				{
					_scheduleModel = value;
					OnPropertyChanged("ScheduleModel");
				}
			}
		}

		/// <summary>
		/// 繰り返し設定のリスト
		/// </summary>
		public List<RepeatSetting> SettingList
		{
			get { return _settingList; }
			set
			{
				if (_settingList != value)
				{
					_settingList = value;
					OnPropertyChanged("SettingList");
					OnPropertyChanged("IsEnabled");

					// Runs only when a different list instance is assigned, so changing the same
					// list in place rebuilds nothing.
					UpdateComboItems();			// コンボボックスのリストを変更する
				}
			}
		}

		/// <summary>
		/// 変更対象となるRepeatSettingのコピー
		/// </summary>
		public RepeatSetting SelectedSetting
		{
			get { return _selectedSetting; }
			set
			{
				if (_selectedSetting != value)
				{
					_selectedSetting = value;
					OnPropertyChanged("SelectedSetting");
				}
			}
		}

		/// <summary>
		/// 設定箇所の関するコンボボックスのリスト
		/// </summary>
		public List<string> SettingsComboItems
		{
			get { return _settingsComboItems; }
			set
			{
				if (_settingsComboItems != value)
				{
					_settingsComboItems = value;
					OnPropertyChanged("SettingsComboItems");
				}
			}
		}

		/// <summary>
		/// タイムラインモデル(グリッドレイアウト用)
		/// </summary>
		public TimeLineModel[] Timelines
		{
			get { return _timelines; }
			set
			{
				if (_timelines != value)
				{
					_timelines = value;
					OnPropertyChanged("Timelines");
				}
			}
		}

		/// <summary>
		/// 選択したアイテムのインデックス
		/// </summary>
		public int SettingListSelectedIndex
		{
			get { return _selectedIndex; }
			set
			{
				if (_selectedIndex != value)
				{
					_selectedIndex = value;
					OnPropertyChanged("SettingListSelectedIndex");
				}
			}
		}

		/// <summary>
		/// 選択した繰り返し設定のテキスト
		/// </summary>
		public string ComboText
		{
			get { return _comboText; }
			set
			{
				if (_comboText != value)
				{
					_comboText = value;
					OnPropertyChanged("ComboText");
				}
			}
		}

		public bool CheckEveryDay
		{
			get { return _checkEveryDay; }
			set
			{
				if (_checkEveryDay != value)
				{
					_checkEveryDay = value;
					OnPropertyChanged("CheckEveryDay");
				}
			}
		}
		public bool CheckEveryWeek
		{
			get { return _checkEveryWeek; }
			set
			{
				if (_checkEveryWeek != value)
				{
					_checkEveryWeek = value;
					OnPropertyChanged("CheckEveryWeek");
				}
			}
		}

		public bool CheckMonday
		{
			get { return _checkMonday; }
			set
			{
				if (_checkMonday != value)
				{
					_checkMonday = value;
					OnPropertyChanged("CheckMonday");
				}
			}
		}

		public bool CheckTuesday
		{
			get { return _checkTuesday; }
			set
			{
				if (_checkTuesday != value)
				{
					_checkTuesday = value;
					OnPropertyChanged("CheckTuesday");
				}
			}
		}

		public bool CheckWednesday
		{
			get { return _checkWednesay; }
			set
			{
				if (_checkWednesay != value)
				{
					_checkWednesay = value;
					OnPropertyChanged("CheckWednesday");
				}
			}
		}

		public bool CheckThursday
		{
			get { return _checkThursday; }
			set
			{
				if (_checkThursday != value)
				{
					_checkThursday = value;
					OnPropertyChanged("CheckThursday");
				}
			}
		}

		public bool CheckFriday
		{
			get { return _checkFriday; }
			set
			{
				if (_checkFriday != value)
				{
					_checkFriday = value;
					OnPropertyChanged("CheckFriday");
				}
			}
		}

		public bool CheckSaturday
		{
			get { return _checkSaturday; }
			set
			{
				if (_checkSaturday != value)
				{
					_checkSaturday = value;
					OnPropertyChanged("CheckSaturday");
				}
			}
		}

		public bool CheckSunday
		{
			get { return _checkSunday; }
			set
			{
				if (_checkSunday != value)
				{
					_checkSunday = value;
					OnPropertyChanged("CheckSunday");
				}
			}
		}

		public bool CheckDelete
		{
			get { return _checkDelete; }
			set
			{
				if (_checkDelete != value)
				{
					_checkDelete = value;
					OnPropertyChanged("CheckDelete");
				}
			}
		}

		public Visibility DeleteVisible
		{
			get { return _deleteVisible; }
			set
			{
				if (_deleteVisible != value)
				{
					_deleteVisible = value;
					OnPropertyChanged("DeleteVisible");
				}
			}
		}

		/// <summary>
		/// 開始期間
		/// </summary>
		public DateTime StartDate
		{
			get
			{
				return _startDate;
			}
			set
			{
				if (_startDate != value)
				{
					_startDate = value;
					OnPropertyChanged("StartDate");
				}
			}
		}

		/// <summary>
		/// 終了期間
		/// </summary>
		public DateTime EndDate
		{
			get
			{
				return _endDate;
			}
			set
			{
				if (_endDate != value)
				{
					_endDate = value;
					OnPropertyChanged("EndDate");
				}
			}
		}

		/// <summary>
		/// 期間指定最小値
		/// </summary>
		public DateTime StartDateMin
		{
			get
			{
				return _startDateMin;
			}
			set
			{
				if (_startDateMin != value)
				{
					_startDateMin = value;
					OnPropertyChanged("StartDateMin");
				}
			}
		}

		/// <summary>
		/// 期間指定最大値
		/// </summary>
		public DateTime StartDateMax
		{
			get
			{
				return _startDateMax;
			}
			set
			{
				if (_startDateMax != value)
				{
					_startDateMax = value;
					OnPropertyChanged("StartDateMax");
				}
			}
		}

		/// <summary>
		/// The presenter reads this as the date whose timelines are loaded. It must hold a value
		/// before a setting is selected, because loading uses .Value.
		/// </summary>
		public DateTime? SelectedDate
		{
			get { return _selectedDate; }
			set { _selectedDate = value; }
		}

		public string ErrorMessage
		{
			get { return _errMsg; }
			set
			{
				if (_errMsg != value)
				{
					_errMsg = value;
					OnPropertyChanged("ErrorMessage");
				}
			}
		}

		/// <summary>
		/// 時間指定の終了時間
		/// </summary>
		public int TableEndHour
		{
			get { return _tableEndHour; }
			set
			{
				if (_tableEndHour != value)
				{
					_tableEndHour = value;
					OnPropertyChanged("TableEndHour");
				}
			}
		}

		#endregion

		#region initialize method

		public RepeatSettingEditControlModel()
		{
			Initialize();
		}

		public void Initialize()
		{
			// Daily is the default schedule type. CheckEveryWeek is not reset here, so a second
			// call keeps whatever value it held.
			CheckEveryDay = true;
			CheckMonday = false;
			CheckTuesday = false;
			CheckWednesday = false;
			CheckThursday = false;
			CheckFriday = false;
			CheckSaturday = false;
			CheckSunday = false;

			// The allowed start window begins at yesterday's date with the time stripped and ends
			// RepeatSettingMaxRange months after that; with a setting of 3, the window runs from
			// yesterday to the same day three months on.
			DateTime dt = DateTime.Now;
			dt = dt.AddDays(-1);
			StartDateMin = dt.Date;
			dt = StartDateMin;
			StartDateMax = dt.AddMonths(Properties.Settings.Default.RepeatSettingMaxRange);
			dt = DateTime.Now;
			// StartDate and EndDate both begin at today's date, which gives a one-day period.
			StartDate = dt.Date;
			EndDate = StartDate;

			// -1 marks that nothing is selected until a SettingList arrives and UpdateComboItems
			// picks 0.
			SettingListSelectedIndex = -1;
		}

		private void UpdateComboItems()
		{
			List<string> items = new List<string>();
			// A null or empty list gives an empty item list with no All entry.
			if (_settingList != null && _settingList.Count > 0)
			{
				// With settings A and B the items are All, A, B, so combo position 2 names setting
				// B, which is the name the presenter looks up.
				items.Add(Resources.All);
				foreach (RepeatSetting setting in _settingList)
				{
					items.Add(setting.Name);
				}
			}

			// Items are assigned before the index so that the index refers to the new list. With
			// items the All entry is preselected; without any, the index is -1.
			SettingsComboItems = items;
			SettingListSelectedIndex = (items.Count > 0) ? 0 : -1;
		}

		#endregion
	}
}
