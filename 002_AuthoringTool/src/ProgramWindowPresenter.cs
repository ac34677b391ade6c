/*
 * Drives the program-authoring window by wiring window and view-model events to handlers for three
 * things: the source-file library, the lists of programs and program groups, and the editing of
 * one selected program. Selecting a program deep-copies it into ViewModel.ProgramModel, so edits
 * stay apart from _baseProgram until Save passes the copy to ProgramManager.UpdateProgram.
 * IsUpdated marks unsaved edits, and CheckUpdate asks to save or discard them before a selection
 * change, program creation, copy or window close. The managers are fetched in OnShowing, before
 * any event is attached, and OnWindowLoaded then fills the lists through Initialize. Writing to
 * storage goes through SaveProjects, which runs the manager saves inside a MarqueeDialog and
 * reports any failure in a message box.
 */
using Utilities = Garlatix.Utilities;
using Garlatix;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows;
using System.Data;
using DataFormats = System.Windows.DataFormats;
using DragEventArgs = System.Windows.DragEventArgs;
using MessageBox = System.Windows.MessageBox;
using OpenFileDialog = Microsoft.Win32.OpenFileDialog;
using Process = System.Diagnostics.Process;

using AuthoringTool.Properties;

namespace AuthoringTool
{
    /// <summary>
    /// Window, ViewModel and PassingData used below come from WindowPresenter; this class only adds
    /// the program-editing behaviour on top of them.
    /// </summary>
    public class ProgramWindowPresenter : WindowPresenter<ProgramWindow, ProgramWindowModel>
    {
        public const string SF_DRAG_DATA_FMT = "FileDragDropData";
        /// <summary>
        /// The single modeless schedule dialog, or null when it is not open.
        /// ContentScheduleDialog_Closed resets it, so ShowContentSchedule builds a fresh dialog
        /// next time.
        /// </summary>
        private ContentsScheduleDialog _contentScheduleDialog;
        /// <summary>
        /// The stored program now being edited, as it sits in the program list.
        /// ViewModel.ProgramModel wraps a deep copy of it, so Save reads its Name and Id as the
        /// identity from before the edit.
        /// </summary>
        private Program _baseProgram;
        private SourceFileManager _sourceManager;
        private ProgramManager _programManager;
        private ScheduleManager _scheduleManager;
        /// <summary>
        /// Forwards to the view model's flag. It is cleared by SetEditTargetData and after a
        /// successful Save, and CheckUpdate prompts only while it is true.
        /// </summary>
        private bool IsUpdated
        {
            get { return ViewModel.IsUpdated; }
            set { ViewModel.IsUpdated = value; }
        }

        /// <summary>
        /// Makes the startup content check in OnWindowLoaded run on the first Loaded event only;
        /// later Loaded events skip straight to Initialize.
        /// </summary>
        private bool _first = true;
        /// <summary>
        /// Set while OnWindowClosing waits on CheckUpdate's question. A second close request that
        /// arrives during that prompt returns false and leaves the window open.
        /// </summary>
        private bool _isChecking = false;

        public EventHandler<EventArgs> PreviewClosed;

        public ProgramWindowPresenter()
            : base()
        {
            // Subscribed in the constructor rather than in SetWindowEvent, so RemoveWindowEvent
            // leaves this handler attached for the presenter's lifetime.
            NotificationCenter.NotifySourceFileDeleted += OnSouceFileDeleted;
        }

        /// <summary>
        /// Returns true to let the window close. The steps run in order: resolve unsaved edits,
        /// close the schedule dialog, store the window size, then save every manager. Events are
        /// detached only when that final save returns true.
        /// </summary>
        protected override bool OnWindowClosing(bool isTerminate = false)
        {
            if (_isChecking)
            {
                return false;
            }
            _isChecking = true;
            // isClosing makes Save skip its own program-only save, because SaveProjects below then
            // saves programs, source files and schedules together.
            var result = CheckUpdate(null, true);
            _isChecking = false;
            
            // False means the user cancelled the save question or Save rejected the program
            // (overlap, empty or duplicate name), so the window stays open with the edits intact.
            if (!result)
            {
                return false;
            }
            
            CloseContentsSchedule();

            // The size and layout scale are copied into the application settings before saving;
            // this method does not write the settings themselves to disk.
            var setting = SettingsManager.Instance.ApplicationSettings;
            setting.ProgramWidth = Window.Width;
            setting.ProgramHeight = Window.Height;
            setting.MultiProgramScale = Window.MultiLayoutScale;

            // With isTerminate true, a failed save returns the user's answer to a warning, so the
            // window can still close. Otherwise a failure shows an error and keeps it open.
            var saveResult = SaveProjects(true, true, true, isTerminate);
            if (saveResult)
            {
                RemoveWindowEvent();
                RemoveViewModelEvent();
            }
            return saveResult;
        }

        protected override void OnShowing()
        {
            // The managers are cached before SetWindowEvent runs, because it subscribes to
            // _sourceManager.SourceFilesUpdated and would fail on a null field.
            _sourceManager = ProjectManager.Instance.SourceFileManager;
            _programManager = ProjectManager.Instance.ProgramManager;
            _scheduleManager = ProjectManager.Instance.ScheduleManager;

            SetWindowEvent();
            SetViewModelEvent();

            var setting = SettingsManager.Instance.ApplicationSettings;
            // The stored size is applied only when both width and height were saved; a lone width
            // or height is ignored.
            if (setting.ProgramWidth.HasValue)
            {
                if (setting.ProgramHeight.HasValue)
                {
                    Window.Width = setting.ProgramWidth.Value;
                    Window.Height = setting.ProgramHeight.Value;
                }
            }
            Window.MultiLayoutScale = setting.MultiProgramScale;
        }

        /// <summary>
        /// Every += here has a matching -= in RemoveWindowEvent, which OnWindowClosing calls after
        /// a successful save.
        /// </summary>
        private void SetWindowEvent()
        {
            Window.Loaded += OnWindowLoaded;
            Window.ProgramSelectionChanged += OnProgramSelectionChanged;
            Window.ProgramGroupSelectionChanged += OnProgramGroupSelectionChanged;
            Window.ContentsDroped += OnSourceFileDroped;
            Window.ShowPreviewReq += OnShowPreviewReq;
            Window.ShowScheduleReq += OnShowScheduleReq;
            Window.ContentDroped += OnContentDroped;
            NotificationCenter.SourceFileNameChangeError += OnSourceFileNameChangeError;
            _sourceManager.SourceFilesUpdated += SourceFilesUpdated;
        }

        private void RemoveWindowEvent()
        {
            Window.Loaded -= OnWindowLoaded;
            Window.ProgramSelectionChanged -= OnProgramSelectionChanged;
            Window.ProgramGroupSelectionChanged -= OnProgramGroupSelectionChanged;
            Window.ContentsDroped -= OnSourceFileDroped;
            Window.ShowPreviewReq -= OnShowPreviewReq;
            Window.ShowScheduleReq -= OnShowScheduleReq;
            Window.ContentDroped -= OnContentDroped;
            NotificationCenter.SourceFileNameChangeError -= OnSourceFileNameChangeError;
            _sourceManager.SourceFilesUpdated -= SourceFilesUpdated;
        }

        private void SetViewModelEvent()
        {
            // Both commands pass the button's parameter as a string, and the handlers switch on
            // it. The Can* methods decide per parameter whether each button is enabled.
            ViewModel.ContentButton = new RelayCommand(OnContentsButtonClicked, CanContentsButtonClick);
            ViewModel.ProgramButton = new RelayCommand(OnProgramButtonClicked, CanProgramButtonClick);

            // The view model's SourceFilesUpdated event is forwarded straight to the window's
            // handler, with no presenter code in between.
            ViewModel.SourceFilesUpdated += Window.OnSourceFilesUpdated;
            ViewModel.ContextEditCommand += OnContextEditClicked;
            ViewModel.ContextPreviewCommand += OnContextPreviewClicked;
        }

        private void RemoveViewModelEvent()
        {
            // Only this forwarding is detached; the commands and the context-menu handlers stay
            // set on the view model.
            ViewModel.SourceFilesUpdated -= Window.OnSourceFilesUpdated;
        }

        /// <summary>
        /// The flags choose which managers to save, in a fixed order: programs, then source files,
        /// then schedules followed by selector settings. The first failure skips every later step.
        /// The method returns true when all requested saves succeed or none were requested. For
        /// example, SaveProjects(true, false, false) saves only the program manager.
        /// </summary>
        private bool SaveProjects(bool program, bool sourceFile, bool schedule, bool isTerminate = false)
        {
            // Null or false from any save step means a service call failed, stops the later steps
            // and is reported below.
            bool? saveResult = true;
            // The save steps run in the MarqueeDialog callback and each one blocks on .Result.
            // saveResult is read only after Show returns, so it holds the outcome of the last step
            // that ran.
            MarqueeDialog.Show(Window, Resources.Msg_OnSaving, Resources.Title_SavingProject, (dialog) =>
            {
                if (saveResult == true && program)
                {
                    saveResult = this._programManager.SaveAsync().Result;
                }
                if (saveResult == true && sourceFile)
                {
                    saveResult = this._sourceManager.SaveAsync().Result;
                }
                if (saveResult == true && schedule)
                {
                    saveResult = this._scheduleManager.SaveAsync().Result; 
                    if (saveResult == true)
                    {
                        // When GetSelectorSettingManager returns null, the ?. makes saveResult
                        // null, which the check below treats as a failure.
                        var ssManager = ProjectManager.GetSelectorSettingManager();
                        saveResult = ssManager?.SaveAsync().Result;
                    }
                }
            });
            // Example: if the program save returns false, the source-file and schedule steps are
            // skipped and this branch runs. isTerminate then decides between a confirm warning and
            // a plain error that returns false.
            if (saveResult != true)
            {
                if (isTerminate)
                {
                    return MessageBoxHelper.ConfirmWarning(Window, Resources.Msg_ServiceCommunicationWarning);
                }

                MessageBoxHelper.ShowError(Window, Resources.Msg_ServiceCommunicationError);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns true when the caller may go on. With no unsaved edits, it returns true without
        /// asking. Otherwise the three-way answer decides: cancel (null) returns false, yes saves
        /// through Save, and no discards through Undo(false) without asking a second time.
        /// </summary>
        private bool CheckUpdate(long? nextProgramID, bool isClosing = false)
        {
            if (IsUpdated)
            {
                var result = MessageBoxHelper.BranchQuestion(Window, Resources.Msg_ProgramUpdated);
                if (result == null)
                {
                    return false;
                }
                if (result.Value)
                {
                    // nextProgramID is passed on so that Save's list reload selects the program
                    // the user was switching to, not the one just saved.
                    return Save(nextProgramID, isClosing);
                }
                else
                {
                    return Undo(false);
                }
            }

            return true;
        }

        /// <summary>
        /// Resets the editor and reloads all three lists. The group selection goes back to index 0,
        /// and the program selection goes to the first entry, or -1 when the list is empty.
        /// </summary>
        private void Initialize()
        {
            _baseProgram = null;
            ReloadSourceFileList();
            ReloadProgramGroupList();
            ReloadProgramList(() =>
            {
                var result = ViewModel.ProgramList.Count == 0 ? -1 : 0;
                return result;
            });
        }
        
        private void ReloadSourceFileList()
        {
            // If GetSourceFileManager returns null, the ?. chain sets BaseSourceFiles to null
            // rather than to an empty list.
            ViewModel.BaseSourceFiles =  ProjectManager.GetSourceFileManager()?.GetAllFiles().Select(sf => new SourceFileModel(sf)).ToList();
        }

        private void SortProgramList()
        {
            ViewModel.ProgramList = new List<Program>(ViewModel.ProgramList.OrderBy((p) => p.Name));
        }

        private void ReloadProgramList(Func<int> selectedIndexUpdater)
        {
            ViewModel.ProgramListBase = null;
            ViewModel.ProgramListBase =  _programManager.GetAllPrograms().OrderBy((p) => p.Name).ToList();
            // The callback runs after ProgramListBase is replaced, so the index it computes
            // against ViewModel.ProgramList refers to the reloaded list. Callers return -1 when
            // nothing should be selected.
            ViewModel.ProgramSelectedIndex = selectedIndexUpdater.Invoke();
        }

        private void ReloadProgramGroupList()
        {
            var groups = _programManager.GetAllProgramGroups().ToList();
            groups = groups.OrderBy((p) => p.Name).ToList();
            // The show-all entry is inserted after sorting so it always stays at index 0.
            // AddProgramToSelectedGroup and CopyProgram both rely on index 0 meaning "no
            // particular group".
            groups.Insert(0, ProgramManager.ShowAllGroup);

            ViewModel.ProgramGroups = groups;
            ViewModel.ProgramGroupSelectedIndex = 0;
        }

        /// <summary>
        /// Loads whatever ViewModel.SelectedProgram now is into the editor. The deep copy keeps
        /// edits off the stored program until Save; a null selection clears the editor. An open
        /// schedule dialog is re-pointed at the new model so it always shows the program being
        /// edited.
        /// </summary>
        private void SetEditTargetData()
        {
            _baseProgram = ViewModel.SelectedProgram;
            ViewModel.ProgramModel = _baseProgram != null ? new ProgramModel(SerializationHelper.DeepCopy<Program>(_baseProgram)) : null;
            IsUpdated = false;
            if (_contentScheduleDialog != null)
            {
                _contentScheduleDialog.ProgramModel = ViewModel.ProgramModel;
            }
        }

        private void AddSourceFile()
        {
            string filters = ContentHelper.GetContentOpenDialogFilter();
            // Multi-display programs get their own file filter in the open dialog; every other
            // program type uses the general content filter.
            if (ViewModel.IsMultiDisplayProgram)
            {
                filters = ContentHelper.GetContentOpenDialogFilter_MultiProgram();
            }

            var newDialog = new OpenFileDialog()
            {
                Title = Resources.Title_AddContentOpen,
                Filter = filters,
                Multiselect = true
            };


            if (newDialog.ShowDialog() == true)
            {
                // Paths that ProgramWindow.IsWebContent flags are dropped before registration. For
                // example, picking three files where one counts as web content passes only the
                // other two to AddSourceFile.
                var paths = newDialog.FileNames.Where(path => !ProgramWindow.IsWebContent(path)).ToArray();
                if (paths != null && paths.Count() > 0)
                {
                    AddSourceFile(paths);
                }
            }
        }

        /// <summary>
        /// Checks run in order: network paths are refused first, then ContentHelper.ContentCheck
        /// classifies the file, and only a Complete result lets SourceFileManager.AddSourceFile
        /// register it. On refusal, errorMessage holds a formatted warning naming the file and the
        /// method returns false.
        /// </summary>
        private bool TryToAddSourceFile(string filePath, out string errorMessage)
        {
            errorMessage = null;

            var fileName = Path.GetFileName(filePath);
            if (ContentHelper.IsNetworkPath(filePath))
            {
                errorMessage = string.Format(Resources.Msg_RemotePath, fileName);
                return false;
            }

            var registStatus = ContentRegistStatus.Complete;
            var addSourceFileStatus = AddSourceStatus.None;
            ContentType type;
            registStatus = ContentHelper.ContentCheck(filePath, out type);
            if (registStatus == ContentRegistStatus.Complete)
            {
                // Only a Complete content check reaches registration. For any other check result,
                // addSourceFileStatus stays None, and the second switch below ignores None.
                addSourceFileStatus = _sourceManager.AddSourceFile(filePath);
            }
            switch (registStatus)
            {
                case ContentRegistStatus.InvalidContentType:
                case ContentRegistStatus.InvalidSplitInfo:
                    // Invalid content types and invalid split info share one "unsupported file"
                    // message.
                    errorMessage = string.Format(Resources.Msg_UnSupportFile, fileName);
                    return false;
                case ContentRegistStatus.UnSupportCoding:
                    errorMessage = string.Format(Resources.Msg_UnSupportCoding, fileName);
                    return false;
                case ContentRegistStatus.InvalidTelop:
                    errorMessage = string.Format(Resources.Msg_InvalidTelop, fileName);
                    return false;
                default:
                    break;
            }
            // Only these four registration results are failures; None and any other value fall
            // through to success.
            switch (addSourceFileStatus)
            {
                case AddSourceStatus.NameDuplicated:
                case AddSourceStatus.FormatUnsupport:
                case AddSourceStatus.NetworkPath:
                case AddSourceStatus.NotFound:
                    errorMessage = SourceFileManager.GetAddSourceStatusString(addSourceFileStatus, fileName);
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Registers dropped or chosen files, then saves the source-file manager and refreshes the
        /// list. When the program being edited is multi-display, only audio files are kept. Checks
        /// run inside a MarqueeDialog, and each refusal is shown as a warning through the dialog's
        /// Dispatcher so it appears on the dialog's UI thread.
        /// </summary>
        private void AddSourceFile(string[] files)
        {
            if (files == null) { return; }
            // The audio-only rule follows the program in _baseProgram; with no program selected,
            // every file type is offered for registration.
            if (_baseProgram != null && ProgramTypeHelper.IsMultiDisplay(_baseProgram.Type))
            {
                files = files.Where(file => ContentHelper.ContentTypeCheck(file) == ContentType.Audio).ToArray();
            }
            var hasAudioContent = false;
            MarqueeDialog.Show(Window, Resources.Msg_OnContentCheck, Resources.Title_AddContent, (dialog) =>
            {
                foreach (var filePath in files)
                {
                    string errorMessage;
                    if (!TryToAddSourceFile(filePath, out errorMessage))
                    {
                        dialog.Dispatcher.Invoke(() =>
                        {
                            MessageBoxHelper.ShowWarning(dialog, errorMessage);
                        });
                    }
                    else if (!hasAudioContent && ContentHelper.ContentTypeCheck(filePath) == ContentType.Audio)
                    {
                        // Set only for files that were registered successfully, so a refused audio
                        // file does not trigger the audio warning below.
                        hasAudioContent = true;
                    }
                }

                // The source-file manager is saved once after the loop, even when every file in
                // the batch was refused.
                var saveResult = _sourceManager.SaveAsync().Result;
                if (saveResult != true)
                {
                    dialog.Dispatcher.Invoke(() =>
                    {
                        MessageBoxHelper.ShowError(dialog, Resources.Msg_ServiceCommunicationError);
                    });
                }
            });
            var setting = SettingsManager.Instance.OptionSettings;
            // The audio warning appears only when at least one audio file was added and the user
            // has not switched the warning off.
            if (hasAudioContent && setting.ShowWarningAAC)
            {
                var dlg = new MessageBoxWithCheck(MessageBoxWithCheck.ButtonMode.OK);
                dlg.ShowDialog(Window, Resources.Msg_WarningAAC);

                // Ticking the dialog's "do not show" box turns the warning off in OptionSettings
                // for later additions.
                if (dlg.DonotShowNext)
                {
                    setting.ShowWarningAAC = false;
                }
            }
            ReloadSourceFileList();
        }

        private void AddTelopContentsFile()
        {
            var dlg = new TelopDialog();
            var result = dlg.ShowDialog(Window);
            // The list is reloaded only when the telop dialog returns true; any other result
            // leaves the library as it was.
            if (result == true)
            {
                ReloadSourceFileList();
            }
        }

        private void AddWebContentsFile()
        {
            var dlg = new CreateWebDialog() { Owner = Window };
            var result = dlg.ShowDialog();
            if (result == true)
            {
                ReloadSourceFileList();
            }
        }

        /// <summary>
        /// Acts on the first selected file only. It returns silently when nothing is selected, when
        /// that file is not a telop, or when Telop.LoadFromFile returns null. The source list is
        /// not reloaded after the dialog closes.
        /// </summary>
        private void EditTelopContentsFile()
        {
            var files = ViewModel.SelectedSourceFiles;
            if(files.Count() == 0)
            {
                return;
            }
            var sfm = files[0];
            if(sfm.ContentType != ContentType.Telop)
            {
                return;
            }
            var telop = Telop.LoadFromFile(sfm.FilePath);
            if(telop == null)
            {
                return;
            }
            var dlg= new TelopDialog(sfm.SourceFile, telop);
            dlg.ShowDialog(Window);
        }


        /// <summary>
        /// For each selected file, the method first collects the programs that use it: stored
        /// programs from GetParent, plus the program being edited when its unsaved copy uses the
        /// file. Used files need confirmation through DeleteDialog; unused files are removed
        /// without asking. Programs are saved only if some used file's removal was confirmed, while
        /// source files are always saved.
        /// </summary>
        private void RemoveSourceFile()
        {
            var selected = ViewModel.SelectedSourceFiles;
            bool isUpdated = false;
            foreach (var sModel in selected)
            {
                var sourceFile = sModel.SourceFile;

                ProgramModel model = ViewModel.ProgramModel;
                List<Program> usingPrograms = _programManager.GetParent(sourceFile).ToList();

                // The editing copy may use the file through unsaved edits that GetParent cannot
                // see, so it is added to the list shown in the dialog.
                if (model != null && model.CheckUsingSourceFile(sourceFile))
                {
                    if (!usingPrograms.Contains(model.Program))
                    {
                        usingPrograms.Add(model.Program);
                    }
                }

                if (usingPrograms.Count() > 0)
                {
                    var deleteDialog = new DeleteDialog();
                    var result = deleteDialog.ShowContentDialog(Window, sourceFile, usingPrograms.ToArray());
                    if (result == true)
                    {
                        if (_sourceManager.RemoveSourceFile(sourceFile))
                        {
                            foreach (Program program in usingPrograms)
                            {
                                program.AfterSourceFileRemoved(sourceFile.Id);
                                // The editing model is a separate copy of the stored program, so
                                // it is matched by Id and updated as well, keeping the editor in
                                // line with storage.
                                if (ViewModel.ProgramModel != null && ViewModel.ProgramModel.Id == program.Id)
                                {
                                    ViewModel.ProgramModel.AfterSourceFileRemoved(sourceFile.Id);
                                }
                            }
                            // The deleted file's id is broadcast to every NotifySourceFileDeleted
                            // subscriber after the affected programs have been updated.
                            NotificationCenter.ThrowNotifySourceFileDeleted(this, sourceFile.Id);
                        }

                        // Set whenever the user confirmed, so SaveProjects below also saves
                        // programs.
                        isUpdated = true;
                    }
                }
                else
                {
                    _sourceManager.RemoveSourceFile(sourceFile);
                }
            }
            // Schedules are not saved here; only the program manager (when needed) and the
            // source-file manager are.
            SaveProjects(isUpdated, true, false);
            ReloadSourceFileList();
        }

        /// <summary>
        /// Filters the files dropped on layer layerID before ProgramModel.AddContents runs. Each
        /// rule removes the files it rejects and records a status. Cropped video is refused in
        /// multi-layer programs. Plain video goes only to the layer that already holds video, if
        /// one exists. HTML or URL content is refused when two other layers already hold it. 4K
        /// video in a non-4K single-layer program needs the user's approval.
        /// </summary>
        private void AddContent(long layerID, SourceFile[] sourceFiles)
        {
            var statusCollection = new AddContentStatusCollection();

            var programModel = ViewModel.ProgramModel;
            // Without a program being edited there is no target, so the drop is ignored and no
            // status is shown.
            if (programModel == null) { return; }

            var cropedVideo = sourceFiles.Where(file => file.IsCroped && file.ContentType == ContentType.Video).ToArray();
            // Cropped video is left out here, so in a program that is not multi-layer a cropped
            // file escapes the single-video-layer rule.
            var videoContents = sourceFiles.Where(file => file.ContentType == ContentType.Video && !cropedVideo.Contains(file)).ToArray();
            var htmlContents = sourceFiles.Where(file => file.ContentType == ContentType.Html || file.ContentType == ContentType.Url).ToArray();

            var videoUsingLayer = programModel.GetVideoUsingLayer();
            var htmlUsingLayers = programModel.GetHtmlUsingLayer();

            if (cropedVideo.Count() > 0 && ProgramTypeHelper.IsMultiLayer(programModel.Program.Type))
            {
                statusCollection.Add(new AddContentStatus(AddContentStatusCode.MultiLayer_CropedContentError));
                sourceFiles = sourceFiles.Where(file => !cropedVideo.Contains(file)).ToArray();
            }
            if (videoContents.Count() > 0 && videoUsingLayer != null && videoUsingLayer.Id != layerID)
            {
                statusCollection.Add(new AddContentStatus(AddContentStatusCode.ExistsVideoLayer, videoUsingLayer.Id));
                sourceFiles = sourceFiles.Where(file => !videoContents.Contains(file)).ToArray();
            }
            // Example: if layers 3 and 5 already hold HTML, dropping a page on layer 4 is refused,
            // while dropping it on layer 5 is allowed. With fewer than two HTML layers, this rule
            // never applies.
            if (htmlContents.Count() > 0 && htmlUsingLayers != null && htmlUsingLayers.Count() == 2 && htmlUsingLayers[0].Id != layerID && htmlUsingLayers[1].Id != layerID)
            {
                statusCollection.Add(new AddContentStatus(AddContentStatusCode.ExistsHtmlLayer, htmlUsingLayers[0].Id, htmlUsingLayers[1].Id));
                sourceFiles = sourceFiles.Where(file => !htmlContents.Contains(file)).ToArray();
            }
            
            // The 4K check reads sourceFiles after the rules above, so files that were already
            // rejected do not trigger the question.
            var fourkVideos = sourceFiles.Where(file => file.ContentType == ContentType.Video && SourceFileHelper.IsFourkContent(file)).ToArray();
            if (fourkVideos.Count() > 0 && programModel.Program.Type == ProgramType.SingleLayer && programModel.Resolution != ResolutionKey.FourK)
            {
                var warningMessageBox = new ProgramWarningMessageBox(MessageBoxWithCheck.ButtonMode.YesNo);
                var result = true;
                // The warning text depends on the layout direction. Answering no removes only the
                // 4K videos, and the other files are still added.
                if (programModel.Direction == LayoutDirection.Horizontal)
                {
                    result = warningMessageBox.ShowDialog(Window, Resources.Msg_SingleLayer_NotFourk) == true;
                }
                else
                {
                    result = warningMessageBox.ShowDialog(Window, Resources.Msg_SingleLayer_Vertical_NotFourk) == true;
                }
                if (!result)
                {
                    sourceFiles = sourceFiles.Where(file => !fourkVideos.Contains(file)).ToArray();
                }
            }

            // statusCollection is passed by ref, so AddContents can add its own results.
            // ShowAllErrors then reports the filter results and its results together.
            programModel.AddContents(layerID, sourceFiles, ref statusCollection);
            statusCollection.ShowAllErrors(Window);
        }

        /// <summary>
        /// Opens the info dialog. A non-empty ContentName is applied as a rename in the source-file
        /// manager, in the stored programs through UpdateContentFile, and in the editing copy. An
        /// empty name means the user made no rename. None of these changes are saved here.
        /// </summary>
        private void ShowContentInfo(SourceFileModel sourceFileModel )
        {
            long id = sourceFileModel.SourceFile.Id;

            var dlg = new ContentInfoDialog();
            dlg.ShowDialog(Window, sourceFileModel.SourceFile);
            var sourceFileName = dlg.ContentName;

            if (!string.IsNullOrEmpty(sourceFileName))
            {
                ProjectManager.GetSourceFileManager().UpdateSourceFileName(id, sourceFileName);
                var source = ProjectManager.GetSourceFileManager().GetSourceFile(id);
                ProjectManager.GetProgramManager().UpdateContentFile(source);
                sourceFileModel.NameUpdated();

                if(ViewModel?.ProgramModel != null)
                {
                    ViewModel.ProgramModel.ReloadContenFileName(source);
                }
            }
        }

        private void ShowContentPreview(SourceFileModel sf)
        {
            // URL content has no local file, so it skips the existence check. A missing local file
            // is reported and marked NotFound, which disables the Information and EditTelop
            // buttons.
            if (sf.ContentType != ContentType.Url && !File.Exists(sf.FilePath))
            {
                MessageBoxHelper.ShowError(Window, Resources.Msg_ContentNotFound);
                sf.Status = SourceFileStatus.NotFound;
                return;
            }

            if (sf.ContentType == ContentType.Html ||
                sf.ContentType == ContentType.Url)
            {
                StartBrowser(sf.FilePath, sf.ContentType);
                return;
            }
            else if(sf.ContentType == ContentType.Telop)
            {
                var telop = Telop.LoadFromFile(sf.FilePath);
                if(telop == null)
                {
                    return;
                }
                var dlg = new TelopDialog(sf.SourceFile, telop);
                dlg.ShowDialog(Window);
            }
            else
            {
                var dlg = new ContentPreviewDialog();
                dlg.ShowDialog(Window, sf.SourceFile);
                // The preview dialog can ask for the browser through NeedBrowserStart; it is
                // launched only after the dialog has closed.
                if (dlg.NeedBrowserStart)
                {
                    StartBrowser(sf.FilePath, sf.ContentType);
                }
            }
        }

        /// <summary>
        /// Refuses a program with zero total play time or with overlapping layers. Otherwise it
        /// writes preview files from ViewModel.ProgramModel, so unsaved edits are included, and
        /// opens the main URL that CreatePreviewFiles returns.
        /// </summary>
        private void ShowProgramPreview()
        {
            if (ViewModel.ProgramModel.PlayTime.TotalSeconds == 0)
            {
                MessageBoxHelper.ShowWarning(Window, Resources.Msg_ContentEmpty);
                return;
            }

            if (ViewModel.ProgramModel.OverlapLayerExist)
            {
                MessageBoxHelper.ShowWarning(Window, Resources.Msg_OverlapLayer);
                return;
            }

            string mainUrl;
            if (!Preview.CreatePreviewFiles(ViewModel.ProgramModel.Program, out mainUrl))
            {
                MessageBoxHelper.ShowError(Window, Resources.Msg_OutputPreviewFileError);
                return;
            }

            StartBrowser(mainUrl, ContentType.Unknown);
        }

        /// <summary>
        /// The configured browser must exist on disk, otherwise an error is shown and nothing
        /// starts. The path is wrapped in double quotes unless it already starts or ends with one.
        /// For example, C:\a b.html becomes "C:\a b.html".
        /// </summary>
        private void StartBrowser(string path, ContentType type)
        {
            var browser = SettingsManager.Instance.OptionSettings.UseBrowser;
            if (browser == null || !File.Exists(browser.Path))
            {
                MessageBoxHelper.ShowError(Window, Resources.Msg_ErrorBrowserNotFound);
                return;
            }
            var spath = path;
            if (!spath.StartsWith("\"") && !spath.EndsWith("\""))
            {
                spath = "\"" + spath + "\"";
            }
            var os = PlatformHelper.GetOSVersion();
            // Browsers that OptionSettings.IsEdgeBrowser matches on Windows 10 go through
            // EdgeLauncher. Every other browser or OS is started with Process.Start and the quoted
            // path as its argument.
            if (OptionSettings.IsEdgeBrowser(browser) &&
                os == PlatformHelper.OSVersionType.Windows10)
            {
                string[] eArgs = null;
                var versionParts = browser.Version.Split('.');
                int dummy;
                // Only the first dot-separated part of the version is read. A part that fails to
                // parse leaves 0, which counts as below 79.
                int.TryParse(versionParts[0], out dummy);
                // URL content and major versions below 79 get the quoted path. Newer versions get
                // the unquoted path run through Uri.EscapeDataString. For example, version "80.1"
                // has major 80, so a file path is sent escaped.
                if (type == ContentType.Url || dummy < 79)
                {
                    eArgs = new string[] { spath };
                }
                else
                {
                    eArgs = new string[] { Uri.EscapeDataString(path) };
                }
                EdgeLauncher.Launch(eArgs);
            }
            else
            {
                Process.Start(browser.Path, spath);
            }
        }

        /// <summary>
        /// Returns true when the edited copy replaced the stored program. The steps are: reject
        /// overlapping layers, an empty name, or a name GetProgramEx reports as already taken; call
        /// UpdateProgram; save programs unless closing; then reload the list. A false return leaves
        /// IsUpdated set, so callers that rely on CheckUpdate stay where they are.
        /// </summary>
        private bool Save(long? nextSelectProgramID, bool isClosing = false)
        {
            if (ViewModel.ProgramModel.OverlapLayerExist)
            {
                MessageBoxHelper.ShowWarning(Window, Resources.Msg_OverlapLayer);
                return false;
            }

            var message = string.Empty;
            var editName = ViewModel.ProgramModel.Name;
            var baseName = _baseProgram.Name;

            if (string.IsNullOrEmpty(editName))
            {
                message = Resources.Msg_EmptyProgramName;
            }
            else if (_programManager.GetProgramEx(editName, baseName) != null)
            {
                message = string.Format(Resources.Msg_DuplicateProgramName, editName);
            }

            if (!string.IsNullOrEmpty(message))
            {
                MessageBoxHelper.ShowWarning(Window, message);
                return false;
            }

            long beforeProgramID = _baseProgram.Id;
            var program = ViewModel.ProgramModel.Program;

            // UpdateProgram receives the edited copy together with the name it had before editing,
            // since that name may have just changed.
            if (_programManager.UpdateProgram(program, baseName))
            {
                // 変更処理が成功したならステータスをfalseに戻す
                IsUpdated = false;
                if (!isClosing)
                {
                    SaveProjects(true, false, false);
                }

                // Example: a save triggered while switching from program 7 to program 9 passes 9,
                // so after the reload the index of program 9 is selected. A plain Save keeps
                // program 7 selected. An id absent from ViewModel.ProgramList gives -1.
                ReloadProgramList(() =>
                {
                    var index = -1;
                    if (ViewModel.ProgramList.Count > 0)
                    {
                        if (nextSelectProgramID.HasValue)
                        {
                            beforeProgramID = nextSelectProgramID.Value;
                        }
                        var p = ViewModel.ProgramList.Where((lp) => lp.Id == beforeProgramID).FirstOrDefault();
                        if (p != null)
                        {
                            index = ViewModel.ProgramList.IndexOf(p);
                        }
                    }

                    return index;
                });
                return true;
            }
            return false;
        }

        /// <summary>
        /// askUndo is true only for the Undo button. CheckUpdate passes false because the user
        /// already chose to discard. Reverting reruns SetEditTargetData, which copies whatever
        /// ViewModel.SelectedProgram is at that moment.
        /// </summary>
        private bool Undo(bool askUndo)
        {
            if (askUndo
                && !MessageBoxHelper.ConfirmWarning(Window, Resources.Msg_ConfirmUpdateCancel))
            {
                return false;
            }

            SetEditTargetData();
            return true;
        }

        /// <summary>
        /// Runs after Initialize on every Loaded event. When PassingData is a MultiDisplayGroup, it
        /// creates a program with the group's grid size and monitor settings, adds it to the
        /// selected group and selects it. This method does not save the program.
        /// </summary>
        private void CreateNewMultiGroupProgram()
        {
            if(PassingData is MultiDisplayGroup group)
            {
                var multiDisplayInfo = new MultiDisplayInfo()
                {
                    Rows = group.Rows,
                    Columns = group.Columns,
                    MonitorResolution = group.Resolution,
                    MonitorDirection = group.Direction,
                };
                var newProgram = new Program(GetNewProgramName(), multiDisplayInfo);
                try
                {
                    _programManager.AddProgram(newProgram);
                    AddProgramToSelectedGroup(newProgram.Id);
                    ReloadProgramList(
                        () =>
                        {
                            var p = ViewModel.ProgramList.Where((lp) => lp.Id == newProgram.Id).FirstOrDefault();
                            if (p != null)
                            {
                                return ViewModel.ProgramList.IndexOf(p);
                            }
                            return -1;
                        });
                }
                catch
                {
                    System.Console.WriteLine("Duplicated Name or id");
                }
            }
        }

        /// <summary>
        /// Unsaved edits must be resolved first. The create dialog then chooses the type:
        /// single-layer programs are initialised, multi-layer programs optionally get a direction,
        /// resolution and layout template, and multi-display programs take the dialog's grid
        /// settings. Any other type is logged and dropped.
        /// </summary>
        private void AddProgram()
        {
            if (!CheckUpdate(null))
            {
                return;
            }
            var dlg = new ProgramCreateDialog();
            var result = dlg.ShowDialog(Window);
            if (result == true)
            {
                Program newProgram;
                var type = dlg.ProgramType;
                if (type == ProgramType.SingleLayer)
                {
                    newProgram = new Program(GetNewProgramName());
                    newProgram.Type = type;
                    newProgram.InitializeSingleLayer();
                }
                else if (type == ProgramType.MultiLayer)
                {
                    newProgram = new Program(GetNewProgramName());
                    newProgram.Type = type;

                    if (dlg.UseTemplate)
                    {
                        newProgram.Direction = dlg.Direction;
                        newProgram.Resolution = dlg.Resolution;
                        LoadLayoutTemplate(newProgram, dlg.TemplateKey);
                    }
                }
                else if (type == ProgramType.MultiDisplay)
                {
                    newProgram = new Program(GetNewProgramName(), dlg.MultiDisplayInfo);
                    newProgram.Type = type;
                }
                else
                {
                    System.Console.WriteLine("Requested program type is not supported");
                    return;
                }


                try
                {
                    _programManager.AddProgram(newProgram);
                    // The program manager is saved before the program joins the selected group.
                    // The group change below is not covered by this save.
                    SaveProjects(true, false, false);

                    AddProgramToSelectedGroup(newProgram.Id);
                    ReloadProgramList( () => {
                            var p = ViewModel.ProgramList.Where((lp) => lp.Id == newProgram.Id).FirstOrDefault();
                            if (p != null)
                            {
                                return ViewModel.ProgramList.IndexOf(p);
                            }
                            return -1;
                        });
                }
                catch
                {
                    System.Console.WriteLine("Duplicated Name or id");
                }
            }
        }

        /// <summary>
        /// Index 0 is the show-all entry, so a program created while it is selected joins no group.
        /// Otherwise its id is appended to the selected group's GroupList.
        /// </summary>
        private void AddProgramToSelectedGroup(long programID)
        {
            if(ViewModel.ProgramGroupSelectedIndex <= 0 || ViewModel.SelectedProgramGroup == null)
            {
                return;
            }
            ViewModel.SelectedProgramGroup.GroupList.Add(programID);
        }

        /// <summary>
        /// Looks up the template by direction and key; an unknown key leaves the program without
        /// layers. Width and height swap for vertical layouts, and each template ratio is scaled to
        /// pixels. For example, with a 1920×1080 resolution in vertical direction, width is 1080,
        /// so an XPosRatio of 0.5 gives PosX 540.
        /// </summary>
        private void LoadLayoutTemplate(Program program, int templateKey)
        {
            var list = LayoutTemplateDefine.GetDictionary(program.Direction);

            if (!list.ContainsKey(templateKey))
            {
                return;
            }

            var template = list[templateKey];

            var layerManager = program.GetLayerManager();
            LayoutResolution resolution = Define.ResolutionList[program.Resolution];

            var width = (program.Direction == LayoutDirection.Horizontal) ? resolution.Size.Width : resolution.Size.Height;
            var height = (program.Direction == LayoutDirection.Horizontal) ? resolution.Size.Height : resolution.Size.Width;

            for (int i = 0; i < template.LayerInfoList.Count(); i++)
            {
                var l = template.LayerInfoList[i];
                layerManager.AddNewLayer();
                // Each layer is fetched as i + 1 after AddNewLayer, so template entry 0 maps to
                // layer 1, entry 1 to layer 2, and so on.
                var layer = layerManager.GetLayer(i + 1);

                layer.PosX = (decimal)(width * l.XPosRatio);
                layer.PosY = (decimal)(height * l.YPosRatio);
                layer.Width = (decimal)(width * l.WidthRatio);
                layer.Height = (decimal)(height * l.HeightRatio);
            }
        }

        /// <summary>
        /// Copies the stored _baseProgram, not the editing copy. CheckUpdate runs first, so any
        /// edits have been saved or discarded by then. The copy's Id is set to -1 before
        /// AddProgram, and the reload looks it up by copyProgram.Id as it stands after AddProgram.
        /// The group filter goes back to show-all, and nothing is saved here.
        /// </summary>
        private void CopyProgram()
        {
            if (!CheckUpdate(null))
            {
                return;
            }
            var copyProgram = SerializationHelper.DeepCopy<Program>(_baseProgram);
            var name = GetNewCopyName(copyProgram.Name);
            // GetNewCopyName returns empty when no copy name can be made or when the unique name
            // is longer than Define.MaxNameLength; both cases show the copy error.
            if (string.IsNullOrEmpty(name))
            {
                MessageBoxHelper.ShowError(Window, Resources.Msg_ProgramCopyError);
                return;
            }
            copyProgram.Name = name;
            copyProgram.Id = -1;

            try
            {
                _programManager.AddProgram(copyProgram);
                ViewModel.ProgramGroupSelectedIndex = 0;
                ReloadProgramList(() =>
                {
                    var p = ViewModel.ProgramList.Where((lp) => lp.Id == copyProgram.Id).FirstOrDefault();
                    if (p != null)
                    {
                        return ViewModel.ProgramList.IndexOf(p);
                    }
                    return -1;
                });
            }
            catch
            {
                System.Console.WriteLine("Duplicated Name or id");
            }
        }

        /// <summary>
        /// Removes the program being edited. If schedules or selector settings refer to it,
        /// DeleteDialog lists them, and after removal each one is told to drop the program.
        /// Otherwise a simple confirmation is enough. Storage is written only when RemoveProgram
        /// succeeds.
        /// </summary>
        private void RemoveProgram()
        {
            bool needSaveProgram = false;
            bool needSaveSelector = false;

            // The index is taken before removal so the reload can select the entry that moves into
            // the same position.
            var baseIndex = ViewModel.ProgramList.IndexOf(_baseProgram);

            var schedules = _scheduleManager.GetParent(_baseProgram).ToArray();
            var selectorSettings = ProjectManager.Instance.SelectorSettingManager.GetParent(_baseProgram).ToArray();
            
            if (schedules != null && schedules.Count() > 0 
                || selectorSettings != null && selectorSettings.Count() > 0)
            {
                var deleteDialog = new DeleteDialog();
                var result = deleteDialog.ShowProgramDialog(Window, _baseProgram, schedules, selectorSettings);
                if (result == true)
                {
                    if (_programManager.RemoveProgram(_baseProgram.Name))
                    {
                        needSaveProgram = true;

                        foreach (var sche in schedules)
                        {
                            sche.AfterProgramDeleted(_baseProgram);
                        }
                        foreach(var ss in selectorSettings)
                        {
                            ss.AfterProgramDeleted(_baseProgram.Id);
                        }
                        needSaveSelector = true;
                    }

                }
            }
            else
            {
                var result = MessageBoxHelper.ConfirmWarning(Window, string.Format(Resources.Msg_RemoveData, _baseProgram.Name));
                if (!result)
                {
                    return;
                }

                needSaveProgram = _programManager.RemoveProgram(_baseProgram.Name);
            }

            if (needSaveProgram)
            {
                // The schedule flag saves schedules and selector settings together, so a plain
                // confirmed removal saves programs only.
                SaveProjects(true, false, needSaveSelector);
                IsUpdated = false;
                ReloadProgramList(() =>
                {
                    // Example: with 5 programs, removing the one at index 4 leaves 4 entries, so 4
                    // == baseIndex and selection moves to index 3. Removing the one at index 1
                    // keeps index 1, which now holds the next program. An empty list gives -1.
                    var programCount = ViewModel.ProgramList.Count;
                    if (programCount == 0)
                    {
                        baseIndex = -1;
                    }
                    else if (programCount == baseIndex)
                    {
                        baseIndex = programCount - 1;
                    }
                    return baseIndex;
                });
            }
        }

        private string GetNewProgramName()
        {
            return GetUniqueName(Resources.NewProgramName);
        }

        private string GetNewCopyName(string oldName)
        {
            var name = Utilities.GetCopyName(oldName);
            if (string.IsNullOrEmpty(name))
            {
                return string.Empty;
            }
            // The unique suffix is added before the length check, so a name that fits on its own
            // can still fail once " (n)" is appended.
            name = GetUniqueName(name);
            if (name.Length > Define.MaxNameLength)
            {
                return string.Empty;
            }
            return name;
        }

        /// <summary>
        /// Tries the name as given, then "name (1)", "name (2)" and so on until
        /// ProgramManager.GetProgram finds no match. For example, if "New" and "New (1)" exist, it
        /// returns "New (2)". The numbers always start from the bare name, not from an earlier
        /// result.
        /// </summary>
        private string GetUniqueName(string name)
        {
            string workName = name;
            var tryCount = 1;
            while (true)
            {
                if (_programManager.GetProgram(workName) == null)
                {
                    return workName;
                }
                workName = string.Format("{0} ({1})", name, tryCount++);
            }
        }

        /// <summary>
        /// Keeps one schedule dialog at a time: a second request only focuses the open one. The
        /// dialog is opened with Show, not ShowDialog, so the main window stays usable, and content
        /// dropped on the dialog is handled by OnContentDroped.
        /// </summary>
        public void ShowContentSchedule()
        {
            if (_contentScheduleDialog == null)
            {
                _contentScheduleDialog = new ContentsScheduleDialog();
                _contentScheduleDialog.Closed += ContentScheduleDialog_Closed;
                _contentScheduleDialog.ContentsDroped += OnContentDroped;
                LoadContentScheduleSetting();
                _contentScheduleDialog.Show(Window, ViewModel.ProgramModel);
            }
            else
            {
                _contentScheduleDialog.Focus();
            }
            
        }

        private void LoadContentScheduleSetting()
        {
            var setting = SettingsManager.Instance.ApplicationSettings;
            // The stored size is applied only when both width and height exist; otherwise the
            // dialog keeps its own size, which the centring below then uses.
            if (setting.ContentsScheduleWidth.HasValue)
            {
                if (setting.ContentsScheduleHeight.HasValue)
                {
                    _contentScheduleDialog.Width = setting.ContentsScheduleWidth.Value;
                    _contentScheduleDialog.Height = setting.ContentsScheduleHeight.Value;
                }
            }

            _contentScheduleDialog.ScaleSlider.Value = setting.ContentScheduleScale;

            var size = new Size(_contentScheduleDialog.Width, _contentScheduleDialog.Height);
            var point = Utilities.GetParentCenterPosition(Window, size);

            // A null position from GetParentCenterPosition places the dialog at (0, 0). A negative
            // top is clamped to 0 so the title bar stays on screen, while left is used as
            // returned.
            double left = point == null ? 0 : point.Value.X;
            double top = point == null ? 0 : point.Value.Y;

            _contentScheduleDialog.Left = left;
            _contentScheduleDialog.Top = top < 0 ? 0 : top;
        }

        private bool CheckDraggingItem(DragEventArgs e)
        {
            var result = false;
            if (e.Data.GetDataPresent(DataFormats.FileDrop, true))
            {
                // ファイルまたはフォルダがドラッグされている場合
                // ドラッグされたすべてのファイルまたはフォルダを取得する
                string[] filePaths =
                    e.Data.GetData(DataFormats.FileDrop) as string[];
                if (filePaths != null)
                {
                    foreach (var path in filePaths)
                    {
                        ContentType type;
                        if (ContentHelper.ContentCheck(path, out type) == ContentRegistStatus.Complete)
                        {
                            result = true;
                            break;
                        }
                    }
                }
            }

            return result;
        }

        public void CloseContentsSchedule()
        {
            if (_contentScheduleDialog != null)
            {
                // Close raises Closed, and ContentScheduleDialog_Closed then detaches the handlers
                // and clears the field.
                _contentScheduleDialog.Close();
            }
        }

        /// <summary>
        /// Compares the index of the current SelectedProgramGroup with the new
        /// ProgramGroupSelectedIndex, and does nothing when they match. If a program is open and
        /// the user cancels CheckUpdate, the index is put back, and SelectedProgramGroup is then
        /// set from whichever index remains.
        /// </summary>
        private void ProgramGroupSelectionChange()
        {
            var select = ViewModel.SelectedProgramGroup;
            var currentSelectedIndex = select == null ? -1 : ViewModel.ProgramGroups.IndexOf(select);
            if (currentSelectedIndex == ViewModel.ProgramGroupSelectedIndex)
            {
                return; // 値の変化は無いので何もしない
            }

            if (_baseProgram != null)
            {
                if (!CheckUpdate(null))
                {
                    ViewModel.ProgramGroupSelectedIndex = currentSelectedIndex;
                }
            }

            var index = ViewModel.ProgramGroupSelectedIndex;
            if (index == -1)
            {
                ViewModel.SelectedProgramGroup = null;
            }
            else
            {
                ViewModel.SelectedProgramGroup = ViewModel.ProgramGroups[index];
            }
        }

        private void ProgramSelectionChange()
        {
            // Reselecting the program already in the editor does nothing. Switching with unsaved
            // edits goes through CheckUpdate, and otherwise the new selection is simply loaded
            // into the editor.
            var select = ViewModel.SelectedProgram;
            if (_baseProgram != null && select != null)
            {
                if (_baseProgram.Id == select.Id)
                {
                    // すでに編集中のプログラムが選択されているので何もしない
                    return;
                }
                else if (IsUpdated)
                {
                    var index = ViewModel.ProgramSelectedIndex;
                    // The target program is read from the new index, guarded against out-of-range
                    // values, so Save can reselect it after reloading the list.
                    var newProgram = (index < 0 || index >= ViewModel.ProgramList.Count) ? null : ViewModel.ProgramList[index];
                    if (!CheckUpdate(newProgram?.Id))
                    {
                        // 変更をキャンセルしたので先程まで選択していたアイテムを再度選択する
                        ViewModel.ProgramSelectedIndex = ViewModel.ProgramList.IndexOf(_baseProgram);
                        return;
                    }
                }
            }
            SetEditTargetData();
        }

        /// <summary>
        /// Dispatches on the command parameter string with exact, case-sensitive matches; a null or
        /// unknown parameter does nothing.
        /// </summary>
        private void OnContentsButtonClicked(object param)
        {
            var paramStr = param == null ? null : param.ToString();
            if (paramStr == null)
            {
                return;
            }

            switch (paramStr)
            {
                case "Add":
                    AddSourceFile();
                    break;
                case "AddTelop":
                    AddTelopContentsFile();
                    break;
                case "AddWebContents":
                    AddWebContentsFile();
                    break;
                case "EditTelop":
                    EditTelopContentsFile();
                    break;
                case "Remove":
                    RemoveSourceFile();
                    break;
                case "Information":
                    var files = ViewModel.SelectedSourceFiles;
                    if (files.Count() == 0)
                    {
                        break;
                    }
                    ShowContentInfo(files[0]);
                    break;
                default:
                    break;
            }

        }

        /// <summary>
        /// The rules are: Add is always enabled. AddTelop and AddWebContents are disabled only for
        /// multi-display programs, and enabled when there is no view model. EditTelop needs a first
        /// selection that is a telop with status None. Remove needs any selection. Information
        /// needs a first selection with status None.
        /// </summary>
        private bool CanContentsButtonClick(object param)
        {
            var paramStr = param == null ? null : param.ToString();
            if (paramStr == null)
            {
                return false;
            }

            var files = ViewModel?.SelectedSourceFiles;
            var file = (files == null || files.Count() == 0) ? null : files[0];

            var isMultiDisplay = ViewModel?.IsMultiDisplayProgram;

            switch (paramStr)
            {
                case "Add":
                    return true;
                case "AddTelop":
                case "AddWebContents":
                    if (isMultiDisplay == null)
                    {
                        return true;
                    }
                    return !isMultiDisplay.Value;
                case "EditTelop":
                    if (file == null || file.ContentType != ContentType.Telop)
                    {
                        return false;
                    }
                    return file.Status == SourceFileStatus.None;
                case "Remove":
                    return file != null;
                case "Information":
                    if (file == null)
                    {
                        return false;
                    }
                    return file.Status == SourceFileStatus.None;
                default:
                    break;
            }
            return false;
        }

        private void OnProgramButtonClicked(object param)
        {
            var paramStr = param == null ? null : param.ToString();
            if (paramStr == null)
            {
                return;
            }

            switch (paramStr)
            {
                case "Preview":
                    ShowProgramPreview();
                    break;
                case "Schedule":
                    ShowContentSchedule();
                    break;
                case "Save":
                    // Save(null) keeps the saved program selected after the list reloads.
                    Save(null);
                    break;
                case "Undo":
                    // The Undo button asks for confirmation before discarding edits.
                    Undo(true);
                    break;
                case "AddProgram":
                    AddProgram();
                    break;
                case "CopyProgram":
                    CopyProgram();
                    break;
                case "Remove":
                    RemoveProgram();
                    break;
                default:
                    break;
            }

        }

        /// <summary>
        /// Every listed action needs a selected program; AddProgram and any other parameter are
        /// always enabled.
        /// </summary>
        private bool CanProgramButtonClick(object param)
        {
            var paramStr = param == null ? null : param.ToString();
            if (paramStr == null)
            {
                return false;
            }
            switch (paramStr)
            {
                case "Preview":
                case "Schedule":
                case "CopyProgram":
                case "Save":
                case "Undo":
                case "Remove":
                    return ViewModel?.SelectedProgram != null;
                default:
                    return true;
            }
        }

        private void OnWindowLoaded(object sender, EventArgs e)
        {
            // The first load runs the content-check dialog, then lists every source file whose
            // status is not None. Initialize and the multi-display group step run on every Loaded
            // event.
            if (_first)
            {
                _first = false;
                var checkDialog = new ContentsCheckDialog();
                checkDialog.ShowDialog(Window);

                var check = ProjectManager.Instance.SourceFileManager.GetFilesWhere((sf) => sf.Status != SourceFileStatus.None);
                if (check != null && check.Any())
                {
                    var resultDialog = new ErrorContentsResultDialog();
                    resultDialog.ShowDialog(Window, check.ToList());
                }
            }
            Initialize();
            CreateNewMultiGroupProgram();
        }

        private void OnProgramSelectionChanged(object sender, EventArgs e)
        {
            ProgramSelectionChange();
        }

        private void OnProgramGroupSelectionChanged(object sender, EventArgs e)
        {
            ProgramGroupSelectionChange();
        }

        private void OnSourceFileDroped(object sender, object data)
        {
            string[] filePaths;
            // Only a string[] payload is treated as file paths; any other data is ignored.
            if ((filePaths = data as string[]) != null)
            {
                AddSourceFile(filePaths);
            }
        }

        private void OnShowPreviewReq(object sender, EventArgs e)
        {
            ShowProgramPreview();
        }

        private void OnShowScheduleReq(object sender, EventArgs e)
        {
            ShowContentSchedule();
        }

        /// <summary>
        /// Handles drops from both the main window and the schedule dialog. Only
        /// ContentDropedEventArgs carries the target layer and files.
        /// </summary>
        private void OnContentDroped(object sender, RoutedEventArgs e)
        {
            ContentDropedEventArgs ce;
            if ((ce = e as ContentDropedEventArgs) != null)
            {
                AddContent(ce.LayerID, ce.Files);
            }
        }

        private void OnSourceFileNameChangeError(object sender, object name)
        {
            MessageBoxHelper.ShowError(Window, string.Format(Resources.Msg_DuplicateName, name.ToString()));
        }

        /// <summary>
        /// SourceFilesUpdated may be raised off the UI thread, so the reload is marshalled to the
        /// window's Dispatcher when CheckAccess returns false.
        /// </summary>
        private void SourceFilesUpdated(object sender, EventArgs e)
        {
            if(Window.Dispatcher.CheckAccess())
            {
                ReloadSourceFileList();
            }
            else
            {
                Window.Dispatcher.Invoke(() =>
                {
                    ReloadSourceFileList();
                });
            }
        }

        private void OnContextEditClicked(object sender, object data)
        {
            SourceFileModel model;
            if ((model = data as SourceFileModel) != null)
            {
                ShowContentInfo(model);
            }
        }

        private void OnContextPreviewClicked(object sender, object data)
        {
            SourceFileModel model;
            if ((model = data as SourceFileModel) != null)
            {
                ShowContentPreview(model);
            }
        }

        private void OnSouceFileDeleted(object sender, object data)
        {
            // With no program in the editor there is nothing to update. The payload is unboxed as
            // a long source-file id.
            if (ViewModel.ProgramModel != null)
            {
                var id = (long)data;
                ViewModel.ProgramModel.AfterSourceFileRemoved(id);
            }
        }

        private void ContentScheduleDialog_Closed(object sender, EventArgs e)
        {
            // Detaching both handlers and clearing the field lets the next ShowContentSchedule
            // create a new dialog instead of focusing a closed one.
            _contentScheduleDialog.Closed -= ContentScheduleDialog_Closed;
            _contentScheduleDialog.ContentsDroped -= OnContentDroped;
            _contentScheduleDialog = null;
        }
    }
}
