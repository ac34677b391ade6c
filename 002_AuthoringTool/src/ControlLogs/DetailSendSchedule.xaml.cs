namespace AuthoringTool.ControlLogs
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Controls;

    public partial class DetailSendSchedule : UserControl
    {
        public string ReservedDate {
            get { return this._reservedDate.Text; }
            set { this._reservedDate.Text = value; }
        }

        public DetailSendSchedule() {
            this.InitializeComponent();
        }

        public void SetItemsSource( IEnumerable<SendInfo> deviceScheduleList ) {
            // The anonymous property names must match the column bindings. Select is deferred, so
            // it re-reads the list whenever the grid enumerates it, and a null list throws here.
            this._transferData.ItemsSource = deviceScheduleList.Select(
                info => new {
                    DeviceName = info.DeviceName,
                    SettingName = info.ScheduleName
                });
        }
    }
}
