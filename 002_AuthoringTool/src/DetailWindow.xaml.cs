using System.Windows;

namespace AuthoringTool
{
    /// <summary>
    /// Shows the detail view of one control log entry, given as its DataContext.
    /// </summary>
    public partial class DetailWindow : Window
    {
        public DetailWindow()
        {
            InitializeComponent();
        }
    }
}
