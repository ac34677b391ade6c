namespace AuthoringTool.ControlLogs
{
    using System.Windows.Controls;

    public partial class DetailModifyUser : UserControl
    {
        /// <summary>
        /// The values live only in the TextBlocks; each getter returns the displayed text.
        /// </summary>
        public string UserName {
            get { return this._userName.Text; }
            set { this._userName.Text = value; }
        }

        public string ItemName {
            get { return this._itemName.Text; }
            set { this._itemName.Text = value; }
        }

        public string NewValue {
            get { return this._newValue.Text; }
            set { this._newValue.Text = value; }
        }

        public DetailModifyUser() {
            this.InitializeComponent();
        }
    }
}
