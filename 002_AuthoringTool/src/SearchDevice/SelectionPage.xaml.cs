using System.Windows;
using System.Windows.Controls;

namespace AuthoringTool.SearchDevice
{
    /// <summary>
    /// 選択ページクラス
    /// </summary>
    public partial class SelectionPage : UserControl
    {
        #region 依存プロパティ
        /// <summary>デバイスナビゲーション状態プロパティ</summary>
        public static readonly DependencyProperty NavigationModeProperty =
             DependencyProperty.Register("NavigationMode", typeof(DeviceNavigationMode), typeof(SelectionPage),
             new FrameworkPropertyMetadata(DeviceNavigationMode.Network, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        #endregion

        #region プロパティ
        /// <summary> デバイスナビゲーション状態プロパティ </summary>
        public DeviceNavigationMode NavigationMode
        {
            // Defaults to Network and binds two-way by default, so a binding on this property
            // writes changes back to its source without Mode=TwoWay.
            get { return (DeviceNavigationMode)GetValue(NavigationModeProperty); }
            set { SetValue(NavigationModeProperty, value); }
        }
        #endregion

        #region コンストラクタ

        public SelectionPage()
        {
            InitializeComponent();
        }
        #endregion
    }
}
