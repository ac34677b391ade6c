namespace AuthoringTool.ControlLogs
{
    using System.Windows;
    using System.Windows.Controls;

    public partial class DetailExport : UserControl
    {
        public string ExportItemLabel {
            // Returns null if Content was set to anything other than a string.
            get { return this._exportItemLabel.Content as string; }
            set { this._exportItemLabel.Content = value; }
        }

        public string ExportItemName {
            get { return this._exportItemName.Text; }
            set { this._exportItemName.Text = value; }
        }

        /// <summary>
        /// True only when both the label and the name are visible; the setter always changes both
        /// together. Collapsed removes them from the layout, so the output path moves up.
        /// </summary>
        public bool UseItemLabel {
            get { return
                    this._exportItemLabel.Visibility == Visibility.Visible &&
                    this._exportItemName.Visibility == Visibility.Visible;
            }
            set {
                this._exportItemLabel.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                this._exportItemName.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public string OutputPath {
            get { return this._outputPath.Text; }
            set { this._outputPath.Text = value; }
        }

        public DetailExport() {
            this.InitializeComponent();
        }
    }
}
