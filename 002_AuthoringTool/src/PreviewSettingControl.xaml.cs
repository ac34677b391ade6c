/*
 * Lets the user pick the preview browser from the browsers registered under the machine and user
 * hives of the registry. Assigning OptionSettings fills the combo and selects the stored browser,
 * adding that browser to the list when it is no longer registered so it stays selectable.
 * SaveOptionSettings writes the selection back into the same OptionSettings object, so the setter
 * must run first. Every selection change raises SettingsChanged.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace AuthoringTool
{
    /// <summary>
    /// The browser that shows previews (OptionSettings.UseBrowser), chosen from the browsers
    /// registered with Windows.
    /// </summary>
    public partial class PreviewSettingControl : UserControl
    {
        /// <summary>
        /// Each subkey is one registered browser; its shell\open\command default value holds the
        /// program to run.
        /// </summary>
        private const string BrowsersKey = @"SOFTWARE\Clients\StartMenuInternet";

        /// <summary>
        /// Raised with null args when another browser is chosen.
        /// </summary>
        public EventHandler<object> SettingsChanged;

        public Window Owner { get; set; }

        /// <summary>
        /// Holds the object passed to the OptionSettings setter; SaveOptionSettings writes into it.
        /// </summary>
        private OptionSettings _opSettings;

        public PreviewSettingControl()
        {
            InitializeComponent();
        }

        public OptionSettings OptionSettings
        {
            set
            {
                _opSettings = value;
                var browsers = FindBrowsers();
                // Paths are compared ignoring case; with no stored browser, or one without a path,
                // nothing matches.
                var current = browsers.FirstOrDefault(browser => string.Compare(browser.Path, _opSettings.UseBrowser?.Path, true) == 0);
                if (current == null && _opSettings.UseBrowser != null)
                {
                    browsers.Add(current = _opSettings.UseBrowser);
                }
                BrowserCombo.ItemsSource = browsers;
                BrowserCombo.SelectedItem = current;
            }
        }

        public bool CheckOptionSettings()
        {
            return true;
        }

        public void SaveOptionSettings()
        {
            // The `as` cast gives null when nothing is selected, which clears the stored browser.
            _opSettings.UseBrowser = BrowserCombo.SelectedItem as BrowserInfo;
        }

        /// <summary>
        /// The registered browsers of the machine and of the user: each key's name and the program
        /// of its open command, with that program's version.
        /// </summary>
        private static List<BrowserInfo> FindBrowsers()
        {
            var browsers = new List<BrowserInfo>();
            // The machine hive is read before the user hive; because duplicate paths are skipped,
            // a browser in both keeps its machine entry.
            foreach (var hive in new[] { RegistryHive.LocalMachine, RegistryHive.CurrentUser })
            {
                // A missing key gives null, and the empty array then skips the hive.
                using (var root = RegistryKey.OpenBaseKey(hive, RegistryView.Registry64).OpenSubKey(BrowsersKey))
                {
                    foreach (var name in root?.GetSubKeyNames() ?? new string[0])
                    {
                        using (var key = root.OpenSubKey(name))
                        using (var command = key?.OpenSubKey(@"shell\open\command"))
                        {
                            var path = (command?.GetValue(null) as string)?.Trim();
                            if (string.IsNullOrEmpty(path))
                            {
                                continue;
                            }
                            // A quoted command keeps only the text between its first two quotes:
                            // "\"C:\B\b.exe\" -x" gives C:\B\b.exe. An unquoted command is kept
                            // whole, so any arguments make File.Exists fail and the entry is
                            // skipped.
                            path = path.StartsWith("\"") ? path.Substring(1, path.IndexOf('"', 1) - 1) : path;
                            if (!File.Exists(path) || browsers.Any(browser => string.Compare(browser.Path, path, true) == 0))
                            {
                                continue;
                            }
                            browsers.Add(new BrowserInfo
                            {
                                Name = key.GetValue(null) as string ?? name,
                                Path = path,
                                Version = FileVersionInfo.GetVersionInfo(path).ProductVersion ?? string.Empty
                            });
                        }
                    }
                }
            }
            return browsers;
        }

        private void BrowserCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SettingsChanged?.Invoke(this, null);
        }
    }
}
