/*
 * Imports an exported project folder into a chosen save location. The user picks a source path and
 * a save path. A background check then verifies the source layout and free space and lists the
 * content directories to copy. A second background loop copies each content directory and then
 * imports the project files. Results and progress are passed back through the owner window's
 * dispatcher, and per-directory failures are collected in ImportFailedFiles instead of stopping
 * the run. Cancel only sets CompStatus, which the copy loop reads after each step.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Garlatix;
using AuthoringTool.Properties;

namespace AuthoringTool
{
    public class ProjectImportWindowPresenter
    {
        /// <summary>
        /// Must be set before any import starts, because the check dialog, message boxes and every
        /// dispatcher call dereference it.
        /// </summary>
        public Window Owner { get; set; }
        public ProjectImportWindowModel ViewModel { get; private set; }

        /// <summary>
        /// Current phase of the Import loop: it starts at Contents and moves to Project once every
        /// content directory has been handled.
        /// </summary>
        private OutputStatus _outputStatus;
        /// <summary>
        /// Rebuilt by CreateTargetContents on the check thread, then read by CheckEnded and by the
        /// Import loop.
        /// </summary>
        private List<ImportTarget> _contentList;
        /// <summary>
        /// Created on demand and set to null after closing, so each check shows a fresh dialog
        /// instance.
        /// </summary>
        private BackupCheckingDialog _dialog;

        #region PublicMethods

        public ProjectImportWindowPresenter()
        {
            ViewModel = new ProjectImportWindowModel();
            // The command parameter is the button key, either "Run" or "Cancel"; any other key
            // does nothing and cannot execute.
            ViewModel.ControlButton = new RelayCommand(OnControlButtonClicked, CanControlButtonClick);
            // Editing either path recomputes the matching size figure right away, so CheckStart
            // can compare current values.
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;

            ShowSelectProject();
        }

        void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (string.Compare(e.PropertyName, "ImportProjectPath") == 0)
            {
                SetProjectSize();
            }
            else if (string.Compare(e.PropertyName, "ContentsSavePath") == 0)
            {
                SetFreeSpace();
            }
        }
        #endregion PublicMethods
        #region PrivateMethods

        private void OnControlButtonClicked(object param)
        {
            var key = param == null ? null : param.ToString();
            if (key == null)
            {
                return;
            }

            switch (key)
            {
                case "Run":
                    ImportStart();
                    break;

                case "Cancel":
                    // While copying, Cancel only requests a stop; in any other state it closes the
                    // window.
                    if (ViewModel.Status == ProjectImportWindow.ImportStatus.Progress)
                    {
                        ImportCancel();
                    }
                    else
                    {
                        Close();
                    }
                    break;
            }
        }

        private bool CanControlButtonClick(object param)
        {
            var key = param == null ? null : param.ToString();
            if (key == null)
            {
                return false;
            }

            var ret = false;
            switch (key)
            {
                case "Run":
                    // Run is enabled only in the selection state with both paths filled, so it
                    // cannot be started twice while a check or copy is under way.
                    if ((ViewModel.Status == ProjectImportWindow.ImportStatus.SelectProject) && !string.IsNullOrEmpty(ViewModel.ImportProjectPath) && !string.IsNullOrEmpty(ViewModel.ContentsSavePath))
                    {
                        ret = true;
                    }
                    break;

                case "Cancel":
                    ret = true;
                    break;
            }

            return ret;
        }

        private void ShowSelectProject()
        {
            ViewModel.Status = ProjectImportWindow.ImportStatus.SelectProject;
        }

        private void ShowInformation()
        {
            ViewModel.Status = ProjectImportWindow.ImportStatus.Information;
            // Refreshes both the source sizes and the destination free space for display.
            SetProjectSize();
            SetFreeSpace();
        }

        private void ShowProgress()
        {
            ViewModel.Status = ProjectImportWindow.ImportStatus.Progress;
            // CompStatus must be None before the loop starts, because Import stops as soon as it
            // is anything else; a leftover value would end the run after the first step.
            ViewModel.CompStatus = ProjectImportComplete.ImportCompleteStatus.None;
            UpdateCurrentFileInfo(string.Empty, 0);

            // The continuation runs whether Import succeeded or threw; a thrown exception counts
            // as ProjectFailed unless a status was already recorded.
            Task.Run(() => { Import(); })
            .ContinueWith(task =>
            {
                if (task.IsFaulted && ViewModel.CompStatus == ProjectImportComplete.ImportCompleteStatus.None)
                {
                    ViewModel.CompStatus = ProjectImportComplete.ImportCompleteStatus.ProjectFailed;
                }
                ImportComplete();
            });
        }

        private void ShowComplete()
        {
            ViewModel.Status = ProjectImportWindow.ImportStatus.Complete;
        }

        private void Close()
        {
            // Setting DialogResult on a WPF window shown as a dialog closes it.
            Owner.DialogResult = true;
        }

        private Boolean CheckImportTarget()
        {
            String path = this.ViewModel.ImportProjectPath;
            String project = Path.Combine(path, ProjectExportDefine.ProjectDir);
            String contents = Path.Combine(path, ProjectExportDefine.ContentsDir);

            // Both the project and contents directories must exist before the individual files are
            // checked.
            if (!Directory.Exists(project) || !Directory.Exists(contents))
            {
                return false;
            }

            // 主要ファイルが存在するかどうかのチェック
            String source = Path.Combine(project, ProjectExportDefine.SourceFileXmlName);
            String program = Path.Combine(project, ProjectExportDefine.ProgramXmlName);
            String schedule = Path.Combine(project, ProjectExportDefine.ScheduleXmlName);
            String device = Path.Combine(project, ProjectExportDefine.DeviceXmlName);
            String selector = Path.Combine(project, ProjectExportDefine.SelectorSettingXmlName);
            String users = Path.Combine(project, ProjectExportDefine.UsersXmlName);
            String settings = Path.Combine(project, ProjectExportDefine.SettingsXmlName);

            // The check fails if any one of the seven project files is missing.
            if (!File.Exists(source) ||
                !File.Exists(program) ||
                !File.Exists(schedule) ||
                !File.Exists(device) ||
                !File.Exists(selector) ||
                !File.Exists(users) ||
                !File.Exists(settings))
            {
                return false;
            }

            return true;
        }

        private static Boolean IsTargetDirectory(String name)
        {
            // Only names of exactly eight characters that Utilities.IsHexString accepts count as
            // content directories; a seven-character name is rejected before the hex test.
            if (name.Length != 8)
            {
                return false;
            }

            return Utilities.IsHexString(name);
        }

        private void CreateTargetContents()
        {
            // A new list is built on each check, so targets from an earlier attempt are dropped.
            _contentList = new List<ImportTarget>();
            DirectoryInfo root = new DirectoryInfo(Path.Combine(this.ViewModel.ImportProjectPath, ProjectExportDefine.ContentsDir));
            string path = this.ViewModel.ContentsSavePath;

            foreach (var dir in root.GetDirectories())
            {
                if (!IsTargetDirectory(dir.Name))
                {
                    continue;
                }

                // Each directory keeps its name and is placed directly under the save path.
                string dst = Path.Combine(path, dir.Name);

                int maxLength = 0;
                // Directories whose longest resulting path exceeds MAX_PATH_LEN are recorded as
                // failed and left out of the list; CheckEnded then asks the user whether to
                // continue.
                Utilities.GetMaxLengthPath(dir.FullName, dst, ref maxLength);
                if (maxLength > Settings.Default.MAX_PATH_LEN)
                {
                    AddFailedFile(dir.FullName, BackupFailedStatus.TooLongPath);
                    continue;
                }

                _contentList.Add(new ImportTarget(dir.FullName, dst));
            }
        }

        private void SetProjectSize()
        {
            // An empty path leaves the previous figures unchanged.
            if (string.IsNullOrEmpty(ViewModel.ImportProjectPath))
            {
                return;
            }

            Int64 projectSize = 0;
            Int64 contentsSize = 0;
            Int64 contentsNum = 0;
            string path = this.ViewModel.ImportProjectPath;
            string project = Path.Combine(path, ProjectExportDefine.ProjectDir);
            string contents = Path.Combine(path, ProjectExportDefine.ContentsDir);

            if (!Directory.Exists(project) || !Directory.Exists(contents))
            {
                // A size of -1 marks a source without the expected layout; TotalFileNum is reset
                // to 0.
                this.ViewModel.ProjectSize = -1;
                this.ViewModel.ContentsSize = -1;
                this.ViewModel.TotalFileNum = contentsNum;
                return;
            }

            DirectoryInfo dirProject = new DirectoryInfo(project);
            DirectoryInfo dirContents = new DirectoryInfo(contents);
            // Only files directly inside the project directory are counted, not its
            // subdirectories.
            foreach (var file in dirProject.GetFiles())
            {
                projectSize += file.Length;
            }

            // Every subdirectory is summed here, including ones IsTargetDirectory would reject, so
            // ContentsSize can exceed what is actually copied.
            foreach (var dir in dirContents.GetDirectories())
            {
                contentsSize += ContentHelper.GetSize(dir);
                contentsNum++;
            }

            this.ViewModel.ProjectSize = projectSize;
            this.ViewModel.ContentsSize = contentsSize;
        }

        private void SetFreeSpace()
        {
            if (string.IsNullOrEmpty(ViewModel.ContentsSavePath))
            {
                return;
            }

            // The save path's root, such as "D:\" for "D:\Data", is matched against each logical
            // drive name; if nothing matches, FreeSpace keeps its old value.
            String name = Path.GetPathRoot(ViewModel.ContentsSavePath);
            foreach (var drive in Directory.GetLogicalDrives())
            {
                if (string.Compare(drive, name) == 0)
                {
                    DriveInfo info = new DriveInfo(drive);
                    ViewModel.FreeSpace = info.TotalFreeSpace;
                }
            }
        }
        #endregion PrivateMethods

        #region BackupMethods

        /// <summary>
        /// Result of the background check, used by CheckEnded to pick an error message or continue.
        /// </summary>
        private enum CheckStatus
        {
            None,
            ProjectFail,
            NotEnough,
        }
        private CheckStatus CheckStart()
        {
            if (!this.CheckImportTarget())
            {
                return CheckStatus.ProjectFail;
            }

            // Only the contents size is compared with free space; the project files are not
            // counted.
            if (this.ViewModel.ContentsSize > this.ViewModel.FreeSpace)
            {
                return CheckStatus.NotEnough;
            }

            // The target list is built only after both checks pass.
            this.CreateTargetContents();

            return CheckStatus.None;
        }

        private void CheckEnded(CheckStatus status)
        {
            // The checking dialog is closed before any message box or the progress view appears.
            CloseCheckProgress();

            if (status == CheckStatus.ProjectFail)
            {
                MessageBoxHelper.ShowError(Owner, AuthoringTool.Properties.Resources.Msg_ImportProjectCheckError);
                return;
            }
            else if (status == CheckStatus.NotEnough)
            {
                MessageBoxHelper.ShowError(Owner, AuthoringTool.Properties.Resources.Msg_ImportNotEnoughSpace);
                return;
            }

            // If long paths caused directories to be skipped, the user must confirm; declining
            // stays in the selection state so Run can be used again.
            if (ViewModel.ImportFailedFiles.Count > 0 && !MessageBoxHelper.ConfirmWarning(Owner, AuthoringTool.Properties.Resources.Msg_ImportContentsLengthOver))
            {
                return;
            }

            // One step per content directory plus one for the project import; three directories
            // give a total of 4.
            ViewModel.TotalFileNum = 1 +  _contentList.Count;
            ShowProgress();
        }

        private void ShowCheckProgress()
        {
            if (_dialog == null)
            {
                _dialog = new BackupCheckingDialog();
            }

            _dialog.Owner = Owner;
            _dialog.Show();
        }

        private void CloseCheckProgress()
        {
            if (_dialog != null)
            {
                _dialog.Close();
                _dialog = null;
            }
        }

        private void ImportStart()
        {
            // Failures from an earlier attempt are cleared before the check adds new ones.
            ViewModel.ImportFailedFiles.Clear();
            ShowCheckProgress();

            Task.Run(() => { return CheckStart(); })
            .ContinueWith(task =>
            {
                // A faulted check counts as a project failure, and task.Result is not read in that
                // case because it would throw; the result is then handed to the UI thread.
                var status = task.IsFaulted ? CheckStatus.ProjectFail : task.Result;
                if (this.Owner.Dispatcher.CheckAccess())
                {
                    CheckEnded(status);
                }
                else
                {
                    this.Owner.Dispatcher.Invoke(() => { CheckEnded(status); });
                }
            });
        }

        private void ImportCancel()
        {
            // Only sets the flag; a directory copy already under way finishes before the loop sees
            // it.
            ViewModel.CompStatus = ProjectImportComplete.ImportCompleteStatus.Canceled;
        }

        private void ImportComplete()
        {
            ShowComplete();
        }

        private enum OutputStatus
        {
            None,
            Project,
            Contents,
        }

        private void Import()
        {
            // Content directories are copied first and the project files are imported last.
            this._outputStatus = OutputStatus.Contents;
            string import = ViewModel.ImportProjectPath;
            string projectSrc = Path.Combine(import, ProjectExportDefine.ProjectDir);
            string contentsSrc = Path.Combine(import, ProjectExportDefine.ContentsDir);
            string dst = ViewModel.ContentsSavePath;
            int idx = 0;

            // Traced with two targets: copy index 0, then index 1, then switch to Project; the
            // index increments after each of these three steps, and the Project step sets
            // CompStatus and exits without incrementing, so CurrentFileIndex ends at 3, matching
            // TotalFileNum.
            while (true)
            {
                switch (_outputStatus)
                {
                    case OutputStatus.Project:
                        UpdateCurrentFileInfo(AuthoringTool.Properties.Resources.ImportProjectText, ViewModel.ProjectSize);

                        // Blocks this worker thread until the asynchronous project import returns;
                        // false marks ProjectFailed, anything else Complete.
                        if (!ProjectManager.ImportAsync(projectSrc, dst).Result)
                        {
                            this.ViewModel.CompStatus = ProjectImportComplete.ImportCompleteStatus.ProjectFailed;
                            // This break leaves only the switch; the loop exits at the status
                            // check below.
                            break;
                        }

                        this.ViewModel.CompStatus = ProjectImportComplete.ImportCompleteStatus.Complete;
                        break;

                    case OutputStatus.Contents:
                        if (idx >= _contentList.Count)
                        {
                            _outputStatus = OutputStatus.Project;
                            break;
                        }

                        OutputContent(_contentList[idx++]);
                        break;
                }

                // Complete, ProjectFailed or Canceled all end the loop.
                if (ViewModel.CompStatus != ProjectImportComplete.ImportCompleteStatus.None)
                {
                    break;
                }

                IncrementCurrentIndex();
                // Pauses 100 ms between steps.
                System.Threading.Thread.Sleep(100);
            }
        }

        private void UpdateCurrentFileInfo(string name, Int64 size)
        {
            // Called from both the UI thread and the worker; off the UI thread it marshals through
            // the owner's dispatcher. Path.GetFileName keeps only the last path segment of the
            // name.
            if (this.Owner.Dispatcher.CheckAccess())
            {
                ViewModel.CurrentFileName = System.IO.Path.GetFileName(name);
                ViewModel.CurrentFileSize = size;
            }
            else
            {
                this.Owner.Dispatcher.Invoke(() =>
                {
                    ViewModel.CurrentFileName = System.IO.Path.GetFileName(name);
                    ViewModel.CurrentFileSize = size;
                });
            }
        }

        private void IncrementCurrentIndex()
        {
            if (this.Owner.Dispatcher.CheckAccess())
            {
                ViewModel.CurrentFileIndex++;
            }
            else
            {
                this.Owner.Dispatcher.Invoke(() => { ViewModel.CurrentFileIndex++; });
            }
        }

        private void AddFailedFile(string path, BackupFailedStatus status)
        {
            // Also called from the check thread by CreateTargetContents, so the collection is only
            // changed on the UI thread.
            if (this.Owner.Dispatcher.CheckAccess())
            {
                ViewModel.ImportFailedFiles.Add(new BackupFailedItem(path, status));
            }
            else
            {
                this.Owner.Dispatcher.Invoke(() => { ViewModel.ImportFailedFiles.Add(new BackupFailedItem(path, status)); });
            }
        }

        private void OutputContent(ImportTarget content)
        {
            string src = content.SourcePath;
            string dst = content.DestinationPath;

            // The source is checked again because it may have been removed after the check ran.
            if (!Directory.Exists(src))
            {
                AddFailedFile(src, BackupFailedStatus.NotFound);
                return;
            }

            // The path length is checked again at copy time, in case the check's list no longer
            // matches what is on disk.
            int maxLength = 0;
            Utilities.GetMaxLengthPath(src, dst, ref maxLength);
            if (maxLength > Settings.Default.MAX_PATH_LEN)
            {
                AddFailedFile(src, BackupFailedStatus.TooLongPath);
                return;
            }

            var dirInfo = new DirectoryInfo(src);
            UpdateCurrentFileInfo(dirInfo.Name, ContentHelper.GetSize(dirInfo));
            try
            {
                // Any exception during the copy records CopyFailed, and the loop moves on to the
                // next directory.
                Utilities.DirectoryCopy(src, dst);
            }
            catch (Exception)
            {
                AddFailedFile(src, BackupFailedStatus.CopyFailed);
            }
        }

        /// <summary>
        /// Pairs a content directory with its destination path under the save location.
        /// </summary>
        class ImportTarget
        {
            public String SourcePath { get; set; }
            public String DestinationPath { get; set; }
            public ImportTarget(String src, String dst)
            {
                this.SourcePath = src;
                this.DestinationPath = dst;
            }
        }

        #endregion BackupMethods
    }
}
