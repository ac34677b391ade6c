/*
 * Holds the state the crop window binds to: the multi-display group choices, the monitor grid, the
 * resolution and direction choices, and the list of crop jobs. The constructor fills the group
 * list with a placeholder first entry and loads the resolution and direction tables from Define.
 * The presenter then assigns the commands, subscribes to ContentsDroped and sets the starting
 * grid. Setting Column or Row recomputes IsAvailable from their product.
 */
using AuthoringTool.Properties;
using Garlatix;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

namespace AuthoringTool
{
    /// <summary>
    /// クロップコンテンツウインドウビューモデル
    /// </summary>
    public class CropContentWindowModel : ViewModel
    {
        #region コマンド

        /// <summary>
        /// 開く
        /// </summary>
        public ICommand OpenCommand { get; set; }

        /// <summary>
        /// 詳細
        /// </summary>
        public ICommand DetailCommand { get; set; }

        /// <summary>
        /// キャンセル
        /// </summary>
        public ICommand CancelCommand { get; set; }

        /// <summary>
        /// 呼出し
        /// </summary>
        public ICommand LoadCommand { get; set; }

        #endregion

        #region メンバ変数

        /// <summary>
        /// Groups from the device manager, with a placeholder entry at position 0 added by the
        /// constructor.
        /// </summary>
        private List<MultiDisplayGroup> _groupList;

        private MultiDisplayGroup _selectedGroup;

        /// <summary>
        /// Position in GroupList. Position 0 is the placeholder, and the presenter's CanExecute for
        /// LoadCommand refuses it.
        /// </summary>
        private int _groupIndex;

        private int _column;

        private int _row;

        private bool _isAvailable;

        private Dictionary<ResolutionKey, LayoutResolution> _resolutionItems;

        private ResolutionKey _selectedResolution;

        private Dictionary<LayoutDirection, string> _directionItems;

        /// <summary>
        /// A position in the enumeration order of ResolutionItems, not a ResolutionKey. The
        /// presenter's LoadGroupSettings turns a key into this position.
        /// </summary>
        private int _resolutionIndex;

        private LayoutDirection _selectedDirection;

        /// <summary>
        /// Rebuilt by the presenter from the crop job manager's queue. Single items are removed
        /// from it when a job is cancelled.
        /// </summary>
        private ObservableCollection<CropFileModel> _jobList;

        private int _directionIndex;

        #endregion

        #region プロパティ

        /// <summary>
        /// グループリスト
        /// </summary>
        public List<MultiDisplayGroup> GroupList
        {
            get { return _groupList; }
            set { SetValue(ref _groupList, value, nameof(GroupList)); }
        }

        /// <summary>
        /// 選択グループ
        /// </summary>
        public MultiDisplayGroup SelectedGroup
        {
            get { return _selectedGroup; }
            set { SetValue(ref _selectedGroup, value, nameof(SelectedGroup)); }
        }

        /// <summary>
        /// グループインデックス
        /// </summary>
        public int GroupIndex
        {
            get { return _groupIndex; }
            set { SetValue(ref _groupIndex, value, nameof(GroupIndex)); }
        }

        /// <summary>
        /// 列モニター数
        /// </summary>
        public int Column
        {
            get { return _column; }
            set
            {
                // The value is stored before MonitorSettingChanged runs, so the check reads the
                // new column count together with the current row count.
                SetValue(ref _column, value, nameof(Column));
                MonitorSettingChanged();
            }
        }

        /// <summary>
        /// 行モニター数
        /// </summary>
        public int Row
        {
            get { return _row; }
            set
            {
                // Same order as Column. While only one of the two has been assigned, the product
                // uses the other's current value, which is 0 before its first assignment.
                SetValue(ref _row, value, nameof(Row));
                MonitorSettingChanged();
            }
        }

        /// <summary>
        /// クロップ利用可能設定
        /// </summary>
        public bool IsAvailable
        {
            get { return _isAvailable; }
            set { SetValue(ref _isAvailable, value, nameof(IsAvailable)); }
        }

        /// <summary>
        /// 解像度情報
        /// </summary>
        public Dictionary<ResolutionKey, LayoutResolution> ResolutionItems
        {
            get { return _resolutionItems; }
            set { SetValue(ref _resolutionItems, value, nameof(ResolutionItems)); }
        }

        /// <summary>
        /// 解像度情報取得キー値
        /// </summary>
        public ResolutionKey SelectedResolution
        {
            get { return _selectedResolution; }
            set { SetValue(ref _selectedResolution, value, nameof(SelectedResolution)); }
        }

        /// <summary>
        /// 解像度インデックス
        /// </summary>
        public int ResolutionIndex
        {
            get { return _resolutionIndex; }
            set { SetValue(ref _resolutionIndex, value, nameof(ResolutionIndex)); }
        }

        /// <summary>
        /// 向きリスト
        /// </summary>
        public Dictionary<LayoutDirection, string> DirectionItems
        {
            get { return _directionItems; }
            set { SetValue(ref _directionItems, value, nameof(DirectionItems)); }
        }

        /// <summary>
        /// 向き取得キー
        /// </summary>
        public LayoutDirection SelectedDirection
        {
            get { return _selectedDirection; }
            set { SetValue(ref _selectedDirection, value, nameof(SelectedDirection)); }
        }

        /// <summary>
        /// クロップを行うファイルリスト
        /// </summary>
        public ObservableCollection<CropFileModel> JobList
        {
            get { return _jobList; }
            set { SetValue(ref _jobList, value, nameof(JobList)); }
        }

        /// <summary>
        /// 向きインデックス
        /// </summary>
        public int DirectionIndex
        {
            get { return _directionIndex; }
            set { SetValue(ref _directionIndex, value, nameof(DirectionIndex)); }
        }

        /// <summary>
        /// コントロールリスト
        /// </summary>
        public ObservableCollection<object> ControlItems { get; set; }
        #endregion

        #region イベント

        /// <summary>
        /// Public delegate field raised with the dropped data. The presenter queues files only when
        /// the payload is a List&lt;string&gt;.
        /// </summary>
        public System.EventHandler<object> ContentsDroped;

        #endregion

        #region コンストラクタ
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public CropContentWindowModel()
        {
            // Copies the groups into a List so that a placeholder can be inserted in front of
            // them.
            GroupList = ProjectManager.GetDeviceManager().GetAllMultiDisplayGroups().ToList();

            // The entry with the no-selection label takes index 0, so GroupIndex 0 means that no
            // group is chosen.
            GroupList.Insert(0, new MultiDisplayGroup(Resources.Combo_NoSelect));

            GroupIndex = 0;

            ControlItems = new ObservableCollection<object>();

            JobList = new ObservableCollection<CropFileModel>();

            DirectionItems = Define.DirectionTextDic;

            ResolutionItems = Define.ResolutionList;

            // Selects the second entry in the resolution dictionary's enumeration order. The
            // presenter later also sets SelectedResolution directly.
            ResolutionIndex = 1;
        } 
        #endregion

        #region メソッド

        /// <summary>
        /// モニター設定変更時の処理
        /// </summary>
        private void MonitorSettingChanged()
        {
            // IsAvailable is true only when Column times Row lies inside the inclusive range from
            // MultiDisplay_MinMonitorNum to MultiDisplay_MaxMonitorNum. For the starting 2x2 grid
            // the product checked is 4.
            if (Column * Row < Define.MultiDisplay_MinMonitorNum || Column * Row > Define.MultiDisplay_MaxMonitorNum)
            {
                IsAvailable = false;
            }
            else
            {
                IsAvailable = true;
            }
        }

        #endregion
    }
}
