/*
 * The OptionSettings setter has to come first, because CheckOptionSettings and SaveOptionSettings
 * both read the kept settings. The text box holds the pending folder until SaveOptionSettings
 * writes it back to the settings. Browsing to a different folder puts it in the box and raises
 * SettingsChanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Garlatix;

namespace AuthoringTool
{
    /// <summary>
    /// The folder that content split for multi-displays writes to (OptionSettings.SplitOutputPath).
    /// </summary>
    public partial class MultiDisplayTabControl : UserControl
    {
        /// <summary>
        /// Raised with null args when another folder is chosen.
        /// </summary>
        public EventHandler<object> SettingsChanged;

        public Window Owner { get; set; }

        /// <summary>
        /// Kept so that the check can compare against the saved path and the save can write into
        /// it.
        /// </summary>
        private OptionSettings _opSettings;

        public MultiDisplayTabControl()
        {
            InitializeComponent();
        }

        public OptionSettings OptionSettings
        {
            set
            {
                _opSettings = value;
                SplitOutputPathText.Text = _opSettings.SplitOutputPath;
            }
        }

        /// <summary>
        /// A newly chosen folder must be writable.
        /// </summary>
        public bool CheckOptionSettings()
        {
            // The saved path is accepted as it stands; only a path that differs from it is tested
            // for writing.
            if (SplitOutputPathText.Text != _opSettings.SplitOutputPath && !ContentHelper.IsWritableDirectory(SplitOutputPathText.Text))
            {
                MessageBoxHelper.ShowWarning(Owner, Properties.Resources.Msg_SplitContent_NotWritablePathError2);
                return false;
            }
            return true;
        }

        public void SaveOptionSettings()
        {
            _opSettings.SplitOutputPath = SplitOutputPathText.Text;
        }

        private void RefButton_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new FolderBrowserDialog { Owner = Owner };
            // Picking the same folder again raises nothing.
            if (dialog.ShowDialog() == true && dialog.FolderPath != SplitOutputPathText.Text)
            {
                SplitOutputPathText.Text = dialog.FolderPath;
                SettingsChanged?.Invoke(this, null);
            }
        }
    }
}
