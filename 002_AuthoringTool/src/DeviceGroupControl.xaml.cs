using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Garlatix;

namespace AuthoringTool
{
    /// <summary>
    /// デバイスグループのリスト表示とデバイスのリスト表示のコントロール
    /// </summary>
    public partial class DeviceGroupControl : UserControl {
        /// <summary>
        /// ドラッグ＆ドロップのデータ形式 デバイス
        /// </summary>
        private const string DragDataObjectFormatDevice = "Devices";

        #region プロパティ

        public static readonly DependencyProperty EditButtonProperty = DependencyProperty.Register(
            "EditButton", typeof(ICommand), typeof(DeviceGroupControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Bound as the Command of the EditGroup button.
        /// </summary>
        public ICommand EditButton {
            get {
                return (ICommand)GetValue(EditButtonProperty);
            }
            set {
                SetValue(EditButtonProperty, value);
            }
        }
        
        public static readonly DependencyProperty DeviceGroupListProperty = DependencyProperty.Register(
            "DeviceGroupList", typeof(IList), typeof(DeviceGroupControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public IList DeviceGroupList {
            get {
                return (IList)GetValue(DeviceGroupListProperty);
            }
            set {
                SetValue(DeviceGroupListProperty, value);
            }
        }

        /// <summary>
        /// The default of -1 means no group is selected.
        /// </summary>
        public static readonly DependencyProperty SelectedGroupIndexProperty = DependencyProperty.Register(
            "SelectedGroupIndex", typeof(int), typeof(DeviceGroupControl), new FrameworkPropertyMetadata(-1, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// 選択されたデバイスグループのインデックス
        /// </summary>
        public int SelectedGroupIndex
        {
            get
            {
                return (int) GetValue(SelectedGroupIndexProperty);
            }
            set
            {
                SetValue(SelectedGroupIndexProperty, value);
            }
        }

        public static readonly DependencyProperty SelectedGroupItemProperty = DependencyProperty.Register(
            "SelectedGroupItem", typeof(IDeviceGroupListItemModel), typeof(DeviceGroupControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// 選択されたデバイスグループ項目
        /// </summary>
        public IDeviceGroupListItemModel SelectedGroupItem
        {
            get
            {
                return (IDeviceGroupListItemModel) GetValue(SelectedGroupItemProperty);
            }
            set
            {
                SetValue(SelectedGroupItemProperty, value);
            }
        }

        public static readonly DependencyProperty GroupedDeviceListProperty = DependencyProperty.Register(
            "GroupedDeviceList", typeof(IList), typeof(DeviceGroupControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// グループ化されたデバイスのリスト
        /// </summary>
        public IList GroupedDeviceList
        {
            get
            {
                return (IList) GetValue(GroupedDeviceListProperty);
            }
            set
            {
                SetValue(GroupedDeviceListProperty, value);
            }
        }

        public static readonly DependencyProperty FilterTextProperty = DependencyProperty.Register(
            "FilterText", typeof(string), typeof(DeviceGroupControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// デバイスグループを絞り込むキーワード
        /// </summary>
        public string FilterText
        {
            get
            {
                return (string) GetValue(FilterTextProperty);
            }
            set
            {
                SetValue(FilterTextProperty, value);
            }
        }

        public static readonly DependencyProperty DeviceListProperty = DependencyProperty.Register(
            "DeviceList", typeof(IList), typeof(DeviceGroupControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// デバイスのリスト
        /// </summary>
        public IList DeviceList
        {
            get
            {
                return (IList) GetValue(DeviceListProperty);
            }
            set
            {
                SetValue(DeviceListProperty, value);
            }
        }
        #endregion

        #region イベント
        /// <summary>
        /// グループ化されたデバイスリストにドロップイベント
        /// </summary>
        public event EventHandler<IList> DevicesDropped;
        #endregion

        #region プライベートフィールド
        /// <summary>
        /// 左クリックされた座標
        /// </summary>
        private Point? _lastPressedPoint = null;
        /// <summary>
        /// Null until a header of GroupView is clicked; until then DeviceGroupListUpdated applies
        /// no sort.
        /// </summary>
        private SortInfo _sortInfo;
        #endregion

        #region プライベートメソッド

        private void GroupView_Sorting(object sender, DataGridSortingEventArgs e)
        {
            int columnIndex = GroupView.Columns.IndexOf(e.Column);
            // The Sorting event runs before the DataGrid flips the column's arrow, so the
            // direction saved here is the one the grid is about to apply: Ascending becomes
            // Descending, and Descending or no sort yet becomes Ascending.
            ListSortDirection direction = e.Column.SortDirection == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending;
            _sortInfo = new SortInfo(columnIndex, direction);
        }

        /// <summary>
        /// 引数の名前のデバイスグループを選択
        /// </summary>
        /// <param name="nextGroupName"></param>
        private void ChangeDeviceGroupSelection(string nextGroupName)
        {
            int selectedIndex = -1;
            // The index is taken from the default view, which holds the rows in their displayed,
            // sorted order, so it matches GroupView.SelectedIndex; an index from DeviceGroupList
            // would point at the wrong row once sorted.
            List<IDeviceGroupListItemModel> groups = CollectionViewSource.GetDefaultView(GroupView.ItemsSource).Cast<IDeviceGroupListItemModel>().ToList();
            // string.Compare is case-sensitive and culture-aware; with duplicate names the first
            // one in view order wins.
            IDeviceGroupListItemModel nextGroup = groups.FirstOrDefault(group => string.Compare(group.Name, nextGroupName) == 0);
            if (nextGroup != null)
            {
                selectedIndex = groups.IndexOf(nextGroup);
            }
            // -1 clears the selection when no group has the given name.
            GroupView.SelectedIndex = selectedIndex;
        }
        #endregion
        #region パブリックメソッド
        /// <summary>
        /// DeviceGroupListが更新された後、
        /// 引数のデバイスグループを選択
        /// </summary>
        /// <param name="nextGroupName"></param>
        public void DeviceGroupListUpdated(string nextGroupName)
        {
            if (_sortInfo != null)
            {
                // Restores the header arrow and the view's sort from the last header click, so a
                // refreshed list keeps the order the user chose.
                GroupView.Columns[_sortInfo.ColumnIndex].SortDirection = _sortInfo.SortDirection;
                var sortPropertyPath = GroupView.Columns[_sortInfo.ColumnIndex].SortMemberPath;
                // Cleared first so the view holds only this one sort key.
                GroupView.Items.SortDescriptions.Clear();
                GroupView.Items.SortDescriptions.Add(new SortDescription(sortPropertyPath, _sortInfo.SortDirection));
            }
            ChangeDeviceGroupSelection(nextGroupName);
        }
        #endregion

        #region イベントハンドラ
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public DeviceGroupControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// グループ化されたデバイスリストにドロップイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnGroupedDeviceListPreviewDrop(object sender, DragEventArgs e)
        {
            // Clears the press point so a drop cannot leave a stale drag start behind.
            _lastPressedPoint = null;
            // Only data in the "Devices" format is handled; any other drop is left unhandled.
            if (e.Data.GetData(DragDataObjectFormatDevice) is IList elements) {
                // ドロップ処理を実施する
                DevicesDropped?.Invoke(this, elements); 
                e.Handled = true;
            }
        }

        /// <summary>
        /// ドラッグ＆ドロップ開始
        /// </summary>
        /// <param name="deviceListView"></param>
        private void StartDragMove(DataGrid deviceListView)
        {
            // Checked again because StartDragMove reads the live mouse state rather than the
            // event's.
            if (Mouse.LeftButton != MouseButtonState.Pressed || !_lastPressedPoint.HasValue) {
                _lastPressedPoint = null;
                return;
            }
            Point currentPosition = Mouse.GetPosition(deviceListView);

            List<object> elements = new List<object>();
            foreach (object item in deviceListView.Items)
            {
                // Only items with a bool IsSelected property set to true are dragged; other items
                // are skipped, not rejected.
                if (item.GetType().GetProperty("IsSelected")?.GetValue(item) is bool isSelected && isSelected)
                {
                    elements.Add(item);
                }
            }

            if (elements.Count > 0) {
                // 選択された行がある場合
                DataObject dataObject = new DataObject(DragDataObjectFormatDevice, elements);
                // ドラッグ＆ドロップを開始
                DragDrop.DoDragDrop(deviceListView, dataObject, DragDropEffects.Copy);
            }
        }

        /// <summary>
        /// データグリッドの行の選択状態を変更
        /// </summary>
        /// <param name="dataGrid"></param>
        /// <param name="e"></param>
        private void ChangeCheckBoxStateOnRow(DataGrid dataGrid, MouseButtonEventArgs e)
        {
            Point position = e.GetPosition(dataGrid);
            HitTestResult hitTestResult = VisualTreeHelper.HitTest(dataGrid, position);
            if (hitTestResult == null) {
                // マウスポインタが何もないところにある=範囲外をクリック
                return;
            }

            DataGridRow dataGridRow = hitTestResult.VisualHit.GetVisualParent<DataGridRow>();

            // A click on the CheckBox itself is skipped because the CheckBox already toggles
            // itself, and a second toggle would undo it. A null row makes the comparison false, so
            // clicks outside a data row do nothing.
            if (hitTestResult.VisualHit.GetVisualParent<CheckBox>() == null && dataGridRow?.GetIndex() >= 0) {
                CheckBox checkBox = dataGridRow.GetVisualChild<CheckBox>();
                if (checkBox != null) {
                    // An unset (null) state is treated as unchecked and becomes checked.
                    checkBox.IsChecked = !(checkBox.IsChecked == true);
                }
            }
        }

        /// <summary>
        /// グループ化されたデバイスリストのアイテムをクリックしたイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnGroupedDeviceListClick(object sender, MouseButtonEventArgs e)
        {
            if (!(sender is DataGrid deviceGroupListView))
            {
                return;
            }
            ChangeCheckBoxStateOnRow(deviceGroupListView, e);
        }

        /// <summary>
        /// マウスの押ボタンを押したとき
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnDeviceListPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!(sender is DataGrid deviceListView))
            {
                return;
            }

            Point position = e.GetPosition(deviceListView);
            HitTestResult hitTestResult = VisualTreeHelper.HitTest(deviceListView, position);
            if (hitTestResult == null) {
                // マウスポインタが何もないところにある=範囲外をクリック
                return;
            }

            DataGridRow dataGridRow = hitTestResult.VisualHit.GetVisualParent<DataGridRow>();
            // A press point is kept only when the press lands on a data row, so a drag can only
            // start from a row.
            if (dataGridRow?.GetIndex() >= 0)
            {
                // リストの行を左クリックしたら
                _lastPressedPoint = position;
            }
            else
            {
                _lastPressedPoint = null;
            }
        }

        /// <summary>
        /// マウスの押ボタンを離したイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnDeviceListPreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Cleared before the toggle so any later move without a new press never starts a drag.
            _lastPressedPoint = null;
            if (!(sender is DataGrid dataGrid))
            {
                return;
            }
            ChangeCheckBoxStateOnRow(dataGrid, e);
        }

        /// <summary>
        /// マウスのカーソルを移動したイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnDeviceListPreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (!(sender is DataGrid deviceListView))
            {
                return;
            }

            // Moves with the button up, or without a press on a row, also drop the stored point.
            if (e.LeftButton != MouseButtonState.Pressed || !_lastPressedPoint.HasValue)
            {
                _lastPressedPoint = null;
                return;
            }

            Point position = e.GetPosition(deviceListView);
            // 押始めた座標のx,y座標から現在の座標までの距離を計算
            double distance = Math.Sqrt(Math.Pow((position.X - _lastPressedPoint.Value.X), 2) +
                                        Math.Pow((position.Y - _lastPressedPoint.Value.Y), 2));
            
            // The threshold is in device-independent units relative to the grid. For example, a
            // move from (10,10) to (11,11) gives a distance of about 1.41 and starts a drag, while
            // (10,10) to (11,10) gives 1 and does not.
            if (distance > 1) {
                // ドラッグ開始とみなす
                StartDragMove(deviceListView);
            }
        }
        #endregion
    }
}
