using System;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using AuthoringTool.Service;
using Garlatix;

namespace AuthoringTool
{
    /// <summary>
    /// Exports the project into a folder (ProjectExportDefine), which the login view's project
    /// import reads back; the export is written to the control log.
    /// </summary>
    public partial class ProjectExportWindow : Dialog
    {
        /// <summary>Set while an export runs.</summary>
        private CancellationTokenSource _cancel;

        public ProjectExportWindow()
        {
            InitializeComponent();
        }

        private void RefButton_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new FolderBrowserDialog { Caption = Properties.Resources.Export_Caption, Owner = this };
            if (dialog.ShowDialog() == true)
            {
                OutputPathText.Text = dialog.FolderPath;
                ExportButton.IsEnabled = true;
            }
        }

        /// <summary>
        /// Reads the users and the service configuration from the service, then exports; a folder
        /// that already holds an export is refused.
        /// </summary>
        private void ExportButton_Click(object sender, RoutedEventArgs e)
        {
            var folder = OutputPathText.Text;
            if (Directory.Exists(Path.Combine(folder, ProjectExportDefine.ProjectDir)) || Directory.Exists(Path.Combine(folder, ProjectExportDefine.ContentsDir)))
            {
                MessageBoxHelper.ShowWarning(this, Properties.Resources.Msg_DataDirectoryExist);
                return;
            }

            SetRunning(true);
            ProgressText.Text = Properties.Resources.Export_Preparing;
            var token = _cancel.Token;
            Task.Run(() =>
            {
                ServiceConfiguration config = null;
                using (var got = new ManualResetEventSlim())
                {
                    // The reply's data reaches the callback on another task.
                    if (ServiceMediator.Mediator.GetConfigurationAsync(c => { config = c; got.Set(); }).Result == ServiceMediator.PipeResultCode.Success)
                    {
                        got.Wait(TimeSpan.FromSeconds(10));
                    }
                }
                var users = UserManager.GetUserManager()?.GetUsersEncData();
                var done = config != null && users != null
                    && ProjectManager.ExportAsync(folder, users, config, name => Dispatcher.Invoke(() => ProgressText.Text = name), token).Result;
                if (done)
                {
                    ControlLogManager.GetControlLogManager().RecordExportProjectAsync(folder).Wait();
                }
                return done;
            }).ContinueWith(task => Dispatcher.Invoke(() =>
            {
                SetRunning(false);
                if (task.Status == TaskStatus.RanToCompletion && task.Result)
                {
                    MessageBoxHelper.ShowInformation(this, Properties.Resources.Export_Success);
                    Close();
                    return;
                }
                ProgressText.Text = string.Empty;
                if (!token.IsCancellationRequested)
                {
                    MessageBoxHelper.ShowError(this, Properties.Resources.Export_Fail);
                }
            }));
        }

        private void SetRunning(bool running)
        {
            _cancel = running ? new CancellationTokenSource() : null;
            RefButton.IsEnabled = !running;
            ExportButton.IsEnabled = !running;
            ExportProgress.IsIndeterminate = running;
        }

        /// <summary>
        /// Cancels a running export, else closes.
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            if (_cancel != null)
            {
                _cancel.Cancel();
                return;
            }
            Close();
        }

        /// <summary>
        /// The window stays open until a running export has stopped.
        /// </summary>
        private void Dialog_Closing(object sender, CancelEventArgs e)
        {
            if (_cancel != null)
            {
                _cancel.Cancel();
                e.Cancel = true;
            }
        }
    }
}
