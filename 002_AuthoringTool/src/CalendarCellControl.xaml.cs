/*
 * Draws one day cell of a calendar. The constructor stores the date and its repeat settings and
 * shows the day number, which is blank for a null date. LoadSettings then fills up to four
 * coloured name slots and builds a tooltip that lists every setting name. IsSelected switches the
 * inner border between two brushes that all cells share.
 */
using Garlatix.Renrenia;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace AuthoringTool
{
	/// <summary>
	/// CalendarCellControl.xaml の相互作用ロジック
	/// </summary>
	public partial class CalendarCellControl : UserControl
	{
		/// <summary>
		/// Static, so every cell uses this one brush instance, and changing it changes the
		/// selection colour of all cells.
		/// </summary>
		public static Brush SelectedBrush = new SolidColorBrush(Colors.SkyBlue);
		public static Brush NotSelectedBrush = new SolidColorBrush(Colors.Transparent);


		#region member variables

		bool _isSelected;

		#endregion

		#region properties

		public DateTime? Date { get; private set; }
		public List<RepeatSetting> RepeatSettings { get; private set; }

		public bool IsSelected
		{
			get { return _isSelected; }
			set
			{
				_isSelected = value;
				BorderBrushChange();
			}
		}
		#endregion

		#region methods

		public CalendarCellControl(DateTime? date, List<RepeatSetting> settings)
		{
			InitializeComponent();

			RepeatSettings = settings;
			Date = date;

			// Must come after InitializeComponent, because the setter calls BorderBrushChange,
			// which writes to InnerBorder.
			IsSelected = false;
			
			DaysLabel.Content = (date == null) ? string.Empty : date.Value.Day.ToString();

			LoadSettings();
		}

		private void BorderBrushChange()
		{
			if (IsSelected)
			{
				InnerBorder.BorderBrush = SelectedBrush;
			}
			else
			{
				InnerBorder.BorderBrush = NotSelectedBrush;
			}
		}

		private void LoadSettings()
		{
			// A null list returns before the tooltip is touched, while an empty list falls through
			// and hides the tooltip below.
			if (RepeatSettings == null) return;

			StringBuilder sb = new StringBuilder();

			for(int i=0; i<RepeatSettings.Count; i++)
			{
				RepeatSetting rs = RepeatSettings[i];

				// ツールチップ情報の作成
				if (i == RepeatSettings.Count - 1)
				{
					// The last name gets no trailing line break, so settings A, B and C give a
					// tooltip with three lines and nothing after C.
					sb.Append(rs.Name);
				}
				else
				{
					sb.AppendLine(rs.Name);
				}

				if(i==0)
				{
					Setting_1_Border.Background = Define.GetRepeatSettingColor(rs.Id);
					Setting_1_Text.Text = rs.Name;
				}

				if (i == 1)
				{
					Setting_2_Border.Background = Define.GetRepeatSettingColor(rs.Id);
					Setting_2_Text.Text = rs.Name;
				}
				if (i == 2)
				{
					Setting_3_Border.Background = Define.GetRepeatSettingColor(rs.Id);
					Setting_3_Text.Text = rs.Name;
				}
				if (i == 3)
				{
					Setting_4_Border.Background = Define.GetRepeatSettingColor(rs.Id);
					Setting_4_Text.Text = rs.Name;
				}
				// Only the first four settings get a coloured slot; a fifth or later one shows the
				// ellipsis instead, and every name still goes into the tooltip.
				if(i==4)
				{
					EtcLabel.Content = "...";
				}
			}
			if (sb.Length == 0)
			{
				// 繰り返し設定がないなら、ツールチップは不可視
				MyToolTip.Visibility = Visibility.Hidden;
				return;
			}

			MyToolTip.Visibility = Visibility.Visible;
			ToolTipText.Text = sb.ToString();
		}
		#endregion
	}
}
