using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Garlatix;
using Microsoft.VisualBasic.FileIO;

namespace AuthoringTool
{
    /// <summary>
    /// ErrorContentsResultDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class ErrorContentsResultDialog : Dialog
    {
        #region 変数

        /// <summary>
        /// プログラム一覧
        /// </summary>
        private List<ProgramModel> Programs { get; set; }

        /// <summary>
        /// ソースファイル一覧
        /// </summary>
        private List<SourceFile> Files { get; set; }

        #endregion

        #region コンストラクタ

        public ErrorContentsResultDialog()
        {
            InitializeComponent();
        }

        #endregion

        #region 初期化

        #endregion

        #region イベント処理
        #region コールバック処理

        #region プログラム操作

        /// <summary>
        /// sourceFileの削除
        /// </summary>
        /// <param name="sf"></param>
        private void DeleteSourceFile(SourceFile sf)
        {
            SourceFileManager fileMgr = ProjectManager.GetSourceFileManager();
            // Programs that use the file are collected before removal, so each can be told
            // afterwards which file went away.
            Program[] pgms = ProjectManager.Instance.ProgramManager.GetParent(sf).ToArray();

            // 親がいる（プログラム編集中）
            if (pgms != null && pgms.Count() > 0)
            {
                // 削除成功
                if (fileMgr.RemoveSourceFile(sf))
                {
                    // Programs are notified only when RemoveSourceFile reports success. A failed
                    // removal leaves them untouched. Without parents, the result is ignored.
                    foreach (Program pgm in pgms)
                    {
                        pgm.AfterSourceFileRemoved(sf.Id);
                    }
                }
            }
            // 親がいない（プログラム編集中ではない）
            else
            {
                fileMgr.RemoveSourceFile(sf);
            }
        }

        #endregion

        #endregion

        #region ボタン処理

        #region ボタン

        #endregion

        #endregion
        #endregion

        #region 処理

        #region 内部処理

        #endregion

        #region 外部操作

        /// <summary>
        /// ダイアログ表示
        /// </summary>
        public void ShowDialog(Window owner, List<SourceFile> fileList)
        {
            Files = fileList;
            
            // The grid shows the same list that the OK button deletes, so what the user sees is
            // exactly what gets removed.
            ErrorContentsGrid.ItemsSource = Files;            
            
            Owner = owner;
            ShowDialog();
        }

        #endregion

        #endregion

        #region [IN]System Event
        #endregion

        #region [IN]User Event
        #endregion

        #region [FROM]System Event
        #endregion

        #region [FROM]User Event
        #endregion
        
        /// <summary>
        /// Deletes every listed file only after the user accepts the warning. Declining skips
        /// deletion but still closes the dialog.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBoxHelper.ConfirmWarning(this, AuthoringTool.Properties.Resources.Msg_DeleteInvalidFiles))
            {
                foreach (var file in Files)
                {
                    DeleteSourceFile(file);
                }
            }
            // Set on both paths, so the dialog always closes with true whether or not anything was
            // deleted.
            DialogResult = true;
        }
    }
}
