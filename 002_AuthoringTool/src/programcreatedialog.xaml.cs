using Garlatix;
using System.Windows;
using System.Windows.Controls;

namespace AuthoringTool
{
    /// <summary>
    /// ProgramCreateDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class ProgramCreateDialog : Dialog
    {
        public ProgramType ProgramType { get; private set; }
        public bool UseTemplate { get; private set; }
        public int TemplateKey { get; private set; }
        public ResolutionKey Resolution { get; private set; }
        public LayoutDirection Direction { get; private set; }
        public MultiDisplayInfo MultiDisplayInfo { get; private set; }

        public ProgramCreateDialog()
        {
            InitializeComponent();
            // Checking this here raises Radio_Checked, which sets the visibility of both controls
            // and the starting state of OK.
            Radio_Single.IsChecked = true;
            SingleControl.Owner = this;
        }

        public bool? ShowDialog(Window owner)
        {
            Owner = owner;
            return ShowDialog();
        }

        private void UpdateProperty()
        {
            // XAML上の設定をプロパティに保存する
            if (Radio_Single.IsChecked == true)
            {
                // Only the fields for the chosen type are updated. Callers should read the fields
                // that match ProgramType.
                UseTemplate = SingleControl.UseTemplate;
                TemplateKey = SingleControl.TemplateKey;
                Resolution = SingleControl.Resolution;
                Direction = SingleControl.Direction;
                ProgramType = SingleControl.ProgramType;
            }
            else
            {
                // A new object is made on each OK. Resolution.Value and Direction.Value throw if
                // either is null.
                MultiDisplayInfo = new MultiDisplayInfo();
                MultiDisplayInfo.Rows = MultiControl.Rows;
                MultiDisplayInfo.Columns = MultiControl.Columns;
                MultiDisplayInfo.MonitorResolution = MultiControl.Resolution.Value;
                MultiDisplayInfo.MonitorDirection = MultiControl.Direction.Value;
                ProgramType = ProgramType.MultiDisplay;
            }
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // Properties must be saved before DialogResult, because setting it closes the dialog.
            UpdateProperty();
            DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void Radio_Checked(object sender, RoutedEventArgs e)
        {
            if (Radio_Single.IsChecked == true)
            {
                SingleControl.Visibility = Visibility.Visible;
                MultiControl.Visibility = Visibility.Hidden;
            }
            else
            {
                SingleControl.Visibility = Visibility.Hidden;
                MultiControl.Visibility = Visibility.Visible;
            }

            // OK is always enabled for a single display. For multi, it is enabled only while
            // MultiControl reports IsAvailable.
            OKButton.IsEnabled = (Radio_Single.IsChecked == true) || (MultiControl.IsAvailable);
        }

        private void MultiControl_IsAvailableChanged(object sender, RoutedEventArgs e)
        {
            // This repeats the check in Radio_Checked so that OK follows availability changes.
            OKButton.IsEnabled = (Radio_Single.IsChecked == true) || (MultiControl.IsAvailable);
        }
    }
}
