using Garlatix;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Forms;

namespace AuthoringTool {
	/// <summary>
	/// RepeatSettingDuplicateLinesDialog.xaml の相互作用ロジック
	/// </summary>
	public partial class RepeatSettingDuplicateLinesDialog : Dialog {
		private ScheduleModel _scheduleModel;

		public RepeatSettingDuplicateLinesDialog() {
			InitializeComponent();
		}

		/// <summary>
		/// Always returns OK, however the window is closed.
		/// </summary>
		public System.Windows.Forms.DialogResult ShowDialog(Window owner, ScheduleModel scheduleModel, TimeLine[] timelines) {
			Owner = owner;
			// Must be set before the list is filled, because the setting name lookup reads it.
			_scheduleModel = scheduleModel;
			SetDuplicateListItems(timelines);
			base.ShowDialog();
			return System.Windows.Forms.DialogResult.OK;
		}

		private void SetDuplicateListItems(TimeLine[] timeLines) {
			var lineItems = new List<DuplicateLineItem>();
			foreach (var timeLine in timeLines) {
				var settingName = GetSettingName(timeLine);
				var timeText = GetTimeText(timeLine);
				var item = new DuplicateLineItem(settingName, timeText);
				lineItems.Add(item);
			}
			DuplicateList.ItemsSource = lineItems;
		}

		private string GetSettingName(TimeLine tl) {
			// An unknown repeat setting ID shows an empty name instead of failing.
			return _scheduleModel.GetRepeatSetting(tl.RepeatSettingID)?.Name ?? string.Empty;
		}

		private string GetTimeText(TimeLine tl) {
			// 24-hour times, e.g. 09:00 and 17:30, go into the resource's period format.
			return string.Format(Properties.Resources.Label_TimePeriod, tl.StartTime.ToString("HH:mm"), tl.EndTime.ToString("HH:mm"));
		}

		private void OKButton_Click(object sender, RoutedEventArgs e) {
			Close();
		}
	}
}
