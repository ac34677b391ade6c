using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace AuthoringTool
{
    /// <summary>
    /// CropFileSizeErrorDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class CropFileSizeErrorDialog : Garlatix.Dialog
    {
        public List<CropSizeErrorItem> Items
        {
            set
            {
                FileList.ItemsSource = value;
            }
        }

        public CropFileSizeErrorDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// オーナーを設定してダイアログを表示する
        /// </summary>
        /// <param name="owner">オーナー</param>
        /// <returns>ダイアログ結果</returns>
        public bool? ShowDialog(Window owner)
        {
            this.Owner = owner;
            return ShowDialog();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // This dialog only reports; it never returns true.
            DialogResult = false;
        }
    }
}
