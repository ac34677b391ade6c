namespace AuthoringTool.ControlLogs
{
    using System.Collections.Generic;
    using System.Windows.Controls;

    public partial class DetailSendInterrupt : UserControl
    {
        /// <summary>
        /// Each property reads and writes the TextBlock directly, with no backing field, so the
        /// getter returns whatever is currently shown.
        /// </summary>
        public string ProgramName {
            get { return this._programName.Text; }
            set { this._programName.Text = value; }
        }

        public string StartDate {
            get { return this._startDate.Text; }
            set { this._startDate.Text = value; }
        }

        public string EndDate {
            get { return this._endDate.Text; }
            set { this._endDate.Text = value; }
        }

        public DetailSendInterrupt() {
            this.InitializeComponent();
        }

        /// <summary>
        /// 表示先を表示対象デバイスリストにセットする
        /// </summary>
        /// <param name="deviceNameList">表示先の一覧</param>
        public void SetItemsSouorce( IEnumerable<string> deviceNameList ) {
            // The single column binds to the item itself, so each string is one row; null clears
            // the grid.
            this._deviceList.ItemsSource = deviceNameList;
        }
    }
}
