using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Garlatix;

namespace AuthoringTool
{
    /// <summary>
    /// ProgramGroupControl.xaml の相互作用ロジック
    /// </summary>
    public partial class ProgramGroupControl : UserControl
    {
        public static readonly DependencyProperty EditButtonProperty = DependencyProperty.Register("EditButton", typeof(ICommand), typeof(ProgramGroupControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public static readonly DependencyProperty ProgramGroupListProperty = DependencyProperty.Register("ProgramGroupList", typeof(IList), typeof(ProgramGroupControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public static readonly DependencyProperty SelectedGroupIndexProperty = DependencyProperty.Register("SelectedGroupIndex", typeof(int), typeof(ProgramGroupControl), new FrameworkPropertyMetadata(-1, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public static readonly DependencyProperty SelectedGroupItemProperty = DependencyProperty.Register("SelectedGroupItem", typeof(IProgramGroupListItemModel), typeof(ProgramGroupControl), new FrameworkPropertyMetadata(default(object), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public static readonly DependencyProperty GroupedProgramListProperty = DependencyProperty.Register("GroupedProgramList", typeof(IList), typeof(ProgramGroupControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public static readonly DependencyProperty FilterTextProperty = DependencyProperty.Register("FilterText", typeof(string), typeof(ProgramGroupControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public static readonly DependencyProperty ProgramListProperty = DependencyProperty.Register("ProgramList", typeof(IList), typeof(ProgramGroupControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public ICommand EditButton
        {
            get { return (ICommand)GetValue(EditButtonProperty); }
            set { SetValue(EditButtonProperty, value); }
        }

        public IList ProgramGroupList
        {
            get { return (IList)GetValue(ProgramGroupListProperty); }
            set { SetValue(ProgramGroupListProperty, value); }
        }

        public int SelectedGroupIndex
        {
            get { return (int)GetValue(SelectedGroupIndexProperty); }
            set { SetValue(SelectedGroupIndexProperty, value); }
        }

        public IProgramGroupListItemModel SelectedGroupItem
        {
            get { return (IProgramGroupListItemModel)GetValue(SelectedGroupItemProperty); }
            set { SetValue(SelectedGroupItemProperty, value); }
        }

        public IList GroupedProgramList
        {
            get { return (IList)GetValue(GroupedProgramListProperty); }
            set { SetValue(GroupedProgramListProperty, value); }
        }

        public string FilterText
        {
            get { return (string)GetValue(FilterTextProperty); }
            set { SetValue(FilterTextProperty, value); }
        }

        public IList ProgramList
        {
            get { return (IList)GetValue(ProgramListProperty); }
            set { SetValue(ProgramListProperty, value); }
        }

        public event EventHandler<IList> ProgramsDropped;

        /// <summary>
        /// Sorting fires before the DataGrid flips the column's direction, so the new direction is
        /// the opposite of the current one, and an unsorted column becomes Ascending. For example,
        /// a column now Descending is recorded as Ascending.
        /// </summary>
        private void GroupView_Sorting(object sender, DataGridSortingEventArgs e)
        {
            var columnIndex = GroupView.Columns.IndexOf(e.Column);
            var sortDirection = ListSortDirection.Ascending;
            if (e.Column.SortDirection != null)
            {
                sortDirection =
                    e.Column.SortDirection == ListSortDirection.Descending
                        ? ListSortDirection.Ascending
                        : ListSortDirection.Descending;
            }
            // Kept so ProgramGroupListUpdated can reapply the same sort after the group list is
            // refreshed.
            _sortInfo = new SortInfo(columnIndex, sortDirection);
        }

        public ProgramGroupControl()
        {
            InitializeComponent();
        }

        private const string DragDataObjectFormat = "Programs";
        private Point? _lastPressedPoint;
        private SortInfo _sortInfo;
        /// <summary>
        /// Only data in the "Programs" format is handled; other drops stay unhandled. The press
        /// point is cleared so the next move cannot start a new drag.
        /// </summary>
        private void OnGroupedProgramListPreviewDrop(object sender, DragEventArgs e)
        {
            _lastPressedPoint = null;
            if (e.Data.GetData(DragDataObjectFormat) is IList droppedItems)
            {
                ProgramsDropped?.Invoke(this, droppedItems);
                e.Handled = true;
            }
        }
        /// <summary>
        /// Dragging starts only while the button is still held after a press on a row. Rows whose
        /// item has no bool IsSelected property equal to true are left out, and an empty selection
        /// starts no drag.
        /// </summary>
        private void StartDragMove(DataGrid programListView)
        {
            if (Mouse.LeftButton != MouseButtonState.Pressed || !_lastPressedPoint.HasValue)
            {
                _lastPressedPoint = null;
                return;
            }

            var mousePosition = Mouse.GetPosition(programListView);
            var dragItems = new List<object>();
            foreach (var item in programListView.Items)
            {
                var isSelected = item.GetType().GetProperty("IsSelected")?.GetValue(item);
                if (isSelected is bool b && b)
                {
                    dragItems.Add(item);
                }
            }

            if (dragItems.Count <= 0)
                return;

            var dataObject = new DataObject(DragDataObjectFormat, dragItems);
            DragDrop.DoDragDrop(programListView, dataObject, DragDropEffects.Copy);
        }

        /// <summary>
        /// A click that lands on the CheckBox itself is skipped so its own toggle isn't undone.
        /// Hits outside a data row also do nothing, because a null row makes the comparison false.
        /// </summary>
        private void ChangeCheckBoxStateOnRow(DataGrid dataGrid, MouseButtonEventArgs e)
        {
            var position = e.GetPosition(dataGrid);
            var result = VisualTreeHelper.HitTest(dataGrid, position);
            if (result == null)
                return;

            var row = result.VisualHit.GetVisualParent<DataGridRow>();
            if (result.VisualHit.GetVisualParent<CheckBox>() == null && row?.GetIndex() >= 0)
            {
                var checkBox = row.GetVisualChild<CheckBox>();
                if (checkBox != null)
                    checkBox.IsChecked = !(checkBox.IsChecked == true);
            }
        }

        /// <summary>
        /// The sort must be reapplied before selecting, because the selection index is taken from
        /// the sorted view.
        /// </summary>
        public void ProgramGroupListUpdated(string nextGroupName)
        {
            if (_sortInfo != null)
            {
                // Setting SortDirection only shows the header arrow; the SortDescription below
                // does the actual ordering.
                GroupView.Columns[_sortInfo.ColumnIndex].SortDirection = _sortInfo.SortDirection;
                var propertyPath = GroupView.Columns[_sortInfo.ColumnIndex].SortMemberPath;
                // Cleared first so the rebuilt view is ordered by a single column.
                GroupView.Items.SortDescriptions.Clear();
                GroupView.Items.SortDescriptions.Add(new SortDescription(propertyPath, _sortInfo.SortDirection));
            }
            ChangeProgramGroupSelection(nextGroupName);
        }

        /// <summary>
        /// The index comes from the default view, so it matches the displayed order rather than the
        /// source list order. Every item must be an IProgramGroupListItemModel or Cast throws. With
        /// duplicate names the first match wins, and no match gives -1, which clears the selection.
        /// </summary>
        private void ChangeProgramGroupSelection(string nextGroupName)
        {
            var nextIndex = -1;
            var groups = CollectionViewSource.GetDefaultView(GroupView.ItemsSource).Cast<IProgramGroupListItemModel>().ToList();
            var selectedItem = groups.FirstOrDefault(group => string.Compare(group.Name, nextGroupName) == 0);
            if (selectedItem != null)
            {
                nextIndex = groups.IndexOf(selectedItem);
            }
            GroupView.SelectedIndex = nextIndex;
        }

        private void OnGroupedProgramListClick(object sender, MouseButtonEventArgs e)
        {
            if (sender is DataGrid programListView)
            {
                ChangeCheckBoxStateOnRow(programListView, e);
            }
        }

        /// <summary>
        /// A press point is kept only when the press is on a data row, so presses on headers or
        /// empty space never start a drag.
        /// </summary>
        private void OnProgramListPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is DataGrid programListView)
            {
                var position = e.GetPosition(programListView);
                var result = VisualTreeHelper.HitTest(programListView, position);
                if (result == null)
                    return;

                var row = result.VisualHit.GetVisualParent<DataGridRow>();
                if (row?.GetIndex() >= 0)
                {
                    _lastPressedPoint = position;
                    return;
                }

                _lastPressedPoint = null;
            }
        }

        private void OnProgramListPreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Cleared so a later move without a new press cannot start a drag.
            _lastPressedPoint = null;
            if (sender is DataGrid programListView)
            {
                ChangeCheckBoxStateOnRow(programListView, e);
            }
        }

        private void OnProgramListPreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (sender is DataGrid programListView)
            {
                if (e.LeftButton != MouseButtonState.Pressed || !_lastPressedPoint.HasValue)
                {
                    _lastPressedPoint = null;
                    return;
                }

                var mousePosition = e.GetPosition(programListView);
                var distance = Math.Sqrt(Math.Pow(mousePosition.X - _lastPressedPoint.Value.X, 2) +
                                     Math.Pow(mousePosition.Y - _lastPressedPoint.Value.Y, 2));
                // Movement of just over one unit starts the drag. For example, (10,10) to (11,11)
                // gives about 1.41.
                if(distance > 1.0)
                    StartDragMove(programListView);
            }
        }
    }
}
