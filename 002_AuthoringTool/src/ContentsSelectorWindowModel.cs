using Garlatix;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AuthoringTool
{
    /// <summary>
    /// Model of the selector setting window: the settings, the edited copy of the selected one
    /// (Setting) and the programs that can be dropped on its keys.
    /// </summary>
    public class ContentsSelectorWindowModel : ProgramListModel
    {
        private bool _isUpdated;
        private SelectorSetting _selectedSetting;
        private SelectorSetting _setting;
        private List<SelectorSetting> _settingList;
        private int _settingSelectedIndex = -1;

        /// <summary>
        /// Raised when the edited setting's name is changed here.
        /// </summary>
        public event EventHandler<object> SettingValueChanged;

        public bool IsUpdated { get { return _isUpdated; } set { SetValue(ref _isUpdated, value); } }

        public SelectorSetting SelectedSetting { get { return _selectedSetting; } set { SetValue(ref _selectedSetting, value); } }

        /// <summary>
        /// The edited copy of the selected setting; null when none is selected.
        /// </summary>
        public SelectorSetting Setting
        {
            get { return _setting; }
            set
            {
                if (SetValue(ref _setting, value))
                {
                    OnPropertyChanged(nameof(SettingName));
                }
            }
        }

        public string SettingName
        {
            get { return Setting?.Name; }
            set
            {
                if (Setting != null && Setting.Name != value)
                {
                    Setting.Name = value;
                    OnPropertyChanged();
                    SettingValueChanged?.Invoke(this, value);
                }
            }
        }

        public List<SelectorSetting> SettingList { get { return _settingList; } set { SetValue(ref _settingList, value); } }

        public int SettingSelectedIndex { get { return _settingSelectedIndex; } set { SetValue(ref _settingSelectedIndex, value); } }

        public RelayCommand<ContentSelectorWomdowCommand> SettingButton { get; set; }
    }
}
