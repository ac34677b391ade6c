using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace AuthoringTool
{
    /// <summary>
    /// A half-transparent copy of a map device image, drawn over the adorned element and shifted by
    /// LeftOffset and TopOffset while dragging.
    /// </summary>
    public class MapDeviceImageAdorner : Adorner
    {
        private MapDeviceImage _adornerImage;
        private double _leftOffset;
        private double _topOffset;

        public MapDeviceImageAdorner(UIElement adornedElement, MapDeviceImage image) : base(adornedElement)
        {
            this._adornerImage = image;
            // Opacity is set on the passed image itself, not on a copy.
            this._adornerImage.Opacity = 0.5;
        }

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        public double LeftOffset
        {
            get { return _leftOffset; }
            set { _leftOffset = value; UpdatePosition(); }
        }

        public double TopOffset
        {
            get { return _topOffset; }
            set { _topOffset = value; UpdatePosition(); }
        }

        /// <summary>
        /// 確定此Adorner的大小
        /// </summary>
        /// <param name="constraint"></param>
        /// <returns></returns>
        protected override System.Windows.Size MeasureOverride(System.Windows.Size constraint)
        {
            _adornerImage.Measure(constraint);
            return _adornerImage.DesiredSize;
        }

        /// <summary>
        /// 定位Adorner，並以最終大小繪製它
        /// </summary>
        /// <param name="finalSize"></param>
        /// <returns></returns>
        protected override System.Windows.Size ArrangeOverride(System.Windows.Size finalSize)
        {
            _adornerImage.Arrange(new Rect(finalSize));
            return finalSize;
        }

        protected override System.Windows.Media.Visual GetVisualChild(int index)
        {
            // There is exactly one visual child, so the index is not checked.
            return _adornerImage;
        }

        /// <summary>
        /// 設定Mouse Move後，Anchor位置
        /// </summary>
        private void UpdatePosition()
        {
            // Update makes the layer call GetDesiredTransform again, which picks up the new
            // offsets. Before the adorner is in a layer, the offsets are only stored.
            AdornerLayer adornerLayer = Parent as AdornerLayer;
            if (adornerLayer != null)
                adornerLayer.Update(AdornedElement);
        }

        public override GeneralTransform GetDesiredTransform(GeneralTransform transform)
        {
            GeneralTransformGroup result = new GeneralTransformGroup();
            result.Children.Add(base.GetDesiredTransform(transform));
            result.Children.Add(new TranslateTransform(_leftOffset, _topOffset));
            return result;
        }
    }
}
