using System.Windows;
using System.Windows.Media.Animation;

namespace AuthoringTool
{
	/// <summary>
	/// ScheduleTypeSelectDialog.xaml の相互作用ロジック
	/// </summary>
	public partial class ScheduleTypeSelectDialog : Garlatix.Dialog
	{
		/// <summary>
		/// Falls back to SingleLayer when neither radio button is checked.
		/// </summary>
		public ProgramType ProgramType
		{
			get
			{
				if (SingleDisplayScheduleRadio.IsChecked.Value)
				{
					return ProgramType.SingleLayer;

				}
				else if (MultiDisplayScheduleRadio.IsChecked.Value)
				{
					return ProgramType.MultiDisplay;
				}
				else
				{
					return ProgramType.SingleLayer;
				}
			}
		}

		/// <summary>
		/// Set only when OK is pressed with the multi-display option. Otherwise it keeps its
		/// earlier value.
		/// </summary>
		public MultiDisplayInfo MultiDisplayInfo { get; set; }

		#region LifeCycle

		public ScheduleTypeSelectDialog()
		{
			InitializeComponent();
		}

		#endregion

		#region public method

		public bool? ShowDialog(Window owner)
		{
			this.Owner = owner;
			return base.ShowDialog();
		}
		#endregion

		private bool CreateMultiDisplayInfo()
		{
			this.MultiDisplayInfo = new MultiDisplayInfo()
			{
				Rows = MultiSetting.Rows,
				Columns = MultiSetting.Columns,
				MonitorResolution = MultiSetting.Resolution.Value,
				MonitorDirection = MultiSetting.Direction.Value
			};

			return true;
		}

		#region Event Handler

		private void OKButton_Click(object sender, RoutedEventArgs e)
		{
			if (this.MultiDisplayScheduleRadio.IsChecked == true)
			{
				CreateMultiDisplayInfo();
			}
			DialogResult = true;
		}

		private void CancelButton_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = false;
		}


		private void MultiSetting_IsAvailableChanged(object sender, RoutedEventArgs e)
		{
			// The same rule is applied here and when the multi radio is checked, so the OK state
			// follows both the selected type and the setting.
			this.OKButton.IsEnabled = (this.SingleDisplayScheduleRadio.IsChecked == true) || MultiSetting.IsAvailable;
		}

		/// <summary>
		/// マルチディスプレイのラジオボタンをクリックした時
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void MultiDisplayScheduleRadio_Checked(object sender, RoutedEventArgs e)
		{
			this.OKButton.IsEnabled = (this.SingleDisplayScheduleRadio.IsChecked == true) || MultiSetting.IsAvailable;
		}

		#endregion
	}
}
