using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AuthoringTool
{
    /// <summary>
    /// CreateMultiControl.xaml の相互作用ロジック
    /// </summary>
    public partial class CreateMultiControl : UserControl
    {
        #region Members

        /// <summary>
        /// CreateMultiControl.IsAvailableChangedイベント
        /// この状態に応じて、IsEnableプロパティが操作される。</summary>
        public static RoutedEvent IsAvailableChangedEvent = System.Windows.EventManager.RegisterRoutedEvent(
            "IsAvailableChanged",
            RoutingStrategy.Tunnel,
            typeof(RoutedEventHandler),
            typeof(CreateMultiControl)
        );
        /// <summary>CreateMultiControl.IsAvailableChangedイベント </summary>
        public event RoutedEventHandler IsAvailableChanged
        {
            // Handlers are stored through the routed event system, so they run when the event is
            // raised on this control; with Tunnel routing, handlers on ancestors run before those
            // on this control.
            add { this.AddHandler(CreateMultiControl.IsAvailableChangedEvent, value); }
            remove { this.RemoveHandler(CreateMultiControl.IsAvailableChangedEvent, value); }
        }

        /// <summary> LoadMultiGroupプロパティを表すメンバ変数</summary>
        public bool LoadMultiGroup
        {
            // Write-only; false collapses the group row so it takes no space.
            set => this.LoadGroupArea.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
        }
        /// <summary> Raw要素を表すメンバ変数</summary>
        public int Rows => this.RowNumeric.Value;

        /// <summary> Columns要素を表すメンバ変数</summary>
        public int Columns => this.ColumnNumeric.Value;
        /// <summary> Resolution要素を表すメンバ変数. </summary>
        public ResolutionKey? Resolution
        {
            get
            {
                var res = ResolutionCombo.SelectedValue;
                if (res is ResolutionKey)
                    return (ResolutionKey)res;

                return null;
            }
        }

        /// <summary> Direction要素を表すメンバ変数。 </summary>
        public LayoutDirection? Direction
        {
            get
            {
                var dir = DirectionCombo.SelectedValue;
                if (dir is LayoutDirection)
                    return (LayoutDirection)dir;

                return null;
            }
        }

        /// <summary> IsAvailableプロパティを表すメンバ変数</summary>
        public bool IsAvailable
        {
            get { return _isAvailable; }
            // The label and the event change only when the value flips. The field starts false, so
            // an evaluation that finds the layout invalid before any valid one raises nothing and
            // leaves the label empty.
            private set
            {
                if (this._isAvailable != value)
                {
                    this._isAvailable = value;
                    ErrorLabel.Content = ((this._isAvailable) ? string.Empty : Properties.Resources.Label_Crop_Invalid);
                    this.RaiseIsAvailableChangedEvent();
                }
            }
        }
        /// <summary>IsAvailableプロパティを表すメンバ変数。</summary>
        private bool _isAvailable;
        #endregion

        #region Initialize & Finalize

        /// <summary>
        /// デフォルトコンストラクタ。
        /// </summary>
        public CreateMultiControl()
        {
            this.InitializeComponent();
        }

        #endregion

        #region Methods

        /// <summary>
        /// コンボボックスを初期化する。 </summary>
        /// <remarks> 解像度、向き、および複数台設定情報をそれぞれ ItemSourceに格納する。</remarks>
        private void InitializeCombo()
        {
            // 解像度/向き の設定可能項目をItemsSourceに代入
            ResolutionCombo.ItemsSource = Define.ResolutionList;
            DirectionCombo.ItemsSource = Define.DirectionTextDic;
            // 初期値は 標準 / 横 である。
            ResolutionCombo.SelectedIndex = 1;
            // Both ItemsSource values are set before either index, so the resolution selection is
            // evaluated with no direction yet (invalid), and this line's selection then evaluates
            // the full default layout.
            DirectionCombo.SelectedIndex = 0;

            var groupNames = new List<string>();
            // Index 0 is the no-selection entry, so saved groups start at index 1;
            // LoadGroupSetting and the update button rely on this.
            groupNames.Add(Properties.Resources.Combo_NoSelect);
            groupNames.AddRange(ProjectManager.GetDeviceManager().GetAllMultiDisplayGroups().Select(group => group.Name));
            GroupCombo.ItemsSource = groupNames;
            GroupCombo.SelectedIndex = 0;
        }

        /// <summary>
        /// 解像度、向き、行数、列数の変更が加えられた際に呼ばれる処理。
        /// サンプルを更新する。
        /// </summary>
        private void UpdateSample()
        {
            var rows = RowNumeric.Value;
            var columns = ColumnNumeric.Value;

            // The limits apply to the total number of displays, e.g. 2 rows by 3 columns gives 6.
            // A null resolution or direction means no item is selected or the value is not of the
            // expected type.
            if (rows * columns < Define.MultiDisplay_MinMonitorNum || rows * columns > Define.MultiDisplay_MaxMonitorNum 
                || Resolution == null || Direction == null)
            {
                IsAvailable = false;
                return;
            }

            // コンボボックス設定情報取得
            if (ResolutionCombo.SelectedValue is ResolutionKey)
            {
                var rev = (ResolutionKey)ResolutionCombo.SelectedValue;

                if (DirectionCombo.SelectedValue is LayoutDirection)
                {
                    var dir = (LayoutDirection)DirectionCombo.SelectedValue;

                    // サンプル呼出
                    Sample.Column = columns;
                    Sample.Row = rows;
                    Sample.ResolutionKey = rev;
                    Sample.Direction = dir;
                }
            }

            IsAvailable = true;
        }

        private void LoadGroupSetting()
        {
            if (this.GroupCombo.SelectedIndex <= 0)
                return;

            var groups = ProjectManager.GetDeviceManager().GetAllMultiDisplayGroups();
            var name = GroupCombo.SelectedValue.ToString();
            // Culture-sensitive, case-sensitive match; if names repeat, the first group wins.
            var group = groups.Where(g => string.Compare(g.Name, name) == 0).FirstOrDefault();
            if (group != null)
            {
                RowNumeric.Value = group.Rows;
                ColumnNumeric.Value = group.Columns;
                // Each selection that changes fires SelectionChanged, so the preview is
                // re-evaluated as each value is applied; the last evaluation sees all four.
                this.SelectedResolution(group.Resolution);
                this.SelectedDirection(group.Direction);
            }
        }

        /// <summary> CreateMultiControl::IsAvailableChangedイベントを強制的に発生させる。 </summary>
        private void RaiseIsAvailableChangedEvent()
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(CreateMultiControl.IsAvailableChangedEvent);
            this.RaiseEvent(newEventArgs);
        }

        #endregion

        #region EventHandlers

        private void ColumnNumeric_ValueChanged(object sender, RoutedEventArgs e)
        {
            UpdateSample();
        }

        private void RowNumeric_ValueChanged(object sender, RoutedEventArgs e)
        {
            UpdateSample();
        }

        private void ResolutionCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateSample();
        }

        private void DirectionCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateSample();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            InitializeCombo();
        }

        private void GroupCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Enabled only for a saved group, not the no-selection entry.
            this.UpdateButton.IsEnabled = (GroupCombo.SelectedIndex > 0) ? true : false;
        }

        private void UpdateButton_Click(object sender, RoutedEventArgs e)
        {
            this.LoadGroupSetting();
        }
        #endregion

        #region SelectedHelper
        private void SelectedResolution(ResolutionKey key)
        {
            // Requires ItemsSource to be this dictionary type. The list has the same enumeration
            // order as the combo's items, so the index matches; if the key is absent, the
            // selection stays unchanged.
            var items = (this.ResolutionCombo.ItemsSource as Dictionary<ResolutionKey, LayoutResolution>).ToList();
            for(int i=0;i<items.Count;i++)
            {
                if(items[i].Key == key)
                {
                    this.ResolutionCombo.SelectedIndex = i;
                }
            }
        }
        private void SelectedDirection(LayoutDirection key)
        {
            var items = (this.DirectionCombo.ItemsSource as Dictionary<LayoutDirection, string>).ToList();
            for (int i = 0; i < items.Count; i++)
            {
                if (items[i].Key == key)
                {
                    this.DirectionCombo.SelectedIndex = i;
                }
            }
        }
        #endregion
    }
}
