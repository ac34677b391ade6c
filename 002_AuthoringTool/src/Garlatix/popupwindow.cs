using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;

namespace Garlatix
{
    public class PopupWindow : Window
    {
        private bool _closing;

        //
        // Dependency Property
        //

        public static readonly DependencyProperty IsMovableProperty =
            DependencyProperty.RegisterAttached("IsMovable", typeof(bool), typeof(PopupWindow));

        public bool IsMovable
        {
            get { return (bool)GetValue(IsMovableProperty); }
            set { SetValue(IsMovableProperty, value); }
        }
        
        public PopupWindow() : base()
        {
            ShowInTaskbar = false;
            WindowStyle   = WindowStyle.None;
            _closing      = false;
        }

        protected override void OnDeactivated(EventArgs e)
        {
            // Closing deactivates the window, and _closing stops a close already under way from
            // calling Close again here.
            if (!_closing)
                Close();
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            _closing = true;
            Close();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            if (!e.Cancel)
                _closing = true;
            // Returns activation to the owner so focus goes back to it.
            Owner?.Activate();
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            if (!IsMovable)
            {
                base.OnMouseLeftButtonDown(e);
                return;
            }

            const uint WM_NCLBUTTONDOWN = 0xA1;
            const uint HT_CAPTION       = 0x2;

            // Posting a caption hit with WM_NCLBUTTONDOWN makes Windows run its own drag move, as
            // on a title bar.
            PostMessage(new WindowInteropHelper(this).Handle, WM_NCLBUTTONDOWN, (IntPtr) HT_CAPTION, IntPtr.Zero);
        }

        [DllImport("user32.dll")]
        public static extern bool PostMessage(IntPtr hWnd, UInt32 Msg, IntPtr wParam, IntPtr lParam);
    }
}
