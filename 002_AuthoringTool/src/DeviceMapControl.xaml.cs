/*
 * Shows a map image on a canvas, with one mark per IMapDeviceModel in ItemsSource, placed at
 * fractional positions scaled by the image's rendered size. The canvas is rebuilt whenever
 * ItemsSource or the image size changes. A mouse press stores the pressed mark and point. Moving
 * past the system drag distance starts a drag with a following adorner, while releasing without a
 * drag toggles the item's selection. A drop turns the mouse position into a clamped 0 to 1
 * fraction and raises MapDeviceDropped. The control never changes the model itself.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace AuthoringTool
{
    /// <summary>
    /// A map image with the devices placed on it (positions 0.0 to 1.0 of the image). A device mark
    /// can be dragged to another place, a device from a DeviceList can be dropped on the map, and a
    /// click on a mark selects it.
    /// </summary>
    public partial class DeviceMapControl : UserControl
    {
        /// <summary>
        /// The same key is used to start a mark drag, to recognise it in DragOver and to read it
        /// back in Drop.
        /// </summary>
        private const string MapDeviceDragDataFormat = "MapDevice";

        /// <summary>
        /// The default of 100 means a scale of 1.0.
        /// </summary>
        public static readonly DependencyProperty ScaleValueProperty = DependencyProperty.Register(
            "ScaleValue", typeof(int), typeof(DeviceMapControl), new FrameworkPropertyMetadata(100, OnScaleValueChanged));

        /// <summary>
        /// The zoom in percent.
        /// </summary>
        public int ScaleValue
        {
            get { return (int)GetValue(ScaleValueProperty); }
            set { SetValue(ScaleValueProperty, value); }
        }

        public static readonly DependencyProperty MapImagePathProperty = DependencyProperty.Register(
            "MapImagePath", typeof(string), typeof(DeviceMapControl), new FrameworkPropertyMetadata(null, OnMapImagePathChanged));

        public string MapImagePath
        {
            get { return (string)GetValue(MapImagePathProperty); }
            set { SetValue(MapImagePathProperty, value); }
        }

        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
            "ItemsSource", typeof(IEnumerable), typeof(DeviceMapControl), new FrameworkPropertyMetadata(null, (d, e) => ((DeviceMapControl)d).ArrangeDevices()));

        /// <summary>
        /// The devices on the map (IMapDeviceModel).
        /// </summary>
        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        /// <summary>
        /// A device was dropped on the map; the MapDevice holds its id and new position.
        /// </summary>
        public event EventHandler<MapDevice> MapDeviceDropped;

        public event EventHandler<EventArgs> MapDeviceSelectionChanged;

        private Point? _pressedPoint;
        private MapDeviceImage _pressedImage;
        private MapDeviceImageAdorner _dragAdorner;

        public DeviceMapControl()
        {
            InitializeComponent();
            // WPF does not call the change callback for a default value, so the initial scale is
            // applied here.
            MapScale.ScaleX = MapScale.ScaleY = ScaleValue / 100.0;
        }

        private static void OnScaleValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (DeviceMapControl)d;
            // Example: a ScaleValue of 150 sets both scale factors to 1.5.
            control.MapScale.ScaleX = control.MapScale.ScaleY = (int)e.NewValue / 100.0;
        }

        private static void OnMapImagePathChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (DeviceMapControl)d;
            var path = e.NewValue as string;
            BitmapImage bitmap = null;
            // A null, empty or missing path clears the image instead of throwing.
            if (!string.IsNullOrEmpty(path) && System.IO.File.Exists(path))
            {
                bitmap = new BitmapImage();
                bitmap.BeginInit();
                // Loaded at once so the image file is not kept open.
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                // GetFullPath turns a relative path into the absolute form a file Uri needs.
                bitmap.UriSource = new Uri(System.IO.Path.GetFullPath(path));
                bitmap.EndInit();
            }
            control.MapImage.Source = bitmap;
        }

        private void MapImage_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Mark positions are products of ActualWidth and ActualHeight, so they must be
            // recomputed after a resize.
            ArrangeDevices();
        }

        private void ArrangeDevices()
        {
            // Clearing the canvas drops the old marks together with their event handlers, so
            // handlers are not attached twice.
            DeviceCanvas.Children.Clear();
            if (ItemsSource == null)
            {
                return;
            }

            // The foreach casts each item, so an item that is not an IMapDeviceModel throws
            // InvalidCastException.
            foreach (IMapDeviceModel item in ItemsSource)
            {
                var image = new MapDeviceImage { DataContext = item };
                // Example: a PosX of 0.25 on an image 800 wide puts the mark's left edge at 200.
                Canvas.SetLeft(image, (double)item.PosX * MapImage.ActualWidth);
                Canvas.SetTop(image, (double)item.PosY * MapImage.ActualHeight);
                image.MouseLeftButtonDown += OnDeviceMouseDown;
                image.MouseMove += OnDeviceMouseMove;
                image.MouseLeftButtonUp += OnDeviceMouseUp;
                DeviceCanvas.Children.Add(image);
            }
        }

        private void OnDeviceMouseDown(object sender, MouseButtonEventArgs e)
        {
            _pressedImage = sender as MapDeviceImage;
            _pressedPoint = e.GetPosition(MapArea);
            // Handling the press keeps it from reaching the map area beneath the mark.
            e.Handled = true;
        }

        private void OnDeviceMouseMove(object sender, MouseEventArgs e)
        {
            // Moves only count while the left button is still down on the same mark that was
            // pressed.
            if (e.LeftButton != MouseButtonState.Pressed || !_pressedPoint.HasValue || _pressedImage != sender)
            {
                return;
            }

            var move = e.GetPosition(MapArea) - _pressedPoint.Value;
            // The drag waits until the move exceeds the system threshold on at least one axis, so
            // a small jitter still counts as a click.
            if (Math.Abs(move.X) < SystemParameters.MinimumHorizontalDragDistance && Math.Abs(move.Y) < SystemParameters.MinimumVerticalDragDistance)
            {
                return;
            }

            var image = _pressedImage;
            _pressedImage = null;
            // The press state is cleared before the drag starts, so the mouse-up that ends the
            // drag is not taken as a click.
            _pressedPoint = null;

            // A see-through copy of the mark follows the mouse over the map while dragging.
            var layer = AdornerLayer.GetAdornerLayer(DeviceCanvas);
            _dragAdorner = new MapDeviceImageAdorner(DeviceCanvas, new MapDeviceImage { DataContext = image.DataContext });
            // The layer can be null when the canvas has no adorner decorator above it. The drag
            // then runs without the following copy.
            layer?.Add(_dragAdorner);
            try
            {
                // DoDragDrop blocks until the drop or cancel, and the finally removes the adorner
                // in either case.
                DragDrop.DoDragDrop(image, new DataObject(MapDeviceDragDataFormat, image.DataContext), DragDropEffects.Move);
            }
            finally
            {
                layer?.Remove(_dragAdorner);
                _dragAdorner = null;
            }
        }

        private void OnDeviceMouseUp(object sender, MouseButtonEventArgs e)
        {
            // A press and release on the same mark without a drag is a click: it selects or
            // deselects the device.
            if (_pressedImage == sender && _pressedImage.DataContext is MapDeviceItem item)
            {
                // Selection lives on the item, and the event only reports that something changed.
                item.IsSelected = !item.IsSelected;
                MapDeviceSelectionChanged?.Invoke(this, EventArgs.Empty);
            }
            _pressedImage = null;
            _pressedPoint = null;
        }

        private void MapArea_DragOver(object sender, DragEventArgs e)
        {
            // Moving a mark is shown as Move and adding a device from the list as Copy. Any other
            // data is refused.
            if (e.Data.GetDataPresent(MapDeviceDragDataFormat))
            {
                e.Effects = DragDropEffects.Move;
            }
            else if (e.Data.GetDataPresent(DeviceList.DragDataObjectFormat))
            {
                e.Effects = DragDropEffects.Copy;
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }

            if (_dragAdorner != null)
            {
                // The adorner is placed at the mouse position relative to the canvas.
                var point = e.GetPosition(DeviceCanvas);
                _dragAdorner.LeftOffset = point.X;
                _dragAdorner.TopOffset = point.Y;
            }
            e.Handled = true;
        }

        private void MapArea_DragLeave(object sender, DragEventArgs e)
        {
            if (_dragAdorner != null)
            {
                // Leaving the map puts the adorner back at the canvas origin.
                _dragAdorner.LeftOffset = 0;
                _dragAdorner.TopOffset = 0;
            }
        }

        private void MapArea_Drop(object sender, DragEventArgs e)
        {
            // A zero size would make the divisions below produce NaN or infinity, so the drop is
            // ignored.
            if (MapImage.ActualWidth <= 0 || MapImage.ActualHeight <= 0)
            {
                return;
            }

            var point = e.GetPosition(MapImage);
            // Example: a drop at (1000, -20) on an 800 by 600 image gives (1, 0). Each fraction is
            // clamped into 0 to 1.
            var location = new Point(
                Math.Min(Math.Max(point.X / MapImage.ActualWidth, 0), 1),
                Math.Min(Math.Max(point.Y / MapImage.ActualHeight, 0), 1));

            MapDevice mapDevice = null;
            // Mark drags carry a MapDeviceItem and list drags carry a DeviceListItem. For a moved
            // mark, only its DeviceId is kept.
            if (e.Data.GetData(MapDeviceDragDataFormat) is MapDeviceItem item)
            {
                mapDevice = new MapDevice { DeviceId = item.MapDevice.DeviceId, PosX = (decimal)location.X, PosY = (decimal)location.Y };
            }
            else if (e.Data.GetData(DeviceList.DragDataObjectFormat) is DeviceListItem device)
            {
                mapDevice = new MapDevice(device.SourceDevice, location);
            }

            if (mapDevice != null)
            {
                MapDeviceDropped?.Invoke(this, mapDevice);
                // The drop is only marked handled when one of the two formats was recognised.
                e.Handled = true;
            }
        }
    }
}
