using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AuthoringTool
{
    /// <summary>
    /// ContentsFileImage.xaml に対するインタラクション ロジック
    /// </summary>
    public partial class ContentsFileImage : UserControl
    {
        private ContentsFileImageModel _viewModel;

        public ResizeMode ResizeMode { get; set; }

        public int SecondPerPxProperty { get { return _viewModel.SecondPerPx; } set { _viewModel.SecondPerPx = value; } }

        public int PlayTime { get { return _viewModel.PlayTime; } }

        public double CanvasHeight { get { return _viewModel.CanvasHeight; } set { _viewModel.CanvasHeight = value; } }

        public ContentFileModel ContentFileModel { get { return _viewModel.ContentFileModel; } }
        public long ContentFileID { get { return _viewModel.ContentFileModel.Id; } }

        public bool IsSelected { get { return _viewModel.IsSelected; } }

        public ContentsFileImage(ContentFileModel cfModel, int secondPerPx)
        {
            // The view model is created and bound before InitializeComponent, since every property
            // here reads through it and the XAML binds to DataContext.
            _viewModel = new ContentsFileImageModel(cfModel, secondPerPx);
            DataContext = _viewModel;

            InitializeComponent();

        }

        private void UserControl_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // マウスリリース時にここが走るのは手抜き NONEやそれ以外の特殊条件下では走らないロジック
            this.ResizeMode = ResizeMode.None;
        }

        /// <summary>
        /// Handles MouseLeftButtonDown only. A press outside BottmResizeBox leaves ResizeMode
        /// unchanged, and MouseLeftButtonUp sets it back to None.
        /// </summary>
        private void UserControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (BottmResizeBox.IsMouseOver == true)
                this.ResizeMode = ResizeMode.Bottom;

        }


    }
}
