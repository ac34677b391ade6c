using Garlatix;
using AuthoringTool.Service;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

using IPAddressctl = AuthoringTool.IPAddressTextBox;
using System.Collections.Generic;
using System.Threading;

namespace AuthoringTool
{
    /// <summary>
    /// SettingDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class SettingDialog : Dialog
    {
        /// <summary>
        /// Set by OK or Apply, and reset on each ShowDialog(owner).
        /// </summary>
        public bool Updated
        {
            get;
            private set;
        }


        public SettingDialog()
        {
            InitializeComponent();
        }

        public bool? ShowDialog(Window owner)
        {
            Updated = false;
            this.Owner = owner;
            return base.ShowDialog();
        }


        private void LoadAppSettings()
        {
            var settings = SettingsManager.Instance.OptionSettings;

            GeneralControl.OptionSettings = settings;
            GeneralControl.Owner = this;
            MultiControl.OptionSettings = settings;
            MultiControl.Owner = this;
            PreviewControl.OptionSettings = settings;
            PreviewControl.Owner = this;

            // Search-address options come from the service, not the local settings. The call
            // blocks until the callback has run. The controls are touched through the dispatcher.
            ServiceMediator.Mediator.GetConfigurationAsync(config =>
            {
                this.Dispatcher.Invoke(() =>
                {
                    AddressControl.UseBroadcast = config.UseBroadCastAddress;
                    AddressControl.UseSearchAddress = config.UseSpecificAddress;
                    AddressControl.AddressList = config.SpecificAddressList; 
                    
                    // Local settings are overwritten with the service values. The list is copied
                    // so the control's edits do not reach settings until saved.
                    settings.UseBroadcast = config.UseBroadCastAddress; 
                    settings.UseSearchAddress = config.UseSpecificAddress; 
                    settings.AddressList = new List<string>(config.SpecificAddressList);

                    // Setting the check boxes raises their changed events, so Apply is disabled
                    // again afterwards.
                    ChangeAppButtonState(false);
                });
            },
            default(CancellationToken)).Wait();
        }

        private bool SaveAppSettings()
        {
            // All tabs validate before anything is written. The first failure stops the rest, so
            // at most one warning appears.
            if (!GeneralControl.CheckOptionSettings() || !PreviewControl.CheckOptionSettings()
                || !MultiControl.CheckOptionSettings() || !AddressControl.CheckOptionSettings())
            {
                return false;
            }

            GeneralControl.SaveOptionSettings();
            PreviewControl.SaveOptionSettings();
            MultiControl.SaveOptionSettings();

            // Search addresses go to the service rather than through SaveOptionSettings.
            var config = new ServiceConfiguration()
            {
                UseBroadCastAddress = AddressControl.UseBroadcast,
                UseSpecificAddress = AddressControl.UseSearchAddress,
                SpecificAddressList = AddressControl.AddressList
            };
            ServiceMediator.Mediator.SetConfigurationAsync(config, default(CancellationToken)).Wait();

            var userManager = UserManager.GetUserManager(nameof(SaveAppSettings));
            var user = userManager.LoginedUser;
            var settings = SettingsManager.Instance.OptionSettings;

            // RightHand is read after GeneralControl has saved, so the profile gets the new value.
            user.UserConfig.UseRightHand = settings.RightHand;
            userManager.Save();

            settings.UseBroadcast = AddressControl.UseBroadcast;
            settings.UseSearchAddress = AddressControl.UseSearchAddress;
            settings.AddressList = new List<string>(AddressControl.AddressList);
            
            ChangeAppButtonState(false);

            return true;
        }

        private void SetTabVisibility()
        {
            var um = UserManager.GetUserManager(nameof(SetTabVisibility));
            var user = um.LoginedUser;
            if (user.Authority == UserAuthority.Administrator)
            {
                ExportTab.Visibility = Visibility.Visible;
            }
            else
            {
                // Hidden keeps the header's space in the tab strip, unlike Collapsed.
                ExportTab.Visibility = Visibility.Hidden;
            }
        }

        private void ChangeAppButtonState(bool isEnabled)
        {
            ApplyButton.IsEnabled = isEnabled;
            ExportControl.IsUpdated = isEnabled;
        }

        // イベント //

        private void Dialog_Loaded(object sender, RoutedEventArgs e)
        {
            LoadAppSettings();
            SetTabVisibility();

            // Handlers are attached after loading, so loading values does not enable Apply.
            GeneralControl.SettingsChanged += OnSettingsChanged;
            PreviewControl.SettingsChanged += OnSettingsChanged;
            MultiControl.SettingsChanged += OnSettingsChanged;
            AddressControl.SettingsChanged += OnSettingsChanged;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            if (!SaveAppSettings())
            {
                return;
            }

            Updated = true;
            // Closes the dialog only after a successful save. A failed validation keeps it open.
            DialogResult = true;
        }

        private void ApplyButton_Click(object sender, RoutedEventArgs e)
        {
            // Updated is set whether or not the save succeeds.
            Updated = true;
            SaveAppSettings();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void OnSettingsChanged(object sender, object data)
        {
            ChangeAppButtonState(true);
        }
    }
}
