using System;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using Forms = System.Windows.Forms;

namespace Garlatix
{
    /// <summary>
    /// Finds the monitor a window is on, or a monitor by its device name, and gives its working
    /// area in WPF units (device pixels divided by the system DPI scale).
    /// </summary>
    public static class ScreenHelper
    {
        public class ScreenInfo
        {
            private readonly Forms.Screen _screen;

            internal ScreenInfo(Forms.Screen screen)
            {
                _screen = screen;
            }

            /// <summary>The monitor's device name, e.g. \\.\DISPLAY1, kept to find it again.</summary>
            public string DeviceName => _screen.DeviceName;

            /// <summary>The working area (screen less task bar) in WPF units.</summary>
            public Rect GetScaledRect()
            {
                var area = _screen.WorkingArea;
                double scaleX, scaleY;
                using (var graphics = System.Drawing.Graphics.FromHwnd(IntPtr.Zero))
                {
                    scaleX = graphics.DpiX / 96.0;
                    scaleY = graphics.DpiY / 96.0;
                }
                return new Rect(area.X / scaleX, area.Y / scaleY, area.Width / scaleX, area.Height / scaleY);
            }
        }

        /// <summary>The monitor that holds most of the window (the nearest one if none does).</summary>
        public static ScreenInfo GetScreenFrom(Window window)
        {
            if (window == null)
            {
                return null;
            }
            var handle = new WindowInteropHelper(window).Handle;
            if (handle != IntPtr.Zero)
            {
                return new ScreenInfo(Forms.Screen.FromHandle(handle));
            }
            // Not shown yet: the monitor under the window's position.
            var left = double.IsNaN(window.Left) ? 0 : window.Left;
            var top = double.IsNaN(window.Top) ? 0 : window.Top;
            return new ScreenInfo(Forms.Screen.FromPoint(new System.Drawing.Point((int)left, (int)top)));
        }

        /// <summary>The monitor whose device name is given, or null when none is connected.</summary>
        public static ScreenInfo GetScreenFrom(string deviceName)
        {
            var screen = Forms.Screen.AllScreens.FirstOrDefault(s => s.DeviceName == deviceName);
            return screen == null ? null : new ScreenInfo(screen);
        }

        /// <summary>The working area of the window's monitor, or Rect.Empty when there is none.</summary>
        public static Rect GetScreenWorkingAreaFrom(Window window)
        {
            return GetScreenFrom(window)?.GetScaledRect() ?? Rect.Empty;
        }
    }
}
