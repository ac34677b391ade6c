/*
 * Hosts a layer map, made of a converter that lifts selected layer images above the rest and a
 * user control. The control hands its bound ProgramModel and MapLayout to a
 * LayerMapControlPresenter, forwards canvas mouse input to it and filters file drags onto layer
 * images. The presenter is created in the constructor and its ViewModel becomes the DataContext,
 * so the dependency property callbacks and the mouse handlers all go through that one presenter.
 * Drops are checked against ProgramModel.GetAvailableFiles for the target layer's Id. When any
 * file passes, the drop is announced through the ContentDroped routed event, carrying the layer Id
 * and the accepted files.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Garlatix;

namespace AuthoringTool
{
    // 選択状態をZIndexに変換します。
    public class LayerImageZIndexConverter : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// Maps a bool selection flag to a ZIndex: true gives 10 and false gives 0, so a selected
        /// image draws above unselected ones.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            int retVal = 0;

            // Null and DependencyProperty.UnsetValue, seen while a binding has no value yet, fall
            // back to ZIndex 0; any other non-bool value throws on the cast.
            if ((value != null) && (value != System.Windows.DependencyProperty.UnsetValue))
            {
                retVal = (bool)(value) ? 10 : 0;
            }

            return retVal;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way only; a two-way binding through this converter throws NotSupportedException.
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// LayerMapControl.xaml の相互作用ロジック
    /// </summary>
    public partial class LayerMapControl : UserControl
    {
        #region Fields

        /// <summary>
        /// Created once in the constructor; the ViewModel property and every handler below
        /// dereference it.
        /// </summary>
        private LayerMapControlPresenter _presenter;

        private Window _owner = null;

        #endregion

        #region Properties

        private LayerMapControlModel ViewModel
        {
            get
            {
                return _presenter.ViewModel;
            }
        }

        /// <summary>
        /// Resolved lazily via Utilities.GetParentWindow and cached; if the lookup gives null, it
        /// is attempted again on the next read.
        /// </summary>
        private Window Owner
        {
            get
            {
                if (_owner == null)
                {
                    _owner = Utilities.GetParentWindow(this);
                }
                return _owner;
            }
        }

        /// <summary>
        /// ProgramModelを取得、設定する。
        /// </summary>
        public ProgramModel ProgramModel
        {
            get { return (ProgramModel)GetValue(ProgramModelProperty); }
            set { SetValue(ProgramModelProperty, value); }
        }

        /// <summary>
        /// MapLayoutを取得、設定する。
        /// </summary>
        public ProgramMapLayout MapLayout
        {
            get { return (ProgramMapLayout)GetValue(MapLayoutProperty); }
            set { SetValue(MapLayoutProperty, value); }
        }

        /// <summary>
        /// 依存関係プロパティProgramModelを登録する。
        /// </summary>
        public static readonly DependencyProperty ProgramModelProperty =
            DependencyProperty.Register("ProgramModel", typeof(ProgramModel),
            typeof(LayerMapControl), new FrameworkPropertyMetadata(
                null, new PropertyChangedCallback(OnProgramModelChanged)));

        /// <summary>
        /// Registered like ProgramModelProperty with a null default; its callback pushes the value
        /// into the view model and then notifies the presenter.
        /// </summary>
        public static readonly DependencyProperty MapLayoutProperty =
            DependencyProperty.Register("MapLayout", typeof(ProgramMapLayout),
            typeof(LayerMapControl), new FrameworkPropertyMetadata(
                null, new PropertyChangedCallback(OnMapLayoutChanged)));

        /// <summary>
        /// ProgramModelプロパティが変更された場合、呼び出されるコールバック
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="e"></param>
        private static void OnProgramModelChanged(
            DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            LayerMapControl control = obj as LayerMapControl;

            if (control != null)
            {
                // Read back through the CLR property, which returns the new value already stored
                // by the dependency property system.
                control._presenter.ProgramModel = control.ProgramModel;
            }
        }

        /// <summary>
        /// MapLayoutプロパティが変更された場合、呼び出されるコールバック
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="e"></param>
        private static void OnMapLayoutChanged(
            DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            LayerMapControl control = obj as LayerMapControl;

            if (control != null)
            {
                // Stored on the view model first, so the new layout is already in place when
                // MapLayoutUpdated runs.
                control.ViewModel.MapLayout = control.MapLayout;

                control._presenter.MapLayoutUpdated();
            }
        }

        #endregion

        #region Event

        /// <summary>
        /// コンテンツがドロップされたとき、イベントを発火する。
        /// </summary>
        /// <param name="layerID"></param>
        /// <param name="files"></param>
        private void RaiseContentsDroped(long layerID, SourceFile[] files)
        {
            ContentDropedEventArgs arg = 
                new ContentDropedEventArgs(layerID, files);
            // RoutedEvent must be set before RaiseEvent, which routes by it. The event is
            // registered with the Tunnel strategy, so it travels from the root element down to
            // this control and ancestors see it first.
            arg.RoutedEvent = ContentDropedEvent;
            RaiseEvent(arg);
        }

        /// <summary>
        /// コンテンツがドロップされた際に発生するイベントタイプ
        /// </summary>
        public static RoutedEvent ContentDropedEvent = 
            EventManager.RegisterRoutedEvent("ContentDroped", RoutingStrategy.Tunnel, 
                typeof(RoutedEventHandler), typeof(LayerMapControl));

        /// <summary>
        /// コンテンツがドロップされた際に発生するイベント
        /// </summary>
        public event RoutedEventHandler ContentDroped
        {
            // Handlers are typed as RoutedEventHandler, so they receive ContentDropedEventArgs as
            // RoutedEventArgs and must cast it to read the layer Id and files.
            add { AddHandler(ContentDropedEvent, value); }
            remove { RemoveHandler(ContentDropedEvent, value);}
        }

        #endregion // Events

        #region EventHandlers

        /// <summary>
        /// マウスカーソルがレイアウト上を移動した際に発生するイベント。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void LayoutDisplay_MouseMove(object sender, MouseEventArgs e)
        {
            // Acts only when the sender is a Canvas; the presenter gets both the canvas and the
            // raw event args.
            System.Windows.Controls.Canvas canvas = sender as System.Windows.Controls.Canvas;

            if (canvas != null)
            {
                _presenter.OnMouseMove(canvas, e);
            }
        }

        /// <summary>
        /// マウスカーソルがレイアウト上から出た際に発生するイベント。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LayoutDisplay_MouseLeave(object sender, MouseEventArgs e)
        {
            _presenter.OnMouseLeave();
        }

        /// <summary>
        /// プレイスホルダ上でマウスボタンが押された際に発生するイベントのイ
        /// ベントハンドラ。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LayoutDisplay_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            System.Windows.Controls.Canvas canvas = sender as System.Windows.Controls.Canvas;

            if (canvas != null)
            {
                // As a Preview event it fires before elements under the pointer handle the press;
                // the position is taken relative to the canvas that raised it, and only the point
                // is passed on.
                System.Windows.Point point = e.GetPosition(canvas);
                _presenter.OnMouseDown(point);
            }
        }

        /// <summary>
        /// マウスボタンが押されて離された際に呼び出される
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void LayoutDisplay_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // No position or sender is passed on for the release.
            _presenter.OnMouseLeftButtonUp();
        }

        /// <summary>
        /// ドラッグが開始される場合のイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LayerImage_DragEnter(object sender, DragEventArgs e)
        {
            LayerImage layerImage = sender as LayerImage;
            // Data is read in the custom FileDragDropData format; if that format is absent or
            // holds another type, files is null.
            SourceFile[] files = e.Data.GetData("FileDragDropData") as SourceFile[];
            SourceFile[] availableFiles = ProgramModel.GetAvailableFiles(layerImage.LayerModel.Id, files);
            // Copy is offered when at least one file is accepted for this layer; for example,
            // three dragged files of which GetAvailableFiles keeps one still show the copy effect.
            if (availableFiles != null && availableFiles.Count() > 0)
            {
                e.Effects = DragDropEffects.Copy;
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }
            // Marked handled so the Effects chosen here are not overridden by other handlers along
            // the route.
            e.Handled = true;
        }

        /// <summary>
        /// レイヤーにドロップが完了した場合のイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LayerImage_Drop(object sender, DragEventArgs e)
        {
            LayerImage layerImage = sender as LayerImage;
            SourceFile[] files = e.Data.GetData("FileDragDropData") as SourceFile[];
            // The filter is applied again on drop, so only the accepted subset is passed on, not
            // the full dragged set.
            SourceFile[] availableFiles = ProgramModel.GetAvailableFiles(layerImage.LayerModel.Id, files);
            if (availableFiles != null && availableFiles.Count() > 0)
            {
                RaiseContentsDroped(layerImage.LayerModel.Id, availableFiles);
            }
        }

        #endregion

        #region 
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public LayerMapControl()
        {
            //Presenter generation
            _presenter = new LayerMapControlPresenter();

            //データコンテキストの設定
            DataContext = ViewModel;

            // Runs after DataContext is set, so bindings created from the XAML resolve against the
            // presenter's view model at once.
            InitializeComponent();
        }
        #endregion

    }

    /// <summary>
    /// レイアウトの情報を格納するクラス
    /// </summary>
    public class ProgramMapLayout
    {
        /// <summary>
        /// レイアウトの幅を取得、設定する。
        /// </summary>
        public decimal ResolutionWidth { get; set; }

        /// <summary>
        /// レイアウトの高さを取得、設定する。
        /// </summary>
        public decimal ResolutionHeight { get; set; }

        /// <summary>
        /// マップの幅を取得、設定する。
        /// </summary>
        public decimal MapWidth { get; set; }

        /// <summary>
        /// マップの高さを取得、設定する。
        /// </summary>
        public decimal MapHeight { get; set; }

        /// <summary>
        /// 表示倍率を取得、設定する。
        /// </summary>
        public decimal DisplayScale { get; set; }
    }
}
