namespace AuthoringTool.ControlLogs
{
    using System.Windows;
    using System.Windows.Controls;

    public partial class DetailAddUser : UserControl
    {
        /// <summary>
        /// No backing field; the getter returns the text the TextBlock shows.
        /// </summary>
        public string UserName {
            get { return this._userName.Text; }
            set { this._userName.Text = value; }
        }

        public string AuthType {
            get { return this._authType.Text; }
            set { this._authType.Text = value; }
        }

        public DetailAddUser() {
            this.InitializeComponent();
        }
    }
}
