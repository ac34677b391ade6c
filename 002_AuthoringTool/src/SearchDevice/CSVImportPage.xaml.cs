using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AuthoringTool.SearchDevice
{
   /// <summary>
   /// CSV取込ページクラス
   /// </summary>
   public partial class ImportPage: UserControl
   {
      #region 依存プロパティ
      /// <summary>CSVファイルパスプロパティ</summary>
      public static readonly DependencyProperty FilePathProperty =
           DependencyProperty.Register("FilePath", typeof(string), typeof(ImportPage),
           new FrameworkPropertyMetadata(default(string), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

      /// <summary>対象デバイス一覧依存プロパティ</summary>
      public System.Collections.IList ItemsSource
      {
         get { return (System.Collections.IList)GetValue(ItemsSourceProperty); }
         set { SetValue(ItemsSourceProperty, value); }
      }
      public static readonly DependencyProperty ItemsSourceProperty =
         DependencyProperty.Register("ItemsSource", typeof(System.Collections.IList), typeof(ImportPage),
         new FrameworkPropertyMetadata(default(System.Collections.IList), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

      /// <summary>選択件数表示文字列</summary>
      static readonly DependencyProperty SelectedCountTextProperty =
            DependencyProperty.Register("SelectedCountText", typeof(string), typeof(ImportPage),
                new FrameworkPropertyMetadata(default(string), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

      #endregion

      #region プロパティ
      /// <summary>CSVファイルパスプロパティ</summary>
      public string FilePath
         {
         get { return (string)GetValue(FilePathProperty); }
         set { SetValue(FilePathProperty, value); }
      }


      /// <summary>選択件数表示文字列</summary>
      string SelectedCountText
      {
         get { return (string)GetValue(SelectedCountTextProperty); }
         set { SetValue(SelectedCountTextProperty, value); }
      }
      #endregion



      #region コンストラクタ
      /// <summary>
      /// コンストラクタ
      /// </summary>
      public ImportPage()
      {
         InitializeComponent();
      }
      #endregion

      #region イベントハンドラ
      void RefButtonClick(object sender, RoutedEventArgs e)
      {
         // CSVファイル参照ダイアログの表示用
         Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog()
         {
            Filter = CSVControl.GetCSVFilterString()
         };
         var ret = dlg.ShowDialog();
         // ShowDialog returns null or false on cancel, and FilePath then keeps its previous value.
         if (ret == true)
         {
            // テキストボックスに取得したファイルパスを表示
            FilePath = dlg.FileName;
         }
      }

      #region ファイルパス入力用テキストボックス関連
      /// <summary>
      /// ファイルパス入力用TextBoxのドラッグオーバーイベントハンドラ
      /// </summary>
      /// <param name="sender">ドラッグオーバー対象</param>
      /// <param name="e">イベント発生コンテキスト</param>
      void OnTextBoxPreviewDragOver(object sender, DragEventArgs e)
      {
         // ドラッグ中のデータがファイルの場合のドロップ許可をセットする。
         e.Effects = e.Data.GetDataPresent(DataFormats.FileDrop, true) ? DragDropEffects.Copy : DragDropEffects.None;
         // Marking the event handled keeps the TextBox's built-in drag handling, which accepts
         // only text, from overriding the Copy effect set here; without it files could not be
         // dropped.
         e.Handled = true;
      }

      /// <summary>
      /// ファイルパス入力用TextBoxのドロップイベントハンドラ
      /// </summary>
      /// <param name="sender">ドロップ対象</param>
      /// <param name="e">イベント発生コンテキスト</param>
      void OnTextBoxDrop(object sender, DragEventArgs e)
      {
         // ドロップされたオブジェクトがTextBoxの場合のみ処理
         if (sender is TextBox textBox)
         {
            // ドロップされたファイルパスをTextBoxに設定
            if (e.Data.GetData(DataFormats.FileDrop) is string[] filePathList && filePathList.Length > 0)
            {
               // Only the first of several dropped files is used. FilePath is two-way bound to the
               // text, so the box shows it.
               FilePath = filePathList[0];
            }
         }
      }

      /// <summary>
      /// エンターキー押下イベントハンドラ
      /// </summary>
      /// <param name="sender">押下時フォーカスオブジェクト</param>
      /// <param name="e">イベント引数</param>
      void TextBoxPreviewKeyDown(object sender, KeyEventArgs e)
      {
         // The Text binding updates its source only when the box loses focus, so Enter pushes a
         // typed path to FilePath at once.
         if (e.Key == Key.Return)
         {
            if (sender is TextBox textBox)
            {
               // TextBoxにフォーカスがあったとき
               // バインドしているプロパティを更新
               textBox.GetBindingExpression(TextBox.TextProperty)?
                  .UpdateSource();
            }
         }
      }

      #endregion
      #endregion

      /// <summary>
      /// 選択件数テキストを更新
      /// </summary>
      void UpdateSelectedCountText()
      {
         int selectedCount = 0;
         if (ItemsSource != null)
         {
            // ItemsSource内のIsSelectedがtrueの数をカウント
            foreach (var item in ItemsSource)
            {
               // Items are read by reflection, so any item type with a bool IsSelected property
               // works. Items without it count toward the total but never as selected.
               PropertyInfo prop = item.GetType().GetProperty("IsSelected");
               if (prop != null && (bool)prop.GetValue(item))
               {
                  selectedCount++;
               }
            }
         }
         // Argument 0 is the selected count and 1 the total, e.g. 3 of 10 selected gives 3 and 10;
         // a null ItemsSource gives 0 and 0.
         SelectedCountText = string.Format(Properties.Resources.Label_SearchResultCount, selectedCount, ItemsSource?.Count ?? 0);
      }

      void OnCheckChanged(object sender, System.EventArgs e)
      {
         UpdateSelectedCountText();
      }
   }
}
