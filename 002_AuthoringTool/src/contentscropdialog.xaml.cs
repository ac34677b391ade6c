using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Garlatix;
using AuthoringTool.ExternalProgram;
using System.Windows;
using AuthoringTool.Properties;

namespace AuthoringTool
{
    /// <summary>
    /// ContentsCropDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class ContentsCropDialog : Garlatix.Dialog
    {
        private const string OutputDir = "CroppedContents";
        private const string Cropper = "VideoCropper";

        /// <summary>Tasksによる定間隔処理を止める場合にTrueになります。</summary>
        private bool _checkStop;
        /// <summary>インジケータの処理間隔 </summary>
        private const int CheckInterval = 1000;
        private string[] _sourceFiles;

        /// <summary>ビデオの場合、実行結果を返して来ないのでキャンセルを押した時に閉じないといけないのでフィールドで宣言。</summary> 
        private Process _checkProcess;

        private MultiDisplayInfo _multiDisplayInfo;

        private CropperEventReceiver _eventReceiver;

        public ContentsCropDialog(string[] files, MultiDisplayInfo multiDisplayInfo)
        {
            InitializeComponent();
            Initialize();
            _sourceFiles = files;
            _multiDisplayInfo = multiDisplayInfo;
            Loaded += ContentsCropDialog_Loaded;
        }
        public void ShowDialog(Window owner)
        {
            Owner = owner;
            base.ShowDialog();
        }
        /// <summary>プログレスバーを初期化する。</summary>
        private void Initialize()
        {
            CheckProgress.Maximum = 100;
            CheckProgress.Value = 0;
        }
        private void OnEventReceived(object sender, CropperEventData data)
        {
            var pData = data as ProgressData;
            if (pData != null)
            {
                // Progress events come from outside the UI thread, so the bar and label are
                // updated through the dispatcher. Progress is read against Maximum 100.
                Dispatcher.Invoke(() =>
                {
                    CheckProgress.Value = pData.Progress;
                    SetProgressLabelText();
                });
            }
        }

        private void StartEventReceive()
        {
            _eventReceiver = new CropperEventReceiver();
            _eventReceiver.EventReceived += OnEventReceived;
            _eventReceiver.Start();
        }

        /// <summary>外部プロセスを起動して、終了を待つ。</summary>
        private void StartProcess()
        {
            // The field is kept so that CheckStop on the UI thread can kill the process while this
            // method waits on a worker.
            using (_checkProcess = new Process())
            {
                try
                {
                    var dir = Path.Combine(App.ProjectDirectory, OutputDir);
                    var layoutRows = _multiDisplayInfo.Rows;
                    var layoutCols = _multiDisplayInfo.Columns;
                    // The type is taken from the first file only, and other entries are not read.
                    // If it is neither video nor picture, no arguments are set.
                    if (ContentHelper.ContentTypeCheck(_sourceFiles[0]) == ContentType.Video)
                    {
                        // Rows then columns fill the grid spec, so 2 rows and 3 columns give "-fd
                        // 2x3". Only a picture gets an output path inside the output folder.
                        _checkProcess.StartInfo.Arguments = string.Format("-m 1 -hw -v H264 -fd {0}x{1} \"{2}\" output.mp4", layoutRows, layoutCols, _sourceFiles[0]);
                    }
                    else if (ContentHelper.ContentTypeCheck(_sourceFiles[0]) == ContentType.Picture)
                    {
                        _checkProcess.StartInfo.Arguments = string.Format("-m 0 -fd {0}x{1} \"{2}\" \"{3}\\output.png\"", layoutRows, layoutCols, _sourceFiles[0], dir);
                    }
                    Utilities.CreateDirectorySafely(dir);
                    _checkProcess.StartInfo.WorkingDirectory = $"./";
                    _checkProcess.StartInfo.FileName = $"{Cropper}";
                    _checkProcess.StartInfo.UseShellExecute = false;
                    _checkProcess.StartInfo.RedirectStandardOutput = true;
                    _checkProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    _checkProcess.StartInfo.CreateNoWindow = true;
                    _checkProcess.Exited += ProcessExitedEvent;
                    _checkProcess.Start();
                    // Reading standard output to the end before WaitForExit keeps the child from
                    // blocking on a full pipe. The text itself is thrown away.
                    _checkProcess.StandardOutput.ReadToEnd();
                    _checkProcess.WaitForExit();
                }
                catch (Exception e)
                {
                    Console.WriteLine("An error occurred trying to run program " + e.Message);
                    _checkStop = true;
                    return;
                }

                // Only exit code 0 leads to Save, but both outcomes set the stop flag so the
                // watcher closes the dialog.
                if (_checkProcess.ExitCode == 0)
                {
                    Save();
                }

                _checkStop = true;
            }
        }

        private void Save()
        {

        }

        /// <summary>検査を開始する。</summary>
        private void CheckStart()
        {
            _checkStop = false;
            StartEventReceive();
            // The process runs on one pool thread and the watcher on another, so the dialog stays
            // responsive while waiting.
            Task.Run(() => { StartProcess(); });
            Task.Run(() => { ContentsCheck(); });
        }

        /// <summary>検査を中断する。</summary>
        private void CheckStop()
        {
            // Stops events first, then the process, then raises the flag so the watcher closes the
            // dialog.
            _eventReceiver?.Stop();
            try
            {
                _checkProcess?.Kill();
            }
            catch (InvalidOperationException)
            {
            }
            _checkStop = true;
        }

        /// <summary>プログレスバーに付随するテキストを変更する。</summary>
        private void SetProgressLabelText()
        {
            var text = string.Format(Properties.Resources.Label_CropProgress, CheckProgress.Value);
            ProgressLabel.Content = text;
        }

        private void ContentsCheck()
        {
            //経過を見るだけ
            while (!_checkStop)
            {
                // Polls once every CheckInterval milliseconds (1000) until exit, cancel or the
                // process thread sets the flag.
                System.Threading.Thread.Sleep(CheckInterval);
            }
            CloseOnMainThread();
        }

        private void CloseOnMainThread()
        {
            // Close must run on the dispatcher thread because the watcher runs on a pool thread.
            Dispatcher.Invoke(() => { Close(); });
        }

        /// <summary>ダイアログがロードされると同時に検査開始。</summary>
        private void ContentsCropDialog_Loaded(object sender, RoutedEventArgs e)
        {
            CheckStart();
        }

        /// <summary>キャンセルボタンを押すとダイアログを閉じる。</summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            CheckStop();
        }

        void ProcessExitedEvent(object sender, EventArgs e)
        {
            Console.WriteLine("Process completed");
            _checkStop = true;
        }
    }
}
