using System.Windows;
using System.Linq;
using System.Collections.Generic;

namespace AuthoringTool
{
    /// <summary>
    /// 対象のマルチディスプレイグループを選択するダイアログ
    /// </summary>
    public partial class SelectMultiDisplayGroupDialog : Garlatix.Dialog
    {
        #region プロパティ

        /// <summary>
        /// 説明用テキストの設定
        /// </summary>
        public string Message
        {
            set
            {
                MessageText.Text = value;
            }
        }

        /// <summary>
        /// 対象とするマルチディスプレイグループ情報
        /// </summary>
        /// <remarks>
        /// 設定した場合、同じ構成を持つグループを選択候補として示す
        /// 未設定 or null設定の場合は制限をかけない
        /// </remarks>
        public MultiDisplayInfo TargetMultiDisplayInfo { get; set; }

        /// <summary>
        /// 選択されたグループを取得する
        /// </summary>
        public MultiDisplayGroup SelectedGroup
        {
            get
            {
                return (GroupCombo.SelectedItem as MultiDisplayGroup);
            }
        }

        #endregion

        #region コンストラクタ

        public SelectMultiDisplayGroupDialog()
        {
            InitializeComponent();

            // 候補をロードする
            Loaded += OnLoaded;
        }
        
        void OnLoaded(object sender, RoutedEventArgs e)
        {
            // This runs on Loaded, so TargetMultiDisplayInfo must be set before the dialog is
            // shown for the filter to apply.
            IEnumerable<MultiDisplayGroup> all = ProjectManager.GetDeviceManager().GetAllMultiDisplayGroups();

            // ターゲットが指定されていた場合はフィルタリングする
            if (TargetMultiDisplayInfo != null)
            {
                // マルチグループの構成が同じもののみ
                all = all.Where(group =>
                {
                    // Where is lazy, so CheckLayout runs when the ComboBox enumerates the source,
                    // not here.
                    return group.CheckLayout(TargetMultiDisplayInfo);
                });
            }

            GroupCombo.ItemsSource = all;
        }
        #endregion

        /// <summary>
        /// TargetMultiDisplayInfoの指定により、候補がないとき
        /// 候補がないことを説明し、ダイアログを閉じる
        /// </summary>
        /// <param name="e"></param>
        protected override void OnContentRendered(System.EventArgs e)
        {
            base.OnContentRendered(e);
            
            // Content rendering comes after Loaded, so the filtered list is already bound. Zero
            // items means no group matches the target, or there are no groups at all.
            if (GroupCombo.Items.Count == 0)
            {
                MessageBoxHelper.ShowWarning(this, Properties.Resources.Msg_MultiDisplayGroup_NoTargets);
                // Setting DialogResult on a modal dialog closes it, so the caller gets false right
                // after the warning.
                DialogResult = false;
            }
        }

        /// <summary>
        /// OKボタンクリックハンドラ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // SelectedGroup is null when nothing is chosen; the dialog then stays open instead of
            // returning true.
            if (SelectedGroup == null)
            {
                MessageBoxHelper.ShowWarning(this, Properties.Resources.Msg_NeedToSelectMultiDisplayGroup);
                return;
            }

            DialogResult = true;
        }

        /// <summary>
        /// キャンセルボタンクリックハンドラ
        /// </summary>
        /// <param name="sendeer"></param>
        /// <param name="e"></param>
        private void CancelButton_Click(object sendeer, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
