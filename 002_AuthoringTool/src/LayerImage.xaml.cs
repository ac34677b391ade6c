using System;
using System.Windows;
using System.Windows.Controls;
using Garlatix;

namespace AuthoringTool
{
    /// <summary>
    /// LayerImage.xaml の相互作用ロジック
    /// </summary>
    public partial class LayerImage : UserControl
    {
        private LayerImageModel _viewModel;

        public decimal PhysicalX { get { return _viewModel.PhysicalX; } }

        public decimal PhysicalY { get { return _viewModel.PhysicalY; } }

        public decimal PhysicalWidth { get { return _viewModel.PhysicalWidth; } }

        public decimal PhysicalHeight { get { return _viewModel.PhysicalHeight; } }

        /// <summary>
        /// Canvas values are writable but physical ones are read-only. Both pass straight through
        /// to the view model.
        /// </summary>
        public decimal CanvasX { get { return _viewModel.CanvasX; } set { _viewModel.CanvasX = value; } }

        public decimal CanvasY { get { return _viewModel.CanvasY; } set { _viewModel.CanvasY = value; } }

        public decimal CanvasWidth { get { return _viewModel.CanvasWidth; } set { _viewModel.CanvasWidth = value; } }

        public decimal CanvasHeight { get { return _viewModel.CanvasHeight; } set { _viewModel.CanvasHeight = value; } }

        public LayerModel LayerModel { get { return _viewModel.LayerModel; } }
        public bool IsSelected { get { return _viewModel.IsSelected; } }
        public bool IsOverlap { get { return _viewModel.IsOverlap; } }

        public decimal DisplayScale
        {
            set
            {
                Console.WriteLine(value);
                _viewModel.LayoutScale = value;
            }
            get
            {
                return _viewModel.LayoutScale;
            }
        }



        public LayerImage(LayerModel layerModel)
        {
            // The view model exists and is the DataContext before InitializeComponent, so bindings
            // made while loading the XAML find it already set.
            _viewModel = new LayerImageModel(layerModel);
            DataContext = _viewModel;
            InitializeComponent();
        }

        /// <summary>
        /// Reports the resize handle under the mouse. Children of ResizeFrame that are not
        /// ResizeBox are skipped.
        /// </summary>
        public ResizeMode GetResizeMode()
        {
            // Stays None when the frame is empty or no box is hovered.
            var resizeMode = ResizeMode.None;
            foreach (var child in ResizeFrame.Children)
            {
                ResizeBox box = null;
                if (child is ResizeBox)
                {
                    box = (ResizeBox)child;
                }
                if (box != null)
                    if (box.IsMouseOver == true)
                    {
                        resizeMode = box.ResizeMode;
                        // The first hovered box in child order wins.
                        break;
                    }
            }

            return resizeMode;
        }
        
        
    }
}
