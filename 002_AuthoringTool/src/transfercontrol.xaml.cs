using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace AuthoringTool
{
    public partial class TransferControl : UserControl
    {
        public TransferControl()
        {
            InitializeComponent();
        }

        private void ToggleButton_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Unchecked or indeterminate buttons still get the press.
            if (sender is System.Windows.Controls.Primitives.ToggleButton toggleButton && toggleButton.IsChecked == true)
            {
                // Handling the tunneling press keeps it from the button, so a checked button stays
                // checked.
                e.Handled = true;
            }
        }
    }
}
