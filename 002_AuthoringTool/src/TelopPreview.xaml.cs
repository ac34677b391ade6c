/*
 * Shows a scrolling preview of a Telop. Setting Telop renders it to a bitmap, sizes the image by
 * Scale and colours the canvas. Setting Playing to true runs Play, which works out the pass from
 * the canvas's right edge until the image is fully off the left, sets the timing properties,
 * starts a 100 ms polling loop and begins the "MoveTelop" storyboard. Setting Playing to false
 * cancels the loop and pauses the storyboard. A Scale change resizes the image during a run and
 * restarts the storyboard from the current position, while _scaleChanging keeps the loop from
 * writing SeekValue.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Garlatix;

namespace AuthoringTool
{
    /// <summary>
    /// TelopPreview.xaml の相互作用ロジック
    /// </summary>
    public partial class TelopPreview : UserControl
    {
        /// <summary>
        /// Every change is routed through OnPlayingChanged to Play or Stop, including the internal
        /// resets to false made by Play, ScaleChanged and the storyboard's Completed handler.
        /// </summary>
        public static readonly DependencyProperty PlayingProperty = DependencyProperty.Register(nameof(Playing), typeof(bool), typeof(TelopPreview),
            new PropertyMetadata(false, OnPlayingChanged));

        public static readonly DependencyProperty TelopProperty = DependencyProperty.Register(nameof(Telop), typeof(Telop), typeof(TelopPreview),
            new PropertyMetadata(null, OnTelopChanged));

        /// <summary>
        /// Defaults to 0, so the image has zero width and height until a scale is assigned.
        /// </summary>
        public static readonly DependencyProperty ScaleProperty = DependencyProperty.Register(nameof(Scale), typeof(double), typeof(TelopPreview),
            new PropertyMetadata(0.0, OnScaleChanged));

        public static readonly DependencyProperty StartProperty = DependencyProperty.Register(nameof(Start), typeof(double), typeof(TelopPreview),
           new PropertyMetadata(0.0));

        public static readonly DependencyProperty EndProperty = DependencyProperty.Register(nameof(End), typeof(double), typeof(TelopPreview),
            new PropertyMetadata(0.0));

        /// <summary>
        /// The default formats a zero TimeSpan as "0:0:0"; Play and ScaleChanged later use a format
        /// with tenths, such as "0:0:10.0".
        /// </summary>
        public static readonly DependencyProperty DurationProperty = DependencyProperty.Register(nameof(Duration), typeof(string), typeof(TelopPreview),
            new PropertyMetadata((new TimeSpan()).ToString(@"h\:m\:s")));

        /// <summary>
        /// SeekMaxValue is the full travel distance in pixels (canvas width plus scaled image
        /// width), and SeekValue is the distance already covered.
        /// </summary>
        public static readonly DependencyProperty SeekMaxValueProperty = DependencyProperty.Register(nameof(SeekMaxValue), typeof(double), typeof(TelopPreview),
            new PropertyMetadata(0.0));

        public static readonly DependencyProperty SeekValueProperty = DependencyProperty.Register(nameof(SeekValue), typeof(double), typeof(TelopPreview),
            new PropertyMetadata(0.0));

        /// <summary>
        /// AnimationStoryboard取得
        /// </summary>
        private Storyboard MyStoryBoard { get { return (Storyboard)Resources["MoveTelop"]; } }

        public bool Playing
        {
            get { return (bool)GetValue(PlayingProperty); }
            set { SetValue(PlayingProperty, value); }
        }

        public Telop Telop
        {
            get { return (Telop)GetValue(TelopProperty); }
            set { SetValue(TelopProperty, value); }
        }

        public double Scale
        {
            get { return (double)GetValue(ScaleProperty); }
            set { SetValue(ScaleProperty, value); }
        }

        public double Start
        {
            get { return (double)GetValue(StartProperty); }
            set { SetValue(StartProperty, value); }
        }

        public double End
        {
            get { return (double)GetValue(EndProperty); }
            set { SetValue(EndProperty, value); }
        }

        public string Duration
        {
            get { return (string)GetValue(DurationProperty); }
            set { SetValue(DurationProperty, value); }
        }

        public double SeekMaxValue
        {
            get { return (double)GetValue(SeekMaxValueProperty); }
            set { SetValue(SeekMaxValueProperty, value); }
        }

        public double SeekValue
        {
            get { return (double)GetValue(SeekValueProperty); }
            set { SetValue(SeekValueProperty, value); }
        }

        /// <summary>
        /// Unscaled bitmap size, kept so that each Scale change can recompute the displayed size
        /// from the original rather than from a size that is already scaled.
        /// </summary>
        private double _width;
        private double _height;
        private double _oldScale;
        /// <summary>
        /// True only while ScaleChanged rebuilds the geometry; the polling loop checks it and skips
        /// its SeekValue update.
        /// </summary>
        private bool _scaleChanging;
        /// <summary>
        /// Cancels the current polling loop; Play replaces it and Stop cancels it.
        /// </summary>
        private System.Threading.CancellationTokenSource _checkCts;

        public TelopPreview()
        {
            InitializeComponent();
            // Bindings in the control's XAML resolve against its own dependency properties.
            DataContext = this;
        }

        /// <summary>
        /// 再生状態変更時
        /// </summary>
        private static void OnPlayingChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (obj is TelopPreview telopPreview)
            {
                if (telopPreview.Playing)
                {
                    telopPreview.Play();
                }
                else
                {
                    telopPreview.Stop();
                }
            }
        }

        /// <summary>
        /// テロップ変更時
        /// </summary>
        private static void OnTelopChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (obj is TelopPreview telopPreview)
            {
                telopPreview.InitializeTelop();
            }
        }

        /// <summary>
        /// スケール変更時
        /// </summary>
        private static void OnScaleChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (obj is TelopPreview telopPreview)
            {
                telopPreview.ScaleChanged();
                telopPreview._oldScale = telopPreview.Scale;
            }
        }

        /// <summary>
        /// テロップスピード取得
        /// </summary>
        private int GetSpeed()
        {
            if (Telop == null)
            {
                return 0;
            }

            // Callers divide this value by 1000 and compute durations in milliseconds, so the
            // table value is treated as pixels per second.
            return Define.TelopSpeedMovingDic[Telop.Speed];
        }

        /// <summary>
        /// テロップ初期化
        /// </summary>
        private void InitializeTelop()
        {
            // With no text, nothing is rendered and the previous image and sizes are kept.
            if (Telop == null || string.IsNullOrEmpty(Telop.Text))
            {
                return;
            }

            var bitmapImage = new BitmapImage();
            try
            {
                var dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    @"ExampleVendor\SX Sign Control Software\Temp");
                if (!Directory.Exists(dir))
                {
                    Utilities.CreateDirectorySafely(dir);
                }

                // The name has one-second resolution; the file only lives until the bitmap has
                // been loaded.
                var imagePath = Path.Combine(dir, $"{DateTime.Now.ToString("yyyyMMddHHmmss")}.bmp");
                Telop.CreateImage(imagePath);

                bitmapImage.BeginInit();
                // OnLoad reads the whole file into memory during EndInit, which is what lets the
                // file be deleted right after loading.
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.UriSource = new Uri(imagePath);
                bitmapImage.EndInit();
                bitmapImage.Freeze();

                File.Delete(imagePath);
            }
            catch (Exception)
            {
                return;
            }

            _width = bitmapImage.Width;
            _height = bitmapImage.Height;

            TelopImage.Source = bitmapImage;
            TelopImage.Width = _width * Scale;
            TelopImage.Height = _height * Scale;
            var color = (Color)ColorConverter.ConvertFromString(Telop.BackColor);
            // The canvas is made as tall as the scaled image, and its background takes the Telop's
            // back colour, parsed from its string form.
            RootCanvas.Height = TelopImage.Height;
            RootCanvas.Background = new SolidColorBrush(color);
        }

        /// <summary>
        /// スケールの変更を処理
        /// </summary>
        private void ScaleChanged()
        {
            if (Telop == null)
            {
                return;
            }

            // Set before the storyboard is touched so the background loop cannot compute SeekValue
            // from a half-updated width.
            _scaleChanging = true;

            if (Playing)
            {
                // Pausing holds Canvas.Left at its animated value, so the current position can be
                // read in the next lines.
                MyStoryBoard.Pause(this);
            }

            var rootWidth = RootCanvas.ActualWidth;
            var oldPos = (double)TelopImage.GetValue(Canvas.LeftProperty);
            var speed = GetSpeed() / 1000.0;

            // Canvas.Left is NaN when the image has never been positioned; that case counts as the
            // left edge.
            if (double.IsNaN(oldPos))
            {
                oldPos = 0;
            }

            TelopImage.Width = _width * Scale;
            TelopImage.Height = _height * Scale;
            RootCanvas.Height = TelopImage.Height;

            // Remaining time covers the distance from the current left edge to minus the new width
            // at the same speed; for example, oldPos 300, width 200 and 100 px/s give 500 / 0.1 =
            // 5000 ms, "0:0:5.0".
            var newDuration = (oldPos + TelopImage.Width) / speed;
            Start = oldPos;
            End = TelopImage.Width * -1.0;
            Duration = TimeSpan.FromMilliseconds(newDuration).ToString(@"h\:m\:s\.f");

            SeekMaxValue = rootWidth + TelopImage.Width;
            // Covered distance is the total minus what remains; for example, canvas 1000 and width
            // 200 give a maximum of 1200, and oldPos 300 leaves 500, so SeekValue is 700.
            SeekValue = SeekMaxValue - (oldPos + TelopImage.Width);

            // After shrinking, the image may already lie further left than the new end point
            // (oldPos -150 against End -100); the run is then treated as finished, and setting
            // Playing to false pauses it through Stop.
            if (Start < End)
            {
                SeekValue = SeekMaxValue;
                Playing = false;
            }

            if (Playing)
            {
                // The second argument makes the storyboard controllable, which the Pause calls
                // here and in Stop need.
                MyStoryBoard.Begin(this, true);
            }

            _scaleChanging = false;
        }

        /// <summary>
        /// テロップ再生
        /// </summary>
        private void Play()
        {
            if (Telop == null || string.IsNullOrEmpty(Telop.Text))
            {
                // Resetting Playing goes back through OnPlayingChanged into Stop, which cancels
                // any loop.
                Playing = false;
                return;
            }

            var rootWidth = RootCanvas.ActualWidth;

            var tempScale = _width * Scale;

            // A pass starts with the image's left edge at the canvas's right edge and ends when
            // its right edge leaves the left side; for example, canvas 800 and scaled width 200
            // give Start 800, End -200 and a distance of 1000.
            Start = rootWidth;
            End = tempScale * -1.0;

            var tempTmp = rootWidth + tempScale;
            var speed = GetSpeed() / 1000.0;
            var duration = tempTmp / speed;
            Duration = TimeSpan.FromMilliseconds(duration).ToString(@"h\:m\:s\.f");

            SeekMaxValue = rootWidth + TelopImage.Width;

            // The polling loop starts before the storyboard so that SeekValue follows the whole
            // run.
            CheckThread();
            MyStoryBoard.Begin(this, true);
        }

        /// <summary>
        /// テロップ停止
        /// </summary>
        private void Stop()
        {
            // Cancelled before the null check, so the loop stops even when no Telop is set.
            _checkCts?.Cancel();

            if (Telop == null)
            {
                return;
            }

            MyStoryBoard.Pause(this);
        }

        /// <summary>
        /// 再生位置の更新
        /// </summary>
        private void CheckThread()
        {
            // Each call to Play starts a new loop and ends the previous one; Stop ends it too.
            // The loop runs in the background and reaches the UI only through the Dispatcher.
            _checkCts?.Cancel();
            // Each run gets its own token, so cancelling the old source leaves the new loop
            // running.
            var cts = new System.Threading.CancellationTokenSource();
            _checkCts = cts;
            var token = cts.Token;
            System.Threading.Tasks.Task.Run(async () =>
            {
                // After cancellation the loop ends within about one 100 ms delay.
                while (!token.IsCancellationRequested)
                {
                    if (!_scaleChanging)
                    {
                        // Invoke blocks the background task until the UI thread has run the
                        // update, because the image and the dependency properties can only be read
                        // there.
                        Dispatcher.Invoke(() =>
                        {
                            if(!Playing)
                            {
                                return;
                            }

                            var currentPos = (double)TelopImage.GetValue(Canvas.LeftProperty);
                            // Same covered-distance formula as in ScaleChanged, taken from the
                            // live animated position.
                            SeekValue = SeekMaxValue - (currentPos + TelopImage.Width);
                        });
                    }

                    await System.Threading.Tasks.Task.Delay(100);
                }
            });
        }

        /// <summary>
        /// ストーリーボード完了時
        /// </summary>
        private void TelopStoryBoard_Completed(object sender, EventArgs e)
        {
            // At the end position Canvas.Left equals minus the image width, so SeekValue comes out
            // equal to SeekMaxValue.
            var currentPos = (double)TelopImage.GetValue(Canvas.LeftProperty);
            SeekValue = SeekMaxValue - (currentPos + TelopImage.Width);
            // Ending play runs Stop, which cancels the polling loop and pauses the storyboard.
            Playing = false;
        }

        /// <summary>
        /// サイズ変更時
        /// </summary>
        private void RootCanvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Centres the image vertically: top = half the canvas height minus half the image
            // height.
            TelopImage.SetValue(Canvas.TopProperty, RootCanvas.ActualHeight / 2 - TelopImage.Height / 2);
        }
    }
}
