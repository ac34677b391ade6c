using System.Windows.Controls;

namespace AuthoringTool
{
    /// <summary>
    /// The mark of one device on a map: its name and transfer state. The DataContext is the map
    /// device (a MapDeviceItem).
    /// </summary>
    public partial class MapDeviceImage : UserControl
    {
        public MapDeviceImage()
        {
            InitializeComponent();
        }
    }
}
