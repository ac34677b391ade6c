/*
 * Shows the content files of one LayerModel as ContentsFileImage elements inside Root, and lets
 * the user stretch a selected item by dragging its bottom edge. When LayerModel changes, the
 * images are rebuilt and the border follows the layer's selection. When ProgramModel changes,
 * _maxPlayTime is recomputed as the longest total play time among the other layers and the audio
 * layer. A drag has three steps: a mouse-down on a selected image captures the mouse,
 * StackPanel_MouseMove records the start on its first call and resizes on later calls, and the
 * left-button release ends it. While resizing, the bottom edge snaps to _adjustPointY when it
 * comes within AdjustMargin pixels of it, and the height is kept between a minimum length and the
 * time left in a day.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace AuthoringTool
{
    /// <summary>
    /// ContentsScheduleControl.xaml の相互作用ロジック
    /// </summary>
    public partial class ContentsScheduleControl : UserControl
    {
        /// <summary>
        /// Scale used throughout this file to turn seconds into pixels. A length in seconds is
        /// multiplied by it, so larger values draw taller images. The default is 1.
        /// </summary>
        public int SecondPerPx
        {
            get { return (int)GetValue(SecondPerPxProperty); }
            set { SetValue(SecondPerPxProperty, value); }
        }
        /// <summary>
        /// The change callback pushes the new value into every existing image and then rebuilds the
        /// images.
        /// </summary>
        public static readonly DependencyProperty SecondPerPxProperty = DependencyProperty.Register(
            "SecondPerPx", typeof(int), typeof(ContentsScheduleControl),
            new FrameworkPropertyMetadata(1, OnSecondPerPxChanged));

        public LayerModel LayerModel
        {
            get { return (LayerModel)GetValue(LayerModelProperty); }
            set
            {
                // Detach from the outgoing layer before the value changes; the change callback
                // attaches to the incoming one and detaches values set without this setter.
                if (LayerModel != null)
                {
                    LayerModel.PropertyChanged -= LayerModel_PropertyChanged;
                }
                SetValue(LayerModelProperty, value);
            }
        }
        /// <summary>
        /// Registered with OnLayerModelChanged so that bindings and SetValue, which bypass the CLR
        /// setter, still detach the old layer and attach the new one.
        /// </summary>
        public static readonly DependencyProperty LayerModelProperty = DependencyProperty.Register(
            "LayerModel", typeof(LayerModel), typeof(ContentsScheduleControl),
            new FrameworkPropertyMetadata(null, OnLayerModelChanged));

        public ProgramModel ProgramModel
        {
            get { return (ProgramModel)GetValue(ProgramModelProperty); }
            set { SetValue(ProgramModelProperty, value); }
        }
        /// <summary>
        /// The change callback moves the PropertyChanged subscription from the previous program to
        /// the new one.
        /// </summary>
        public static readonly DependencyProperty ProgramModelProperty = DependencyProperty.Register(
            "ProgramModel", typeof(ProgramModel), typeof(ContentsScheduleControl),
            new FrameworkPropertyMetadata(null, OnProgramModelChanged));

        /// <summary>
        /// スケジュールコントロール高さ更新リクエストイベント
        /// </summary>
        public static RoutedEvent ControlHeightUpdateReqEvent =
            EventManager.RegisterRoutedEvent("ControlHeightUpdateReq", RoutingStrategy.Tunnel, typeof(RoutedEventHandler), typeof(ContentsScheduleControl));

        /// <summary>
        /// Tunnel routing sends the request from the root of the element tree down to this control,
        /// so ancestors see it before handlers on the control itself.
        /// </summary>
        public event RoutedEventHandler ControlHeightUpdateReq
        {
            add { AddHandler(ControlHeightUpdateReqEvent, value); }
            remove { RemoveHandler(ControlHeightUpdateReqEvent, value); }
        }

        /// <summary>
        /// The program whose PropertyChanged is currently subscribed. It is kept apart from
        /// ProgramModel so the handler can still be removed from the old instance after the
        /// property has changed.
        /// </summary>
        private ProgramModel _programModel;
        /// <summary>
        /// The image holding mouse capture during a drag. It is null when no drag is in progress,
        /// and null also turns snapping off.
        /// </summary>
        private ContentsFileImage _draggingImage;
        /// <summary>
        /// ドラッグ開始位置
        /// </summary>
        private Point _dragStartPoint = new Point(-1, -1);
        /// <summary>
        /// ドラッグ開始時のサイズ
        /// </summary>
        private Size _dragStartSize;
        /// <summary>
        /// 最後に移動先のマウス位置
        /// </summary>
        private Point _lastMousePoint;

        /// <summary>
        /// 最大再生時間
        /// </summary>
        private int _maxPlayTime;
        /// <summary>
        /// 調整点
        /// </summary>
        private double? _adjustPointY;
        /// <summary>
        /// Snap distance in pixels on each side of _adjustPointY, checked by NeedAdjust.
        /// </summary>
        private const int AdjustMargin = 5;

        public ContentsScheduleControl()
        {
            InitializeComponent();
            // LoadSelectedStatus uses OuterBorder, which exists only after InitializeComponent.
            // With no layer assigned yet, it paints the border gray.
            LoadSelectedStatus();
        }


        static void OnSecondPerPxChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            ContentsScheduleControl control = obj as ContentsScheduleControl;
            if (control != null)
            {
                // Each existing image takes the new scale; the images are then rebuilt from
                // LayerModel with it.
                foreach (UIElement child in control.Root.Children)
                {
                    var image = child as ContentsFileImage;
                    if (image != null)
                    {
                        image.SecondPerPxProperty = control.SecondPerPx;
                    }
                }
                control.SetContentFileImages();
            }
        }

        private static void OnLayerModelChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            ContentsScheduleControl control = obj as ContentsScheduleControl;
            if (control != null)
            {
                var oldModel = e.OldValue as LayerModel;
                if (oldModel != null)
                {
                    // Only detaches here. Attaching happens in AfterLayerModelChanged, which also
                    // rebuilds the images and refreshes the border.
                    oldModel.PropertyChanged -= control.LayerModel_PropertyChanged;
                }
                control.AfterLayerModelChanged();
            }
        }

        private static void OnProgramModelChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            ContentsScheduleControl control = obj as ContentsScheduleControl;
            if (control != null)
            {
                control.ProgramModelChanged();
            }
        }

        private void ProgramModelChanged()
        {
            // Unsubscribe from the remembered instance first, so that a replaced program no longer
            // drives recalculation here.
            if(_programModel != null)
            {
                _programModel.PropertyChanged -= ProgramModel_PropertyChanged;
            }
            _programModel = this.ProgramModel;
            if(_programModel != null)
            {
                _programModel.PropertyChanged += ProgramModel_PropertyChanged;
            }
        }

        private void ProgramModelPlaytimeChanged()
        {
            // -1 means there is no other layer to align with, which makes SetAdjustPointY turn
            // snapping off.
            _maxPlayTime = -1;
            if(ProgramModel != null && LayerModel != null)
            {
                // レイヤ・音声レイヤのうち、選択レイヤ以外の最長再生時間を取得する
                var layers = ProgramModel.GetLayerModels().ToList();
                // The audio layer takes part in the comparison like any other layer.
                layers.Add(ProgramModel.GetAudioLayer());
                // Ordered by total play time, longest first. The reference is the first entry
                // unless that entry is the layer shown here, compared by Id; in that case the
                // second entry is taken.
                var orderdLayers = layers.OrderByDescending(layerModel => layerModel.Layer.GetTotalPlayTime()).ToList();
                LayerModel topLayer = null;// 最局の取得レイヤ
                // For example, totals of 900 (this layer), 600 and 300 skip index 0 and give 600,
                // while totals of 900, 600 (this layer) give 900.
                if (orderdLayers.Count > 0 && orderdLayers[0].Id != LayerModel.Id)
                {
                    topLayer = orderdLayers[0];
                }
                else if (orderdLayers.Count >= 2)
                {
                    topLayer = orderdLayers[1];
                }
                if(topLayer != null)
                {
                    _maxPlayTime = topLayer.Layer.GetTotalPlayTime();
                }
            }
            // Recomputed here so that a drag in progress picks up the new reference at once.
            SetAdjustPointY();
        }

        private void RaiseHeightUpdateReqEvent(double value)
        {
            // The given value becomes the event's EndTime, and the event is raised from this
            // control.
            var args = new ControlHeightUpdateRequestEventArgs(value);
            args.RoutedEvent = ControlHeightUpdateReqEvent;
            this.RaiseEvent(args);
        }

        /// <summary>
        /// Only subscribes here; the property setter unsubscribes, and so does OnLayerModelChanged
        /// for values set through bindings or SetValue.
        /// </summary>
        private void AfterLayerModelChanged()
        {
            if (LayerModel != null)
            {
                LayerModel.PropertyChanged += LayerModel_PropertyChanged;
                // Root accepts input only while there is a layer to edit.
                Root.IsEnabled = true;
            }
            else
            {
                Root.IsEnabled = false;
            }
            SetContentFileImages();
            LoadSelectedStatus();
        }

        private void ClearContentsFileImages()
        {
            Root.Children.Clear();
        }

        private void SetContentFileImages()
        {
            // Discards every image and creates one per entry of LayerModel.ContentFileModelList,
            // in list order. Each is built with the current SecondPerPx and hooked to
            // ContentFileImage_MouseDown.
            ClearContentsFileImages();

            if (LayerModel == null)
            {
                return;
            }
            foreach (var contentsFileModel in LayerModel.ContentFileModelList)
            {
                var image = new ContentsFileImage(contentsFileModel, SecondPerPx);
                image.MouseDown += ContentFileImage_MouseDown;
                int playTime = contentsFileModel.ContentFile.PlayTime;
                Root.Children.Add(image);
            }
        }

        /// <summary>
        /// 指定位置を取得する
        /// </summary>
        /// <param name="point">絶対座標</param>
        /// <returns>該当する画像以外はnull</returns>
        public ContentsFileImage GetContentsFileImage(Point point)
        {
            foreach (UIElement child in Root.Children)
            {
                var image = child as ContentsFileImage;
                if (image != null)
                {
                    // Each image's top-left corner is translated into Root's coordinates, and its
                    // box is ActualWidth by CanvasHeight with inclusive edges. The point must
                    // therefore be in Root's coordinates, and the first hit in child order is
                    // returned.
                    var location = image.TranslatePoint(new Point(0, 0), Root);
                    if (location.X <= point.X && location.X + image.ActualWidth >= point.X
                        && location.Y <= point.Y && location.Y + image.CanvasHeight >= point.Y)
                    {
                        return image;
                    }
                }
            }
            return null;
        }

        private void ContentFileImage_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ContentsFileImage image = sender as ContentsFileImage;
            // Only a selected content file starts a drag; clicks on other files leave the drag
            // state unchanged.
            if (image.ContentFileModel.IsSelected)
            {
                DragReady(image);
            }
        }

        private void SetAdjustPointY()
        {
            // There is no snap target unless a drag is active and some other layer supplied a play
            // time.
            if (_draggingImage == null || _maxPlayTime < 0)
            {
                _adjustPointY = null;
                return;
            }
            // Sums the PlayTime of every content file after the dragged one in
            // ContentFileModelList. The target is _maxPlayTime minus that sum, converted to
            // pixels.
            var contentFileModelList = LayerModel.ContentFileModelList;
            var nowContentsFileModel = contentFileModelList.Where(cf => cf.Id == _draggingImage.ContentFileID).FirstOrDefault();
            int contentFilesFirstIndex = contentFileModelList.Count - 1;
            int nowContentsFilesIndex = contentFileModelList.IndexOf(nowContentsFileModel);
            int sumPlayTime = 0;
            if(nowContentsFilesIndex != contentFilesFirstIndex)
            {
                for (int i = nowContentsFilesIndex + 1; i <= contentFilesFirstIndex; i++)
                {
                    sumPlayTime += contentFileModelList[i].PlayTime;
                }
            }

            // For example, _maxPlayTime 600, following files totalling 150 and SecondPerPx 2 give
            // a target of (600 - 150) * 2 = 900 pixels.
            _adjustPointY = (_maxPlayTime - sumPlayTime) * SecondPerPx;
        }

        private void DragReady(ContentsFileImage image)
        {
            if (image == null)
            {
                return;
            }

            _draggingImage = image;
            // Capture keeps mouse events routed through the image for the rest of the drag, even
            // when the pointer leaves it.
            _draggingImage.CaptureMouse();
        }

        private void Dragging(Point mousePoint)
        {
            if (_draggingImage == null)
            {
                return;
            }
            // Moves without the left button held resize nothing.
            if (Mouse.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }

            // (-1, -1) marks a drag whose start is not yet recorded. The first move only records
            // the start point, the starting size and the snap target; later moves resize relative
            // to them.
            if (_dragStartPoint.X == -1 && _dragStartPoint.Y == -1)
            {
                _dragStartPoint = mousePoint;
                _dragStartSize = new Size(_draggingImage.ActualWidth, _draggingImage.CanvasHeight);
                SetAdjustPointY();
            }
            else
            {
                // Only bottom-edge resizing is handled; other ResizeMode values leave the image as
                // it is.
                if (_draggingImage.ResizeMode == ResizeMode.Bottom)
                {
                    ResizeBottom(mousePoint);
                }
            }
        }

        private void DragEnd()
        {
            // Resetting the marker makes the next drag record a fresh start point.
            _dragStartPoint = new Point(-1, -1);
            if (_draggingImage != null)
            {
                _draggingImage.ReleaseMouseCapture();
                _draggingImage = null;
            }
        }

        private void ResizeBottom(Point point)
        {
            // The new height is the starting height plus the vertical distance moved since the
            // drag began.
            var distanceY = point.Y - _dragStartPoint.Y;
            double height = _dragStartSize.Height + distanceY;
            var topY = _draggingImage.TranslatePoint(new Point(), Root);

            // Seconds left in a day of 86400 once the layer's other content is counted, which is
            // the longest this item may become. For example, a layer total of 3600 with this item
            // at 600 leaves 86400 - 3000 = 83400 seconds, or 83400 pixels at SecondPerPx 1.
            int leaveSec = 86400 - (LayerModel.Layer.GetTotalPlayTime() - _draggingImage.PlayTime);
            int leavePx = leaveSec * SecondPerPx;

            // Snapping is tested on the bottom edge in Root coordinates, then converted back to a
            // height measured from the image's top.
            if (NeedAdjust(topY.Y + height))
            {
                height = _adjustPointY.Value - topY.Y;
            }
            // The day limit is applied after snapping and the minimum length last, so the minimum
            // overrides both.
            if (leavePx <= height)
            {
                height = leavePx;
            }
            int minHeight = SourceFile.GetMinLength(_draggingImage.ContentFileModel.ContentType) * SecondPerPx;
            if (height < minHeight)
            {
                height = minHeight;
            }
            // The height is truncated to whole pixels when stored.
            _draggingImage.CanvasHeight = (int)height;
        }

        /// <summary>
        /// 調整が必要かどうかを調べる
        /// </summary>
        bool NeedAdjust(double pointY)
        {
            if (!_adjustPointY.HasValue)
            {
                return false;
            }

            // True only within AdjustMargin pixels above or below the target, not at the target
            // itself. With a target of 500, the values 497 and 505 snap, while 494 and 500 do not.
            if ((pointY > _adjustPointY.Value
                && pointY <= _adjustPointY.Value + AdjustMargin)
                || (pointY < _adjustPointY.Value
                && pointY >= _adjustPointY.Value - AdjustMargin))
            {
                // ターゲットポイントから端数分の余裕がある
                return true;
            }
            return false;
        }

        /// <summary>
        /// 選択されているかどうかを読み込む
        /// </summary>
        private void LoadSelectedStatus()
        {
            // Gray when there is no layer or the layer is not selected, sky blue when it is.
            if (LayerModel == null || !LayerModel.IsSelected)
            {
                OuterBorder.BorderBrush = Brushes.LightGray;
            }
            else
            {
                OuterBorder.BorderBrush = Brushes.SkyBlue;
            }
        }

        #region Event Method

        private void ProgramModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            string propertyName = e.PropertyName;
            // Changes to content count, content play time or the layer list can change which other
            // layer is longest, so _maxPlayTime is recomputed.
            if (string.Compare(propertyName, LayerModel.ContentNumProperty) == 0
                || string.Compare(propertyName, LayerModel.ContentPlayTimeProperty) == 0
                || string.Compare(propertyName, ProgramModel.LayersProperty) == 0)
            {
                // レイヤ数増減
                // レイヤ・コンテンツ数増減
                ProgramModelPlaytimeChanged();
            }
        }

        private void UserControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Releasing the left button anywhere over the control ends the drag and releases
            // capture.
            DragEnd();
        }

        private void StackPanel_MouseMove(object sender, MouseEventArgs e)
        {
            var panel = sender as StackPanel;
            if (panel != null)
            {
                // The position is taken relative to the panel. Repeated events at the same
                // position are dropped, so one point never triggers two resizes.
                Point mousePoint = Mouse.GetPosition(panel);
                if (_lastMousePoint == mousePoint)
                {
                    return;
                }
                _lastMousePoint = mousePoint;

                Dragging(mousePoint);
            }
        }
        private void LayerModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            string propertyName = e.PropertyName;
            // A selection change only repaints the border, while reordering or adding and removing
            // content rebuilds every image.
            if (string.Compare(propertyName, "IsSelected") == 0)
            {
                LoadSelectedStatus();
            }
            else if (string.Compare(propertyName, LayerModel.ContentOrderProperty) == 0
            || string.Compare(propertyName, LayerModel.ContentNumProperty) == 0)
            {
                SetContentFileImages();
            }
        }
        #endregion
    }
}
