using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace Garlatix
{
    /// <summary>
    /// Interaction logic for WaitingCircle.xaml
    /// </summary>
    public partial class WaitingCircle : UserControl
    {
        public static readonly DependencyProperty CircleColorProperty =
            DependencyProperty.Register("CircleColor", typeof(Color), typeof(WaitingCircle),
                new UIPropertyMetadata(Color.FromRgb(90, 117, 153), (d, e) => { (d as WaitingCircle).OnCircleColorPropertyChanged(e); }));

        public static readonly DependencyProperty PieceCountProperty =
            DependencyProperty.Register("PieceCount", typeof(int), typeof(WaitingCircle),
                new UIPropertyMetadata(14, (d, e) => { (d as WaitingCircle).OnCirclePieceCountPropertyChanged(e); }));

        public Color CircleColor
        {
            get { return (Color)GetValue(CircleColorProperty); }
            set { SetValue(CircleColorProperty, value); }
        }

        public int PieceCount
        {
            get { return (int)GetValue(PieceCountProperty); }
            set { SetValue(PieceCountProperty, value); }
        }

        public WaitingCircle()
        {
            InitializeComponent();

            SetupCircle();
        }

        /// <summary>
        /// Draws PieceCount arcs of radius 45 around (50,50), each covering 80% of its slot and
        /// leaving a gap. With 14 pieces each slot is about 25.7 degrees and the gap about 5.1.
        /// </summary>
        private void SetupCircle()
        {
            // Draw Circle in center of (50,50), radius 45
            double centerX = 50.0;
            double centerY = 50.0;

            // Radius
            double radius = 45.0;

            // Angle of a piece
            double anglePerPiece = 360.0 / PieceCount;
            double interPieceAngle = anglePerPiece * 0.2;

            Path path;
            // Draw a circle
            for (int i = 0; i < PieceCount; i++)
            {
                // Angles start at 270 degrees, the top of the circle on WPF's downward y axis, and
                // each piece moves counterclockwise on screen.
                double y1 = Math.Sin((270 - i * anglePerPiece) / 180 * Math.PI);
                double x1 = Math.Cos((270 - i * anglePerPiece) / 180 * Math.PI);

                double y2 = Math.Sin((270 - (i + 1) * anglePerPiece + interPieceAngle) / 180 * Math.PI);
                double x2 = Math.Cos((270 - (i + 1) * anglePerPiece + interPieceAngle) / 180 * Math.PI);

                double beginPoint_X = radius * x1 + centerX;
                double beginPoint_Y = radius * y1 + centerY;

                double endPoint_X = radius * x2 + centerX;
                double endPoint_Y = radius * y2 + centerY;

                path = new Path();
                path.Data = Geometry.Parse(string.Format("M {0},{1} A {2},{2} 0 0 0 {3},{4}",
                    beginPoint_X, beginPoint_Y, radius, endPoint_X, endPoint_Y));
                // Alpha fades with the index using integer division. With 14 pieces, piece 0 is
                // 255, piece 1 is 237 and piece 13 is 18.
                path.Stroke = new SolidColorBrush(Color.FromArgb((byte)(255 - i * 256/PieceCount), CircleColor.R, CircleColor.G, CircleColor.B));
                path.StrokeThickness = 10;

                MainCanvas.Children.Add(path);
            }


            // Add Animation 
            DoubleAnimationUsingKeyFrames animation = new DoubleAnimationUsingKeyFrames();
            animation.RepeatBehavior = RepeatBehavior.Forever;
            // Discrete keyframes 80 ms apart turn the canvas one slot at a time, so the wheel
            // ticks rather than spinning smoothly.
            for (int i = 0; i < PieceCount; i++)
            {
                animation.KeyFrames.Add(new DiscreteDoubleKeyFrame()
                {
                    KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(i * 80)), //  Animation keyframe in milliseconds
                    Value = i * anglePerPiece
                });

            }

            MainTrans.BeginAnimation(RotateTransform.AngleProperty, animation);
        }

        public void OnCircleColorPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            if (MainCanvas == null)
            {
                return;
            }

            if (MainCanvas.Children == null)
            {
                return;
            }

            foreach (var child in MainCanvas.Children)
            {
                Shape shape = child as Shape;

                // The existing alpha is kept so the fade survives a colour change.
                var alpha = (shape.Stroke as SolidColorBrush).Color.A;
                shape.Stroke = new SolidColorBrush(Color.FromArgb(alpha, CircleColor.R, CircleColor.G, CircleColor.B));
            }

        }

        public void OnCirclePieceCountPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            if (MainCanvas == null)
            {
                return;
            }

            if (MainCanvas.Children == null)
            {
                return;
            }

            // The running rotation is removed first because SetupCircle starts a new one on the
            // same property.
            MainTrans.BeginAnimation(RotateTransform.AngleProperty, null);

            MainCanvas.Children.Clear();

            SetupCircle();
        }
    }
}
