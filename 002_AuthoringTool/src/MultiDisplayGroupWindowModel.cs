/*
 * Serves as the view model for the multi-display group editor window. It holds the device list
 * with group and text filtering, a zoom scale, the group list and its selection, and the
 * MultiDisplayGroupModel being edited. Resolution and Direction are mirrored as combo indexes into
 * lookup dictionaries from Define, and Rows and Columns pass straight through to the current
 * model. While a model is assigned, its PropertyChanged is forwarded here, so layout edits
 * re-notify the model binding and set IsUpdated. Filtering runs in two stages: SelectedGroupIndex
 * narrows DeviceListBase into _groupedList, then SearchText narrows that into DeviceList.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace AuthoringTool
{
    public class MultiDisplayGroupWindowModel : Garlatix.ViewModel
    {
        // Common
        List<DeviceListItem> _deviceList;
        /// <summary>
        /// This is the filtered list the view shows. UpdateGroupedList and UpdateFilter replace it
        /// with a new list rather than editing it in place.
        /// </summary>
        public List<DeviceListItem> DeviceList
        {
            get => _deviceList;
            set => SetValue(ref _deviceList, value);
        }

        List<DeviceListItem> _deviceListBase;
        /// <summary>
        /// Holds every device before filtering. Setting it does not re-run either filter stage.
        /// </summary>
        public List<DeviceListItem> DeviceListBase
        {
            get => _deviceListBase;
            set => SetValue(ref _deviceListBase, value);
        }

        /// <summary>
        /// Result of the group stage and input to the search stage. While it is null, UpdateFilter
        /// starts from DeviceListBase instead.
        /// </summary>
        List<DeviceListItem> _groupedList;

        List<DeviceGroup> _deviceGroupList;
        public List<DeviceGroup> DeviceGroupList
        {
            get => _deviceGroupList;
            set
            {
                if (_deviceGroupList != value)
                {
                    _deviceGroupList = value;
                    OnPropertyChanged("DeviceGroupList");
                }
            }
        }

        List<MultiDisplayGroupModel> _multiDisplayGroupList;
        public List<MultiDisplayGroupModel> MultiDisplayGroupList
        {
            get => _multiDisplayGroupList;
            set
            {
                if (_multiDisplayGroupList != value)
                {
                    _multiDisplayGroupList = value;
                    OnPropertyChanged("MultiDisplayGroupList");
                }
            }
        }

        /// <summary>
        /// Computed from the index on each read. Returns null when the list is null or empty or
        /// when the index is negative, and raises no change notification of its own.
        /// </summary>
        public MultiDisplayGroupModel SelectedMultiDisplayGroup
        {
            get
            {
                if (_multiDisplayGroupList == null || _multiDisplayGroupList.Count == 0 || _multiGroupSelectedIndex < 0)
                {
                    return null;
                }
                return _multiDisplayGroupList[_multiGroupSelectedIndex];
            }
        }

        MultiDisplayGroupModel _multiGroupModel;
        /// <summary>
        /// When the model changes, the handler is detached from the old model first, so a replaced
        /// model stops setting IsUpdated here. Resolution and Direction are assigned after the new
        /// model is stored, so their setters write into it and sync the combo indexes. The handler
        /// is attached last, so those writes mark the model's own IsUpdated but not this window's.
        /// Rows and Columns read through to the model and only need a notification.
        /// </summary>
        public MultiDisplayGroupModel MultiDisplayGroupModel
        {
            get => _multiGroupModel;
            set
            {
                if (_multiGroupModel != value)
                {
                    if (_multiGroupModel != null)
                    {
                        _multiGroupModel.PropertyChanged -= MultiGroupModel_PropertyChanged;
                    }

                    _multiGroupModel = value;
                    OnPropertyChanged("MultiDisplayGroupModel");
                    if (_multiGroupModel != null)
                    {
                        Resolution = _multiGroupModel.Resolution;
                        Direction = _multiGroupModel.Direction;

                        OnPropertyChanged("Rows");
                        OnPropertyChanged("Columns");

                        _multiGroupModel.PropertyChanged += MultiGroupModel_PropertyChanged;
                    }
                }
            }
        }

        #region Control - Scale
        private decimal _scale;
        public decimal Scale
        {
            get => _scale;
            set
            {
                if (_scale != value)
                {
                    _scale = value;
                    OnPropertyChanged("Scale");
                }
            }
        }

        private int _scaleValue;
        public int ScaleValue
        {
            get => _scaleValue;
            set
            {
                if (_scaleValue != value)
                {
                    _scaleValue = value;
                    // Converts a percent to a factor: the default of 25 gives a Scale of 0.25.
                    Scale = (decimal)_scaleValue / 100;
                    OnPropertyChanged("ScaleValue");
                }
            }
        }
        #endregion

        #region Control - DeviceList
        private int _selectedGroupIndex = -1;
        public int SelectedGroupIndex
        {
            get => _selectedGroupIndex;
            set
            {
                // A group change clears the search through the field plus a manual notification,
                // which skips the SearchText setter's filter. UpdateGroupedList then shows the
                // whole group without text filtering.
                if (SetValue(ref _selectedGroupIndex, value))
                {
                    _searchText = string.Empty;
                    OnPropertyChanged("SearchText");
                    UpdateGroupedList();
                }
            }
        }

        int _multiGroupSelectedIndex;
        public int MultiDisplayGroupSelectedIndex
        {
            get => _multiGroupSelectedIndex;
            set
            {
                if (_multiGroupSelectedIndex != value)
                {
                    _multiGroupSelectedIndex = value;
                    OnPropertyChanged("MultiDisplayGroupSelectedIndex");
                }
            }
        }

        private int _selectedColumnIndex = -1;
        public int SelectedColumnIndex
        {
            get => _selectedColumnIndex;
            set
            {
                // When search text was present, clearing it through the property re-runs
                // UpdateFilter, so choosing another column drops the old text filter.
                if (SetValue(ref _selectedColumnIndex, value))
                {
                    SearchText = string.Empty;
                }
            }
        }

        DeviceColumnType _selectedColumnType;
        public DeviceColumnType SelectedColumnType
        {
            get => _selectedColumnType;
            set => SetValue(ref _selectedColumnType, value);
        }

        private string _searchText;
        public string SearchText
        {
            get => _searchText;
            set
            {
                if (SetValue(ref _searchText, value))
                {
                    UpdateFilter();
                }
            }
        }
        #endregion

        bool _isUpdated = false;
        public bool IsUpdated
        {
            get => _isUpdated;
            set
            {
                if (_isUpdated != value)
                {
                    _isUpdated = value;
                    OnPropertyChanged("IsUpdated");
                }
            }
        }

        #region MultiDisplay

        Dictionary<ResolutionKey, LayoutResolution> _resolutionItems;
        public Dictionary<ResolutionKey, LayoutResolution> ResolutionItems
        {
            get => _resolutionItems;
            set => SetValue(ref _resolutionItems, value);
        }

        private int _resolutionIndex;
        public int ResolutionIndex
        {
            get => _resolutionIndex;
            set
            {
                if (SetValue(ref _resolutionIndex, value))
                {
                    // The index maps onto the dictionary's enumeration order, and -1 (no
                    // selection) falls back to FullHD. The Resolution setter writes the same index
                    // back, SetValue sees no change, and so the two setters do not loop.
                    var keys = ResolutionItems.ToList();
                    Resolution = (value == -1) ? ResolutionKey.FullHD : keys[value].Key;
                }
            }
        }

        public ResolutionKey Resolution
        {
            get => MultiDisplayGroupModel?.Resolution ?? ResolutionKey.FullHD;
            set
            {
                if (MultiDisplayGroupModel == null)
                {
                    return;
                }

                // Writes to the model first and then looks up the matching position. A key missing
                // from ResolutionItems leaves the index unchanged.
                MultiDisplayGroupModel.Resolution = value;

                var keys = ResolutionItems.ToList();
                for (int i = 0; i < keys.Count; ++i)
                {
                    if (keys[i].Key == value)
                    {
                        ResolutionIndex = i;
                    }
                }
            }
        }

        Dictionary<LayoutDirection, string> _directionItems;
        public Dictionary<LayoutDirection, string> DirectionItems
        {
            get => _directionItems;
            set => SetValue(ref _directionItems, value);
        }

        private int _directionIndex;
        public int DirectionIndex
        {
            get => _directionIndex;
            set
            {
                if (SetValue(ref _directionIndex, value))
                {
                    var keys = DirectionItems.ToList();
                    // Follows the same pattern as ResolutionIndex, with Horizontal as the fallback
                    // when the index is -1.
                    Direction = (value == -1) ? LayoutDirection.Horizontal : keys[value].Key;
                }
            }
        }

        public LayoutDirection Direction
        {
            get => MultiDisplayGroupModel?.Direction ?? LayoutDirection.Horizontal;
            set
            {
                if (MultiDisplayGroupModel == null)
                {
                    return;
                }

                MultiDisplayGroupModel.Direction = value;

                var keys = DirectionItems.ToList();
                for (int i = 0; i < keys.Count; ++i)
                {
                    if (keys[i].Key == value)
                    {
                        DirectionIndex = i;
                    }
                }
            }
        }

        public int Rows
        {
            // Reads 0 while no model is loaded.
            get => MultiDisplayGroupModel?.Rows ?? 0;
            set
            {
                MultiDisplayGroupModel.Rows = value;
                OnPropertyChanged("Rows");
            }
        }

        public int Columns
        {
            get => MultiDisplayGroupModel?.Columns ?? 0;
            set
            {
                MultiDisplayGroupModel.Columns = value;
                OnPropertyChanged("Columns");
            }
        }

        System.Windows.Input.ICommand _groupButton;
        /// <summary>
        /// Set by the presenter after the window has its DataContext, so it announces the change.
        /// </summary>
        public System.Windows.Input.ICommand GroupButton
        {
            get => _groupButton;
            set => SetValue(ref _groupButton, value);
        }
        public System.Windows.Input.ICommand DeviceButton { get; set; }

        #endregion

        /// <summary>
        /// ScaleValue changes from 0 to 25 here, so Scale becomes 0.25. The -1 group index makes
        /// SelectedMultiDisplayGroup return null until a row is chosen. The combo indexes keep 0,
        /// and the Resolution and Direction setters do nothing until a model is assigned.
        /// </summary>
        public MultiDisplayGroupWindowModel()
        {
            SelectedGroupIndex = -1;
            MultiDisplayGroupSelectedIndex = -1;
            ScaleValue = 25;
            DirectionItems = Define.DirectionTextDic;
            ResolutionItems = Define.ResolutionList;
        }

        private void UpdateGroupedList()
        {
            // An index of -1, an index of 0 and a null entry all show the full DeviceListBase. Any
            // higher index keeps only devices whose Id appears in that group's DeviceList.
            // Example: index 2, with a group listing ids 5 and 7, yields just those two items.
            DeviceGroup group = (_selectedGroupIndex >= 0) ? DeviceGroupList?[_selectedGroupIndex] : null;
            if (group == null || _selectedGroupIndex <= 0)
            {
                _groupedList = DeviceListBase;
            }
            else
            {
                _groupedList = DeviceListBase.Where(
                    deviceItem => group.DeviceList.Contains(deviceItem.Id)).ToList();
            }
            // Assigns DeviceList directly, so the group result appears without the search stage.
            DeviceList = _groupedList;
        }

        private void UpdateFilter()
        {
            // Filters from the group-stage result, not from the current DeviceList, so deleting
            // characters widens the result again. Empty text restores the whole group list.
            var list = _groupedList ?? DeviceListBase;
            if (!string.IsNullOrEmpty(_searchText))
            {
                list = list.Where(
                    item => item.Contains(_searchText, _selectedColumnType)).ToList();
            }
            DeviceList = list;
        }

        /// <summary>
        /// Rows, Columns and InTransfer are relayed as a change of MultiDisplayGroupModel, so
        /// bindings that take the whole model evaluate again. Other property names are not relayed.
        /// </summary>
        private void MultiGroupModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (sender is MultiDisplayGroupModel)
            {
                var prop = e.PropertyName;
                switch (prop)
                {
                    case "Rows":
                    case "Columns":
                    case "InTransfer":
                        OnPropertyChanged("MultiDisplayGroupModel");
                        break;
                }

                // 전송 상태에 대한 이벤트에 대해서는 IsUpdated 갱신하지 않음
                if (prop != "InTransfer")
                {
                    IsUpdated = true;
                }
            }
        }
    }
}
