using System.Collections.Generic;
using System.Windows;
using Garlatix;

namespace AuthoringTool
{
	/// <summary>
	/// Confirms deleting every repeat setting of a day ("All" chosen in RepeatSettingEditControl).
	/// </summary>
	public partial class DeleteRepeatSettingDialog : Dialog
	{
		public DeleteRepeatSettingDialog()
		{
			InitializeComponent();
		}

		/// <summary>
		/// True when the user confirms; false on Cancel or when the window is closed.
		/// </summary>
		public bool? ShowDialog(Window owner, List<RepeatSetting> settings)
		{
			Owner = owner;
			SettingList.ItemsSource = settings;
			return ShowDialog();
		}

		private void OKButton_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
		}
	}
}
