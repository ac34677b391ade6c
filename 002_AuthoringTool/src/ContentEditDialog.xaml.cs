using Garlatix;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace AuthoringTool
{
    /// <summary>
    /// コンテンツ詳細編集ダイアログ
    /// </summary>
    public partial class ContentInfoDialog : Garlatix.Dialog
    {
        private ContentInfoDialogModel _viewModel;

        /// <summary>
        /// 作成したコンテンツ名
        /// </summary>
        public string ContentName { get; private set; }

        /// <summary>
        /// 生成
        /// </summary>
        public ContentInfoDialog()
        {
            // The view model becomes the DataContext before the markup loads, so bindings resolve
            // against it.
            _viewModel = new ContentInfoDialogModel();
            this.DataContext = _viewModel;

            InitializeComponent();
        }

        /// <summary>
        /// 生成
        /// </summary>
        /// <returns>ユーザー操作の成功可否</returns>
        public bool? ShowDialog(Window owner, SourceFile sourceFile)
        {
            // sourceFile must not be null because the duplicate check reads its Id.
            _viewModel.SourceFile = sourceFile;

            this.Owner = owner;
            // Cleared on each show, so cancelling leaves it empty. It is only filled when
            // validation passes.
            ContentName = string.Empty;

            return base.ShowDialog();
        }

        /// <summary>
        /// コンテンツ名の更新
        /// </summary>
        private bool UpdateContentName()
        {
            // Checks run in the order empty, length, duplicate. The first failure shows an error
            // and returns false.
            var name = ContentNameText.Text;

            // 空チェック
            if (string.IsNullOrEmpty(name))
            {
                MessageBoxHelper.ShowError(this, Properties.Resources.Msg_EmptyContentName);
                return false;
            }
            // 文字数チェック
            if (name.Length > Properties.Settings.Default.ContentNameMaxLen)
            {
                MessageBoxHelper.ShowError(this, string.Format(Properties.Resources.Msg_ContentNameLengthOver, Properties.Settings.Default.ContentNameMaxLen));
                return false;
            }

            // 重複チェック
            if (DataContext is ContentInfoDialogModel viewModel)
            {
                // The comparison ignores case, so "Menu" clashes with "menu". The item's own Id is
                // excluded, so keeping its name passes.
                var duplicateFile = ProjectManager.GetSourceFileManager().GetAllFiles().FirstOrDefault(sf => string.Compare(sf.Name.ToLower(), name.ToLower()) == 0 && sf.Id != viewModel.SourceFile.Id);
                if (duplicateFile != null)
                {
                    MessageBoxHelper.ShowError(this, string.Format(Properties.Resources.Msg_DuplicateName, name));
                    return false;
                }

                ContentName = name;
            }
            return true;
        }

        /// <summary>
        /// コンテンツ名テキスト変更ハンドラ
        /// </summary>
        /// <param name="sender">イベント送信者オブジェクト</param>
        /// <param name="e">イベント引数</param>
        void ContentName_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Apply re-enables only when the text differs from the model's name, comparing
            // case-sensitively.
            if (!this.ApplyButton.IsEnabled && DataContext is ContentInfoDialogModel viewModel && string.Compare(viewModel.ContentName, ContentNameText.Text) != 0)
            {
                this.ApplyButton.IsEnabled = true;
            }
        }

        /// <summary>
        /// OKボタン押下ハンドラ
        /// </summary>
        /// <param name="sender">イベント送信者オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            if (!UpdateContentName())
            {
                return;
            }

            // Setting DialogResult closes the dialog. A failed check keeps it open.
            this.DialogResult = true;
        }

        /// <summary>
        /// キャンセルボタン押下ハンドラ
        /// </summary>
        /// <param name="sender">イベント送信者オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void CancekButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        /// <summary>
        /// 適用ボタン押下ハンドラ
        /// </summary>
        /// <param name="sender">イベント送信者オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void ApplyButton_Click(object sender, RoutedEventArgs e)
        {
            if (!UpdateContentName())
            {
                return;
            }

            // Disabled after a successful apply until the text changes again.
            this.ApplyButton.IsEnabled = false;
        }
    }
}
