using System.Windows;

namespace AuthoringTool
{
    /// <summary>
    /// 表示対象選択ダイアログ
    /// </summary>
    public partial class SelectDisplayTypeDialog : Garlatix.Dialog
    {
        /// <summary>
        /// 選択した状態
        /// </summary>
        public bool UseMultiDisplay
        {
            get
            {
                // Only the multi button is read. IsChecked is bool?, so both null and false mean
                // single display.
                return (UseMultiDisplayButton.IsChecked == true);
            }
            set
            {
                // Set this before showing to preselect; the XAML checks the single option by
                // default.
                UseMultiDisplayButton.IsChecked = value;
            }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public SelectDisplayTypeDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// OKボタンイベントハンドラ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnOkClick(object sender, System.Windows.RoutedEventArgs e)
        {
            // The result is set before Close so the caller of ShowDialog receives true.
            DialogResult = true;

            Close();
        }

        /// <summary>
        /// キャンセルボタンイベントハンドラ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnCancelClick(object sender, System.Windows.RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
        
    }
}
