using System.Windows;

namespace Garlatix
{
    public static class WindowExtention
    {
        /// <summary>
        /// Places the window's top-left corner at location (device-independent units).
        /// </summary>
        public static void SetPosition(this Window window, Point location)
        {
            window.WindowStartupLocation = WindowStartupLocation.Manual;
            window.Left = location.X;
            window.Top = location.Y;
        }
    }
}
