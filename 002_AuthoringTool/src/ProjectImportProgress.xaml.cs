using System.Windows.Controls;

namespace AuthoringTool
{
    /// <summary>
    /// The import wizard's page while the contents and the project are imported.
    /// </summary>
    public partial class ProjectImportProgress : UserControl
    {
        public ProjectImportProgress()
        {
            InitializeComponent();
        }
    }
}
