using Garlatix;
using System.Windows;
using System.Windows.Controls;

namespace AuthoringTool
{
    /// <summary>
    /// ProgramWarningMessageBox.xaml の相互作用ロジック
    /// </summary>
    public partial class ProgramWarningMessageBox : Dialog
    {
        public string Message { set { MessageText.Text = value; } }
        /// <summary>
        /// This setter is write-only and changes the buttons straight away.
        /// </summary>
        public MessageBoxWithCheck.ButtonMode Mode { set { SetMode(value); } }

        public ProgramWarningMessageBox(MessageBoxWithCheck.ButtonMode mode)
        {
            InitializeComponent();
            // This runs after InitializeComponent because SetMode needs the buttons to exist.
            Mode = mode;
        }

        public bool? ShowDialog(Window owner, string message)
        {
            Message = message;
            Owner = owner;
            return ShowDialog();
        }

        private void SetMode(MessageBoxWithCheck.ButtonMode mode)
        {
            // All buttons are collapsed first. Any mode other than OK falls through to Yes/No.
            OKButton.Visibility = Visibility.Collapsed;
            YesButton.Visibility = Visibility.Collapsed;
            NoButton.Visibility = Visibility.Collapsed;

            switch (mode)
            {
                case MessageBoxWithCheck.ButtonMode.OK:
                    OKButton.Visibility = Visibility.Visible;
                    break;
                case MessageBoxWithCheck.ButtonMode.YesNo:
                default:
                    YesButton.Visibility = Visibility.Visible;
                    NoButton.Visibility = Visibility.Visible;
                    break;
            }
        }

        private void YesButton_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a modal dialog also closes it.
            DialogResult = true;
        }

        private void NoButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // OK returns true, the same result as Yes.
            DialogResult = true;
        }
    }
}
