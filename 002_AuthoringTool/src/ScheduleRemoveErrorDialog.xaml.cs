using System.Collections.Generic;
using System.Windows;
using AuthoringTool.Properties;
using Garlatix;

namespace AuthoringTool
{
    public partial class ScheduleRemoveErrorDialog : Dialog
    {
        public string Header { get; set; }
        public IEnumerable<Device> Devices { get; set; }
        public IEnumerable<MultiDisplayGroup> Groups { get; set; }

        public ScheduleRemoveErrorDialog()
        {
            InitializeComponent();
            // Bound on Loaded, after ShowDialog has filled the properties, which notify nothing.
            Loaded += ( sender, e ) => DataContext = this;
        }

        /// <summary>
        /// The bound properties raise no change notification, so both overloads set Owner and fill
        /// them before showing the window modally.
        /// </summary>
        public bool? ShowDialog( Window owner, string name, IEnumerable<Device> devices )
        {
            Owner = owner;

            SetSingle( name, devices );

            return ShowDialog();
        }

        public bool? ShowDialog( Window owner, string name, IEnumerable<MultiDisplayGroup> groups )
        {
            Owner = owner;

            SetMulti( name, groups );

            return ShowDialog();
        }

        private void SetSingle( string name, IEnumerable<Device> devices )
        {
            Header = string.Format( Properties.Resources.Label_SingleScheduleDeleteFail, name );
            Devices = devices;
            DeviceList.Visibility = Visibility.Visible;
            // Both lists sit in the same grid row, so only the one made visible is shown.
            GroupList.Visibility = Visibility.Hidden;
        }

        private void SetMulti( string name, IEnumerable<MultiDisplayGroup> groups )
        {
            Header = string.Format( Properties.Resources.Label_MultiScheduleDeleteFail, name );
            Groups = groups;
            DeviceList.Visibility = Visibility.Hidden;
            GroupList.Visibility = Visibility.Visible;
        }

        private void CloseButton_Click( object sender, RoutedEventArgs e )
        {
            // Setting DialogResult closes the modal window, and ShowDialog then returns false.
            DialogResult = false;
        }
    }
}
