using System.Windows;
using System.Windows.Controls;
using Garlatix;

namespace AuthoringTool
{
    /// <summary>
    /// Interaction logic for ProgressDialog.xaml
    /// </summary>
    public partial class ProgressDialog : Dialog
    {
        public string Description
        {
            // Yields null when the label holds anything other than a string.
            get { return ProgressLabel.Content as string; }
            set { ProgressLabel.Content = value; }
        }
        public ProgressDialog()
        {
            InitializeComponent();
        }
    }
}
