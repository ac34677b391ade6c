using Garlatix;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace AuthoringTool
{
    /// <summary>
    /// The program window's state: the program groups and the programs of the selected group,
    /// the selected program with its edit copy (ProgramModel), and the registered source files
    /// filtered by content type. ProgramWindowPresenter fills it and acts on its commands.
    /// </summary>
    public class ProgramWindowModel : ViewModel
    {
        private List<SourceFileModel> _baseSourceFiles = new List<SourceFileModel>();
        private List<SourceFileModel> _sourceFiles = new List<SourceFileModel>();
        private int _sourceFileFilterIndex;
        private List<Program> _programListBase = new List<Program>();
        private List<Program> _programList = new List<Program>();
        private int _programSelectedIndex = -1;
        private IList<ProgramGroup> _programGroups = new List<ProgramGroup>();
        private int _programGroupSelectedIndex = -1;
        private ProgramGroup _selectedProgramGroup;
        private ProgramModel _programModel;
        private bool _isUpdated;

        /// <summary>The source-file list has been replaced.</summary>
        public event EventHandler SourceFilesUpdated;

        /// <summary>Raised by the window with the SourceFileModel whose information was asked for.</summary>
        public EventHandler<object> ContextEditCommand;

        /// <summary>Raised by the window with the SourceFileModel to preview.</summary>
        public EventHandler<object> ContextPreviewCommand;

        /// <summary>Source-file buttons: Add, AddTelop, AddWebContents, EditTelop, Remove, Information.</summary>
        public RelayCommand ContentButton { get; set; }

        /// <summary>Program buttons: Preview, Schedule, Save, Undo, AddProgram, CopyProgram, Remove.</summary>
        public RelayCommand ProgramButton { get; set; }

        /// <summary>Every registered source file.</summary>
        public List<SourceFileModel> BaseSourceFiles
        {
            get { return _baseSourceFiles; }
            set
            {
                _baseSourceFiles = value ?? new List<SourceFileModel>();
                UpdateSourceFiles();
                SourceFilesUpdated?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>The source files of the chosen content type.</summary>
        public List<SourceFileModel> SourceFiles
        {
            get { return _sourceFiles; }
            private set { SetValue(ref _sourceFiles, value); }
        }

        /// <summary>The content types the source-file list can be filtered by (Unknown: all).</summary>
        public List<KeyValuePair<ContentType, string>> SourceFileFilters =>
            (IsMultiDisplayProgram ? Define.MultiContentFilter : Define.SingleContentFilter).ToList();

        public int SourceFileFilterIndex
        {
            get { return _sourceFileFilterIndex; }
            set
            {
                if (SetValue(ref _sourceFileFilterIndex, value))
                {
                    UpdateSourceFiles();
                }
            }
        }

        public SourceFileModel[] SelectedSourceFiles => SourceFiles.Where(sf => sf.IsSelected).ToArray();

        public IList<ProgramGroup> ProgramGroups
        {
            get { return _programGroups; }
            set { SetValue(ref _programGroups, value); }
        }

        /// <summary>The index in ProgramGroups the group list shows as selected; 0 is "show all".</summary>
        public int ProgramGroupSelectedIndex
        {
            get { return _programGroupSelectedIndex; }
            set { SetValue(ref _programGroupSelectedIndex, value); }
        }

        /// <summary>The group whose programs are listed (set by the presenter once a change is allowed).</summary>
        public ProgramGroup SelectedProgramGroup
        {
            get { return _selectedProgramGroup; }
            set
            {
                if (SetValue(ref _selectedProgramGroup, value))
                {
                    UpdateProgramList();
                }
            }
        }

        /// <summary>Every program, sorted by name.</summary>
        public List<Program> ProgramListBase
        {
            get { return _programListBase; }
            set
            {
                _programListBase = value ?? new List<Program>();
                UpdateProgramList();
            }
        }

        /// <summary>The programs of the selected group.</summary>
        public List<Program> ProgramList
        {
            get { return _programList; }
            set
            {
                _programList = value ?? new List<Program>();
                OnPropertyChanged();
                OnPropertyChanged(nameof(SelectedProgram));
            }
        }

        public int ProgramSelectedIndex
        {
            get { return _programSelectedIndex; }
            set
            {
                if (SetValue(ref _programSelectedIndex, value))
                {
                    OnPropertyChanged(nameof(SelectedProgram));
                    OnPropertyChanged(nameof(IsMultiDisplayProgram));
                    OnPropertyChanged(nameof(SourceFileFilters));
                    SourceFileFilterIndex = 0;
                }
            }
        }

        public Program SelectedProgram =>
            ProgramSelectedIndex >= 0 && ProgramSelectedIndex < ProgramList.Count ? ProgramList[ProgramSelectedIndex] : null;

        public bool IsMultiDisplayProgram => SelectedProgram != null && ProgramTypeHelper.IsMultiDisplay(SelectedProgram.Type);

        /// <summary>The edit copy of the selected program; null when none is selected.</summary>
        public ProgramModel ProgramModel
        {
            get { return _programModel; }
            set
            {
                if (_programModel != null)
                {
                    _programModel.PropertyChanged -= ProgramModel_PropertyChanged;
                }
                _programModel = value;
                if (_programModel != null)
                {
                    _programModel.PropertyChanged += ProgramModel_PropertyChanged;
                }
                OnPropertyChanged();
                OnPropertyChanged(nameof(SingleLayerProgramModel));
                OnPropertyChanged(nameof(MultiLayerProgramModel));
            }
        }

        /// <summary>The edit copy for the single-layer editor (single-layer and multi-display programs), else null.</summary>
        public ProgramModel SingleLayerProgramModel =>
            _programModel != null && !ProgramTypeHelper.IsMultiLayer(_programModel.Program.Type) ? _programModel : null;

        /// <summary>The edit copy for the multi-layer editor, else null.</summary>
        public ProgramModel MultiLayerProgramModel =>
            _programModel != null && ProgramTypeHelper.IsMultiLayer(_programModel.Program.Type) ? _programModel : null;

        /// <summary>The edit copy differs from the stored program.</summary>
        public bool IsUpdated
        {
            get { return _isUpdated; }
            set { SetValue(ref _isUpdated, value); }
        }

        private void UpdateSourceFiles()
        {
            var filters = SourceFileFilters;
            var type = SourceFileFilterIndex > 0 && SourceFileFilterIndex < filters.Count ? filters[SourceFileFilterIndex].Key : ContentType.Unknown;
            SourceFiles = _baseSourceFiles.Where(sf => type == ContentType.Unknown || sf.ContentType == type
                || (type == ContentType.Html && sf.ContentType == ContentType.Url)).ToList();
        }

        private void UpdateProgramList()
        {
            var group = SelectedProgramGroup;
            ProgramList = group == null || group == ProgramManager.ShowAllGroup
                ? _programListBase.ToList()
                : _programListBase.Where(program => group.GroupList.Contains(program.Id)).ToList();
        }

        /// <summary>Every change of the edit copy but a change of the selected layer is an edit.</summary>
        private void ProgramModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != ProgramModel.LayerSelectionProperty)
            {
                IsUpdated = true;
            }
        }
    }
}
