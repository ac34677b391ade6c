using System.Windows.Controls;

namespace AuthoringTool
{
    /// <summary>
    /// The import wizard's last page: the result and the content folders not imported.
    /// </summary>
    public partial class ProjectImportComplete : UserControl
    {
        /// <summary>
        /// How the import ended; None while it runs.
        /// </summary>
        public enum ImportCompleteStatus
        {
            None,
            Complete,
            Canceled,
            ProjectFailed,
        }

        public ProjectImportComplete()
        {
            InitializeComponent();
        }
    }
}
