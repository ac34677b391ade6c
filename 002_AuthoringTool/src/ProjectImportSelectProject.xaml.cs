using System.Windows;
using System.Windows.Controls;
using Garlatix;

namespace AuthoringTool
{
    /// <summary>
    /// ProjectImportSelectProjectコントロール
    /// </summary>
    public partial class ProjectImportSelectProject : UserControl
    {
        /// <summary>
        /// Cached on first click; it stays null while the control has no Window ancestor, so the
        /// lookup is retried on each later click.
        /// </summary>
        private Window _owner = null;

        public string ProjectPath
        {
            get { return (string)GetValue(ProjectPathProperty); }
            // Only assignments through this wrapper copy the path into the TextBox; a binding or a
            // direct SetValue call skips the wrapper and leaves the text unchanged.
            set
            {
                SetValue(ProjectPathProperty, value);
                ImportProjectText.Text = value;
            }
        }

        public string ContentPath
        {
            get { return (string)GetValue(ContentPathProperty); }
            set
            {
                SetValue(ContentPathProperty, value);
                ContentOutputText.Text = value;
            }
        }
        public long ProjectSize
        {
            get { return (long)GetValue(ProjectSizeProperty); }
            set { SetValue(ProjectSizeProperty, value); }
        }
        public long ContentsSize
        {
            get { return (long)GetValue(ContentsSizeProperty); }
            set { SetValue(ContentsSizeProperty, value); }
        }
        public long FreeSpace
        {
            get { return (long)GetValue(FreeSpaceProperty); }
            set { SetValue(FreeSpaceProperty, value); }
        }

        public static readonly DependencyProperty ProjectPathProperty = DependencyProperty.Register("ProjectPath", typeof(string), typeof(ProjectImportSelectProject), new PropertyMetadata(string.Empty));
        public static readonly DependencyProperty ContentPathProperty = DependencyProperty.Register("ContentPath", typeof(string), typeof(ProjectImportSelectProject), new PropertyMetadata(string.Empty));
        /// <summary>
        /// The size callbacks run only when a value changes, so the labels stay empty until a value
        /// other than the default 0 is set.
        /// </summary>
        public static readonly DependencyProperty ProjectSizeProperty = DependencyProperty.Register("ProjectSize", typeof(long), typeof(ProjectImportSelectProject), new PropertyMetadata(0L, OnProjectSizeChanged));
        public static readonly DependencyProperty ContentsSizeProperty = DependencyProperty.Register("ContentsSize", typeof(long), typeof(ProjectImportSelectProject), new PropertyMetadata(0L, OnContentsSizeChanged));
        public static readonly DependencyProperty FreeSpaceProperty = DependencyProperty.Register("FreeSpace", typeof(long), typeof(ProjectImportSelectProject), new PropertyMetadata(0L, OnFreeSpaceChanged));

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ProjectImportSelectProject()
        {
            InitializeComponent();
        }

        /// <summary>
        /// プロジェクトサイズ更新時通知先
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="e"></param>
        private static void OnProjectSizeChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var elem = obj as ProjectImportSelectProject;
            if (elem != null)
            {
                // A negative size is shown as "-" instead of a formatted size; 0 and above are
                // formatted.
                elem.ProjectSizeText.Content = (elem.ProjectSize >= 0) ? Utilities.ConvertFileSizeString(elem.ProjectSize) : "-";
            }
        }
        /// <summary>
        /// コンテンツサイズ更新時通知先
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="e"></param>
        private static void OnContentsSizeChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var elem = obj as ProjectImportSelectProject;
            if (elem != null)
            {
                elem.ContentsSizeText.Content = (elem.ContentsSize >= 0) ? Utilities.ConvertFileSizeString(elem.ContentsSize) : "-";
            }
        }
        /// <summary>
        /// フリーサイズ更新時通知先
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="e"></param>
        private static void OnFreeSpaceChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var elem = obj as ProjectImportSelectProject;
            if (elem != null)
            {
                elem.FreeSpaceText.Content = (elem.FreeSpace >= 0) ? Utilities.ConvertFileSizeString(elem.FreeSpace) : "-";
            }
        }
        /// <summary>
        /// プロジェクト選択ボタンクリック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RefButton_Project_Click(object sender, RoutedEventArgs e)
        {
            // The parent window is looked up at click time because the control is not yet in a
            // window while it is being constructed.
            if (_owner == null)
            {
                _owner = this.GetVisualParent<Window>();
            }
            var dialog = new Garlatix.FolderBrowserDialog();
            dialog.Caption = Properties.Resources.Caption_ImportProject;
            // With no parent window found, the dialog opens without an owner instead of failing.
            if (_owner != null)
            {
                dialog.Owner = _owner;
            }

            // ファイル選択
            if (dialog.ShowDialog() == true)
            {
                // A cancelled or closed dialog (false or null) leaves the current path and text as
                // they were.
                ProjectPath = dialog.FolderPath;
            }
        }
        /// <summary>
        /// コンテンツ選択ボタンクリック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RefButton_Content_Click(object sender, RoutedEventArgs e)
        {
            if (_owner == null)
            {
                _owner = this.GetVisualParent<Window>();
            }
            var dialog = new Garlatix.FolderBrowserDialog();
            dialog.Caption = Properties.Resources.Caption_ContentsSavePath;
            if (_owner != null)
            {
                dialog.Owner = _owner;
            }
            // ファイル選択
            if (dialog.ShowDialog() == true)
            {
                // Same rules as the project picker: a cancelled dialog keeps the previous path.
                ContentPath = dialog.FolderPath;
            }
        }
    }
}
