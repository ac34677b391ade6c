using Garlatix;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace AuthoringTool
{
    /// <summary>
    /// 使用できないファイルがないかチェックするダイアログのクラス
    /// </summary>
    public partial class ContentsCheckDialog : Dialog
    {
        private bool _checkStop = false;

        private const int CheckInterval = 50;

        IEnumerable<SourceFile> _sourecFiles;

        public List<ErrorContents> ErrorContents { get; private set; }

        /// <summary>
        /// 使用できないファイルがないかチェックするダイアログのコンストラクタ
        /// </summary>
        public ContentsCheckDialog()
        {
            InitializeComponent();
            Initialize();

            this.Loaded += ContentsCheckDialog_Loaded;
        }

        /// <summary>
        /// ダイアログを表示する
        /// </summary>
        /// <param name="owner">オーナーウインドウ</param>
        public void ShowDialog(Window owner)
        {
            Owner = owner;
            ShowDialog();
        }

        /// <summary>
        /// プログレスバーなどの初期値を設定
        /// </summary>
        private void Initialize()
        {
            // The count sets the bar maximum, and ContentsCheck walks this same sequence, so both
            // passes must yield the same files for the bar to reach its end.
            _sourecFiles = ProjectManager.Instance.SourceFileManager.GetAllFiles();
            CheckProgress.Maximum = _sourecFiles.Count();
            CheckProgress.Value = 0;
        }

        /// <summary>
        /// 使用できないファイルチェックを開始する
        /// </summary>
        private void CheckStart()
        {
            _checkStop = false;
            // The check runs on a worker thread so the dialog keeps drawing and the Cancel button
            // stays clickable.
            Task.Run(() => ContentsCheck());
        }

        /// <summary>
        /// 使用できないファイルチェックを中止する
        /// </summary>
        private void CheckStop()
        {
            _checkStop = true;
        }

        private void SetProgressLabelText()
        {
            // The label shows the files still to check. For example, Maximum 10 and Value 3 give
            // 7.
            string message = string.Format(Properties.Resources.Label_CheckProgress, CheckProgress.Maximum - CheckProgress.Value);
            ProgressLabel.Content = message;
        }

        /// <summary>
        /// 使用できないファイルがないかチェック
        /// </summary>
        private void ContentsCheck()
        {
            foreach (SourceFile file in _sourecFiles)
            {
                try
                {
                if (!FileChecker.SourceFileExistsCheck(file))
                {
                    file.Status = SourceFileStatus.NotFound;
                }
                else
                {
                    // Checks run in order: existence, then encoding, then size for pictures and
                    // videos, then HTML sub-items. A later check runs only while Status is still
                    // None, so each file keeps the first failure found.
                    file.Status = ContentHelper.ValidateCodingType(file.FilePath, file.ContentType) ? SourceFileStatus.None : SourceFileStatus.NotCoincideEncodingActually;
                    if (file.Status == SourceFileStatus.None)
                    {
                        if (file.ContentType == ContentType.Picture || file.ContentType == ContentType.Video)
                        {
                            if (!ContentHelper.UpdateContentSize(file))
                            {
                                file.Status = SourceFileStatus.InvalidFile;
                            }
                        }
                    }
                    if (file.Status == SourceFileStatus.None)
                    {
                        if (file.ContentType == ContentType.Html)
                        {
                            string message = string.Empty;
                            if (!ContentHelper.CheckWebContentSubItems(file.RootDir, out message))
                            {
                                file.Status = SourceFileStatus.InvalidHtmlSubItem;
                            }
                        }
                    }
                }
                }
                catch (System.Exception)
                {
                    file.Status = SourceFileStatus.InvalidFile;
                }

                // Controls belong to the UI thread. Invoke blocks the worker, so the bar is never
                // more than one file behind.
                Dispatcher.Invoke(() =>
                {
                    CheckProgress.Value = CheckProgress.Value + 1;
                    SetProgressLabelText();
                });

                // Cancel is seen only after the current file is checked and counted, so that file
                // still gets its status.
                if (_checkStop) break;

                // Pause of 50 ms per file. For example, 200 files add about 10 seconds.
                Thread.Sleep(CheckInterval);
            }

            // Reached on both completion and cancel. With no files, the dialog closes right after
            // loading.
            CloseOnMainThread();
        }

        /// <summary>
        /// ダイアログを閉じる
        /// </summary>
        private void CloseOnMainThread()
        {
            Dispatcher.Invoke(() => Close());
        }

        // ロード
        private void ContentsCheckDialog_Loaded(object sender, RoutedEventArgs e)
        {
            CheckStart();
        }

        // Cancelボタンがクリックされた
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            CheckStop();
        }
    }
}
