using Garlatix;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace AuthoringTool
{
    /// <summary>
    /// CreateWebDialog.xaml に対する相互作用ロジック
    /// </summary>
    public partial class CreateWebDialog : Dialog
    {
        private HttpManager _httpManager = null;
        private System.Windows.Threading.DispatcherTimer _timeoutTimer = null;
        private bool _isTimeouted = false;

        public CreateWebDialog()
        {
            InitializeComponent();

            CheckingText.Visibility = Visibility.Hidden;
            CheckingLocalText.Visibility = Visibility.Hidden;

            _httpManager = new HttpManager();
            _httpManager.URLCheckCompleted += OnURLCheckCompleted;

            _timeoutTimer = new System.Windows.Threading.DispatcherTimer(System.Windows.Threading.DispatcherPriority.Background);
            _timeoutTimer.Interval = new TimeSpan(0, 0, 30);
            _timeoutTimer.Tick += TimeoutTimer_Tick;
        }

        private void RefButton_Click(object sender, RoutedEventArgs e)
        {
            var ofd = new Microsoft.Win32.OpenFileDialog();
            ofd.Filter = ContentHelper.GetWebOpenDialogFilter();

            bool? dialogResult = ofd.ShowDialog();
            if (dialogResult == true)
            {
                HtmlTextBox.Text = ofd.FileName;
                // The content folder defaults to the folder of the chosen HTML file.
                DirectoryTextBox.Text = Path.GetDirectoryName(ofd.FileName);
            }
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            string contentName = ContentName.Text;
            if (String.IsNullOrEmpty(contentName))
            {
                MessageBoxHelper.ShowError(this, String.Format(Properties.Resources.Msg_EmptyContentName, contentName));
                return;
            }
            // Names are compared case-insensitively, so "Top" and "top" count as duplicates.
            if (ProjectManager.GetSourceFileManager().GetAllFiles().FirstOrDefault(sf => String.Compare(sf.Name.ToLower(), contentName.ToLower()) == 0) != null)
            {
                MessageBoxHelper.ShowError(this, String.Format(Properties.Resources.Msg_DuplicateName, contentName));
                return;
            }

            if (UrlRadioButton.IsChecked == true)
            {
                CheckURL();
            }
            else if (LocalRadioButton.IsChecked == true)
            {
                CheckLocal();
            }

        }


        private void CheckLocal()
        {
            // The text boxes are read on the UI thread before Task.Run, because the worker cannot
            // touch the controls.
            string filePath = HtmlTextBox.Text;
            string dirPath = DirectoryTextBox.Text;
            string errorMsg = string.Empty;
            CheckingLocalText.Visibility = Visibility.Visible;

            // errorMsg is written by the worker and read only in the continuation, after the task
            // has finished. The first failing check wins, and empty means every check passed.
            Task.Run(() =>
            {
                // check error
                if (String.IsNullOrEmpty(filePath) || String.IsNullOrEmpty(dirPath))
                {
                    errorMsg = Properties.Resources.Msg_InputFilePath;
                    return;
                }
                // 相対パスエラー
                if (ContentHelper.GetUriKind(filePath) == UriKind.Relative
                    || ContentHelper.GetUriKind(dirPath) == UriKind.Relative)
                {
                    errorMsg = Properties.Resources.Msg_RelativePath;
                    return;
                }

                // ネットワークパスエラー
                if (ContentHelper.IsNetworkPath(filePath) || ContentHelper.IsNetworkPath(dirPath))
                {
                    errorMsg = Properties.Resources.Msg_RemoteHtmlContent;
                    return;
                }

                // サブディレクトリのチェック
                string subItemError;
                if (!ContentHelper.CheckWebContentSubItems(dirPath, out subItemError))
                {
                    errorMsg = String.Format(Properties.Resources.Msg_InvalidHtmlSubItem, subItemError);
                    return;
                }
            })
                .ContinueWith((task) =>
                {
                    if (task.IsFaulted && String.IsNullOrEmpty(errorMsg))
                    {
                        errorMsg = task.Exception.GetBaseException().Message;
                    }
                    // The continuation normally runs on a pool thread, so this branch usually goes
                    // through Invoke.
                    if (this.Dispatcher.CheckAccess())
                    {
                        AfterLocalChecked(errorMsg);
                    }
                    else
                    {
                        this.Dispatcher.Invoke(() =>
                        {
                            AfterLocalChecked(errorMsg);
                        });
                    }
                });
        }

        private void AfterLocalChecked(string errorMsg)
        {
            CheckingLocalText.Visibility = Visibility.Hidden;

            string htmlPath = HtmlTextBox.Text;
            string subDirectory = DirectoryTextBox.Text;
            string name = ContentName.Text;

            if (!string.IsNullOrEmpty(errorMsg))
            {
                MessageBoxHelper.ShowError(this, errorMsg);
                return;
            }

            // Add source
            var manager = ProjectManager.GetSourceFileManager();
            var status = manager.AddSourceFile(htmlPath, subDirectory, name);
            if (status != AddSourceStatus.Added)
            {
                string detail = SourceFileManager.GetAddSourceStatusString(status, htmlPath);
                MessageBoxHelper.ShowError(this, String.Format(Properties.Resources.Error_AddHtmlFileError, detail));
                return;
            }
            bool? saveResult = null;
            MarqueeDialog.Show(Owner, Properties.Resources.Msg_OnSaving, Properties.Resources.Title_SavingProject,
                dialog =>
                {
                    saveResult = manager.SaveAsync().Result;
                });
            // 保存に失敗したらエラー
            if (saveResult != true)
            {
                MessageBoxHelper.ShowError(Owner, Properties.Resources.Msg_ServiceCommunicationError);
                return;
            }

            DialogResult = true;
            Close();
        }


        private void CheckURL()
        {
            if (String.IsNullOrEmpty(URLTextBox.Text))
            {
                MessageBoxHelper.ShowError(this, Properties.Resources.Msg_InputURL);
                return;
            }

            // Any earlier check is aborted and the timer restarted with the timeout flag cleared,
            // so a retry starts from a clean state.
            _httpManager.AbortCheckURL();
            CheckingText.Visibility = Visibility.Visible;
            SetCheckingStatus(true);

            TimeoutTimerStart();

            var url = URLTextBox.Text;
            // When TryUrl returns false no check is started here, so the 30-second timer ends the
            // wait with RequestTimeout, which fails validation.
            if (HttpManager.TryUrl(url))
            {
                _httpManager.CheckURL(url);
            }
        }

        private void TimeoutTimerStart()
        {
            Console.WriteLine("Timer start");
            _isTimeouted = false;
            _timeoutTimer.Start();
        }

        private void TimeoutTimerStop()
        {
            Console.WriteLine("Timer stop");
            _timeoutTimer.Stop();
        }

        /// <summary>
        /// Null maps to 0 and fails, as do 4xx and 5xx, except 401. For example 200, 302 and 401
        /// pass, while 404 and 503 fail.
        /// </summary>
        private bool ValidateHttpStatusCode(HttpStatusCode? code)
        {
            var codeValue = code.HasValue ? (int)code.Value : 0;
            if (codeValue == 0
                || (400 <= codeValue && codeValue <= 499 && codeValue != 401)
                || (500 <= codeValue && codeValue <= 599))
            {
                return false;
            }

            return true;
        }

        private void CheckURLCompleted(HttpStatusCode? code)
        {
            _httpManager.AbortCheckURL();
            // After a timeout only the timer's own RequestTimeout call gets through; a real result
            // arriving later is dropped, so the outcome is never reported twice.
            if(_isTimeouted && code != HttpStatusCode.RequestTimeout)
            {
                return;
            }

            var sourceManager = ProjectManager.Instance.SourceFileManager;

            string name = this.ContentName.Text;
            string url = this.URLTextBox.Text;
            string error = String.Empty;
            if (ValidateHttpStatusCode(code))
            {
                var status = sourceManager.AddSourceFile_Html(url, name);

                if (status != AddSourceStatus.Added)
                {
                    string detail = SourceFileManager.GetAddSourceStatusString(status, url);
                    error = String.Format(Properties.Resources.Error_AddHtmlFileError, detail);
                }
                else
                {
                    bool? saveResult = null;
                    MarqueeDialog.Show(Owner, Properties.Resources.Msg_OnSaving, Properties.Resources.Title_SavingProject, dialog =>
                    {
                        saveResult = sourceManager.SaveAsync().Result;
                    });
                    // 保存に失敗したらエラー
                    if (saveResult != true)
                    {
                        MessageBoxHelper.ShowError(Owner, Properties.Resources.Msg_ServiceCommunicationError);
                        return;
                    }
                }
            }
            else
            {
                // Enum.IsDefined tests the numeric value, so a code with no enum name shows the
                // generic error text instead of a bare number.
                string statusTxt = (code.HasValue && Enum.IsDefined(typeof(HttpStatusCode), (int)code.Value)) ? code.ToString() : Properties.Resources.Error_ExceptionOther;
                error = String.Format(Properties.Resources.Error_WebAccessFailed, statusTxt);
            }

            CheckingText.Visibility = Visibility.Hidden;
            SetCheckingStatus(false);

            if (!String.IsNullOrEmpty(error))
            {
                MessageBoxHelper.ShowError(this, error);
            }
            else
            {
                // Setting DialogResult closes a window shown with ShowDialog.
                DialogResult = true;
            }
        }

        private void SetCheckingStatus(bool isChecking)
        {
            URLStackPanel.IsEnabled = !isChecking;
            LocalStackPanel.IsEnabled = !isChecking;
            UrlRadioButton.IsEnabled = !isChecking;
            LocalRadioButton.IsEnabled = !isChecking;
            OKButton.IsEnabled = !isChecking;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void OnURLCheckCompleted(object sender, object data)
        {
            Console.WriteLine("URL Check complete!");
            // Invoke runs the handler on the UI thread, where the DispatcherTimer also ticks, so
            // both completion paths run one at a time and share _isTimeouted without locking.
            this.Dispatcher.Invoke(() =>
                {
                    TimeoutTimerStop();
                    // Any payload that is not an HttpStatusCode becomes null, which validation
                    // treats as code 0 and rejects.
                    CheckURLCompleted(data as HttpStatusCode?);
                });
        }

        private void TimeoutTimer_Tick(object sender, EventArgs e)
        {
            Console.WriteLine("Timeout!");
            TimeoutTimerStop();
            _isTimeouted = true;
            CheckURLCompleted(HttpStatusCode.RequestTimeout);
        }

        /// <summary>
        /// Stopping the timer and the check keeps a late tick or result from acting on a closed
        /// dialog.
        /// </summary>
        private void Dialog_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            TimeoutTimerStop();
            _httpManager.AbortCheckURL();
        }
    }
}
