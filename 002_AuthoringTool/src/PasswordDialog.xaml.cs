using System.Windows;
using Garlatix;

namespace AuthoringTool
{
    /// <summary>
    /// Asks for the password of a device that refused the stored one.
    /// </summary>
    public partial class PasswordDialog : Dialog
    {
        public string DeviceName
        {
            set { DeviceNameText.Text = value; }
        }

        public string EthernetAddress
        {
            set { EthernetAddressText.Text = value; }
        }

        public string IpAddress
        {
            set { IpAddressText.Text = value; }
        }

        /// <summary>
        /// The password entered; read after ShowDialog returned true.
        /// </summary>
        public string Password
        {
            get { return PasswordBox.Password; }
        }

        public PasswordDialog()
        {
            InitializeComponent();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
