using Garlatix;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;

namespace AuthoringTool
{
    /// <summary>
    /// ContentPreviewDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class ContentPreviewDialog : Dialog
    {
        private SourceFile _sourceFile;
        public bool NeedBrowserStart { get; private set; }

        public ContentPreviewDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Title reads sourceFile.Name, so sourceFile must not be null. The file is loaded here,
        /// before the dialog is shown.
        /// </summary>
        public bool? ShowDialog(Window owner, SourceFile sourceFile)
        {
            Owner = owner;
            _sourceFile = sourceFile;
            Title = _sourceFile.Name;

            InitializeControl();

            return ShowDialog();
        }

        private void InitializeControl()
        {
            // Both controls are hidden first, so only the one matching the content type is shown.
            // Any other type shows neither.
            ImageControl.Visibility = Visibility.Hidden;
            Player.Visibility = Visibility.Hidden;

            // 画像が指定されている場合
            if ((_sourceFile.ContentType == ContentType.Picture) || 
                (_sourceFile.ContentType == ContentType.MultiPicture))
            {
                var bitmap = new BitmapImage();
                bitmap.BeginInit();
                // OnLoad reads the whole file during EndInit, so the file is not kept open while
                // the preview is shown. Freeze makes the bitmap read-only.
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.UriSource = new Uri(_sourceFile.FilePath);
                bitmap.EndInit();
                bitmap.Freeze();

                ImageControl.Source = bitmap;
                ImageControl.Visibility = Visibility.Visible;
            }
            // 映像、音声の場合
            else if ((_sourceFile.ContentType == ContentType.Video) || 
                     (_sourceFile.ContentType == ContentType.MultiVideo) || 
                     (_sourceFile.ContentType == ContentType.Audio))
            {
                Player.SourceFile = _sourceFile;
                Player.Visibility = Visibility.Visible;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Dialog_Closing(object sender, CancelEventArgs e)
        {
            // プレビューしていたときにダイアログが閉じたら、
            // プレビュー終了させる。
            if (Player.Visibility == Visibility.Visible)
            {
                Player.Closing();
            }
        }

        private void Player_OpenFailed(object sender, RoutedEventArgs e)
        {
            // 再生に失敗したときの処理
            // ブラウザ起動が必要な場合は、
            // 上位ハンドラにそのことを伝える。
            NeedBrowserStart = false;
            AVPlayeOpenFailedEvnetArgs args = e as AVPlayeOpenFailedEvnetArgs;
            if ((args != null) && (args.NeedBrowserStart))
            {
                NeedBrowserStart = true;
            }

            Close();
        }
    }
}
