namespace AuthoringTool.ControlLogs
{
    using System.Collections.Generic;
    using System.Windows.Controls;

    public partial class DetailSendSelector : UserControl
    {
        /// <summary>
        /// Reads and writes the TextBlock directly, so the getter returns the displayed text.
        /// </summary>
        public string SettingName {
            get { return this._settingName.Text; }
            set { this._settingName.Text = value; }
        }

        public DetailSendSelector() {
            this.InitializeComponent();
        }

        /// <summary>
        /// 表示先を表示対象デバイスリストにセットする
        /// </summary>
        /// <param name="deviceNameList">表示先の一覧</param>
        public void SetItemsSouorce( IEnumerable<string> deviceNameList ) {
            // Each string becomes one row through the column's plain binding; null clears the
            // grid.
            this._deviceList.ItemsSource = deviceNameList;
        }
    }
}
