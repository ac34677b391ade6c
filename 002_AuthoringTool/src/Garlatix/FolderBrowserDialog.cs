using System;
using System.Windows;
using System.Windows.Interop;
using Forms = System.Windows.Forms;

namespace Garlatix
{
    /// <summary>
    /// The folder picker as the WPF windows use it: Caption and Owner in, ShowDialog, FolderPath out.
    /// </summary>
    public class FolderBrowserDialog
    {
        /// <summary>The text shown above the folder tree.</summary>
        public string Caption { get; set; }

        /// <summary>The window the picker is modal to; null opens it without an owner.</summary>
        public Window Owner { get; set; }

        /// <summary>The folder chosen; empty until ShowDialog returns true.</summary>
        public string FolderPath { get; private set; } = string.Empty;

        /// <returns>true when a folder was chosen, false when the picker was cancelled</returns>
        public bool? ShowDialog()
        {
            using (var dialog = new Forms.FolderBrowserDialog { Description = Caption ?? string.Empty, ShowNewFolderButton = true })
            {
                var result = Owner == null
                    ? dialog.ShowDialog()
                    : dialog.ShowDialog(new OwnerHandle(new WindowInteropHelper(Owner).Handle));
                if (result != Forms.DialogResult.OK)
                {
                    return false;
                }
                FolderPath = dialog.SelectedPath;
                return true;
            }
        }

        private class OwnerHandle : Forms.IWin32Window
        {
            public OwnerHandle(IntPtr handle)
            {
                Handle = handle;
            }

            public IntPtr Handle { get; }
        }
    }
}
