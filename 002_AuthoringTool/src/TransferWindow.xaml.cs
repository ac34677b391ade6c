/*
 * Transfer window whose IsClosed flag becomes true once the window has closed, letting the
 * transfer presenter skip a status refresh for a window that is gone.
 */
using System;
using System.Windows;

namespace AuthoringTool
{
    /// <summary>
    /// TransferWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class TransferWindow : Window
    {
        public bool IsClosed { get; private set; }
        public TransferWindow()
        {
            IsClosed = false;
            InitializeComponent();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            IsClosed = true;
        }
    }
}
