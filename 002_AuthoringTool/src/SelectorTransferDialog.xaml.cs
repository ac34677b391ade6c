using Garlatix;
using System.Windows;
using System.Windows.Controls;

namespace AuthoringTool
{
	public partial class SelectorTransferDialog : Dialog
	{
		SelectorTransferDialogPresenter _presenter;
		private SelectorTransferDialogModel ViewModel { get { return _presenter.ViewModel; } }

		public SelectorTransferDialog() :
			base()
		{
			InitializeComponent();

			_presenter = new SelectorTransferDialogPresenter(this);
			// DataContext can only be set after the presenter exists, because the view model comes
			// from it.
			this.DataContext = ViewModel;
		}

		public bool? ShowDialog(Window owner, SelectorSetting setting)
		{
			// The setting is assigned before the dialog is shown so it is already in place when
			// the window loads.
			ViewModel.Setting = setting;

			this.Owner = owner;
			return ShowDialog();
		}

		/// <summary>
		/// デバイスディスクの使用状況を更新する
		/// </summary>
		public void UpdateDeviceStatus()
		{
			// Calls made before the window has loaded are ignored.
			if (this.IsLoaded)
			{
				SelectDeviceCtrl.UpdateDeviceStatus();
			}
		}

		private void PrevButton_Click(object sender, RoutedEventArgs e)
		{
			_presenter.PrevButtonClicked();
		}

		private void NextButton_Click(object sender, RoutedEventArgs e)
		{
			_presenter.NextButtonClicked();
		}

		private void CancelButton_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = false;
		}

		private void SelectDeviceControl_DeviceSelectionChanged(object sender, RoutedEventArgs e)
		{
			ViewModel.Devices = SelectDeviceCtrl.SelectedDevices;
		}
	}
}
