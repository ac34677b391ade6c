/*
 * Drives the repeat-setting editor around one view model. Setting SelectedDate reloads that date's
 * settings, and the combo selection and the Update and Detail buttons call in here. Choosing a
 * named setting fills the view model from a deep copy, while choosing All loads every setting's
 * timelines and switches to delete mode. Update either deletes after confirmation or validates an
 * edited copy and writes it back, then reloads and reselects by name. ViewModel.ScheduleModel must
 * be set before a date is assigned.
 */
using AuthoringTool.Properties;
using Garlatix.Renrenia;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace AuthoringTool
{
	public class RepeatSettingEditControlPresenter
	{
		#region memver variables

		/// <summary>
		/// The stored setting as read from ScheduleModel, used as the old value for updates. It is
		/// null while All is selected or before any setting is chosen.
		/// </summary>
		RepeatSetting _baseSetting;

		#endregion

		#region private properties

		public RepeatSettingEditControlModel ViewModel { get; private set; }

		private ScheduleModel ScheduleModel { get { return ViewModel.ScheduleModel; } }

		private List<RepeatSetting> SettingList
		{
			get { return ViewModel.SettingList; }
			set { ViewModel.SettingList = value; }
		}

		#endregion

		#region methods

		public RepeatSettingEditControlPresenter()
		{
			ViewModel = new RepeatSettingEditControlModel();
		}

		public DateTime? SelectedDate
		{
			get { return ViewModel.SelectedDate; }
			set
			{
				ViewModel.SelectedDate = value;
				LoadRepeatSettings();					// 取得する一覧を読み込む
			}
		}

		public Window Owner { get; set; }

		private RepeatSetting SelectedSetting
		{
			get { return ViewModel.SelectedSetting; }
			set { ViewModel.SelectedSetting = value; }
		}

		private void LoadRepeatSettings()
		{
			// Clears the grid and the index first; assigning a new SettingList instance then sets
			// the index back to 0 when settings exist. A null date gives a null list and an empty
			// combo.
			ViewModel.Timelines = null;
			ViewModel.SettingListSelectedIndex = -1;

			SettingList = (!SelectedDate.HasValue) ? null : ScheduleModel.GetRepeatSettings(SelectedDate.Value);

		}

		private void RemoveSetting()
		{
			if (SettingList == null) return;

			if (SelectedSetting == null)
			{
				DeleteRepeatSettingDialog dialog = new DeleteRepeatSettingDialog();

				bool? r = dialog.ShowDialog(Owner, SettingList);
				// Only a false result cancels; any other result removes every setting in the
				// current list, one call per setting.
				if (r == false) return;

				foreach (RepeatSetting setting in SettingList)
				{
					ScheduleModel.RemoveRepeatSetting(setting);
				}
			}
			else
			{
				// 確認
				if (!MessageBoxHelper.ConfirmQuestion(Owner, string.Format(Resources.Msg_RemoveData,
					SelectedSetting.Name)))
				{
					return;
				}

				// 削除
				ScheduleModel.RemoveRepeatSetting(SelectedSetting);
			}

			// 再読み込み＆Update
			LoadRepeatSettings();

			// Set only after a stored change so callers can tell the schedule was modified;
			// nothing here clears it again.
			IsUpdated = true;
		}

		private void UpdateSetting(RepeatSetting oldSetting)
		{
			if (oldSetting == null) return;

			// The edited rule is rebuilt from the view model's fields rather than from
			// SelectedSetting, keeping the old Id. ViewModel.Timelines must be non-null here.
			RepeatSetting newSetting = new RepeatSetting();

			foreach (TimeLineModel tlm in ViewModel.Timelines)
			{
				newSetting.TimeLines.Add(tlm.TimeLine);
			}
			newSetting.Id = oldSetting.Id;
			newSetting.Name = ViewModel.ComboText;
			newSetting.PeriodStart = ViewModel.StartDate;
			newSetting.PeriodEnd = ViewModel.EndDate;

			// If neither type box is checked, ScheduleType keeps whatever value a new
			// RepeatSetting starts with.
			if (ViewModel.CheckEveryDay)
			{
				// 毎日
				newSetting.ScheduleType = ScheduleType.EveryDay;
			}
			else if (ViewModel.CheckEveryWeek)
			{
				// 毎週
				newSetting.ScheduleType = ScheduleType.EveryWeek;
				newSetting.DayOfWeeks = GetDayOfWeeks();
			}

			string msg = string.Empty;
			List<TimeLine> duplicate = new List<TimeLine>();

			// Validation fills duplicate with the clashing timelines and msg with the error text;
			// on failure nothing is stored.
			if (!RepeatSettingCreateDialogPresenter.CheckRepeatSetting(ScheduleModel, newSetting, oldSetting,
				ref duplicate, ref msg))
			{
				if (duplicate.Count > 0)
				{
					// 重複分を表示
					RepeatSettingDuplicateLinesDialog duplicateDialog = new RepeatSettingDuplicateLinesDialog();
					duplicateDialog.ShowDialog(Owner, this.ScheduleModel, duplicate.ToArray());
				}

				ViewModel.ErrorMessage = msg;	// メッセージ表示
				return;
			}

			// なければ登録
			ScheduleModel.UpdateRepeatSetting(newSetting, oldSetting);

			LoadRepeatSettings();

			// Check combobox components and select repeatsetting
			if (ViewModel.SettingsComboItems.Contains(newSetting.Name))
			{
				// IndexOf returns the first matching name, so when names repeat the earlier entry
				// is selected.
				ViewModel.SettingListSelectedIndex = ViewModel.SettingsComboItems.IndexOf(newSetting.Name);
			}

			IsUpdated = true;
		}



		/// <summary>
		/// Lists days Monday first and Sunday last, whatever DayOfWeek's numeric order; for
		/// example, Wednesday and Sunday checked gives Wednesday, then Sunday.
		/// </summary>
		private List<DayOfWeek> GetDayOfWeeks()
		{
			List<DayOfWeek> list = new List<DayOfWeek>();

			if (ViewModel.CheckMonday) list.Add(DayOfWeek.Monday);
			if (ViewModel.CheckTuesday) list.Add(DayOfWeek.Tuesday);
			if (ViewModel.CheckWednesday) list.Add(DayOfWeek.Wednesday);
			if (ViewModel.CheckThursday) list.Add(DayOfWeek.Thursday);
			if (ViewModel.CheckFriday) list.Add(DayOfWeek.Friday);
			if (ViewModel.CheckSaturday) list.Add(DayOfWeek.Saturday);
			if (ViewModel.CheckSunday) list.Add(DayOfWeek.Sunday);

			return list;
		}

		private void SetDayOfWeeks(List<DayOfWeek> list)
		{
			// Every box is set from the list, so days missing from it are cleared.
			ViewModel.CheckMonday = list.Contains(DayOfWeek.Monday);
			ViewModel.CheckTuesday = list.Contains(DayOfWeek.Tuesday);
			ViewModel.CheckWednesday = list.Contains(DayOfWeek.Wednesday);
			ViewModel.CheckThursday = list.Contains(DayOfWeek.Thursday);
			ViewModel.CheckFriday = list.Contains(DayOfWeek.Friday);
			ViewModel.CheckSaturday = list.Contains(DayOfWeek.Saturday);
			ViewModel.CheckSunday = list.Contains(DayOfWeek.Sunday);
		}

		public void SettingSelectionChange()
		{
			// 選択決定
			int index = ViewModel.SettingListSelectedIndex;

			// Index 0 (All) sets SelectAll, which turns CheckDelete on. Any other index clears
			// CheckDelete, so Update then edits instead of deleting.
			ViewModel.SelectAll = (index == 0);
			if (index != 0) ViewModel.CheckDelete = false;

			// -1異常の場合は終了
			if (index < 0) return;

			// All設定なら、全項目読み込み
			if (index == 0)
			{
				_baseSetting = null;
				LoadSettings_All();
				return;
			}

			string name = ViewModel.SettingsComboItems[index];
			// 指定の繰り返し設定を取り出す
			_baseSetting = this.ScheduleModel.GetRepeatSetting(name);
			// The view edits a deep copy, so the stored _baseSetting stays unchanged until
			// UpdateSetting or the detail dialog writes back.
			SelectedSetting = (_baseSetting == null)
				? null
				: SerializationHelper.DeepCopy<RepeatSetting>(_baseSetting);

			// 設定読み込み
			LoadSetting(SelectedSetting);
		}

		private void LoadSettings_All()
		{
			if (SettingList == null) return;

			List<TimeLine> list = new List<TimeLine>();
			List<TimeLineModel> modelList = new List<TimeLineModel>();

			var timeLines = ViewModel.ScheduleModel.Schedule.GetRepeatTimeLineManager().GetTimeLines(
				ViewModel.SelectedDate.Value);

			// Timelines are gathered one setting at a time in SettingList order, so the grid
			// groups them by setting, and the end hour is computed across all of them.
			foreach (RepeatSetting setting in SettingList)
			{
				// 関係するスケジュールだけ抜き取る
				var tlList = timeLines.Where(tl => tl.RepeatSettingID == setting.Id);
				foreach (TimeLine tl in tlList)
				{
					list.Add(tl);
					modelList.Add(new TimeLineModel(tl));
				}
			}

			// UIに表示
			ViewModel.Timelines = modelList.ToArray();
			ViewModel.TableEndHour = TimeLineManager.GetTimeTableEndHour(list.ToArray());
			// A null SelectedSetting marks All mode, which RemoveSetting reads as deleting every
			// setting in the list.
			SelectedSetting = null;
			ViewModel.SelectAll = true;
		}

		private void LoadSetting(RepeatSetting setting)
		{
			List<TimeLine> list = new List<TimeLine>();
			List<TimeLineModel> modelList = new List<TimeLineModel>();
			TimeLineManager lm = ViewModel.ScheduleModel.Schedule.GetRepeatTimeLineManager();
			foreach (TimeLine tl in lm.GetTimeLines(ViewModel.SelectedDate.Value).Where(
				tl => tl.RepeatSettingID == setting.Id))
			{
				list.Add(tl);
				modelList.Add(new TimeLineModel(tl));
			}

			ViewModel.Timelines = modelList.ToArray();
			ViewModel.TableEndHour = TimeLineManager.GetTimeTableEndHour(list.ToArray());

			// 画面
			ViewModel.ComboText = setting.Name;
			ViewModel.StartDateMin = setting.PeriodStart;
			// The minimum becomes the setting's own start so an earlier existing start stays in
			// range, while the maximum still counts from today.
			ViewModel.StartDateMax = DateTime.Now.Date.AddMonths(Properties.Settings.Default.RepeatSettingMaxRange);
			ViewModel.StartDate = setting.PeriodStart;
			ViewModel.EndDate = setting.PeriodEnd;
			if (setting.ScheduleType == ScheduleType.EveryDay)
			{
				ViewModel.CheckEveryDay = true;
			}
			else
			{
				ViewModel.CheckEveryWeek = true;
				SetDayOfWeeks(setting.DayOfWeeks);
			}
		}

		public void DetailSettingButtonClicked()
		{
			if (_baseSetting == null) return;

			// The dialog receives the stored setting, not the view's copy, so unsaved edits in the
			// form are not carried into it.
			RepeatSettingCreateDialog dialog = new RepeatSettingCreateDialog(ViewModel.ScheduleModel, _baseSetting);
			
			bool? r = dialog.ShowDialog(Owner);
			if (r == true)
			{
				RepeatSetting rs = dialog.RepeatSetting;
				ViewModel.ScheduleModel.UpdateRepeatSetting(rs, _baseSetting);
				// Reloading resets the selection to "All", so the edited rule is reselected by name.
				LoadRepeatSettings();
				if (ViewModel.SettingsComboItems.Contains(rs.Name))
				{
					ViewModel.SettingListSelectedIndex = ViewModel.SettingsComboItems.IndexOf(rs.Name);
				LoadSetting(rs);									// 読み込み

				// 更新後の情報に変更
				_baseSetting = this.ScheduleModel.GetRepeatSetting(rs.Name);
				}
				IsUpdated = true;
			}
		}

		public void UpdateButtonClicked()
		{
			// Cleared first so that a message from an earlier attempt does not stay visible after
			// a successful update.
			ViewModel.ErrorMessage = string.Empty;
			
			if (ViewModel.CheckDelete)
			{
				RemoveSetting();
				return;
			}

			UpdateSetting(SelectedSetting);
		}

		public bool IsUpdated { get; set; }

		#endregion
	}
}
