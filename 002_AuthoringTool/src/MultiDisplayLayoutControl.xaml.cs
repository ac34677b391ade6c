/*
 * Setting Group moves the PropertyChanged subscription to the new group and rebuilds the grid, and
 * any later group change except Name or InTransfer rebuilds it again. The grid is sized only after
 * the host has passed an area to LayoutControlSizeChanged, and it is re-sized after each rebuild.
 * Each cell carries its screen index in Tag, so a drop becomes AddDevice(device, index) on the
 * group. Delete requests routed up from any cell become RemoveDevice with the device id, and if
 * the group then reports a change the grid is rebuilt.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace AuthoringTool
{
    /// <summary>
    /// The screens of a multi-display group, row by row, each showing the device placed on it. A
    /// device dragged from the window's device list onto a screen is placed there; a screen's
    /// delete button takes its device off the group.
    /// </summary>
    public partial class MultiDisplayLayoutControl : UserControl
    {
        /// <summary>
        /// The default is null, which leaves the grid empty; OnGroupChanged runs on every change of
        /// the value.
        /// </summary>
        public static readonly DependencyProperty GroupProperty = DependencyProperty.Register(
            "Group", typeof(MultiDisplayGroupModel), typeof(MultiDisplayLayoutControl), new FrameworkPropertyMetadata(null, OnGroupChanged));

        /// <summary>
        /// The group being edited.
        /// </summary>
        public MultiDisplayGroupModel Group
        {
            get { return (MultiDisplayGroupModel)GetValue(GroupProperty); }
            set { SetValue(GroupProperty, value); }
        }

        /// <summary>
        /// The last area given to LayoutControlSizeChanged; both stay 0 until then, and UpdateSize
        /// does nothing while either is 0.
        /// </summary>
        private double _areaWidth;
        private double _areaHeight;

        public MultiDisplayLayoutControl()
        {
            InitializeComponent();
            // Listening on the control rather than on each cell also covers the cells that later
            // rebuilds create.
            AddHandler(MultiDisplayItemControl.DeleteDeviceEvent, new RoutedEventHandler(OnDeleteDeviceRequest));
        }

        /// <summary>
        /// Fits the screens into the given area, keeping each screen's aspect ratio.
        /// </summary>
        public void LayoutControlSizeChanged(double width, double height)
        {
            _areaWidth = width;
            _areaHeight = height;
            UpdateSize();
        }

        private static void OnGroupChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (MultiDisplayLayoutControl)d;
            // Unsubscribing the replaced group stops its changes from rebuilding this control's
            // grid.
            if (e.OldValue is MultiDisplayGroupModel oldGroup)
            {
                oldGroup.PropertyChanged -= control.OnGroupPropertyChanged;
            }
            if (e.NewValue is MultiDisplayGroupModel newGroup)
            {
                newGroup.PropertyChanged += control.OnGroupPropertyChanged;
            }
            // Also runs when the new value is null, and then it only clears the cells.
            control.UpdateLayoutGrid();
        }

        private void OnGroupPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Those two properties leave the layout as it is; any other name, including an
            // all-properties notice, rebuilds.
            if (e.PropertyName != nameof(MultiDisplayGroupModel.Name) && e.PropertyName != nameof(MultiDisplayGroupModel.InTransfer))
            {
                UpdateLayoutGrid();
            }
        }

        private void UpdateLayoutGrid()
        {
            // Cleared first, so a null or unavailable group leaves no cells, and the old cells go
            // together with their Drop handlers.
            LayoutGrid.Children.Clear();
            var group = Group;
            if (group == null || !group.IsAvailable)
            {
                return;
            }

            LayoutGrid.Rows = group.Rows;
            LayoutGrid.Columns = group.Columns;
            // One cell per screen index, from 0 to Rows*Columns-1. For example, 2 rows by 3
            // columns gives indexes 0 to 5, each holding the device that the group has at that
            // index.
            for (int index = 0; index < group.Rows * group.Columns; index++)
            {
                var cell = new MultiDisplayItemControl
                {
                    Device = group.SourceGroup.GetDevice(index),
                    Tag = index,
                    AllowDrop = true,
                    BorderBrush = System.Windows.Media.Brushes.Gray,
                    BorderThickness = new Thickness(1)
                };
                cell.Drop += OnCellDrop;
                LayoutGrid.Children.Add(cell);
            }
            // Rows or Columns may have changed, so the size is worked out again.
            UpdateSize();
        }

        private void UpdateSize()
        {
            var group = Group;
            // This guard also covers a call before the first LayoutControlSizeChanged.
            if (group == null || !group.IsAvailable || _areaWidth <= 0 || _areaHeight <= 0)
            {
                return;
            }

            // One screen's width over its height: the resolution's ratio, turned for a vertical
            // screen.
            var resolution = Define.ResolutionList[group.Resolution];
            double ratio = (double)resolution.WidthScale / resolution.HeightScale;
            if (group.Direction == LayoutDirection.Vertical)
            {
                ratio = 1 / ratio;
            }

            // Fits the width first, then falls back to the height if the result is too tall. With
            // an area of 1200x600, 3 columns, 2 rows and a ratio of 16/9, each cell is 400x225 and
            // the grid 1200x450. With an area of 1200x300, 450 is more than 300, so each cell is
            // 266.67x150 and the grid 800x300.
            double cellWidth = _areaWidth / group.Columns;
            double cellHeight = cellWidth / ratio;
            if (cellHeight * group.Rows > _areaHeight)
            {
                cellHeight = _areaHeight / group.Rows;
                cellWidth = cellHeight * ratio;
            }
            LayoutGrid.Width = cellWidth * group.Columns;
            LayoutGrid.Height = cellHeight * group.Rows;
        }

        private void OnCellDrop(object sender, DragEventArgs e)
        {
            // Only a Device stored under DEV_DRAG_DATA_FMT is taken; other drops stay unhandled.
            if (Group != null && sender is MultiDisplayItemControl cell
                && e.Data.GetData(MultiDisplayGroupWindow.DEV_DRAG_DATA_FMT) is Device device)
            {
                // Tag holds the screen index set in UpdateLayoutGrid.
                Group.AddDevice(device, (int)cell.Tag);
                e.Handled = true;
            }
        }

        private void OnDeleteDeviceRequest(object sender, RoutedEventArgs e)
        {
            // The device id comes only with DeleteDeviceRequestEventArgs, so other args are left
            // unhandled.
            if (Group != null && e is DeleteDeviceRequestEventArgs request)
            {
                Group.RemoveDevice(request.DeviceID);
                e.Handled = true;
            }
        }
    }
}
