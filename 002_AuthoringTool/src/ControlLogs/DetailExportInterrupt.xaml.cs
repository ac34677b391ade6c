namespace AuthoringTool.ControlLogs
{
    using System.Windows.Controls;

    public partial class DetailExportInterrupt : UserControl
    {
        /// <summary>
        /// All four properties keep their values only in the TextBlocks, so a getter always returns
        /// what is currently displayed.
        /// </summary>
        public string ProgramName {
            get { return this._programName.Text; }
            set { this._programName.Text = value; }
        }

        public string StartDate {
            get { return this._startDate.Text; }
            set { this._startDate.Text = value; }
        }

        public string EndDate {
            get { return this._endDate.Text; }
            set { this._endDate.Text = value; }
        }

        public string OutputPath {
            get { return this._outputPath.Text; }
            set { this._outputPath.Text = value; }
        }

        public DetailExportInterrupt() {
            this.InitializeComponent();
        }
    }
}
