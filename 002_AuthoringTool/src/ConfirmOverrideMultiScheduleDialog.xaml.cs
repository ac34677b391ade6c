using AuthoringTool.Properties;
using Garlatix;
using System.Collections.Generic;
using System.Windows;

namespace AuthoringTool
{
  /// <summary>
  /// ConfirmOverrideMultiScheduleDialog.xaml の相互作用ロジック
  /// </summary>
  public partial class ConfirmOverrideMultiScheduleDialog : Dialog
  {
    public class DeviceItem
    {
      /// <summary>/// デバイス /// </summary>
      public DeviceListItem Device { get; set; }

      /// <summary>/// グループ /// </summary>
      public MultiGroupListItem Group { get; set; }
    }


    /// <summary>/// ヘッダー /// </summary>
    private string _header;
    /// <summary>
    /// The setter formats the value into Resources.Label_ScheduleOverride, so the getter returns
    /// the formatted text rather than the value that was passed in.
    /// </summary>
    public string Header
    {
      get => _header;
      set => _header = string.Format(Properties.Resources.Label_ScheduleOverride, value);
    }

    /// <summary>/// デバイスのリスト /// </summary>
    public List<DeviceItem> DeviceItems { get; set; }


    /// <summary>
    /// コンストラクタ
    /// </summary>
    public ConfirmOverrideMultiScheduleDialog()
    {
      InitializeComponent();
      // The XAML binds Header and DeviceItems through this DataContext. Neither setter raises a
      // notification, so it is set on Loaded, after the caller has assigned both.
      Loaded += (s, e) => DataContext = this;
    }

    /// <summary>
    /// ダイアログ表示
    /// </summary>
    /// <returns></returns>
    public bool? ShowDialog(Window owner)
    {
      this.Owner = owner;
      return base.ShowDialog();
    }

    private void NoButton_Click(object sender, RoutedEventArgs e)
    {
      DialogResult = false;
    }

    private void YesButton_Click(object sender, RoutedEventArgs e)
    {
      DialogResult = true;
    }
  }
}
