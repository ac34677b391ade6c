using System;
using System.Windows;
using System.Windows.Controls;

namespace AuthoringTool
{
    /// <summary>
    /// プロジェクトインポートウィンドウ
    /// </summary>
    public partial class ProjectImportWindow : Garlatix.Dialog
    {
        /// <summary>
        /// インポート状態
        /// </summary>
        public enum ImportStatus
        {
            /// <summary>
            /// なし
            /// </summary>
            None,
            /// <summary>
            /// インポート先の選択
            /// </summary>
            SelectProject,
            /// <summary>
            /// プロジェクト情報
            /// </summary>
            Information,

            /// <summary>
            /// インポート中
            /// </summary>
            Progress,

            /// <summary>
            /// 完了
            /// </summary>
            Complete,
        }

        #region プライベート変数

        /// <summary>
        /// プレゼンター
        /// </summary>
        private ProjectImportWindowPresenter _presenter = null;

        #endregion

        public ProjectImportComplete.ImportCompleteStatus Status
        {
            get
            {
                // Any other DataContext, including null, reports None.
                var wnd = this.DataContext as ProjectImportWindowModel;
                return  wnd != null ? wnd.CompStatus : ProjectImportComplete.ImportCompleteStatus.None;
            }
        }
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ProjectImportWindow()
        {
            InitializeComponent();
            // The presenter gets this window as its owner and must exist before its ViewModel
            // becomes the DataContext that Status reads.
            this._presenter = new ProjectImportWindowPresenter { Owner = this };
            this.DataContext = this._presenter.ViewModel;
        }
        /// <summary>
        /// ウィンドウ起動時の処理
        /// </summary>
        /// <param name="owner"></param>
        public new bool? ShowDialog(Window owner)
        {
            // The owner is set before the modal loop starts, so the dialog opens over that window.
            this.Owner = owner;
            return base.ShowDialog();
        }
    }
}
