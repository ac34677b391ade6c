using System;
using System.Windows;

namespace AuthoringTool
{
    /// <summary>
    /// A presenter of a window that the launcher opens (see WindowPresenter).
    /// </summary>
    public interface IPresenter
    {
        event EventHandler<EventArgs> WindowClosing;

        event EventHandler<WindowTransitionRequestEventArgs> WindowTransitionRequested;

        void Show(Point location, object data);

        bool Close(bool isTerminate = false);

        Window GetWindow();
    }
}
