/*
 * Drives a step-by-step wizard for sending an interrupt program to devices or multi-display
 * groups. Each press of Next or Prev moves the view model's Status between SelectProgram,
 * SelectTarget and Transfer, and then on to Transferring and AfterTransfer. OnShowing restores the
 * saved window size, subscribes the window's button events and starts at program selection.
 * OnWindowClosing saves the size and unsubscribes those events. Before the transfer step, targets
 * shared by several groups are rejected, and targets that cannot take a transfer are reported and
 * dropped. The window can also export the interrupt to a folder on a background task, or open a
 * calendar of the targets' interrupts.
 */
using Garlatix;
using Garlatix.Renrenia;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace AuthoringTool
{
	public class InterruptWindowPresenter : WindowPresenter<InterruptWindow, InterruptWindowModel>
	{
		/// <summary>
		/// The current step lives on the view model, and both button switches branch on this value.
		/// </summary>
		InterruptWindowStatus Status
		{
			get { return ViewModel.Status; }
			set { ViewModel.Status = value; }
		}

		public InterruptWindowPresenter() : base()
		{
		}

		protected override bool OnWindowClosing(bool isTerminate = false)
		{
			// The size stored here is what OnShowing restores on the next opening.
			var settings = SettingsManager.Instance.ApplicationSettings;
			settings.InterruptWidth = Window.Width;
			settings.InterruptHeight = Window.Height;

			RemoveWindowEvent();
			return true;
		}

		protected override void OnShowing()
		{
			var settings = SettingsManager.Instance.ApplicationSettings;
			// The saved size is applied only when both width and height were stored; a lone width
			// is ignored.
			if(settings.InterruptWidth.HasValue)
			{
				if(settings.InterruptHeight.HasValue)
				{
					Window.Width = settings.InterruptWidth.Value;
					Window.Height = settings.InterruptHeight.Value;
				}
			}

			// Handlers are attached on each showing and detached in OnWindowClosing, keeping the
			// pair balanced.
			this.SetWindowEvent();
			this.ShowSelectProgram();
		}

		private void SetWindowEvent()
		{
			Window.PrevButtonClicked += OnPrevButtonClicked;
			Window.NextButtonClicked += OnNextButtonClicked;
			Window.CancelButtonClicked += OnCancelButtonClicked;
			Window.ExportButtonClicked += OnExportButtonClicked;
			Window.CalendarButtonClicked += OnCalendarButtonClicked;
		}

		private void RemoveWindowEvent()
		{
			Window.PrevButtonClicked -= OnPrevButtonClicked;
			Window.NextButtonClicked -= OnNextButtonClicked;
			Window.CancelButtonClicked -= OnCancelButtonClicked;
			Window.ExportButtonClicked -= OnExportButtonClicked;
			Window.CalendarButtonClicked -= OnCalendarButtonClicked;
		}

		private void ShowSelectProgram()
		{
			Status = InterruptWindowStatus.SelectProgram;
		}

		private void ShowSelectTarget()
		{
			Status = InterruptWindowStatus.SelectTarget;
			// Target selection is entered from Next, from Prev and after a failed transfer; each
			// time Program is copied into TmpProgram and the device status is refreshed.
			ViewModel.TmpProgram = ViewModel.Program;
			Window.UpdateDeviceStatus();
		}

		private void ShowTransferSingle()
		{
			ViewModel.HeaderText = Properties.Resources.Label_InterruptSend;
			// Each device is wrapped in a DeviceListItem so the helper can split them into those
			// that cannot be sent to and those that can.
			TransferStatusHelper.SelectTransferableDevices(ViewModel.Devices.Select(dev => new DeviceListItem(dev)).ToArray(), out var errorDevice, out var successDevice);
			// Unsendable devices are listed in a modal dialog, but the wizard still moves on if
			// any sendable ones remain.
			if (errorDevice.Count() > 0)
			{
				new TransferingDeviceDialog
				{
					Message = Properties.Resources.Msg_InvalidDevice_InterruptSetting,
					Devices = errorDevice
				}.ShowDialog(Window);
			}
			// Devices is narrowed to the sendable ones, unwrapped from their list items; if none
			// remain, the status stays at SelectTarget.
			if (successDevice.Count() > 0)
			{
				ViewModel.Devices = successDevice.Select(item => item.SourceDevice).ToList();
				Status = InterruptWindowStatus.Transfer;
			}
		}

		private void ShowTransferMulti()
		{
			ViewModel.HeaderText = Properties.Resources.Label_InterruptSendMulti;
			// This is the same split as the single-device case, but over groups; if no group is
			// sendable, MultiGroups and the status are left unchanged.
			TransferStatusHelper.SelectTransferableGroups(ViewModel.MultiGroups, out var errorGroup, out var successGroup);

			if (errorGroup.Count() > 0)
			{
				var dlg = new TransferingGroupDialog()
				{
					Owner = Window,
					Message = Properties.Resources.Msg_InvalidGroup_InterruptSetting,
					Groups = errorGroup
				};
				dlg.ShowDialog();
			}
			if (successGroup.Count() > 0)
			{
				ViewModel.MultiGroups = successGroup.ToList();
				Status = InterruptWindowStatus.Transfer;
			}
		}

		private void ShowTransfer()
		{
			// A device found in two groups stops the wizard at target selection before any
			// sendability check.
			if (!ValidateDuplication()) { return; }
			// A non-empty MultiGroups list selects the group path; a null or empty list falls back
			// to the single device list.
			if (ViewModel.MultiGroups?.Count > 0)
			{
				ShowTransferMulti();
			}
			else
			{
				ShowTransferSingle();
			}
		}

		private void Transfer()
		{
			Status = InterruptWindowStatus.Transferring;
			// The working folder sits under the project directory and is created if missing; it is
			// deleted with its contents once the transfer call returns, whether it succeeded or
			// not.
			var temoFolder = Path.Combine(App.ProjectDirectory, "_interrpt");
			if(!Directory.Exists(temoFolder))
			{
				Directory.CreateDirectory(temoFolder);
			}

			// Each status report is converted to a row result and pushed to the mediator, blocking
			// until that asynchronous update finishes.
			TransferStatusUpdateCallback updateStatus = (device, progress, status) =>
			{
				ServiceMediator.Mediator.UpdateDeviceStatusAsync(device.MACAddress, TransferInfo.ConvertToRowResult(status), default(CancellationToken)).Wait();
			};

			bool res;
			if (ViewModel.MultiGroups?.Count > 0)
			{
				res = TransferProgressDialog.TransferInterrupt(Window, ViewModel.MultiGroups, ViewModel.TimeLine, temoFolder, updateStatus);
			}
			else
			{
				res = TransferProgressDialog.TransferInterrupt(Window, ViewModel.Devices, ViewModel.TimeLine, temoFolder, updateStatus);
			}

			// On success the wizard ends at AfterTransfer; on failure it returns to target
			// selection so targets can be chosen again.
			if (res)
			{
				AfterTransfer();
			}
			else
			{
				ShowSelectTarget();
			}

			Directory.Delete(temoFolder, true);
		}

		private void AfterTransfer()
		{
			Status = InterruptWindowStatus.AfterTransfer;
		}

		private bool ConfirmDisplayType()
		{
			// Only the pass-through program needs a display type; cancelling the dialog keeps the
			// wizard on program selection.
			if (ViewModel.Program.Id == PassThrough.PassThroughID)
			{
				var dlg = new SelectDisplayTypeDialog();
				dlg.Owner = Window;
				var ret = dlg.ShowDialog();
				if(ret == true)
				{
					// The pass-through program from the program manager takes its Type from the
					// dialog choice and replaces the selected program.
					var p = ProjectManager.GetProgramManager().GetPassThroughProgram();
					if (dlg.UseMultiDisplay)
					{
						p.Type = ProgramType.MultiDisplay;
					}
					else
					{
						p.Type = ProgramType.SingleLayer;
					}
					ViewModel.Program = p;
					return true;
				}
				else
				{
					return false;
				}
			}
			return true;
		}

		private bool ValidateDuplication()
		{
			// Counts how often each DeviceID appears across all groups and records which groups
			// hold it; for example, device 7 in groups A and B gives a count of 2 and the map
			// entry 7 → [A, B], which blocks the step.
			if (ViewModel.MultiGroups?.Count>0)
			{
				var deviceCounts = new Dictionary<long, int>();
				var duplicatedMap = new Dictionary<long, List<MultiDisplayGroup>>();
				foreach (var group in ViewModel.MultiGroups)
				{
					foreach (var device in group.DeviceList)
					{
						if (!deviceCounts.ContainsKey(device.DeviceID))
						{
							deviceCounts.Add(device.DeviceID, 0);
							duplicatedMap.Add(device.DeviceID, new List<MultiDisplayGroup>());
						}
						deviceCounts[device.DeviceID]++;
						duplicatedMap[device.DeviceID].Add(group);
					}
				}

				// The dialog receives the whole map, including IDs that were seen only once.
				if(deviceCounts.Any(kv => kv.Value > 1))
				{
					var dlg = new DuplicatedDevicesDialog()
					{
						Message = Properties.Resources.Msg_DuplicatedDevice_InterruptSetting,
						Owner = this.Window,
						DuplicatedMap = duplicatedMap
					};
					dlg.ShowDialog();
					return false;
				}
			}
			return true;
		}

		private void NextButtonClicked()
		{
			// Next advances one step from the current status; in Transferring, AfterTransfer or
			// any other state it does nothing.
			switch (Status)
			{
				case InterruptWindowStatus.SelectProgram:
					if(!ConfirmDisplayType())
					{
						return;
					}
					ShowSelectTarget();
					break;
				case InterruptWindowStatus.SelectTarget:
					ShowTransfer();
					break;
				case InterruptWindowStatus.Transfer:
					Transfer();
					break;
				default:
					break;
			}
		}

		private void PrevButtonClicked()
		{
			// Prev steps back only from SelectTarget or Transfer; stepping back from Transfer
			// re-enters target selection.
			switch (Status)
			{
				case InterruptWindowStatus.SelectTarget:
					ShowSelectProgram();
					break;
				case InterruptWindowStatus.Transfer:
					ShowSelectTarget();
					break;
				default:
					break;
			}
		}

		private void ExportButtonClicked()
		{
			MultiDisplayGroup group = null;
			// Multi-display programs need one group to export; cancelling the dialog or choosing
			// no group ends the export.
			if (ViewModel.Program.Type == ProgramType.MultiDisplay)
			{
				var dlg = new SelectMultiDisplayGroupDialog()
				{
					Owner = Window,
					Message = string.Format(Properties.Resources.Label_SelectMultiDisplayGroup_ExportInterrupt_Format, ViewModel.Program.Name),
					TargetMultiDisplayInfo = ViewModel.Program.MultiDisplayInfo
				};
				var ret = dlg.ShowDialog();
				if(ret == true)
				{
					group = dlg.SelectedGroup;
				}

				if(group==null)
				{
					return;
				}
			}

			var folderDialog = new FolderBrowserDialog();
			folderDialog.Caption = Properties.Resources.Export_Caption;
			folderDialog.Owner = Window;

			if (folderDialog.ShowDialog() == true)
			{
				// The chosen folder is checked first; a false result ends the export before the
				// marquee appears.
				if (AiringFileCreator.CheckDataDirectory(Window, folderDialog.FolderPath) == false)
				{
					return;
				}

				MarqueeDialog maquee = new MarqueeDialog();
				maquee.Title = Properties.Resources.Export_Title_Interrupt;
				maquee.Owner = Window;

				// The timeline is captured before the background task, which returns an error
				// message or null on success.
				TimeLine timeLine = ViewModel.TimeLine;
				Task.Run(() =>
				{
					maquee.SetMessageText(Properties.Resources.Export_Preparing);

					// The program is fetched again by the timeline's ProgramID, not taken from
					// ViewModel.Program, and validated before any files are written.
					var program = ProjectManager.GetProgramManager().GetProgram(timeLine.ProgramID);

					string illegalCharFileName;
					var ret = ProgramHelper.IsValidProgram(program, out illegalCharFileName);
					if (ret != ValidCheckResult.OK)
					{
						return ValidCheckResultHelper.GetValidCheckResultMessage(ret, illegalCharFileName);
					}

					maquee.SetMessageText(Properties.Resources.Export_Message);

					if (AiringFileCreator.CreateInterruptProgramExportFile(timeLine, folderDialog.FolderPath,group) == false)
					{
						return Properties.Resources.Export_Fail;
					}

					ControlLogManager.GetControlLogManager().RecordExportInterrupAsync(program.Name, timeLine.StartTime, timeLine.EndTime, folderDialog.FolderPath);

					return null;
				})
				.ContinueWith((task) =>
				{
					// The continuation may run on a worker thread, so it closes the marquee and
					// shows the result through the window's dispatcher; a thrown exception is
					// reported by its base message.
					Window.Dispatcher.Invoke(() =>
					{
						maquee.Close();
						var error = task.IsFaulted ? task.Exception.GetBaseException().Message : task.Result;
						if (string.IsNullOrEmpty(error))
						{
							MessageBoxHelper.ShowInformation(Window, Properties.Resources.Export_Success);
						}
						else
						{
							MessageBoxHelper.ShowError(Window, error);
						}
					});
				});

				// The marquee is shown modally after the task starts and stays open until the
				// continuation closes it.
				maquee.ShowDialog();
			}
		}

		private void OnNextButtonClicked(object sender, object data)
		{
			NextButtonClicked();
		}

		private void OnPrevButtonClicked(object sender, object data)
		{
			PrevButtonClicked();
		}

		private void OnCancelButtonClicked(object sender, object data)
		{
			Close(false);
		}

		private void OnExportButtonClicked(object sender, object data)
		{
			ExportButtonClicked();
		}

		/// <summary>
		/// Shows the interrupts set on the chosen devices (or on the devices of the chosen groups),
		/// where one can be cancelled.
		/// </summary>
		private void OnCalendarButtonClicked(object sender, object data)
		{
			// Groups take precedence: when any group is chosen, their devices are flattened into
			// one list; otherwise the single device list is used.
			var devices = ViewModel.MultiGroups?.Count > 0 ? ViewModel.MultiGroups.SelectMany(group => group.GetDevices()) : ViewModel.Devices;
			new InterruptCalendarDialog().ShowDialog(Window, devices.ToArray());
		}
	}
}
