using System.Windows.Controls;

namespace AuthoringTool
{
    /// <summary>
    /// The import wizard's page of the chosen project and contents folder.
    /// </summary>
    public partial class ProjectImportInfo : UserControl
    {
        public ProjectImportInfo()
        {
            InitializeComponent();
        }
    }
}
