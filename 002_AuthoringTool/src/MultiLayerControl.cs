using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Garlatix;

namespace AuthoringTool
{
    /// <summary>
    /// MultiLayerControl.xaml の相互作用ロジック
    /// </summary>
    public partial class MultiLayerControl : UserControl
    {
        public static readonly DependencyProperty ProgramModelProperty
            = DependencyProperty.Register(nameof(ProgramModel), typeof(ProgramModel), typeof(MultiLayerControl), new FrameworkPropertyMetadata(null, OnProgramModelChanged));

        /// <summary>
        /// With Tunnel routing, handlers on the control's ancestors run before handlers attached to
        /// this control.
        /// </summary>
        public static RoutedEvent ContentDropedEvent
            = EventManager.RegisterRoutedEvent("ContentDroped", RoutingStrategy.Tunnel, typeof(RoutedEventHandler), typeof(MultiLayerControl));

        public static RoutedEvent ShowPreviewEvent
            = EventManager.RegisterRoutedEvent("ShowPreview", RoutingStrategy.Tunnel, typeof(RoutedEventHandler), typeof(MultiLayerControl));

        public static RoutedEvent ShowScheduleEvent
            = EventManager.RegisterRoutedEvent("ShowSchedule", RoutingStrategy.Tunnel, typeof(RoutedEventHandler), typeof(MultiLayerControl));

        private Window _parentWindow;

        private MultiLayerControlPresenter _presenter;

        /// <summary>
        /// ViewModel
        /// </summary>
        private MultiLayerControlModel ViewModel => _presenter.ViewModel;

        /// <summary>
        /// プログラムモデルを取得/設定します
        /// </summary>
        public ProgramModel ProgramModel
        {
            get => (ProgramModel)GetValue(ProgramModelProperty);
            set => SetValue(ProgramModelProperty, value);
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MultiLayerControl()
        {
            InitializeComponent();

            _presenter = new MultiLayerControlPresenter();

            // ViewModel reads through _presenter, so this must stay after the presenter is
            // created, or it throws a NullReferenceException.
            DataContext = ViewModel;
        }

        /// <summary>
        /// プログラムモデル変更リスナ
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="e"></param>
        private static void OnProgramModelChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var control = obj as MultiLayerControl;
            if (control != null)
            {
                // The presenter gets the new program before the size is recomputed, so the size
                // update applies to the new program.
                control._presenter.ProgramModel = control.ProgramModel;
                control.UpdateLayerMapControlSize();
            }
        }

        /// <summary>
        /// レイヤーマップサイズを更新する
        /// </summary>
        private void UpdateLayerMapControlSize()
        {
            // ActualWidth and ActualHeight stay 0 until the first layout pass, so a program set
            // before layout is sized with zeros until ControlSizeChanged runs again.
            ViewModel.LayoutAreaWidth = LayoutArea.ActualWidth;
            ViewModel.LayoutAreaHeight = LayoutArea.ActualHeight;

            _presenter.LayoutAreaSizeChanged();
        }

        /// <summary>
        /// ContentDropedイベントを発生させる
        /// </summary>
        /// <param name="args"></param>
        private void RaiseContentsDroped(ContentDropedEventArgs args)
        {
            // RaiseEvent needs RoutedEvent to be set. The args passed in are reused, not copied.
            args.RoutedEvent = ContentDropedEvent;
            RaiseEvent(args);
        }

        /// <summary>
        /// ShowPreviewイベントを発生させる
        /// </summary>
        private void RaiseShowPreview()
        {
            var args = new RoutedEventArgs();
            args.RoutedEvent = ShowPreviewEvent;
            RaiseEvent(args);
        }

        /// <summary>
        /// ShowScheduleイベントを発生させる
        /// </summary>
        private void RaiseShowSchedule()
        {
            var args = new RoutedEventArgs();
            args.RoutedEvent = ShowScheduleEvent;
            RaiseEvent(args);
        }

        private void IsNumericFocused()
        {
        }

        /// <summary>
        /// ContentDropedイベント
        /// </summary>
        public event RoutedEventHandler ContentDroped
        {
            add { AddHandler(ContentDropedEvent, value); }
            remove { RemoveHandler(ContentDropedEvent, value); }
        }

        /// <summary>
        /// ShowPreviewイベント
        /// </summary>
        public event RoutedEventHandler ShowPreview
        {
            add { AddHandler(ShowPreviewEvent, value); }
            remove { RemoveHandler(ShowPreviewEvent, value); }
        }

        /// <summary>
        /// ShowScheduleイベント
        /// </summary>
        public event RoutedEventHandler ShowSchedule
        {
            add { AddHandler(ShowScheduleEvent, value); }
            remove { RemoveHandler(ShowScheduleEvent, value); }
        }

        // コントロールロード時
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Set on Loaded, when the control sits in a window's tree, so the presenter can use
            // that window as its owner.
            _presenter.Owner = Utilities.GetParentWindow(this);
        }

        // コントロールサイズ変更時
        private void ControlSizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateLayerMapControlSize();
        }

        // レイヤーコンボボックス選択変更
        private void LayerCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedItem is null when the selection is cleared, and nothing is changed then.
            LayerModel layerModel = LayerCombo.SelectedItem as LayerModel;

            if (layerModel != null)
            {
                ViewModel.ProgramModel.ChangeSelectionLayer(layerModel.Id);
            }
        }

        // レイアウト解像度コンボボックス選択変更
        private void ResolutionCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            LayoutResolution layoutResolution = ResolutionCombo.SelectedItem as LayoutResolution;

            if (layoutResolution != null)
            {
                _presenter.SetResolution(layoutResolution);
            }
        }

        // 進行方向コンボボックス選択変更
        private void DirectionCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only string items are handled; nothing happens for a null or non-string selection.
            var direction = DirectionCombo.SelectedItem as string;

            if (direction != null)
            {
                _presenter.SetDirection(direction);
            }
        }

        // プレビューボタンクリック
        private void PreviewButton_Click(object sender, RoutedEventArgs e)
        {
            RaiseShowPreview();
        }

        // コンテンツボタンクリック
        private void ContentButton_Click(object sender, RoutedEventArgs e)
        {
            RaiseShowSchedule();
        }

        // コントロールマウスダウン
        private void UserControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Taking focus on a click lets key presses reach UserControl_PreviewKeyDown, which is
            // what makes Delete work here.
            this.Focus();
        }

        /// <summary>
        /// 表示状態変更時
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // This checks the Visibility property, not the new IsVisible value held in e.
            if (this.Visibility == Visibility.Visible)
            {
                this.Focus();
            }
        }

        /// <summary>
        /// コントロールキープレビュー
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                // The window is looked up on the first Delete press and reused after that.
                if(_parentWindow == null)
                {
                    _parentWindow = Utilities.GetParentWindow(this);
                }

                // This is the window's logical focus, so a TextBox anywhere in the window stops
                // Delete from removing a layer while the user is editing text.
                var focusedElement = FocusManager.GetFocusedElement(_parentWindow);
                if (focusedElement is System.Windows.Controls.TextBox)
                {
                    return;
                }

                _presenter.RemoveLayer();
            }
        }

        // コンテンツドロップ時
        private void LayerMap_ContentDroped(object sender, RoutedEventArgs e)
        {
            ContentDropedEventArgs args;
            // Only ContentDropedEventArgs are forwarded; any other args from LayerMap are dropped.
            if ( (args = e as ContentDropedEventArgs) != null)
            {
                RaiseContentsDroped(args);
            }
        }
    }
}
