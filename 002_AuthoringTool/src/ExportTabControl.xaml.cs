using System.Windows;
using System.Windows.Controls;
using Garlatix;

namespace AuthoringTool
{
    /// <summary>
    /// ExportTabControlコントロール
    /// </summary>
    public partial class ExportTabControl : UserControl
    {
        public bool IsUpdated { get; set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ExportTabControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// エクスポートボタンクリック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ExportButton_Click(object sender, RoutedEventArgs e)
        {
            var window = this.GetVisualParent<Window>();
            // Unsaved changes need the user's consent first; declining returns without opening the
            // export dialog.
            if (this.IsUpdated && !MessageBoxHelper.ConfirmWarning(window, Properties.Resources.Msg_ConfirmSettingChanged))
            {
                return;
            }

            var wnd = new ProjectExportWindow();
            // If no parent window was found, the export dialog opens without an owner.
            wnd.Owner = window;
            wnd.ShowDialog();
        }
    }
}
