using System.Windows.Controls;

namespace AuthoringTool
{
	/// <summary>
	/// The weekday header cell of the repeat-setting calendar; RepeatSettingCalendarControlPresenter
	/// sets the Border thickness and the Label text and colours.
	/// </summary>
	public partial class CalendarColumnControl : UserControl
	{
		public CalendarColumnControl()
		{
			InitializeComponent();
		}
	}
}
