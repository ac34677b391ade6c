using Garlatix;
using System.Windows;

namespace AuthoringTool
{
  /// <summary>
  /// BackupCheckingDialog.xaml の相互作用ロジック
  /// </summary>
  public partial class BackupCheckingDialog : Dialog
  {
    /// <summary>
    /// コンストラクタ
    /// </summary>
    public BackupCheckingDialog()
    {
      // This dialog has no buttons and no logic, so closing it is left to the code that shows it.
      InitializeComponent();
    }
  }
}
