using System.Windows.Controls;

namespace AuthoringTool
{
    public partial class TransferMultiGroupControl : UserControl
    {
        /// <summary>
        /// Builds the search box and group list declared in the XAML.
        /// </summary>
        public TransferMultiGroupControl()
        {
            InitializeComponent();
        }
    }
}
