/*
 * Keeps the multi-layer editor's view model in step with one program. Assigning ProgramModel
 * selects that program's resolution and direction in the combos. SetResolution and SetDirection
 * write a changed choice back to the program and refit the map layout. LayoutAreaSizeChanged
 * scales the program's pixel size to the layout area. The layer button command adds layers and is
 * enabled only with the "Add" parameter while the program has fewer than LayerManager.LAYER_MAX
 * layers.
 */
using Garlatix;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace AuthoringTool
{
    /// <summary>
    /// The presenter of MultiLayerControl: resolution and direction of the program, adding and
    /// removing layers, and the map layout that fits the program's layout into the layout area.
    /// </summary>
    public class MultiLayerControlPresenter
    {
        /// <summary>
        /// Maps each resolution key to the item shown in the resolution combo; LoadResolution and
        /// SetResolution translate through it in both directions.
        /// </summary>
        private Dictionary<ResolutionKey, LayoutResolution> _resolutionList = Define.MultiLayerResolutionList;

        public Window Owner { get; set; }

        public MultiLayerControlModel ViewModel { get; private set; }

        public ProgramModel ProgramModel
        {
            get { return ViewModel.ProgramModel; }
            set
            {
                // The program is stored first so that the two loads read the new program; the map
                // layout is not refitted here.
                ViewModel.ProgramModel = value;
                LoadResolution();
                LoadDirection();
            }
        }

        public MultiLayerControlPresenter()
        {
            ViewModel = new MultiLayerControlModel();
            ViewModel.LayerButton = new RelayCommand(OnLayerButtonClicked, CanLayerButtonClick);
        }

        /// <summary>The direction whose text (Define.DirectionTextDic) is given; Horizontal when none matches.</summary>
        public static LayoutDirection GetDirectionKey(string text)
        {
            return Define.DirectionTextDic.FirstOrDefault(pair => pair.Value == text).Key;
        }

        private void LoadResolution()
        {
            // -1 clears the combo when there is no program or its resolution has no entry; IndexOf
            // also yields -1 when the entry is not among the combo items.
            ViewModel.ResolutionSelectedIndex = ProgramModel == null || !_resolutionList.ContainsKey(ProgramModel.Resolution)
                ? -1 : ViewModel.ResolutionComboItems.IndexOf(_resolutionList[ProgramModel.Resolution]);
        }

        private void LoadDirection()
        {
            // The dictionary indexer throws KeyNotFoundException for a direction that has no text
            // in DirectionTextDic.
            ViewModel.DirectionSelectedIndex = ProgramModel == null ? -1 : ViewModel.DirectionComboItems.IndexOf(Define.DirectionTextDic[ProgramModel.Direction]);
        }

        /// <summary>
        /// Fits the program's layout (its resolution, turned for a vertical direction) into the
        /// layout area and hands the new map layout to the layer map.
        /// </summary>
        public void LayoutAreaSizeChanged()
        {
            if (ProgramModel == null)
            {
                return;
            }
            var size = Define.ResolutionList[ProgramModel.Resolution].Size;
            // Width and height swap for any direction other than Horizontal, so a 1920x1080
            // resolution is fitted as 1080x1920.
            decimal width = (decimal)(ProgramModel.Direction == LayoutDirection.Horizontal ? size.Width : size.Height);
            decimal height = (decimal)(ProgramModel.Direction == LayoutDirection.Horizontal ? size.Height : size.Width);
            // The smaller ratio keeps the whole layout visible: a 1080x1920 layout in a 540x800
            // area gives min(0.5, 0.41666...) = 0.41666..., so the map is 450x800.
            decimal scale = Math.Min((decimal)ViewModel.LayoutAreaWidth / width, (decimal)ViewModel.LayoutAreaHeight / height);
            // A negative area size would give a negative scale; it is clamped to 0, so the map
            // becomes empty instead.
            scale = scale < 0 ? 0 : scale;
            ViewModel.MapLayout = new ProgramMapLayout
            {
                ResolutionWidth = width,
                ResolutionHeight = height,
                MapWidth = width * scale,
                MapHeight = height * scale,
                DisplayScale = scale,
            };
        }

        public void SetResolution(LayoutResolution value)
        {
            // A value that is not in the resolution list is ignored.
            if (ProgramModel == null || !_resolutionList.ContainsValue(value))
            {
                return;
            }
            // Reverse lookup: the first key whose combo item is this value.
            var key = _resolutionList.First(pair => pair.Value == value).Key;
            // An unchanged choice returns early, so the layout is not refitted.
            if (ProgramModel.Resolution == key)
            {
                return;
            }
            ProgramModel.Resolution = key;
            LayoutAreaSizeChanged();
        }

        public void SetDirection(string value)
        {
            if (ProgramModel == null)
            {
                return;
            }
            // Text with no match yields the enum's default direction, which is then stored like
            // any other.
            var key = GetDirectionKey(value);
            if (ProgramModel.Direction == key)
            {
                return;
            }
            ProgramModel.Direction = key;
            LayoutAreaSizeChanged();
        }

        /// <summary>Adds a layer and selects it.</summary>
        public void AddLayer()
        {
            // With no program nothing is added; a null layer leaves the selection unchanged.
            var layer = ProgramModel?.AddLayer();
            if (layer != null)
            {
                ProgramModel.ChangeSelectionLayer(layer.Id);
            }
        }

        /// <summary>Removes the selected layer, after asking when it holds contents.</summary>
        public void RemoveLayer()
        {
            var layer = ProgramModel?.GetSelectedLayer();
            // The audio layer is never removed.
            if (layer == null || layer == ProgramModel.GetAudioLayer())
            {
                return;
            }
            // An empty layer is removed without asking.
            if (layer.ContentFileModelList.Count > 0
                && !MessageBoxHelper.ConfirmWarning(Owner, Properties.Resources.Msg_ConfirmRemoveLayer))
            {
                return;
            }
            ProgramModel.RemoveLayer(layer.Id);
        }

        private void OnLayerButtonClicked(object param)
        {
            // Only "Add" acts here; CanLayerButtonClick keeps every other parameter disabled.
            switch (param?.ToString())
            {
                case "Add":
                    AddLayer();
                    break;
            }
        }

        private bool CanLayerButtonClick(object param)
        {
            switch (param?.ToString())
            {
                case "Add":
                    return ProgramModel != null && ProgramModel.GetLayerModels().Count < LayerManager.LAYER_MAX;
                default:
                    return false;
            }
        }
    }
}
