using Garlatix;
using System.Windows;
using System.Windows.Controls;

namespace AuthoringTool
{
    /// <summary>
    /// MessageBoxWithCheck.xaml の相互作用ロジック
    /// </summary>
    public partial class MessageBoxWithCheck : Dialog
    {
        public enum ButtonMode
        {
            OK,
            YesNo
        }


        #region [プロパティ]

        /// <summary>
        /// 「今後は表示しない」が選択されているかどうか
        /// </summary>
        public bool DonotShowNext
        {
            get
            {
                // IsChecked is nullable. An indeterminate state counts as "show again".
                return DonotShowCheck.IsChecked ?? false;
            }
        }

        /// <summary>
        /// メッセージ設定
        /// </summary>
        public string Message
        {
            set
            {
                MessageText.Text = value;
            }
        }


        /// <summary>
        /// OK /YesNo
        /// </summary>
        public ButtonMode Mode
        {
            set
            {
                SetMode(value);
            }
        }

        #endregion

        /// <summary>
        /// コンストラクタ。
        /// ボタンモードは指定させる。
        /// </summary>
        /// <param name="mode"></param>
        public MessageBoxWithCheck(ButtonMode mode)
        {
            InitializeComponent();
            // Must follow InitializeComponent, because SetMode touches the named buttons, which
            // exist only after it.
            Mode = mode;
        }

        /// <summary>
        /// ボタン表示モードの設定
        /// </summary>
        /// <param name="mode"></param>
        private void SetMode(ButtonMode mode)
        {
            // All buttons are hidden first, so changing Mode later never leaves the previous
            // mode's buttons visible.
            OKButton.Visibility = Visibility.Collapsed;
            YesButton.Visibility = Visibility.Collapsed;
            NoButton.Visibility = Visibility.Collapsed;

            switch (mode)
            {
                case ButtonMode.OK:
                    OKButton.Visibility = Visibility.Visible;
                    break;
                case ButtonMode.YesNo:
                // Any value other than OK, such as an out-of-range cast, falls back to Yes/No.
                default:
                    YesButton.Visibility = Visibility.Visible;
                    NoButton.Visibility = Visibility.Visible;
                    break;
            }
        }

        /// <summary>
        /// Dialogの表示
        /// </summary>
        public bool? ShowDialog(Window owner, string message)
        {
            Owner = owner;
            Message = message;
            return ShowDialog();
        }


        /// <summary>
        /// 各種ボタン押下動作
        /// </summary>
        private void YesButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void NoButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // OK yields true like Yes, so callers can test the result against true in either mode.
            DialogResult = true;
        }
    }
}
