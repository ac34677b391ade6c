using System.Windows;

namespace AuthoringTool
{
    /// <summary>
    /// CreateMultiDisplayGroupDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class CreateMultiDisplayGroupDialog : Garlatix.Dialog
    {
        public int Rows
        {
            get { return MultiSetting.Rows; }
        }
        public int Columns
        {
            get { return MultiSetting.Columns; }
        }
        /// <summary>
        /// These are nullable as reported by MultiSetting; callers reading them after OK must
        /// handle null.
        /// </summary>
        public ResolutionKey? Resolution
        {
            get { return MultiSetting.Resolution; }
        }
        public LayoutDirection? Direction
        {
            get { return MultiSetting.Direction; }
        }

        public CreateMultiDisplayGroupDialog()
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
            // Owner is set first so CenterOwner in the XAML centers the dialog on it.
            Owner = owner;
            return ShowDialog();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void MultiSetting_IsAvailableChanged(object sender, RoutedEventArgs e)
        {
            // OK is enabled or disabled on each change of IsAvailable in the setting control.
            OKButton.IsEnabled = MultiSetting.IsAvailable;
        }
    }
}
