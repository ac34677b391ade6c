using System.Windows;
using System.Windows.Controls;

namespace AuthoringTool
{
  /// <summary>
  /// DeleteMultiScheduleControl.xaml の相互作用ロジック
  /// </summary>
  public partial class DeleteMultiScheduleControl : UserControl
  {
    /// <summary>
    /// Setting Schedule updates NameText through OnScheduleChanged. A null schedule or a null name
    /// shows an empty string.
    /// </summary>
    public static readonly DependencyProperty ScheduleProperty = DependencyProperty.Register(nameof(Schedule), typeof(Schedule), typeof(DeleteMultiScheduleControl), new FrameworkPropertyMetadata(null, OnScheduleChanged));
    public Schedule Schedule
    {
      get => (Schedule)GetValue(ScheduleProperty);
      set => SetValue(ScheduleProperty, value);
    }

    /// <summary>
    /// The grid takes this array directly as its items source, so a null array leaves the grid
    /// empty.
    /// </summary>
    public static readonly DependencyProperty GroupListProperty = DependencyProperty.Register(nameof(GroupList), typeof(MultiDisplayGroup[]), typeof(DeleteMultiScheduleControl), new FrameworkPropertyMetadata(null, OnGroupListChanged));
    public MultiDisplayGroup[] GroupList
    {
      get => (MultiDisplayGroup[])GetValue(GroupListProperty);
      set => SetValue(GroupListProperty, value);
    }

    public DeleteMultiScheduleControl()
    {
      InitializeComponent();
    }

    private static void OnScheduleChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
    {
      var content = obj as DeleteMultiScheduleControl;
      if (content != null)
      {
        content.NameText.Text = content.Schedule?.Name ?? string.Empty;
      }
    }

    /// <summary>
    /// Only the array reference is handed to the grid, so replacing elements inside it does not
    /// refresh the grid.
    /// </summary>
    private static void OnGroupListChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
    {
      var content = obj as DeleteMultiScheduleControl;
      if (content != null)
      {
        content.GroupGrid.ItemsSource = content.GroupList;
      }
    }
  }
}
