using System.Windows;
using System.Windows.Controls;

namespace AuthoringTool
{
    public partial class ScheduleDetailDialog : Garlatix.Dialog
    {
        public ScheduleDetailDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// オーナーを設定して表示する。
        /// </summary>
        /// <param name="owner">オーナー</param>
        /// <returns>ダイアログ結果</returns>
        public bool? ShowDialog(Window owner)
        {
            // Owner is set first so CenterOwner centers the dialog on it.
            Owner = owner;
            return ShowDialog();
        }

        /// <summary>
        /// ダイアログのタイトル
        /// </summary>
        public string TitleText
        {
            set { Title = value; }
        }

        /// <summary>
        /// スケジュール名
        /// </summary>
        /// <remarks>主にイベント表示で使用</remarks>
        public string ScheduleName
        {
            set { ScheduleNameText.Text = value; }
        }

        /// <summary>
        /// 表示させる情報本体
        /// </summary>
        public MultiDisplayInfo Info
        {
            set
            {
                // The value must not be null, because its members are read directly here. Rows and
                // Columns share one format; the horizontal label shows Columns and the vertical
                // one shows Rows.
                RowText.Content = string.Format(
                    Properties.Resources.Format_MonitorNum, value.Rows);
                ColumnText.Content = string.Format(
                    Properties.Resources.Format_MonitorNum, value.Columns);

                // An unknown resolution or direction key shows as empty text rather than failing.
                ResolutionText.Content = GetResolutionText(value);
                DirectionText.Content = GetDirectionText(value);

                // The preview control gets the same values, so it matches the labels.
                DisplaySample.Row = value.Rows;
                DisplaySample.Column = value.Columns;
                DisplaySample.ResolutionKey = value.MonitorResolution;
                DisplaySample.Direction = value.MonitorDirection;
            }
        }

        /// <summary>
        /// スケジュール名の表示有無 (設定用)
        /// </summary>
        public bool ShowScheduleName
        {
            // Collapsed frees the space, so SizeToContent shrinks the dialog.
            set { NameArea.Visibility = (value) ? Visibility.Visible : Visibility.Collapsed; }
        }
        

        /// <summary>
        /// 解像度の表示名を取得する。
        /// 解像度が設定されていなければ空文字を返す。
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        private string GetResolutionText(MultiDisplayInfo info)
        {
            if (info != null && Define.ResolutionList.ContainsKey(info.MonitorResolution))
            {
                return Define.ResolutionList[info.MonitorResolution].Text;
            }
            return string.Empty;
        }

        /// <summary>
        /// 方向の表示名を取得する。
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        private string GetDirectionText(MultiDisplayInfo info)
        {
            if(info != null && Define.DirectionTextDic.ContainsKey(info.MonitorDirection))
            {
                return Define.DirectionTextDic[info.MonitorDirection];
            }
            return string.Empty;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The close button is also IsCancel, so Esc gives the same false result.
            DialogResult = false;
        }
    }
}
