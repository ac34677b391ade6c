using AuthoringTool.Properties;
using Garlatix;
using System.Windows;
using System.Windows.Controls;

namespace AuthoringTool
{
  /// <summary>
  /// MultiGroupDetailDialog.xaml の相互作用ロジック
  /// </summary>
  public partial class MultiGroupDetailDialog : Dialog
  {
    /// <summary>
    /// Item is write-only, and setting it fills every field once from value, which must not be
    /// null. Later changes to the item are not shown.
    /// </summary>
    public MultiGroupListItem Item
    {
      set
      {
        GroupNameText.Text = value.Name;

        RowText.Content = string.Format(Properties.Resources.Format_MonitorNum, value.Rows);
        ColumnText.Content = string.Format(Properties.Resources.Format_MonitorNum, value.Columns);
        // Resolution and Direction must exist in the Define tables, or the lookup throws.
        ResolutionText.Content = Define.ResolutionList[value.Resolution].Text;
        DirectionText.Content = Define.DirectionTextDic[value.Direction];

        // The preview sample gets the same rows, columns, resolution and direction as the labels.
        DisplaySample.Row = value.Rows;
        DisplaySample.Column = value.Columns;
        DisplaySample.ResolutionKey = value.Resolution;
        DisplaySample.Direction = value.Direction;

        DeviceList.ItemsSource = value.Devices;
      }
    }


    /// <summary>
    /// コンストラクタ
    /// </summary>
    public MultiGroupDetailDialog()
    {
      InitializeComponent();
    }

    /// <summary>
    /// ダイアログを表示する
    /// </summary>
    /// <param name="owner"></param>
    /// <returns></returns>
    public bool? ShowDialog(Window owner)
    {
      this.Owner = owner;
      return base.ShowDialog();
    }

    /// <summary>
    /// 閉じるボタンクリック
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void CloseButton_Click(object sender, RoutedEventArgs e)
    {
      DialogResult = false;
    }
  }
}
