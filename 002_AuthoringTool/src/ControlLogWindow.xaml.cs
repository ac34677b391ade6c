using System.Windows;

namespace AuthoringTool
{
    /// <summary>
    /// The control log by day (ControlLogWindowPresenter).
    /// </summary>
    public partial class ControlLogWindow : Window
    {
        public ControlLogWindow()
        {
            InitializeComponent();
        }
    }
}
