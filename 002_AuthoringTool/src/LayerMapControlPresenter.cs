/*
 * Keeps one LayerImage per program layer (the audio layer is never shown) and lets the user move
 * or resize those images on a canvas with the mouse. A drag has a fixed order: a left click on an
 * image calls DragReady, which selects the layer and captures the mouse. The first OnMouseMove
 * after that only records the start point, position and size. Each later move either moves the
 * image or resizes one edge or corner, snapping to other images' edges within ADJUST_RANGE and
 * staying inside the canvas. Button-up or leaving the canvas calls DragEnd, which resets the
 * shared drag fields. MapLayoutUpdated rescales layer models when the program resolution changes,
 * and AfterLayerNumChanged keeps the image list matched to the layer list.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Garlatix;

namespace AuthoringTool
{
    /// <summary>
    /// Reads and writes canvas coordinates through the LayerImage Canvas* properties, and
    /// resolution coordinates through the layer models in MapLayoutUpdated.
    /// </summary>
    public class LayerMapControlPresenter
    {
        #region Variable
        /// <summary>
        /// Last canvas-relative mouse position seen by OnMouseMove, so Dragging runs only when the
        /// pointer has actually moved.
        /// </summary>
        private Point _lastMousePoint = new Point();

        /// <summary>
        /// Resolution already converted to layout orientation at the last MapLayoutUpdated; while
        /// it is null, the next update uses a scale of 1 and only clamps.
        /// </summary>
        private Size? _prevResolution = null;

        /// <summary>
        /// Snap distance in canvas units; CheckAdjustRange excludes both ends, so a gap of 9.5
        /// snaps and a gap of exactly 10 does not.
        /// </summary>
        private const int ADJUST_RANGE = 10;

        /// <summary>
        /// Set by DragReady and cleared by DragEnd; while it is null, Dragging does nothing, so
        /// mouse moves without a prior click on an image are ignored.
        /// </summary>
        private LayerImage _draggingLayerImage = null;

        /// <summary>
        /// Image size captured on the first Dragging call; resize methods add the mouse delta to it
        /// rather than to the current size.
        /// </summary>
        private Size _dragStartSize;
        /// <summary>
        /// Image Canvas position at drag start; (-1,-1) marks that no drag baseline has been
        /// recorded yet.
        /// </summary>
        private Point _dragStartImagePoint;
        /// <summary>
        /// Mouse position at drag start; the value (-1,-1) tells Dragging to record the baseline on
        /// the next move instead of moving the image.
        /// </summary>
        private Point _dragStartPoint;

        /// <summary>
        /// Chosen by the image in DragReady; None means the drag moves the image, and any other
        /// value resizes the edge or corner it names.
        /// </summary>
        private ResizeMode _resizeMode = ResizeMode.None;
        #endregion

        #region Properties
        /// <summary>ViewModel</summary>
        public LayerMapControlModel ViewModel { get; private set; }

        /// <summary>프로그램 모델</summary>
        public ProgramModel ProgramModel
        {
            get { return ViewModel.ProgramModel; }
            set
            {
                // The previous program's resolution must not be used to rescale the new program's
                // layers, so it is cleared before the images are rebuilt.
                ViewModel.ProgramModel = value;
                _prevResolution = null;
                // Rebuilds the image list for the new program, detaching handlers from the old
                // images first.
                LoadProgram();
            }
        }

        /// <summary>레이어 이미지 리스트</summary>
        public ObservableCollection<LayerImage> LayerImages { get { return ViewModel.LayerImageList; } }
        #endregion

        #region Constructor
        // 생성자
        public LayerMapControlPresenter()
        {
            // Both points start at the (-1,-1) sentinel so the first drag records its own
            // baseline.
            _dragStartPoint = new Point(-1, -1);
            _dragStartImagePoint = new Point(-1, -1);
            _draggingLayerImage = null;

            ViewModel = new LayerMapControlModel();
            // Any layer notification from the view model runs AfterLayerNumChanged, which adds or
            // removes images to match the program's layers.
            ViewModel.LayersPropertyChanged += OnLayersPropertyChanged;
        }
        #endregion

        #region Event Handler
        // 새로운 이미지가 생성되기 바로 전
        private void BeforeAddNewLayerImage(LayerImage image)
        {
            // With no map layout yet, the scale is 0; MapLayoutUpdated later assigns the real
            // scale.
            image.DisplayScale = ViewModel.MapLayout == null ? 0 : ViewModel.MapLayout.DisplayScale;
            // This subscription is how a click on an image starts a drag or toggles off the
            // selection; BeforeRemoveLayerImage undoes it.
            image.MouseLeftButtonDown += LayerImage_MouseLeftButtonDown;
        }

        // 실제로 아이템이 없어지기 전
        private void BeforeRemoveLayerImage(LayerImage image)
        {
            // Detaches the click handler so a discarded image no longer starts drags.
            image.MouseLeftButtonDown -= LayerImage_MouseLeftButtonDown;
        }
        #endregion

        #region Method
        /// <summary>드래그 준비</summary>
        private void DragReady(LayerImage image)
        {
            // The layer is selected before the drag state is set, so a plain click without
            // movement still changes the selection.
            var model = image.LayerModel;
            this.ProgramModel.ChangeSelectionLayer(model.Id);
            _resizeMode = image.GetResizeMode();
            _draggingLayerImage = image;
            // Capturing the mouse keeps mouse input routed to this image while the pointer moves
            // off it during the drag; DragEnd releases it.
            _draggingLayerImage.CaptureMouse();
        }

        /// <summary>
        /// 드래그 진행
        /// </summary>
        private void Dragging(Canvas canvas, Point mousePoint)
        {
            if (_draggingLayerImage == null) return;
            // The first move after DragReady only stores the baseline, so the image does not jump
            // by the distance between the click and this move.
            if (_dragStartPoint.X == -1 && _dragStartPoint.Y == -1)
            {
                _dragStartPoint = mousePoint;
                _dragStartImagePoint = new Point((double)_draggingLayerImage.CanvasX, (double)_draggingLayerImage.CanvasY);
                _dragStartSize = new Size((double)_draggingLayerImage.CanvasWidth, (double)_draggingLayerImage.CanvasHeight);
                return;
            }

            switch (_resizeMode)
            {
                case ResizeMode.None:
                    {
                        // Clears any cursor override in move mode, so the normal cursor shows
                        // while the image is moved.
                        Mouse.OverrideCursor = null;
                        MoveLayerImage(canvas, mousePoint);
                        break;
                    }
                default:
                    {
                        ResizeLayerImage(canvas, mousePoint);
                        break;
                    }
            }
        }

        /// <summary>
        /// 드래그 종료
        /// </summary>
        private void DragEnd()
        {
            // Every sentinel and the capture are reset, so the next Dragging call without a new
            // DragReady does nothing and the next drag records a fresh baseline.
            _resizeMode = ResizeMode.None;

            _dragStartPoint = new Point(-1, -1);
            _dragStartImagePoint = new Point(-1, -1);

            if (_draggingLayerImage != null)
            {
                // Capture is released only if a drag was in progress; leaving the canvas without
                // dragging is a no-op apart from the resets.
                _draggingLayerImage.ReleaseMouseCapture();
                _draggingLayerImage = null;
            }
        }

        /// <summary>드래그 이동</summary>
        private void MoveLayerImage(Canvas canvas, Point point)
        {
            // Offset of the mouse from the drag baseline; the proposed position is the start
            // position plus this offset, not the current position plus the step.
            decimal positionX = (decimal)point.X - (decimal)_dragStartPoint.X;
            decimal positionY = (decimal)point.Y - (decimal)_dragStartPoint.Y;

            decimal x = (decimal)(double)_draggingLayerImage.GetValue(Canvas.LeftProperty);
            decimal y = (decimal)(double)_draggingLayerImage.GetValue(Canvas.TopProperty);
            decimal width = (decimal)(double)_draggingLayerImage.GetValue(FrameworkElement.WidthProperty);
            decimal height = (decimal)(double)_draggingLayerImage.GetValue(FrameworkElement.HeightProperty);

            // Proposed top-left before snapping and clamping, in canvas units.
            decimal position_x = (decimal)_dragStartImagePoint.X + positionX;
            decimal position_y = (decimal)_dragStartImagePoint.Y + positionY;

            // The canvas bounds are 0 to ActualWidth or ActualHeight; snap targets and the final
            // clamp are both kept inside them.
            decimal actualX = 0;
            decimal actualY = 0;
            decimal actualWidth = (decimal)canvas.ActualWidth;
            decimal actualHeight = (decimal)canvas.ActualHeight;

            decimal upperY = position_y;
            decimal lowerY = upperY + height;
            decimal leftX = position_x;
            decimal rightX = leftX + width;

            bool isAdjustHorizon = false;
            bool isAdjustVertical = false;

            // Each other image is a snap candidate; the first candidate that snaps an axis fixes
            // that axis, because its flag then stays true for the rest of the loop.
            foreach(var image in LayerImages)
            {
                if(_draggingLayerImage.LayerModel.Id == image.LayerModel.Id)
                {
                    continue;
                }

                decimal otherUpperY = image.CanvasY;
                decimal otherLowerY = otherUpperY + image.CanvasHeight;
                decimal otherLeftX = image.CanvasX;
                decimal otherRightX = otherLeftX + image.CanvasWidth;

                // Signed gaps from this image's proposed edges to the other image's edges; a gap
                // in (-10, 10) counts as close enough to snap.
                decimal upperUpperDiff = otherUpperY - upperY;
                decimal upperLowerDiff = otherLowerY - upperY;
                decimal lowerLowerDiff = otherLowerY - lowerY;
                decimal lowerUpperDiff = otherUpperY - lowerY;
                decimal leftLeftDiff = otherLeftX - leftX;
                decimal leftRightDiff = otherRightX - leftX;
                decimal rightRightDiff = otherRightX - rightX;
                decimal rightLeftDiff = otherLeftX - rightX;
                decimal upperLowerDowndiff = otherUpperY - height;
                decimal leftRightDowndiff = otherLeftX - width;

                if (isAdjustHorizon == false)
                {
                    // No vertical snapping is tried when the proposed top is exactly 0 or exactly
                    // the canvas height.
                    if (position_y != actualY && position_y != actualHeight)
                    {
                        // Tried in order: top to other top, top to other bottom, bottom to other
                        // bottom, bottom to other top. Example: proposed top 105, other top 100,
                        // height 50, canvas 400 gives gap -5, and 100+50 ≤ 400, so CanvasY becomes
                        // 100.
                        if (CheckAdjustRange(upperUpperDiff))
                        {
                            decimal heightCornerRange = otherUpperY + height;
                            // A gap of exactly 0 is not treated as a snap; that case falls through
                            // to the clamp below, which gives the same position.
                            if (upperUpperDiff != 0 && heightCornerRange <= actualHeight)
                            {
                                _draggingLayerImage.CanvasY = otherUpperY;
                                isAdjustHorizon = true;
                            }
                        }
                        if (isAdjustHorizon == false)
                        {
                            if (CheckAdjustRange(upperLowerDiff) && upperLowerDowndiff <= actualHeight)
                            {
                                decimal heightDownChekc = otherLowerY + height;
                                if (upperLowerDiff != 0 && heightDownChekc <= actualHeight)
                                {
                                    _draggingLayerImage.CanvasY = otherLowerY;
                                    isAdjustHorizon = true;
                                }
                            }
                        }
                        if (isAdjustHorizon == false)
                        {
                            if (CheckAdjustRange(lowerLowerDiff))
                            {
                                // Aligning bottoms puts the top at the other image's bottom minus
                                // this height, which must not go above the canvas top.
                                decimal lowerYHeight = otherLowerY - height;
                                if (lowerLowerDiff != 0 && lowerYHeight >= actualY)
                                {
                                    _draggingLayerImage.CanvasY = lowerYHeight;
                                    isAdjustHorizon = true;
                                }
                            }
                        }
                        if (isAdjustHorizon == false)
                        {
                            if (CheckAdjustRange(lowerUpperDiff) && upperLowerDowndiff >= actualY)
                            {
                                decimal lowerHeight = otherUpperY - height;
                                if (lowerUpperDiff != 0 && lowerHeight >= actualY)
                                {
                                    _draggingLayerImage.CanvasY = lowerHeight;
                                    isAdjustHorizon = true;
                                }
                            }
                        }
                    }
                }

                if (isAdjustVertical == false)
                {
                    // Horizontal snapping follows the same four steps as the vertical one, with
                    // left and right edges and the canvas width.
                    if (position_x != actualX && position_x != actualWidth)
                    {
                        if (CheckAdjustRange(leftLeftDiff))
                        {
                            decimal weightCheck = otherLeftX + width;
                            if (leftLeftDiff != 0 && weightCheck <= actualWidth)
                            {
                                _draggingLayerImage.CanvasX = image.CanvasX;
                                isAdjustVertical = true;
                            }
                        }
                        if (isAdjustVertical == false)
                        {
                            if (CheckAdjustRange(leftRightDiff) && leftRightDowndiff <= actualWidth)
                            {
                                decimal weightCheckDown = otherRightX + width;
                                if (leftRightDiff != 0 && weightCheckDown <= actualWidth)
                                {
                                    _draggingLayerImage.CanvasX = otherRightX;
                                    isAdjustVertical = true;
                                }
                            }
                        }
                        if (isAdjustVertical == false)
                        {
                            if (CheckAdjustRange(rightRightDiff))
                            {
                                // Aligning right edges puts the left edge at the other image's
                                // right edge minus this width, which must not go left of the
                                // canvas.
                                decimal xdown = otherRightX - width;
                                if (rightRightDiff != 0 && xdown >= actualX)
                                {
                                    _draggingLayerImage.CanvasX = xdown;
                                    isAdjustVertical = true;
                                }
                            }
                        }
                        if(isAdjustVertical == false)
                        {
                            if (CheckAdjustRange(rightLeftDiff) && leftRightDowndiff >= actualX)
                            {
                                decimal xDownHeigt = otherLeftX - width;
                                if (rightLeftDiff != 0 && xDownHeigt >= actualX)
                                {
                                    _draggingLayerImage.CanvasX = xDownHeigt;
                                    isAdjustVertical = true;
                                }
                            }
                        }
                    }
                }
            }

            // An axis that did not snap is clamped to [0, canvas size − image size]. Example:
            // canvas width 300, width 80, proposed x 250 gives 220. The right-edge clamp runs
            // second, so it decides when the image is wider than the canvas.
            if (isAdjustVertical == false)
            {
                position_x = position_x < actualX ? actualX : position_x;
                position_x = position_x + width > actualWidth ? actualWidth - width : position_x;
                _draggingLayerImage.CanvasX = position_x;

            }
            if (isAdjustHorizon == false)
            {
                position_y = position_y < actualY ? actualY : position_y;
                position_y = position_y + height > actualHeight ? actualHeight - height : position_y;
                _draggingLayerImage.CanvasY = position_y;
            }
        }

        /// <summary>레이어 이미지 리사이즈</summary>
        private void ResizeLayerImage(Canvas canvas, Point point)
        {
            // Corner modes call two single-edge methods; each may return early after snapping
            // without affecting the other.
            switch (_resizeMode)
            {
                case ResizeMode.Top:
                    ResizeTop(point);
                    break;
                case ResizeMode.Bottom:
                    ResizeBottom(canvas, point);
                    break;
                case ResizeMode.Right:
                    ResizeRight(canvas, point);
                    break;
                case ResizeMode.Left:
                    ResizeLeft(point);
                    break;
                case ResizeMode.LowerRight:
                    ResizeLowerRight(canvas, point);
                    break;
                case ResizeMode.LowerLeft:
                    ResizeLowerLeft(canvas, point);
                    break;
                case ResizeMode.UpperRight:
                    ResizeUpperRight(canvas, point);
                    break;
                case ResizeMode.UpperLeft:
                    ResizeUpperLeft(canvas, point);
                    break;
                default:
                    break;
            }
        }

        private void ResizeTop(Point point)
        {
            // The minimum side is the model's minimum scaled to the display, so the limit is the
            // same in resolution units at any zoom.
            decimal minHeight = LayerImageModel.LayerMinSide * _draggingLayerImage.DisplayScale;
            decimal baseValue = 0;
            // Positive when the mouse has moved up from the drag baseline; the top rises by this
            // amount and the height grows by it.
            decimal positionY = (decimal)_dragStartPoint.Y - (decimal)point.Y;

            decimal y = (decimal)(double)_draggingLayerImage.GetValue(Canvas.TopProperty);
            decimal height = (decimal)(double)_draggingLayerImage.GetValue(FrameworkElement.HeightProperty);

            // The current bottom edge; both limit branches keep it fixed while they move the top.
            decimal lowerY = y + height;

            decimal position_y = (decimal)_dragStartImagePoint.Y - positionY;
            decimal position_height = (decimal)_dragStartSize.Height + positionY;
            // Dragging past the canvas top pins the top at 0 and stretches the height down to the
            // current bottom.
            if (position_y < baseValue)
            {
                position_y = baseValue;
                position_height = lowerY - position_y;
            }
            else if (position_height < minHeight)
            {
                position_height = minHeight;
                position_y = lowerY - position_height;
            }
            else
            {
                foreach (var image in LayerImages)
                {
                    if (_draggingLayerImage.LayerModel.Id != image.LayerModel.Id)
                    {
                        // Snapping to another image's top sets the height to position_height +
                        // diff, which keeps the bottom fixed. Example: start top 100, height 50,
                        // mouse up 13 gives top 87, height 63; with another top at 80, diff is 7,
                        // so the top becomes 80 and the height 70, and the bottom stays at 150.
                        decimal diff = position_y - image.CanvasY;
                        if (CheckAdjustRange(diff))
                        {
                            // When the top already sits on that edge, nothing is written; the
                            // return still skips the plain update below, so the image stays
                            // snapped while the mouse moves within range.
                            if(y != image.CanvasY)
                            {
                                _draggingLayerImage.CanvasY = image.CanvasY;
                                _draggingLayerImage.CanvasHeight = position_height + diff;
                            }
                            return;
                        }
                        decimal imageLower = image.CanvasY + image.CanvasHeight;
                        diff = position_y - imageLower;
                        // The same snap against the other image's bottom edge, so this image's top
                        // can meet it.
                        if (CheckAdjustRange(diff))
                        {
                            if (position_y != imageLower)
                            {
                                _draggingLayerImage.CanvasY = imageLower;
                                _draggingLayerImage.CanvasHeight = position_height + diff;
                            }
                            return;
                        }
                    }
                }
            }

            _draggingLayerImage.CanvasY = position_y;
            _draggingLayerImage.CanvasHeight = position_height;
        }

        private void ResizeBottom(Canvas canvas, Point point)
        {
            decimal minHeight = LayerImageModel.LayerMinSide * _draggingLayerImage.DisplayScale;
            decimal actualHeight = (decimal)canvas.ActualHeight;
            // Positive when the mouse has moved down; the bottom edge follows it while the top
            // stays put.
            decimal positionY = (decimal)point.Y - (decimal)_dragStartPoint.Y;

            decimal y = (decimal)(double)_draggingLayerImage.GetValue(Canvas.TopProperty);
            decimal height = (decimal)(double)_draggingLayerImage.GetValue(FrameworkElement.HeightProperty);

            decimal lowerY = y + height;

            decimal position_height = (decimal)_dragStartSize.Height + positionY;

            // A bottom past the canvas is limited to the space left below the current top.
            if (y + position_height > actualHeight)
            {
                position_height = actualHeight - y;
            }
            else if (position_height < minHeight)
            {
                position_height = minHeight;
            }
            else
            {
                // Despite its name, this holds the proposed bottom edge in canvas coordinates.
                decimal canvasHeight = _draggingLayerImage.CanvasY + position_height;

                foreach (var image in LayerImages)
                {
                    if (_draggingLayerImage.LayerModel.Id != image.LayerModel.Id)
                    {
                        decimal imageLower = image.CanvasY + image.CanvasHeight;
                        // Adding diff to the height puts this image's bottom exactly on the other
                        // image's bottom; the next check does the same against the other image's
                        // top.
                        decimal diff = imageLower - canvasHeight;

                        if (CheckAdjustRange(diff))
                        {
                            if (height != imageLower)
                            {
                                _draggingLayerImage.CanvasHeight = position_height + diff;
                            }
                            return;
                        }
                        decimal upper = image.CanvasY;
                        diff = upper - canvasHeight;
                        if (CheckAdjustRange(diff))
                        {
                            if (height != upper)
                            {
                                _draggingLayerImage.CanvasHeight = position_height + diff;
                            }
                            return;
                        }
                    }
                }
            }

            // Reached when a limit branch was taken or no edge was within range.
            _draggingLayerImage.CanvasHeight = position_height;
        }

        private void ResizeRight(Canvas canvas, Point point)
        {
            // Used as the minimum width; the same minimum side applies to both dimensions.
            decimal minHeight = LayerImageModel.LayerMinSide * _draggingLayerImage.DisplayScale;
            decimal actualWidth = (decimal)canvas.ActualWidth;
            decimal positionX = (decimal)point.X - (decimal)_dragStartPoint.X;

            decimal x = (decimal)(double)_draggingLayerImage.GetValue(Canvas.LeftProperty);
            decimal width = (decimal)(double)_draggingLayerImage.GetValue(FrameworkElement.WidthProperty);

            // Width follows the mouse's horizontal movement from the baseline, and the left edge
            // stays put.
            decimal position_width = (decimal)_dragStartSize.Width + positionX;

            // A right edge past the canvas is limited to the space right of the current left edge.
            if (x + position_width > actualWidth)
            {
                position_width = actualWidth - x;
            }
            else if (position_width < minHeight)
            {
                position_width = minHeight;
            }
            else
            {
                // Despite its name, this holds the proposed right edge in canvas coordinates.
                decimal canvasWidth = _draggingLayerImage.CanvasX + position_width;

                foreach (var image in LayerImages)
                {
                    if (_draggingLayerImage.LayerModel.Id != image.LayerModel.Id)
                    {
                        decimal imageRigth = image.CanvasX + image.CanvasWidth;
                        // Adding diff to the width puts this image's right edge exactly on the
                        // other image's right edge; the next check uses the other image's left
                        // edge.
                        decimal diff = imageRigth - canvasWidth;
                        if (CheckAdjustRange(diff))
                        {
                            if (width != imageRigth)
                            {
                                _draggingLayerImage.CanvasWidth = position_width + diff;
                            }
                            return;
                        }
                        diff = image.CanvasX - canvasWidth;
                        if (CheckAdjustRange(diff))
                        {
                            if (width != imageRigth)
                            {
                                _draggingLayerImage.CanvasWidth = position_width + diff;
                            }
                            return;
                        }
                    }
                }
            }

            // Reached when a limit branch was taken or no edge was within range.
            _draggingLayerImage.CanvasWidth = position_width;
        }

        private void ResizeLeft(Point point)
        {
            decimal minWidth = LayerImageModel.LayerMinSide * _draggingLayerImage.DisplayScale;
            decimal baseValue = 0;
            // Positive when the mouse has moved left; the left edge moves out by this amount and
            // the width grows by it.
            decimal positionX = (decimal)_dragStartPoint.X - (decimal)point.X;

            decimal x = (decimal)(double)_draggingLayerImage.GetValue(Canvas.LeftProperty);
            decimal width = (decimal)(double)_draggingLayerImage.GetValue(FrameworkElement.WidthProperty);

            // The current right edge; both limit branches keep it fixed while they move the left
            // edge.
            decimal rightX = x + width;

            decimal position_x = (decimal)_dragStartImagePoint.X - positionX;
            decimal position_width = (decimal)_dragStartSize.Width + positionX;
            // Dragging past the canvas left edge pins the left edge at 0 and stretches the width
            // to the current right edge.
            if (position_x < baseValue)
            {
                position_x = baseValue;
                position_width = rightX - position_x;
            }
            else if (position_width < minWidth)
            {
                position_width = minWidth;
                position_x = rightX - position_width;
            }
            else
            {
                foreach (var image in LayerImages)
                {
                    if (_draggingLayerImage.LayerModel.Id != image.LayerModel.Id)
                    {
                        // Snapping to another image's left edge sets the width to position_width +
                        // diff, which keeps the right edge where the drag put it, the same as
                        // ResizeTop does vertically.
                        decimal diff = position_x - image.CanvasX;
                        if (CheckAdjustRange(diff))
                        {
                            if (x != image.CanvasX)
                            {
                                _draggingLayerImage.CanvasX = image.CanvasX;
                                _draggingLayerImage.CanvasWidth = position_width + diff;
                            }
                            return;
                        }
                        decimal imageRigth = image.CanvasX + image.CanvasWidth;
                        // The same snap against the other image's right edge, so the two images
                        // sit side by side.
                        diff = position_x - imageRigth;
                        if (CheckAdjustRange(diff))
                        {
                            if (x != imageRigth)
                            {
                                _draggingLayerImage.CanvasX = imageRigth;
                                _draggingLayerImage.CanvasWidth = position_width + diff;
                            }
                            return;
                        }
                    }
                }
            }

            _draggingLayerImage.CanvasX = position_x;
            _draggingLayerImage.CanvasWidth = position_width;
        }

        /// <summary>
        /// The horizontal edge is resized first, then the vertical one; each reads the image's
        /// current values when it runs.
        /// </summary>
        private void ResizeUpperRight(Canvas canvas, Point point)
        {
            ResizeRight(canvas, point);
            ResizeTop(point);
        }

        private void ResizeUpperLeft(Canvas canvas, Point point)
        {
            ResizeLeft(point);
            ResizeTop(point);
        }

        private void ResizeLowerRight(Canvas canvas, Point point)
        {
            ResizeRight(canvas, point);
            ResizeBottom(canvas, point);
        }

        private void ResizeLowerLeft(Canvas canvas, Point point)
        {
            ResizeLeft(point);
            ResizeBottom(canvas, point);
        }


        /// <summary>차이가 조절 범위 내에 있는 지 검사</summary>
        private bool CheckAdjustRange(decimal diff)
        {
            // The range is open at both ends, so -10 and 10 do not count, while -9.99 and 9.99 do.
            if (diff > -ADJUST_RANGE && diff < ADJUST_RANGE)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Public so the owner can rebuild the images; it is also called whenever ProgramModel is
        /// assigned.
        /// </summary>
        public void LoadProgram()
        {
            // Handlers are detached from every old image before the list is cleared, so no
            // discarded image keeps starting drags.
            foreach (var image in LayerImages)
            {
                BeforeRemoveLayerImage(image);
            }
            LayerImages.Clear();

            // With no program, the list stays empty.
            if (this.ProgramModel != null)
            {
                var layers = this.ProgramModel.GetLayerModels();
                foreach (var model in layers)
                {
                    // The audio layer is never given an image on the map.
                    if (model.Id != LayerManager.AUDIOLAYER_ID)
                    {
                        LayerImage image = new LayerImage(model);
                        // Scale and click handler are set before Add, so anything reacting to the
                        // collection change sees a ready image.
                        BeforeAddNewLayerImage(image);
                        LayerImages.Add(image);
                    }
                }
            }
        }

        /// <summary>디스플레이 크기 갱신시</summary>
        public void MapLayoutUpdated()
        {
            // Both the program and the layout are needed; the layout gives the bounds and display
            // scale, and the program gives the resolution and direction.
            if (this.ProgramModel == null || ViewModel.MapLayout == null)
            {
                return;
            }

            var resizeScale = Decimal.One;
            int? resizeX = null;
            int? resizeY = null;
            // The current resolution size, looked up by the program's resolution index; for a
            // non-horizontal direction it is swapped into layout orientation below.
            var current = Define.ResolutionList[this.ProgramModel.Resolution].Size;
            var direction = this.ProgramModel.Direction;
            if (_prevResolution != null)
            {
                decimal prevWidth = (decimal)_prevResolution.Value.Width;
                decimal prevHeight = (decimal)_prevResolution.Value.Height;
                decimal converntWidth = direction == LayoutDirection.Horizontal ? (decimal)current.Width : (decimal)current.Height;
                decimal converntHeight = direction == LayoutDirection.Horizontal ? (decimal)current.Height : (decimal)current.Width;

                // The smaller of the two ratios becomes one uniform scale, so scaled layers fit
                // both ways; the other axis gets half of the leftover space as an offset, which
                // centers the content. Equal ratios take the else branch, with zero leftover.
                var widthDifferent = converntWidth / prevWidth;
                var heightDifferent = converntHeight / prevHeight;
                if (widthDifferent > heightDifferent)
                {
                    resizeScale = heightDifferent;
                    // The cast applies to the difference before dividing by 2, so the division is
                    // an integer one. Example: 1920×1080 to 1080×1080 gives ratios 0.5625 and 1,
                    // scale 0.5625, and resizeY = (int)(1080 − 607.5) / 2 = 472 / 2 = 236.
                    resizeX = (int)(converntWidth - prevWidth * resizeScale) / 2;
                }
                else
                {
                    resizeScale = widthDifferent;
                    resizeY = (int)(converntHeight - prevHeight * resizeScale) / 2;
                }
            }

            var resolutionWidth = ViewModel.MapLayout.ResolutionWidth;
            var resolutionHeight = ViewModel.MapLayout.ResolutionHeight;
            var minSide = LayerImageModel.LayerMinSide;
            foreach (var image in ViewModel.LayerImageList)
            {
                var model = image.LayerModel;
                // Layer models hold resolution units; each value is scaled and rounded down, then
                // the centering offset is added.
                var posX = Math.Floor(model.PosX * resizeScale);
                var posY = Math.Floor(model.PosY * resizeScale);
                var width = Math.Floor(model.Width * resizeScale);
                var height = Math.Floor(model.Height * resizeScale);

                if (resizeX != null)
                {
                    posX += (decimal)resizeX;
                }
                if (resizeY != null)
                {
                    posY += (decimal)resizeY;
                }

                // Size is clamped to [minimum side, resolution] first, so the position clamp below
                // can rely on the final size.
                width = width < minSide ? minSide : width;
                width = width > resolutionWidth ? resolutionWidth : width;
                height = height < minSide ? minSide : height;
                height = height > resolutionHeight ? resolutionHeight : height;

                // Position is clamped to [0, resolution − size], so every layer lies wholly inside
                // the new resolution.
                posX = posX < 0 ? 0 : posX;
                posX = posX > resolutionWidth - width ? resolutionWidth - width : posX;
                posY = posY < 0 ? 0 : posY;
                posY = posY > resolutionHeight - height ? resolutionHeight - height : posY;

                model.PosX = posX;
                model.PosY = posY;
                model.Width = width;
                model.Height = height;
                // The canvas display scale is updated along with the model, so canvas sizes match
                // the new layout.
                image.DisplayScale = ViewModel.MapLayout.DisplayScale;
            }

            // Stored in layout orientation, matching how the next call converts the current size
            // before comparing.
            _prevResolution = direction == LayoutDirection.Horizontal ? current : new Size(current.Height, current.Width);
        }

        /// <summary>
        /// Works in canvas units: the minimum side and resolution are scaled by the display scale.
        /// Size is clamped before position, and only the right and bottom edges are pulled back
        /// inside.
        /// </summary>
        private void AdjustLayerProperty(LayerImage img)
        {
            decimal scale = ViewModel.MapLayout.DisplayScale;
            decimal resolution_width = ViewModel.MapLayout.ResolutionWidth * scale;
            decimal resolution_height = ViewModel.MapLayout.ResolutionHeight * scale;
            decimal minSide = LayerImageModel.LayerMinSide * scale;

            if (img.CanvasWidth < minSide)
            {
                img.CanvasWidth = minSide;
            }

            if (img.CanvasHeight < minSide)
            {
                img.CanvasHeight = minSide;
            }

            if (img.CanvasWidth > resolution_width)
            {
                img.CanvasWidth = resolution_width;
            }

            if (img.CanvasHeight > resolution_height)
            {
                img.CanvasHeight = resolution_height;
            }

            // If the right edge passes the scaled resolution, the image is shifted left; the width
            // was already limited above, so the new left edge is not negative.
            if (img.CanvasX + img.CanvasWidth > resolution_width)
            {
                img.CanvasX = resolution_width - img.CanvasWidth;
            }

            if (img.CanvasY + img.CanvasHeight > resolution_height)
            {
                img.CanvasY = resolution_height - img.CanvasHeight;
            }
        }
        #endregion

        #region Mouse Event Methods
        /// <summary>마우스 이동</summary>
        public void OnMouseMove(Canvas canvas, MouseEventArgs e)
        {
            if (canvas != null)
            {
                // The position is taken relative to the canvas, the same space as the images'
                // Canvas coordinates.
                Point mouse = Mouse.GetPosition(canvas);
                // A repeated position means the event brought no movement, so it does not advance
                // the drag.
                if (_lastMousePoint == mouse)
                {
                    return;
                }

                _lastMousePoint = mouse;

                Dragging(canvas, mouse);
            }
        }

        /// <summary>마우스 캔버스를 벗어났을 때</summary>
        public void OnMouseLeave()
        {
            // Leaving the canvas ends the drag just like releasing the button, so a button
            // released outside does not leave a drag running.
            DragEnd();
        }

        /// <summary>마우스 클릭을 때는 순간</summary>
        public void OnMouseLeftButtonUp()
        {
            DragEnd();
        }

        public void OnMouseDown(Point point)
        {
            // 아이템 위에서 이루어진 클릭이 아니면.. 선택 해제
            foreach (var item in ViewModel.LayerImageList)
            {
                // A hit test in canvas units with the edges included; a click on any image returns
                // here without changing the selection.
                if ((decimal)point.X >= item.CanvasX && (decimal)point.X <= item.CanvasX + item.CanvasWidth
                    && (decimal)point.Y >= item.CanvasY && (decimal)point.Y <= item.CanvasY + item.CanvasHeight)
                {
                    return;
                }
            }
            if (this.ProgramModel != null)
            {
                // A click on empty canvas clears the selection; -1 is the value this class uses
                // for no selected layer.
                this.ProgramModel.ChangeSelectionLayer(-1);
            }
        }
        #endregion

        #region Program Event Methods
        /// <summary>레이어 개수가 바뀐 후</summary>
        private void AfterLayerNumChanged()
        {
            // The lists are compared by count: more models than images means layers were added;
            // otherwise unmatched images are removed.
            var models = this.ProgramModel.GetLayerModels();
            var images = ViewModel.LayerImageList;

            // 레이어 추가
            if (models.Count > images.Count)
            {
                // Layers that already have an image are skipped, so duplicates are never added;
                // the audio layer never gets an image.
                foreach (var model in models)
                {
                    // The audio layer is never given an image on the map.
                    if (model.Id == LayerManager.AUDIOLAYER_ID)
                    {
                        continue;
                    }

                    var images_ = images.Where(img => img.LayerModel.Id == model.Id);
                    if (images_.FirstOrDefault() != null)
                    {
                        continue;
                    }

                    LayerImage image = new LayerImage(model);
                    BeforeAddNewLayerImage(image);
                    images.Add(image);

                    // Each new image's layer is selected in turn, so after several additions the
                    // last one added stays selected.
                    this.ProgramModel.ChangeSelectionLayer(model.Id);
                }

            }    // 레이어 삭제
            else
            {
                // The loop runs backwards so RemoveAt does not shift the indices still to be
                // visited.
                for (int i = images.Count - 1; i >= 0; i--)
                {
                    var image = images[i];
                    var models_ = models.Where(model => model.Id == image.LayerModel.Id);
                    if (models_.FirstOrDefault() != null)
                    {
                        continue;
                    }

                    // Removing the selected image also clears the program's selection, so it never
                    // points to a layer that is gone.
                    if (image.IsSelected)
                    {
                        this.ProgramModel.ChangeSelectionLayer(-1);
                    }

                    images.RemoveAt(i);
                }
            }
        }
        #endregion

        #region Event Handlers
        // 레이어 이미지 선택
        private void LayerImage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            LayerImage image = sender as LayerImage;
            if (image == null) return;

            // Ctrl-clicking a selected image clears the selection and starts no drag; any other
            // click selects the image and prepares a drag.
            if (Utilities.IsCtrlPressed() && image.IsSelected)
            {
                // 컨트롤 키가 눌린 상황에서 선택된 아이템을 다시 누르면 선택 해제
                this.ProgramModel.ChangeSelectionLayer(-1);
            }
            else
            {
                DragReady(image);
            }
        }

        // 리스트가 변했을 때
        private void OnLayersPropertyChanged(object sender, object data)
        {
            // Any layer notification runs the full reconcile; when the lists already match, it
            // changes nothing.
            AfterLayerNumChanged();
        }
        #endregion
    }
}
