using System.Windows;
using System.Collections.Generic;

namespace AuthoringTool
{
    /// <summary>
    /// デバイスの追加で複数のグループを追加する場合の
    /// 確認ダイアログ
    /// </summary>
    public partial class TransferingGroupDialog : Garlatix.Dialog
    {
        #region コンストラクタ

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public TransferingGroupDialog()
        {
            InitializeComponent();
        }
        #endregion

        #region プロパティ

        /// <summary>
        /// メッセージ文字列設定用
        /// </summary>
        public string Message
        {
            set
            {
                MessageText.Text = value;
            }
        }

        /// <summary>
        /// 転送先グループ一覧設定用
        /// </summary>
        public IEnumerable<MultiDisplayGroup> Groups
        {
            set
            {
                // Only each group's Name is shown, through the single bound column.
                DeviceGrid.ItemsSource = value;
            }
        }
        #endregion

        #region 処理

        /// <summary>
        /// OKボタンクリックハンドラ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // There is no cancel button; closing through the window frame returns false.
            DialogResult = true;
        }
        #endregion
    }
}
