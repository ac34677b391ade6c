using AuthoringTool.Properties;
using Garlatix;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AuthoringTool
{
  /// <summary>
  /// SelectMultiScheduleDialog.xaml の相互作用ロジック
  /// </summary>
  public partial class SelectMultiScheduleDialog : Dialog
  {
    /// <summary>
    /// Fill ScheduleList before showing the dialog. SelectedSchedule follows the grid selection and
    /// is null if OK is pressed with no row selected.
    /// </summary>
    public List<Schedule> ScheduleList { get; set; }
    public Schedule SelectedSchedule { get; set; }

    public ICommand DetailCommand { get; set; }


    /// <summary>
    /// Constructor
    /// </summary>
    public SelectMultiScheduleDialog()
    {
      InitializeComponent();
      // Set on Loaded, after the caller has filled ScheduleList, which announces no change.
      Loaded += (s, e) => DataContext = this;

      // Each row's Detail button passes its Schedule. Any other parameter is ignored.
      DetailCommand = new RelayCommand(o =>
      {
        if (o is Schedule s)
        {
          ScheduleDetailDialog dialog = new ScheduleDetailDialog() { ScheduleName = s.Name, Info = s.MultiDisplayInfo, ShowScheduleName = true };
          dialog.ShowDialog(this);
        }
      });
    }

    private void OnOkClick(object sender, RoutedEventArgs e)
    {
      this.DialogResult = true;
      Close();
    }

    private void OnCancelClick(object sender, RoutedEventArgs e)
    {
      this.DialogResult = false;
      Close();
    }

    private void Button_Click(object sender, RoutedEventArgs e)
    {

    }
  }
}
