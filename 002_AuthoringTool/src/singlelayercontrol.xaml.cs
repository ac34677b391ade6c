using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Garlatix;

namespace AuthoringTool
{
    /// <summary>
    /// レイヤー一つを編集する機能を提供するコントロールです。
    /// </summary>
    public partial class SingleLayerControl : UserControl
    {
        /// <summary>ProgramModelの依存関係プロパティ</summary>
        public static readonly DependencyProperty ProgramModelProperty
            = DependencyProperty.Register(
                "ProgramModel",
                typeof(ProgramModel),
                typeof(SingleLayerControl),
                new FrameworkPropertyMetadata(null,
                    new PropertyChangedCallback(OnProgramChanged)));

        /// <summary>ドロップ操作を行った時の通知に使用されるイベント</summary>
        public static RoutedEvent ContentDropedEvent =
            EventManager.RegisterRoutedEvent(
                "ContentDroped",
                RoutingStrategy.Tunnel,
                typeof(RoutedEventHandler),
                typeof(SingleLayerControl));

        /// <summary>レイアウト情報を変更する操作を行った時の通知に使用されるイベント</summary>
        public static RoutedEvent LayoutChangedEvent =
            EventManager.RegisterRoutedEvent(
                "LayoutChanged",
                RoutingStrategy.Tunnel,
                typeof(RoutedEventHandler),
                typeof(SingleLayerControl));

        /// <summary>プレビューボタンをクリックした時に通知に使用されるイベント</summary>
        public static RoutedEvent ShowPreviewEvent =
           EventManager.RegisterRoutedEvent(
               "ShowPreview",
               RoutingStrategy.Tunnel,
               typeof(RoutedEventHandler),
               typeof(SingleLayerControl));

        /// <summary>スケジュールボタンをクリックした時に通知に使用されるイベント</summary>
        public static RoutedEvent ShowScheduleEvent =
           EventManager.RegisterRoutedEvent(
               "ShowSchedule",
               RoutingStrategy.Tunnel,
               typeof(RoutedEventHandler),
               typeof(SingleLayerControl));

        private SingleLayerControlPresenter _presenter;
        private SingleLayerControlModel ViewModel => _presenter.ViewModel;
        private Window _owner;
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

        /// <summary>ProgramModelに結び付く依存プロパティを取得・設定します。</summary>
        public ProgramModel ProgramModel
        {
            get { return (ProgramModel)GetValue(ProgramModelProperty); }
            set { SetValue(ProgramModelProperty, value); }
        }

        /// <summary>コントロールを初期化します。</summary>
        public SingleLayerControl()
        {
            InitializeComponent();

            // The presenter must exist before DataContext is set, because ViewModel reads through
            // it.
            _presenter = new SingleLayerControlPresenter();
            DataContext = ViewModel;
        }

        /// <summary>ProgramModelが更新された時に呼び出されます。</summary>
        /// <param name="obj"></param>
        /// <param name="e"></param>
        private static void OnProgramChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var control = obj as SingleLayerControl;
            if (control != null)
            {
                // The new model is copied into the view model before the presenter is told, so the
                // presenter works on the current model.
                control.ViewModel.ProgramModel = control.ProgramModel;
                control._presenter.ProgramModelUpdated();
            }
        }

        /// <summary>指定されたレイヤーにコンテンツを追加します。</summary>
        /// <param name="layer"></param>
        /// <param name="files"></param>
        private void AddNewContentsFiles(Layer layer, SourceFile[] files)
        {
            var cm = layer.GetContentFileManager();
            foreach (var file in files)
            {
                cm.AddNewContentFile(new ContentFile(file));
            }
        }

        /// <summary>ファイルがレイヤーにドロップされたことを通知にします。</summary>
        /// <param name="layerId"></param>
        /// <param name="files"></param>
        private void RaiseContentDroped(long layerId, SourceFile[] files)
        {
            var args = new ContentDropedEventArgs(layerId, files);
            // RaiseEvent needs RoutedEvent set on the args, or WPF throws.
            args.RoutedEvent = ContentDropedEvent;
            RaiseEvent(args);
        }

        /// <summary>レイアウト情報が変更されたことを通知します。</summary>
        private void RaiseLayoutChanged()
        {
            var args = new RoutedEventArgs();
            args.RoutedEvent = LayoutChangedEvent;
            RaiseEvent(args);
        }

        /// <summary>プレビューボタンを押されたことを通知します。</summary>
        private void RaiseShowPreview()
        {
            var args = new RoutedEventArgs();
            args.RoutedEvent = ShowPreviewEvent;
            RaiseEvent(args);
        }

        /// <summary>スケジュールボタンを押されたことを通知します。</summary>
        private void RaiseShowSchedule()
        {
            var args = new RoutedEventArgs();
            args.RoutedEvent = ShowScheduleEvent;
            RaiseEvent(args);
        }

        /// <summary>ファイルがドロップされた時に発生するイベントを取得・設定します。</summary>
        public event RoutedEventHandler ContentDroped
        {
            // The CLR event only wraps the routed event, so subscribers receive what RaiseEvent
            // sends along the tunnel route.
            add { AddHandler(ContentDropedEvent, value); }
            remove { RemoveHandler(ContentDropedEvent, value); }
        }

        /// <summary>レイアウトが変更された時に通知を受け取るイベントを取得・設定します。</summary>
        public event RoutedEventHandler LayoutChanged
        {
            add { AddHandler(LayoutChangedEvent, value); }
            remove { RemoveHandler(LayoutChangedEvent, value); }
        }

        /// <summary>プレビューボタンを押した時に通知を受け取るイベントを取得・設定します。</summary>
        public event RoutedEventHandler ShowPreview
        {
            add { AddHandler(ShowPreviewEvent, value); }
            remove { RemoveHandler(ShowPreviewEvent, value); }
        }

        /// <summary>スケジュールボタンを押した時に通知を受け取るイベントを取得・設定します。</summary>
        public event RoutedEventHandler ShowSchedule
        {
            add { AddHandler(ShowScheduleEvent, value); }
            remove { RemoveHandler(ShowScheduleEvent, value); }
        }

        private void ResolutionCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A cleared selection or an item of another type gives null, and that change is
            // ignored.
            var resolution = ResolutionCombo.SelectedItem as LayoutResolution;
            if (resolution != null)
            {
                _presenter.SetResolution(resolution);
            }
        }

        private void DirectionCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only string items are passed on, and anything else is ignored.
            var direction = DirectionCombo.SelectedItem as string;
            if (direction != null)
            {
                _presenter.SetDirection(direction);
            }
        }

        private void LayoutCanvas_DragEnter(object sender, DragEventArgs e)
        {
            // With no program or layer this returns without setting Effects or Handled, so default
            // drag handling applies.
            if (ViewModel.ProgramModel == null || ViewModel.LayerModel == null)
            {
                return;
            }
            // If the payload under "FileDragDropData" is not a SourceFile array, files is null and
            // is still passed on to GetAvailableFiles.
            var files = e.Data.GetData("FileDragDropData") as SourceFile[];
            var checkedFiles = ViewModel.ProgramModel.GetAvailableFiles(ViewModel.LayerModel.Id, files);
            // Copy is offered only when at least one file is accepted for this layer.
            if (checkedFiles != null && checkedFiles.Count() > 0)
            {
                e.Effects = DragDropEffects.Copy;
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }
            // Marks the event handled so the effect chosen here is kept. This handler also serves
            // PreviewDragOver, so the check repeats on every move.
            e.Handled = true;
        }

        private void LayoutCanvas_Drop(object sender, DragEventArgs e)
        {
            if (ViewModel.ProgramModel == null || ViewModel.LayerModel == null)
            {
                return;
            }
            var files = e.Data.GetData("FileDragDropData") as SourceFile[];
            var checkedFiles = ViewModel.ProgramModel.GetAvailableFiles(ViewModel.LayerModel.Id, files);
            if (checkedFiles != null && checkedFiles.Count() > 0)
            {
                // Only accepted files are forwarded, with the layer id. This control does not add
                // them to the layer itself.
                RaiseContentDroped(ViewModel.LayerModel.Id, checkedFiles);
            }
        }

        private void PreviewButton_Click(object sender, RoutedEventArgs e)
        {
            RaiseShowPreview();
        }    

        private void ContentButton_Click(object sender, RoutedEventArgs e)
        {
            RaiseShowSchedule();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The parent window is looked up on Loaded, because the control is not yet in a
            // window's tree in the constructor.
            _presenter.Owner = Utilities.GetParentWindow(this);
        }
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The size comes from CanvasBorder, not the whole control, so the combo and button
            // rows are left out of the layout area.
            ViewModel.AreaWidth = CanvasBorder.ActualWidth;
            ViewModel.AreaHeight = CanvasBorder.ActualHeight;
            _presenter.UpdateLayout();
        }
    }
}
