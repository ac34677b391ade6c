/*
 * A WPF user control where a new program's creation options are chosen: single or multi layer
 * through radio buttons, whether a template is used, and a layout template identified by
 * direction, resolution and key. The constructor sets default values and loads the template
 * preview. The select button opens a dialog seeded with the current values, and only a confirmed
 * result is copied back and shown. Two info icons show tooltips that close each other, and a mouse
 * press inside the control or a loss of focus closes both. The file also defines event arguments
 * that carry a flag saying whether a browser start is needed.
 */
namespace AuthoringTool
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Imaging;
    using System.Windows.Input;

    using AuthoringTool.Properties;

    /// <summary>
    /// CreateSignleControl.xaml の相互作用ロジック
    /// </summary>
    public partial class CreateSignleControl : UserControl
    {
        /// <summary>
        /// テンプレートを使用しているか
        /// </summary>
        public bool UseTemplate { get { return this.UseTemplateCheck.IsChecked.Value; } }

        /// <summary>
        /// 画面レイアウトテンプレートのキーを取得する。
        /// </summary>
        public int TemplateKey { get; private set; }

        /// <summary>
        /// 解像度のキーを取得する。
        /// </summary>
        public ResolutionKey Resolution { get; private set; }

        /// <summary>
        /// 配置向きを取得する。
        /// </summary>
        public LayoutDirection Direction { get; private set; }

        /// <summary>
        /// プログラムの作成方式
        /// </summary>
        public ProgramType ProgramType
        {
            // IsChecked is a nullable bool, so comparing it with true maps both false and null
            // (indeterminate) to MultiLayer.
            get { return this.Radio_SingleSingle.IsChecked == true ? ProgramType.SingleLayer : ProgramType.MultiLayer; }
        }

        /// <summary>
        /// オーナーウィンドウの取得、設定を行う。
        /// </summary>
        public Window Owner { get; set; }

        /// <summary>
        /// クリエイトシングルコントロールのインスタンスを初期化する。
        /// </summary>
        public CreateSignleControl()
        {
            this.InitializeComponent();

            // This must run after InitializeComponent, because loading writes to the named labels
            // and image that InitializeComponent creates.
            this.InitializeTemplate();
        }

        /// <summary>
        /// レイアウトテンプレートを初期化する。
        /// </summary>
        private void InitializeTemplate()
        {
            this.Resolution = ResolutionKey.FullHD;             // デフォルト解像度
            this.Direction = LayoutDirection.Horizontal;        // デフォルト配置向き
            this.TemplateKey = 1;                               // デフォルトテンプレート

            // All three values must be set before this call, because the label texts and the
            // preview path are built from them.
            this.LoadTemplateInfo();
        }

        /// <summary>
        /// レイアウト情報を読み込んで、ビューに設定する
        /// </summary>
        private void LoadTemplateInfo()
        {
            string resolution = Define.ResolutionList[this.Resolution].Text;
            string direction = Define.DirectionTextDic[this.Direction];

            this.ResolutionLabel.Content = Properties.Resources.Label_Resolution + resolution;
            this.DirectionLabel.Content = Properties.Resources.Label_Direction + direction;

            // The path is the directory for the direction and resolution, followed by the file
            // name for the template key. It goes to new Uri(string), which throws
            // UriFormatException unless the string parses as an absolute URI, such as a rooted
            // file path.
            string path = LayoutTemplateDefine.GetDirectoryName(this.Direction, this.Resolution) + LayoutTemplateDefine.GetTemplateFileName(this.TemplateKey);

            BitmapImage img = new BitmapImage();
            img.BeginInit();
            // OnLoad reads the whole image during EndInit and then releases the file, so the
            // template file is not held open while it is displayed.
            img.CacheOption = BitmapCacheOption.OnLoad;
            img.UriSource = new Uri(path);
            img.EndInit();
            // Freezing makes the bitmap read-only, so it can be shared across threads and is
            // cheaper for WPF to track.
            img.Freeze();

            this.TemplateImage.Source = img;
        }

        /// <summary>
        /// レイヤーのツールチップを表示する。
        /// </summary>
        /// <param name="sender">イベント発生元オブジェクト</param>
        /// <param name="message">表示するメッセージ</param>
        private void ShowLayerToolTip(Image sender, string message)
        {
            // The tooltip is created on the first call and reused afterwards. Its content is set
            // only at creation, so a later call with different text still shows the first message.
            ToolTip toolTip = sender.ToolTip as ToolTip;
            if (toolTip == null)
            {
                toolTip = new ToolTip();
                toolTip.Content = message;
                sender.ToolTip = toolTip;
            }

            toolTip.IsOpen = true;
        }

        /// <summary>
        /// レイヤーのツールチップを閉じる。
        /// </summary>
        /// <param name="sender">イベント発生元オブジェクト</param>
        private void CloseLayerToolTip(Image sender)
        {
            ToolTip toolTip = sender.ToolTip as ToolTip;
            if (toolTip != null && toolTip.IsOpen)
            {
                toolTip.IsOpen = false;
            }
        }

        #region イベントハンドラ

        /// <summary>
        /// レイアウトテンプレートの選択ボタンが押された時
        /// </summary>
        /// <param name="sender">イベント発生元オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void SelectTemplateButton_Click(object sender, RoutedEventArgs e)
        {
            LayoutTemplateDialog dialog = new LayoutTemplateDialog();

            // ShowDialog returns a nullable bool, and only true applies the choice. Cancelling
            // leaves the current selection and preview untouched.
            if (dialog.ShowDialog(this.Owner, this.Direction, this.Resolution, this.TemplateKey) == true)
            {
                this.Direction = dialog.Direction;
                this.Resolution = dialog.Resolution;
                this.TemplateKey = dialog.TemplateKey;

                // The preview is reloaded so that the labels and image match the newly chosen
                // template.
                this.LoadTemplateInfo();
            }
        }

        /// <summary>
        /// シングルレイヤー説明(i)がクリックされた時
        /// </summary>
        /// <param name="sender">イベント発生元オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void SingleInfo_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The other icon's tooltip is closed first, so at most one layer tooltip is open at a
            // time.
            this.CloseLayerToolTip(this.MultiInfo);
            this.ShowLayerToolTip(this.SingleInfo, Properties.Resources.Msg_SingleLayerInfo);
            // Marking the event handled stops it from bubbling further, so a handler higher up
            // that closes tooltips does not undo the one just opened.
            e.Handled = true;
        }

        /// <summary>
        /// マルチレイヤー説明(i)がクリックされた時
        /// </summary>
        /// <param name="sender">イベント発生元オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void MultiInfo_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.CloseLayerToolTip(this.SingleInfo);
            this.ShowLayerToolTip(this.MultiInfo, Properties.Resources.Msg_MultiLayerInfo);
            e.Handled = true;
        }

        /// <summary>
        /// コントロールのフォーカスが外れた時
        /// </summary>
        /// <param name="sender">イベント発生元オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void UserControl_LostFocus(object sender, RoutedEventArgs e)
        {
            // Both tooltips are closed because either one may be open.
            this.CloseLayerToolTip(this.SingleInfo);
            this.CloseLayerToolTip(this.MultiInfo);
        }

        /// <summary>
        /// コントロール内でマウスボタンが押された時
        /// </summary>
        /// <param name="sender">イベント発生元オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void UserControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // A press elsewhere in the control dismisses any open tooltip. Presses on the info
            // icons never get here, because their handlers mark the event handled.
            this.CloseLayerToolTip(this.SingleInfo);
            this.CloseLayerToolTip(this.MultiInfo);
        }

        #endregion
    }

    /// <summary>
    /// AVプレイヤーのオープン失敗時のイベント引数
    /// </summary>
    public class AVPlayeOpenFailedEvnetArgs : RoutedEventArgs
    {
        /// <summary>
        /// ブラウザの起動が必要か
        /// </summary>
        public bool NeedBrowserStart { get; set; }

        /// <summary>
        /// インスタンスを初期化する。
        /// </summary>
        /// <param name="browser">ブラウザの起動が必要か</param>
        public AVPlayeOpenFailedEvnetArgs(bool browser)
        {
            // The flag is stored as given, and the public setter can change it later.
            this.NeedBrowserStart = browser;
        }
    }
}
