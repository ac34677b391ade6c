using Garlatix;
using System;
using System.CodeDom.Compiler;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
namespace AuthoringTool
{
    #region[TelopDialog]
    public partial class TelopDialog :Dialog
    {
        #region[フィールド]
        private TelopDialogPresenter _presenter;
        private static System.Text.RegularExpressions.Regex _regEx = new System.Text.RegularExpressions.Regex(@"[0-9]");
        #endregion
        #region[プロパティ]
        public static string[] TelopOpacityList = { "0", "10", "20", "30", "40", "50", "60", "70", "80", "90" };
        /// <summary>
        /// These are only suggestions. Typed sizes are still limited to the Define min and max.
        /// </summary>
        public static string[] TelopFontSizeList = { "24", "26", "28", "36", "48", "72", "144", "288", "576", "1152" };

        private TelopDialogModel ViewModel => _presenter.ViewModel;
        #endregion
        #region[コンストラクタ]
        /// <summary>
        /// 新規テロップダイアログを作成します
        /// </summary>
        public TelopDialog()
        {
            InitializeComponent();
            // ViewModel is read through the presenter, so the presenter must exist before
            // DataContext is set.
            this._presenter = new TelopDialogPresenter() { Owner = this };
            InitializeControls();
            DataContext = ViewModel;
        }

        /// <summary>
        /// 指定のソースファイルを操作するテロップダイアログを作成します
        /// </summary>
        /// <param name="sourceFile"></param>
        public TelopDialog(SourceFile sourceFile, Telop telop)
        {
            InitializeComponent();
            this._presenter = new TelopDialogPresenter(sourceFile, telop) { Owner = this };
            InitializeControls();
            DataContext = ViewModel;
        }
        #endregion

        public bool? ShowDialog(Window owner)
        {
            // The owner is set before the modal show.
            this.Owner = owner;
            return base.ShowDialog();
        }

        #region[InitializeControls]
        private void InitializeControls()
        {
            Language = XmlLanguage.GetLanguage(Thread.CurrentThread.CurrentCulture.Name);
            SpeedCombo.ItemsSource = Define.TelopSpeedTextDic.Values
                                                             .ToArray();
            FontSizeCombo.ItemsSource = TelopFontSizeList;
        }

        /// <summary>
        /// Only in-range values are applied while typing. Anything else keeps the previous size
        /// until Enter or focus loss calls AdjustFontSize, which clamps it.
        /// </summary>
        private void FontSizeComboTextChange()
        {
            var text = FontSizeCombo.Text;
            int inputint = -1;
            //TextからInteger型に変更
            if (int.TryParse(text, out inputint))
            {
                int minValue = Define.TelopMinFontSize;
                int maxValue = Define.TelopMaxFontSize;
                //フォントサイズが最小値～最大値の場合
                if (inputint >= minValue && inputint <= maxValue)
                {

                    ViewModel.FontSize = inputint;
                }
            }
        }

        /// <summary>
        /// コンボボックスよってフォントサイズを調整する
        /// </summary>
        private void AdjustFontSize()
        {
            var text = FontSizeCombo.Text;
            // TryParse leaves 0 on failure, so empty or non-numeric text ends up at the minimum.
            // Parsing as long lets the clamp run before the cast to int.
            long inputInt = -1;
            long.TryParse(text, out inputInt);
            int minValue = Define.TelopMinFontSize;
            int maxValue = Define.TelopMaxFontSize;
            inputInt = inputInt < minValue ? minValue : inputInt;
            inputInt = inputInt > maxValue ? maxValue : inputInt;
            ViewModel.FontSize = (int)inputInt;
        }
        #endregion

        #region[TelopText_TextChanged]
        /// <summary>
        /// テロップ文字数の表示更新
        /// </summary>
        private void TelopText_TextChanged(object sender, System.EventArgs e)
        {
            // テロップ文字数をカウント
            this.LengthLabel.Content = string.Format(AuthoringTool.Properties.Resources.Label_TelopTextInfo, this.TelopText.Text.Length, Properties.Settings.Default.Max_Telop_Length);
        }
        #endregion

        #region[OKButton_Click]
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            #region[保存できたとき]
            //保存できたとき
            if (_presenter.Save())
            {
                DialogResult = true;
                Close();
            }
            #endregion
        }
        #endregion

        #region[キャンセル]
        /// <summary>
        /// キャンセルテロップ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();        //ダイアログ終了
        }
        #endregion

        #region FontSizeCombo

        #region[TextBoxの操作不可を作る]
        /// <summary>
        /// フォントサイズのコンボボックスのTextBox部分をLoaded発生時に
        /// 4文字までに制限し、
        /// IMEを操作不可にする。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FontSizeCombo_Loaded(object sender, RoutedEventArgs e)
        {
            ComboBox senderCombo;
            //もしのFontSizeComboがキャストできるなら
            if ((senderCombo = sender as ComboBox) != null)
            {
                //該当するTextBox部分をテンプレートから探す
                TextBox txtBox = (TextBox)senderCombo.Template.FindName("PART_EditableTextBox", senderCombo);
                // The editable part exists only once the template is applied, so a missing part is
                // skipped.
                if (txtBox != null)
                {
                    //テキストボックスの4文字設定
                    txtBox.MaxLength = 4;
                    //IMEの操作不可
                    InputMethod.SetIsInputMethodEnabled(txtBox, false);
                }
            }
        }

        /// <summary>
        /// 半角の数字入力だけ通す
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FontSizeCombo_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Marking the input handled drops it. Text passes if it contains at least one ASCII
            // digit.
            e.Handled = !_regEx.IsMatch(e.Text);
        }

        /// <summary>
        /// preview
        /// スペースキーは無効にする。
        /// エンターキーを押す時は現在の文字をフォントサイズに設定。
        /// 最小値より小さかったら強制的に最小値、最大値より高かったら最大値変更
        /// 数値以外を入力の場合　強制的に最小値に変更
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FontSizeCombo_KeyDown(object sender, KeyEventArgs e)
        {
            //スペースキーなら操作不可
            if (e.Key == Key.Space)
            {
                // Space is blocked at key level so no blank reaches the size text.
                e.Handled = true;
            }
            // リターンで文字設定
            if (e.Key == Key.Return)
            {
                AdjustFontSize();
            }
        }

        /// <summary>
        /// 文字には入力し、ForcusがLostになった場合
        /// 該当文字をFontSizeのViewModelに設定。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FontSizeCombo_LostFocus(object sender, RoutedEventArgs e)
        {
            AdjustFontSize();
        }

        /// <summary>
        /// textboxのchanged
        /// テキストを変更。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FontSizeCombo_TextChanged(object sender, TextChangedEventArgs e)
        {
            FontSizeComboTextChange();
        }
        #endregion

        #region[SeekBar]
        private void SeekBar_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Swallowing the press stops the user from dragging the seek bar with the mouse.
            e.Handled = true;
        }
        #endregion

        #region[その他]
        private void Dialog_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Playback is stopped on every close path, including OK, Cancel and the window close
            // button.
            if (this.DataContext is TelopDialogModel viewModel)
            {
                viewModel.Playing = false;
            }
        }
        #endregion
        #endregion
    }
    #endregion
}
