/*
 * Holds the state of the project import wizard as bindable properties: the chosen paths, the sizes
 * checked before the import, the step in progress and the final result. Every setter goes through
 * the base ViewModel's SetValue instead of assigning its field directly. Status and CompStatus
 * record the running phase and how the import ended. CurrentFileIndex, TotalFileNum,
 * CurrentFileName and CurrentFileSize describe the step being worked on.
 */
using System.Collections.ObjectModel;
using Garlatix;

namespace AuthoringTool
{
    /// <summary>
    /// The state of the project import wizard (ProjectImportWindowPresenter).
    /// </summary>
    public class ProjectImportWindowModel : ViewModel
    {
        private ProjectImportWindow.ImportStatus _status;
        private ProjectImportComplete.ImportCompleteStatus _compStatus;
        private string _importProjectPath;
        private string _contentsSavePath;
        private string _currentFileName;
        private long _projectSize;
        private long _contentsSize;
        private long _freeSpace;
        private long _currentFileSize;
        private long _totalFileNum;
        private long _currentFileIndex;

        /// <summary>
        /// Settable rather than built here, so it stays null until whoever owns the model assigns
        /// it, and a binding that reads it earlier gets no command.
        /// </summary>
        public RelayCommand ControlButton { get; set; }

        /// <summary>
        /// Created once and exposed get-only, so views stay bound to one instance for the model's
        /// lifetime; failed items are added to it and cleared from it in place.
        /// </summary>
        public ObservableCollection<BackupFailedItem> ImportFailedFiles { get; } = new ObservableCollection<BackupFailedItem>();

        public ProjectImportWindow.ImportStatus Status
        {
            get { return _status; }
            set { SetValue(ref _status, value); }
        }

        public ProjectImportComplete.ImportCompleteStatus CompStatus
        {
            get { return _compStatus; }
            set { SetValue(ref _compStatus, value); }
        }

        public string ImportProjectPath
        {
            get { return _importProjectPath; }
            set { SetValue(ref _importProjectPath, value); }
        }

        public string ContentsSavePath
        {
            get { return _contentsSavePath; }
            set { SetValue(ref _contentsSavePath, value); }
        }

        public string CurrentFileName
        {
            get { return _currentFileName; }
            set { SetValue(ref _currentFileName, value); }
        }

        /// <summary>-1 when the chosen folder is no exported project.</summary>
        public long ProjectSize
        {
            get { return _projectSize; }
            set { SetValue(ref _projectSize, value); }
        }

        public long ContentsSize
        {
            get { return _contentsSize; }
            set { SetValue(ref _contentsSize, value); }
        }

        public long FreeSpace
        {
            get { return _freeSpace; }
            set { SetValue(ref _freeSpace, value); }
        }

        public long CurrentFileSize
        {
            get { return _currentFileSize; }
            set { SetValue(ref _currentFileSize, value); }
        }

        /// <summary>The steps of the import: the content folders and the project settings.</summary>
        public long TotalFileNum
        {
            get { return _totalFileNum; }
            set { SetValue(ref _totalFileNum, value); }
        }

        /// <summary>
        /// This is meaningful only against TotalFileNum, which counts the content folders and the
        /// project settings as steps, so update the two together.
        /// </summary>
        public long CurrentFileIndex
        {
            get { return _currentFileIndex; }
            set { SetValue(ref _currentFileIndex, value); }
        }
    }
}
