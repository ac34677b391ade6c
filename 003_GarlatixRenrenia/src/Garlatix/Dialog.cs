using System.Windows;

namespace Garlatix
{
    /// <summary>
    /// Base window of the tool's dialogs (the XAML root garlatix:Dialog). Each dialog sets its own
    /// size, placement and buttons, and opens through Window.ShowDialog.
    /// </summary>
    public class Dialog : Window
    {
    }
}
