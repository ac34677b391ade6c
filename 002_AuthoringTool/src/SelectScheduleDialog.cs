using System.Collections.Generic;
using System.Windows;
using Garlatix;

namespace AuthoringTool
{
    public partial class SelectScheduleDialog : Dialog
    {
        public List<Schedule> ScheduleList { get; set; }
        public Schedule SelectedSchedule { get; set; }
        public SelectScheduleDialog()
        {
            InitializeComponent();
            // XAML bindings for the grid's rows and selection resolve against this dialog. It is set
            // on Loaded because callers fill ScheduleList after construction and it announces no
            // change.
            Loaded += (s, e) => DataContext = this;
        }

        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            // SelectedSchedule holds the grid's row, or null if none was picked.
            this.DialogResult = true;
            this.Close();
        }

        private void OnCancelClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
    }
}
