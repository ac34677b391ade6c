using System;
using System.Windows;
using System.Windows.Controls;
using Garlatix;

namespace AuthoringTool
{
    /// <summary>
    /// GeneralSettingsControl.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class GeneralSettingsControl : UserControl
    {
        /// <summary>
        /// Raised with null args on any option change. Radios handle only Checked, since checking
        /// one unchecks the other.
        /// </summary>
        public System.EventHandler<Object> SettingsChanged;

        public Window Owner { get; set; }

        OptionSettings _opSettings;

        public GeneralSettingsControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Setting IsChecked here fires the Checked handlers, so loading can raise SettingsChanged.
        /// </summary>
        public OptionSettings OptionSettings
        {
            set
            {
                _opSettings = value;
                LoadOptionettings();
            }
        }

        private void LoadOptionettings()
        {
            PriorityCheck.IsChecked = _opSettings.PriorityToRepeat;
            LayoutChangeCheck.IsChecked = _opSettings.Show_MultiLayer_ConfirmChange;

            Radio_Right.IsChecked = _opSettings.RightHand;
            // Left is the negation, so exactly one radio is checked.
            Radio_Left.IsChecked = !_opSettings.RightHand;

        }

        /// <summary>
        /// Writes back into the object given to OptionSettings, which must be set first.
        /// </summary>
        public void SaveOptionSettings()
        {
            _opSettings.PriorityToRepeat = PriorityCheck.IsChecked.Value;
            _opSettings.Show_MultiLayer_ConfirmChange = LayoutChangeCheck.IsChecked.Value;
            // Compare before overwriting so the layout notice shows only when handedness changes.
            if (_opSettings.RightHand != Radio_Right.IsChecked)
                MessageBoxHelper.ShowInformation(this.GetVisualParent<Window>(), Properties.Resources.Msg_AppLayoutChanged);
            _opSettings.RightHand = Radio_Right.IsChecked.Value;
        }

        public bool CheckOptionSettings()
        {
            return true;
        }

        private void ThrowSettingsChanged()
        {
            SettingsChanged?.Invoke(this, null);
        }


        private void PriorityCheck_Checked(object sender, RoutedEventArgs e)
        {
            ThrowSettingsChanged();

        }

        private void LayoutChangeCheck_Checked(object sender, RoutedEventArgs e)
        {
            ThrowSettingsChanged();

        }

        private void Radio_Right_Checked(object sender, RoutedEventArgs e)
        {
            ThrowSettingsChanged();
        }

        private void Radio_Left_Checked(object sender, RoutedEventArgs e)
        {
            ThrowSettingsChanged();
        }
    }
}
