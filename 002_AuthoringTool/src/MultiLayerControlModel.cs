/*
 * The ProgramModel setter moves the PropertyChanged subscription to the new program and announces
 * every value derived from it. ProgramModel_PropertyChanged then turns the program's change names,
 * including the layer content names it passes on, into notices for the dependent values.
 * LayerComboItems, SelectedLayer and the two texts are worked out again on each read, so they keep
 * no state and only need those notices. The combo lists are filled once in the constructor, while
 * the area size and MapLayout are set from outside.
 */
using Garlatix;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace AuthoringTool
{
    /// <summary>
    /// The multi-layer editor's model: the program, the size of the layout area and the map
    /// layout computed from it, the combo items and the texts below the map.
    /// </summary>
    public class MultiLayerControlModel : ViewModel
    {
        private ProgramModel _programModel;
        private ProgramMapLayout _mapLayout;
        /// <summary>
        /// -1 means that no item is selected until a value is set.
        /// </summary>
        private int _resolutionSelectedIndex = -1;
        private int _directionSelectedIndex = -1;

        /// <summary>
        /// Plain properties that raise no change notice.
        /// </summary>
        public double LayoutAreaWidth { get; set; }

        public double LayoutAreaHeight { get; set; }

        public List<LayoutResolution> ResolutionComboItems { get; private set; }

        public List<string> DirectionComboItems { get; private set; }

        public List<string> ScallingComboItems { get; private set; }

        /// <summary>Layer buttons: Add, Remove.</summary>
        public RelayCommand LayerButton { get; set; }

        public ProgramModel ProgramModel
        {
            get { return _programModel; }
            set
            {
                // Unsubscribing the old program stops its changes from reaching this model.
                if (_programModel != null)
                {
                    _programModel.PropertyChanged -= ProgramModel_PropertyChanged;
                }
                _programModel = value;
                if (_programModel != null)
                {
                    _programModel.PropertyChanged += ProgramModel_PropertyChanged;
                }
                // Every derived value depends on the program, so all of them are announced, even
                // when the new value is null.
                OnPropertyChanged();
                OnPropertyChanged(nameof(LayerComboItems));
                OnPropertyChanged(nameof(SelectedLayer));
                OnPropertyChanged(nameof(ContentNumText));
                OnPropertyChanged(nameof(ProgramPlayTimeText));
            }
        }

        /// <summary>The scale and size of the layout map in the layout area.</summary>
        public ProgramMapLayout MapLayout
        {
            get { return _mapLayout; }
            set { SetValue(ref _mapLayout, value); }
        }

        public int ResolutionSelectedIndex
        {
            get { return _resolutionSelectedIndex; }
            set { SetValue(ref _resolutionSelectedIndex, value); }
        }

        public int DirectionSelectedIndex
        {
            get { return _directionSelectedIndex; }
            set { SetValue(ref _directionSelectedIndex, value); }
        }

        public List<LayerModel> LayerComboItems => _programModel?.GetLayerModels();

        public LayerModel SelectedLayer => _programModel?.GetSelectedLayer();

        public string ContentNumText
        {
            get
            {
                var layer = SelectedLayer;
                // Shows "-" when no layer is selected and an empty text when there is no program;
                // for 3 contents the text is the label followed by 3.
                string num = layer == null ? "-" : layer.ContentFileModelList.Count.ToString();
                return _programModel != null ? string.Format("{0}{1}", Properties.Resources.Label_ContentNum, num) : string.Empty;
            }
        }

        /// <summary>
        /// Empty when there is no program; otherwise the label, " : " and the program's PlayTime.
        /// </summary>
        public string ProgramPlayTimeText =>
            _programModel != null ? string.Format("{0} : {1}", Properties.Resources.Label_ProgramPlayTime, _programModel.PlayTime) : string.Empty;

        public MultiLayerControlModel()
        {
            // A dictionary's Values come in the same order as its Keys, so a scaling combo index
            // matches LayerModel.ScallingIndex.
            ResolutionComboItems = Define.MultiLayerResolutionList.Values.ToList();
            DirectionComboItems = Define.DirectionTextDic.Values.ToList();
            ScallingComboItems = Define.ScallingTextDic.Values.ToList();
        }

        private void ProgramModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // Adding or removing layers can change the list, the selected layer, its content
                // count and the total play time.
                case ProgramModel.LayersProperty:
                    OnPropertyChanged(nameof(LayerComboItems));
                    OnPropertyChanged(nameof(SelectedLayer));
                    OnPropertyChanged(nameof(ContentNumText));
                    OnPropertyChanged(nameof(ProgramPlayTimeText));
                    break;
                // A change of selection leaves the program's play time as it is, so only the
                // layer-dependent values are announced.
                case ProgramModel.LayerSelectionProperty:
                    OnPropertyChanged(nameof(SelectedLayer));
                    OnPropertyChanged(nameof(ContentNumText));
                    break;
                // Adding or removing contents changes both the count and the play time.
                case LayerModel.ContentNumProperty:
                    OnPropertyChanged(nameof(ContentNumText));
                    OnPropertyChanged(nameof(ProgramPlayTimeText));
                    break;
                case LayerModel.ContentPlayTimeProperty:
                    OnPropertyChanged(nameof(ProgramPlayTimeText));
                    break;
            }
        }
    }
}
