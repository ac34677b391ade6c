/*
 * Each of the four dependency properties redraws the whole grid when it changes, and the
 * constructor draws once with the defaults (1 by 1, FullHD, horizontal). A redraw throws away
 * every monitor Border and builds new ones. The scale uses Width and Height as they stand at that
 * moment, because changes to them are not hooked here.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace AuthoringTool
{
    /// <summary>
    /// A drawing of a multi-display wall: Row by Column monitors of the resolution's shape, turned
    /// for a vertical direction, numbered in row order, scaled into the control's Width and Height.
    /// </summary>
    public partial class MultiDisplaySample : UserControl
    {
        public static readonly DependencyProperty ColumnProperty = DependencyProperty.Register(
            nameof(Column), typeof(int), typeof(MultiDisplaySample), new FrameworkPropertyMetadata(1, OnLayoutChanged));

        public static readonly DependencyProperty RowProperty = DependencyProperty.Register(
            nameof(Row), typeof(int), typeof(MultiDisplaySample), new FrameworkPropertyMetadata(1, OnLayoutChanged));

        public static readonly DependencyProperty ResolutionKeyProperty = DependencyProperty.Register(
            nameof(ResolutionKey), typeof(ResolutionKey), typeof(MultiDisplaySample), new FrameworkPropertyMetadata(ResolutionKey.FullHD, OnLayoutChanged));

        public static readonly DependencyProperty DirectionProperty = DependencyProperty.Register(
            nameof(Direction), typeof(LayoutDirection), typeof(MultiDisplaySample), new FrameworkPropertyMetadata(LayoutDirection.Horizontal, OnLayoutChanged));

        public int Column
        {
            get { return (int)GetValue(ColumnProperty); }
            set { SetValue(ColumnProperty, value); }
        }

        public int Row
        {
            get { return (int)GetValue(RowProperty); }
            set { SetValue(RowProperty, value); }
        }

        public ResolutionKey ResolutionKey
        {
            get { return (ResolutionKey)GetValue(ResolutionKeyProperty); }
            set { SetValue(ResolutionKeyProperty, value); }
        }

        public LayoutDirection Direction
        {
            get { return (LayoutDirection)GetValue(DirectionProperty); }
            set { SetValue(DirectionProperty, value); }
        }

        public MultiDisplaySample()
        {
            InitializeComponent();
            DrawMonitors();
        }

        private static void OnLayoutChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            ((MultiDisplaySample)obj).DrawMonitors();
        }

        private void DrawMonitors()
        {
            MonitorGrid.Children.Clear();
            // Counts below 1 are drawn as 1, so zero or negative values still show a single
            // monitor.
            int rows = Math.Max(Row, 1);
            int columns = Math.Max(Column, 1);
            var size = Define.GetResolution(ResolutionKey);
            // Vertical swaps the two sides of the resolution, so a W by H size is drawn as a
            // monitor H wide and W tall.
            double width = Direction == LayoutDirection.Horizontal ? size.Width : size.Height;
            double height = Direction == LayoutDirection.Horizontal ? size.Height : size.Width;
            // Takes the smaller of the fit across and the fit down, so the whole wall fits in
            // Width by Height. For example, Width 400, Height 300, 2 by 2 monitors of 1920x1080:
            // the fits are 400/3840 ≈ 0.104 and 300/2160 ≈ 0.139, so the scale is 0.104 and each
            // monitor is about 200x112.5. A zero side gives a scale of 0 instead of a division by
            // zero.
            double scale = width <= 0 || height <= 0 ? 0 : Math.Min(Width / (width * columns), Height / (height * rows));

            // The Borders fill the grid in the order they are added, so the numbers run from 1 to
            // rows*columns.
            MonitorGrid.Rows = rows;
            MonitorGrid.Columns = columns;
            for (int i = 0; i < rows * columns; i++)
            {
                MonitorGrid.Children.Add(new Border
                {
                    Width = width * scale,
                    Height = height * scale,
                    BorderBrush = Brushes.Gray,
                    BorderThickness = new Thickness(1),
                    Background = Brushes.Black,
                    Child = new TextBlock
                    {
                        Text = (i + 1).ToString(),
                        Foreground = Brushes.White,
                        HorizontalAlignment = HorizontalAlignment.Center,
                        VerticalAlignment = VerticalAlignment.Center,
                    },
                });
            }
        }
    }
}
