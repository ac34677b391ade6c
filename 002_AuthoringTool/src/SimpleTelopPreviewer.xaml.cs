/*
 * WPF control that previews a telop as text scrolling right to left across its own width, driven
 * by the "MoveTelop" storyboard resource. Setting Telop wraps it in a TelopModel on the view
 * model, rescales the font and recomputes Duration. Setting PlayStatus starts, pauses or stops the
 * storyboard. Start hands the view model the control width, the negative text width and Duration
 * formatted as "h:m:s" (75 seconds gives "0:1:15") before beginning the storyboard as
 * controllable. On completion, PlayStatus returns to Stop and AnimationCompleted is raised.
 */
using Garlatix;
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace AuthoringTool
{
    /// <summary>
    /// SimpleTelopPreviewer.xaml の相互作用ロジック
    /// </summary>
    public partial class SimpleTelopPreviewer : UserControl
    {
        // MinHeight
        private static int MinimumHeight = 24;

        /// <summary>
        /// AnimationCompletedイベント
        /// </summary>
        public static RoutedEvent AnimationCompletedEvent = EventManager.RegisterRoutedEvent(
            "AnimationCompleted", RoutingStrategy.Tunnel, typeof(RoutedEventHandler), typeof(SimpleTelopPreviewer));

        /// <summary>
        /// アニメーション完了イベント
        /// </summary>
        public event RoutedEventHandler AnimationCompleted
        {
            // Handlers go through the routed event system; the event tunnels, so ancestors receive
            // it before this control.
            add { AddHandler(AnimationCompletedEvent, value); }
            remove { RemoveHandler(AnimationCompletedEvent, value); }
        }

        /// <summary>
        /// テロッププロパティキー
        /// </summary>
        public static readonly DependencyProperty TelopProperty =
            DependencyProperty.Register("Telop", typeof(Telop),
                typeof(SimpleTelopPreviewer),
                new PropertyMetadata(null, new PropertyChangedCallback(OnTelopChanged)));

        /// <summary>
        /// 再生状態プロパティキー
        /// </summary>
        public static readonly DependencyProperty PlayStatusProperty =
            DependencyProperty.Register("PlayStatus", typeof(SimpleTelopPlayStatus),
                typeof(SimpleTelopPreviewer),
                new PropertyMetadata(SimpleTelopPlayStatus.Stop, new PropertyChangedCallback(OnPlayStatusChanged)));

        /// <summary>
        /// 再生時間プロパティキー
        /// </summary>
        public static readonly DependencyProperty DurationProperty =
            DependencyProperty.Register("Duration", typeof(TimeSpan),
                typeof(SimpleTelopPreviewer),
                new PropertyMetadata((PropertyChangedCallback)null));

        /// <summary>
        /// スケールプロパティキー
        /// </summary>
        public static readonly DependencyProperty ScaleProperty =
            DependencyProperty.Register("Scale", typeof(double),
                typeof(SimpleTelopPreviewer),
                new PropertyMetadata(1.0, new PropertyChangedCallback(OnScaleChanged)));

        /// <summary>
        /// テロップ
        /// </summary>
        public Telop Telop
        {
            get { return (Telop)GetValue(TelopProperty); }
            set { SetValue(TelopProperty, value); }
        }

        /// <summary>
        /// 再生状態
        /// </summary>
        public SimpleTelopPlayStatus PlayStatus
        {
            // OnPlayStatusChanged runs only when the value actually changes, so setting Play while
            // already playing does not restart the scroll.
            get { return (SimpleTelopPlayStatus)(GetValue(PlayStatusProperty)); }
            set { SetValue(PlayStatusProperty, value); }
        }

        /// <summary>
        /// テロップの再生時間
        /// </summary>
        public TimeSpan Duration
        {
            // Has no change callback; it is read only when Start runs, so a new value takes effect
            // on the next start.
            get { return (TimeSpan)GetValue(DurationProperty); }
            set { SetValue(DurationProperty, value); }
        }

        /// <summary>
        /// プレビューアのスケール
        /// 1を1倍とする
        /// </summary>
        public double Scale
        {
            // Defaults to 1.0, meaning the telop's own font size.
            get { return (double)GetValue(ScaleProperty); }
            set { SetValue(ScaleProperty, value); }
        }

        /// <summary>
        /// 再生状態
        /// </summary>
        public enum SimpleTelopPlayStatus : int
        {
            Play,
            Stop,
            Pause
        };

        /// <summary>
        /// ビューモデル
        /// </summary>
        private SimpleTelopPreviewerModel _viewModel;

        /// <summary>
        /// アニメーションストーリーボードの取得用
        /// </summary>
        private Storyboard MyStoryBoard
        {
            // The storyboard is looked up in the control's resources by key on every access.
            get { return this.Resources["MoveTelop"] as Storyboard; }
        }

        #region プロパティ変更コールバック

        /// <summary>
        /// テロップが変更されたときのコールバック
        /// </summary>
        private static void OnTelopChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            SimpleTelopPreviewer view = obj as SimpleTelopPreviewer;

            if (view != null)
            {
                // A new TelopModel is built on every change and captures the telop's current
                // FontSize as the base for scaling. ScaleChanged runs before UpdateDuration so the
                // scaled font sets the text width first.
                view._viewModel.Telop = new TelopModel(view.Telop);
                view.ScaleChanged();
                view.UpdateDuration();
            }
        }

        /// <summary>
        /// 再生ステータスが変更されたときのコールバック
        /// </summary>
        private static void OnPlayStatusChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var view = obj as SimpleTelopPreviewer;

            if (view != null)
            {
                view.PlayStatusChanged();
            }
        }

        /// <summary>
        /// スケールが変更されたときのコールバック
        /// </summary>
        private static void OnScaleChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var view = obj as SimpleTelopPreviewer;

            if (view != null)
            {
                view.ScaleChanged();
            }
        }

        #endregion プロパティ変更コールバック

        #region コンストラクタ

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public SimpleTelopPreviewer()
        {
            _viewModel = new SimpleTelopPreviewerModel();
            DataContext = _viewModel;

            InitializeComponent();
        }

        #endregion コンストラクタ

        #region プロパティ・イベント

        /// <summary>
        /// 再生ステータスが変更された場合の処理
        /// </summary>
        private void PlayStatusChanged()
        {
            // Stop is also reached when the storyboard completes, since TelopStoryBoard_Completed
            // sets PlayStatus back to Stop.
            if (PlayStatus == SimpleTelopPlayStatus.Play)
            {
                // 再生の場合は開始
                Start();
            }
            else if (PlayStatus == SimpleTelopPlayStatus.Pause)
            {
                // 一時停止の場合は一時停止
                Pause();
            }
            else if (PlayStatus == SimpleTelopPlayStatus.Stop)
            {
                // 停止の場合は停止
                Stop();
            }
        }

        /// <summary>
        /// スケールが変更された場合の処理
        /// </summary>
        private void ScaleChanged()
        {
            // Nothing happens until a telop is set; a Scale set earlier is applied later, when
            // OnTelopChanged calls this.
            if (_viewModel.Telop != null)
            {
                // テロップのフォントサイズの計算
                double fontSize = _viewModel.Telop.SourceFontSize * Scale;

                // フォントサイズが小さすぎる場合は
                // 1へ変更
                if (fontSize < 1.0)
                {
                    fontSize = 1.0;
                }

                // The size passes through a pixel-unit System.Drawing.Font and is truncated to an
                // int, so 20.7 becomes 20. Through TelopModel.FontSize, the result is written back
                // into the shared Telop object.
                Font font = new System.Drawing.Font(_viewModel.Telop.FontFamily, (float)fontSize, GraphicsUnit.Pixel);

                // 計算して得られたフォントサイズの適用
                _viewModel.Telop.FontSize = (int)font.Size;

                // テロップが折り返さないように最小幅を決める
                TelopText.Width = Telop.GetTelopTextWidth(Telop);
            }
        }

        // テロップ表示の再生時間を更新
        private void UpdateDuration()
        {
            // Duration is a whole number of seconds from Telop.GetTelopPlayTime_1Lap at the
            // current width. It is recomputed when the telop changes and when the text's size
            // changes.
            if (Telop != null)
            {
                // プレビューアの幅を取得
                double width = ActualWidth;

                // 1週の時間を取得
                Duration = new System.TimeSpan(0, 0, Telop.GetTelopPlayTime_1Lap(Telop, width));
            }
        }

        /// <summary>
        /// アニメーション開始
        /// </summary>
        public void Start()
        {
            // プレビューアの幅を取得
            double width = ActualWidth;

            // テロップの文字列の幅を取得
            double textWidth = Telop.GetTelopTextWidth(this.Telop);

            // ビューモデルにプレビューアの幅の位置をセット
            _viewModel.TelopStartX = width;

            // ビューモデルにテロップの文字列の幅の位置をセット
            _viewModel.TelopEndX = textWidth * -1.0;

            // ビューモデルに再生時間をセット
            _viewModel.TelopDuration = this.Duration.ToString(@"h\:m\:s");

            // アニメーション開始
            MyStoryBoard.Begin(this, true);
        }

        /// <summary>
        /// アニメーションの再開
        /// </summary>
        public void ResumeStart()
        {
            // アニメーションの再開
            MyStoryBoard.Resume(this);
        }

        /// <summary>
        /// アニメーションの停止
        /// </summary>
        public void Stop()
        {
            // アニメーションの停止
            MyStoryBoard.Stop(this);
        }

        /// <summary>
        /// アニメーションの一時停止
        /// </summary>
        public void Pause()
        {
            // アニメーションの一時停止
            MyStoryBoard.Pause(this);
        }

        /// <summary>
        /// AnimationCompletedイベントを発行する
        /// </summary>
        private void RaiseAnimationCompletedEvent()
        {
            // Raised after PlayStatus has already been reset to Stop, so handlers see the stopped
            // state and can set Play again to rerun the scroll.
            RoutedEventArgs newEventArgs = new RoutedEventArgs();
            newEventArgs.RoutedEvent = AnimationCompletedEvent;
            this.RaiseEvent(newEventArgs);
        }

        #endregion プロパティ・イベント

        #region ウィンドウイベント

        /// <summary>
        /// テロップSizeChangedイベント
        /// </summary>
        private void TelopText_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // 枠線はテロップの高さを補完する
            RootCanvas.Height = TelopText.ActualHeight < MinimumHeight ? MinimumHeight : TelopText.ActualHeight;

            // テキストの位置はキャンバスの高さの半分からテキストの高さの半分で
            TelopText.SetValue(Canvas.TopProperty, RootCanvas.Height / 2.0 - TelopText.ActualHeight / 2.0);

            // 時間の更新
            UpdateDuration();
        }

        /// <summary>
        /// テロップアニメーション完了イベント
        /// </summary>
        private void TelopStoryBoard_Completed(object sender, EventArgs e)
        {
            // storyboardが終わったら停止とする
            PlayStatus = SimpleTelopPlayStatus.Stop;

            // アニメーション完了を通知する
            RaiseAnimationCompletedEvent();
        }

        #endregion ウィンドウイベント
    }
}
