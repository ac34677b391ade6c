using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Garlatix;
using AuthoringTool.Properties;
using AuthoringTool.Service;
using IPAddressTextbox = AuthoringTool.IPAddressTextBox;

namespace AuthoringTool
{
    /// <summary>
    /// SearchAddressControl.xaml の相互作用ロジック
    /// </summary>
    public partial class SearchAddressControl : UserControl
    {
        /// <summary>
        /// Add refuses a new address once the list holds this many.
        /// </summary>
        private const int MaxAddressCount = 64;

        /// <summary>
        /// These are compared against the converted address string, so they are rejected whatever
        /// form the user typed them in.
        /// </summary>
        private readonly string[] InvalidIPList = new string[]
        {
            "0.0.0.0",
            "255.255.255.255",
        };

        private OptionSettings _opSettings;
        private List<string> _addressList;

        public EventHandler<object> SettingsChanged;

        public OptionSettings OptionSettings
        {
            set
            {
                _opSettings = value;
                LoadOptionettings();
            }
        }

        public bool UseBroadcast
        {
            get { return UseBroadcastCheck.IsChecked == true; }
            set { UseBroadcastCheck.IsChecked = value; }
        }

        public bool UseSearchAddress
        {
            get { return UseSearchAddrCheck.IsChecked == true; }
            set
            {
                UseSearchAddrCheck.IsChecked = value;
                SetSearchAddrEnabled();
            }
        }

        /// <summary>
        /// Binds the given list instance itself. Add and Remove later rebind to a copy, because
        /// List&lt;T&gt; raises no change notifications.
        /// </summary>
        public List<string> AddressList
        {
            get { return _addressList; }
            set
            {
                _addressList = value;
                AddressListView.ItemsSource = _addressList;
            }
        }

        public SearchAddressControl()
        {
            _addressList = new List<string>();

            InitializeComponent();
        }

        /// <summary>
        /// The control then edits the settings' own list instance, so Add and Remove change it
        /// before SaveOptionSettings runs.
        /// </summary>
        private void LoadOptionettings()
        {
            UseBroadcastCheck.IsChecked = _opSettings.UseBroadcast;
            UseSearchAddrCheck.IsChecked = _opSettings.UseSearchAddress;
            _addressList = _opSettings.AddressList;
            AddressListView.ItemsSource = _addressList;
        }

        private void SetSearchAddrEnabled()
        {
            IPTextBox.IsEnabled = (bool)(UseSearchAddrCheck.IsChecked);
            AddressListView.IsEnabled = (bool)(UseSearchAddrCheck.IsChecked);
            ListButtonPanel.IsEnabled = (bool)(UseSearchAddrCheck.IsChecked);
        }

        public void SaveOptionSettings()
        {
            _opSettings.UseBroadcast = (bool)(UseBroadcastCheck.IsChecked);
            _opSettings.UseSearchAddress = (bool)(UseSearchAddrCheck.IsChecked);
            _opSettings.AddressList = _addressList;
        }

        /// <summary>
        /// At least one discovery method must stay on. Otherwise a warning is shown and false is
        /// returned, which stops the dialog from saving.
        /// </summary>
        public bool CheckOptionSettings()
        {
            if (UseBroadcastCheck.IsChecked == false && UseSearchAddrCheck.IsChecked == false)
            {
                MessageBoxHelper.ShowWarning(this.GetVisualParent<Window>(), Properties.Resources.Msg_InvalidSearchSetting);
                return false;
            }

            return true;
        }

        /// <summary>
        /// An empty conversion result is reported as empty or invalid depending on the raw text.
        /// For a valid address the checks run as reserved, then duplicate, then capacity, so a
        /// duplicate is reported even when the list is full.
        /// </summary>
        private void AddSearchAddress()
        {
            var inputAddress = IPTextBox.IPAddressString;
            var ip = Utilities.ConvertIPAddressString(inputAddress);
            var errorAddress = string.Empty;
            if (!string.IsNullOrEmpty(ip))
            {
                if (InvalidIPList.Contains(ip))
                {
                    errorAddress = Properties.Resources.Msg_InvalidSearchAddress;
                }
                else if (_addressList.Contains(ip))
                {
                    errorAddress = string.Format(Properties.Resources.Msg_DuplicateSearchAddress, ip);
                }
                else if(_addressList.Count >= MaxAddressCount)
                {
                    errorAddress = Properties.Resources.Msg_AddressListFull;
                }
                else
                {
                    _addressList.Add(ip);
                }
            }
            else
            {
                if (string.IsNullOrEmpty(inputAddress))
                {
                    errorAddress = Properties.Resources.Msg_EmptySearchAddress;
                }
                else
                {
                    errorAddress = Properties.Resources.Msg_InvalidSearchAddress;
                }
            }

            if (!string.IsNullOrEmpty(errorAddress))
            {
                MessageBoxHelper.ShowWarning(this.GetVisualParent<Window>(), errorAddress);
            }
            else
            {
                // A fresh copy gives ItemsSource a new reference so the view refreshes. The text
                // box is cleared only on success, so a rejected entry can be corrected.
                AddressListView.ItemsSource = _addressList.ToList();
                ThrowSettingsChanged();

                IPTextBox.TextClear();
            }
        }

        private void RemoveSearchAddress()
        {
            List<string> deleteList = new List<string>();

            foreach (var item in AddressListView.SelectedItems)
            {
                if (item is string address)
                {
                    deleteList.Add(address);
                }
            }

            foreach (var address in deleteList)
            {
                // Remove drops the first equal string. Add never stores duplicates, so that is the
                // only copy.
                _addressList.Remove(address);
            }

            AddressListView.ItemsSource = _addressList.ToList();

            // This is raised even when nothing was selected.
            ThrowSettingsChanged();
        }

        private void ThrowSettingsChanged()
        {
            SettingsChanged?.Invoke(this, null);
        }

        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            AddSearchAddress();
        }

        private void RemoveButton_Click(object sender, RoutedEventArgs e)
        {
            RemoveSearchAddress();
        }

        /// <summary>
        /// Handles both Checked and Unchecked.
        /// </summary>
        private void UseBroadcastCheck_Checked(object sender, RoutedEventArgs e)
        {
            ThrowSettingsChanged();
        }

        private void UseSearchAddrCheck_CheckedChanged(object sender, RoutedEventArgs e)
        {
            SetSearchAddrEnabled();
            ThrowSettingsChanged();
        }
    }
}
