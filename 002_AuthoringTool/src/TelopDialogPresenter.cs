/*
 * Drives the telop editing dialog. It builds a TelopDialogModel around an existing Telop or none,
 * wires the color, play/stop and size-update handlers into it, fills the font list, and validates
 * and saves the result. Whether _sourceFile is set decides the save path. Without one, a new
 * .telop file is chosen through a save dialog and registered with the source file manager. With
 * one, the existing file is overwritten after confirmation and its recorded size is refreshed.
 * Both save paths run the file write and the manager's SaveAsync inside a MarqueeDialog, and
 * report success only when that save returns true.
 */
using Garlatix;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using AuthoringTool.Properties;
using System.Windows.Media;
using System.Windows;

namespace AuthoringTool
{
    /// <summary>
    /// Owner is passed to every message box and marquee dialog that Save shows.
    /// </summary>
    public class TelopDialogPresenter
    {
        #region Fields

        /// <summary>
        /// Telop Width の最大値。
        /// 
        /// 保存時にこれより大きい Telop Width の場合は保存しない。
        /// </summary>
        public static int TelopWidthMax = 65535;

        /// <summary>
        /// 現在編集中のSourceFile。
        /// 
        /// 追加ダイアログから呼び出された場合は、Null。
        /// </summary>
        private SourceFile		_sourceFile = null;

        #endregion

        #region Properties

        /// <summary>
        /// ViewModelを取得する。
        /// </summary>
        public TelopDialogModel ViewModel { get; private set; }

        /// <summary>
        /// Ownerを取得する、設定する。
        /// </summary>
        public Dialog Owner { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Add mode: the view model gets no telop, and _sourceFile stays null, which Save treats as
        /// creating a new file.
        /// </summary>
        public TelopDialogPresenter()
        {
            Initialize(null);
        }

        /// <summary>
        /// Edit mode: the view model starts from the given telop, and the source file fixes the
        /// path Save overwrites and the Id left out of the duplicate-name check.
        /// </summary>
        public TelopDialogPresenter(SourceFile sourceFile, Telop telop)
        {
            Initialize(telop);
            _sourceFile = sourceFile;
        }

        /// <summary>
        /// クラスの初期化を行う。
        /// </summary>
        /// <param name="telop"></param>
        private void Initialize(Telop telop)
        {
            // Must come first, since every following step writes into this view model.
            ViewModel = new TelopDialogModel(telop); ;

            //Color button
            ViewModel.ColorButtonClicked = 
                new RelayCommand(new Action<object>(OnColorButtonClicked));

            // Play / Stop button
            ViewModel.PlayButtonCommand = new RelayCommand(new Action<object>(
                (object o) =>
                {
                    // The same command both stops and starts; stopping needs no text check.
                    if (ViewModel.Playing)
                    {
                        ViewModel.Playing = false;
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(ViewModel.TelopText))
                        {
                            // Text が指定されていないときは何もしない。
                            return;
                        }
                        TelopSpeed speed = TelopSpeed.Middle;
                        // Speed is an index into the keys of Define.TelopSpeedTextDic in
                        // enumeration order, so Speed 0 picks the first key. An index past the key
                        // count throws ArgumentOutOfRangeException from the list indexer.
                        speed = Define.TelopSpeedTextDic.Keys.ToList()[ViewModel.Speed];

                        // The preview is a new Telop copied from the current view model fields, so
                        // the telop being edited is not the object handed to the preview.
                        Telop telop = new Telop()
                        {
                            FontSize = ViewModel.FontSize,
                            FontFamilySource = ViewModel.FontFamilySource,
                            ForeColor = ViewModel.ForeColor,
                            BackColor = ViewModel.BackColor,
                            Text = ViewModel.TelopText,
                            Shadow = ViewModel.Shadow,
                            ShadowColor = ViewModel.ShadowColor,
                            Opacity = ViewModel.Opacity,
                            Speed = speed
                        };

                        // Assigned before Playing is switched on, so the preview content is in
                        // place when playback starts.
                        ViewModel.PreviewTelop = telop;

                        ViewModel.Playing = true;
                    }
                }));

            // Telopのプロパティが変更されたときの処理を登録
            ViewModel.TelopWidthChanged +=
                new EventHandler<object>(On_TelopWidthChanged);
            // Both size events are answered by remeasuring the text, not by reading the event
            // data.
            ViewModel.TelopHeightChanged +=
                            new EventHandler<object>(On_TelopHeightChanged);

            // フォントリストの取得
            CreateFontList();
        }

        #endregion

        #region Private Method

        /// <summary>
        /// システムに登録されているフォントの一覧を作成する。
        /// </summary>
        private void CreateFontList()
        {
            // システムで使用可能なすべてのフォント
            List<FontFamily> fonts = new List<FontFamily>(Fonts.SystemFontFamilies);

            // フォント名で昇順ソート
            fonts =
                fonts.OrderBy(
                    (FontFamily font) => { return font.Source; }
                ).ToList();

            // The list is assigned before the index is computed, because
            // GetFontFamilySelectedIndex searches ViewModel.FontFamilies.
            ViewModel.FontFamilies = fonts;
            ViewModel.FontSelectedIndex = GetFontFamilySelectedIndex();
        }

        /// <summary>
        /// 現在選択しているフォントにフォーカスがあたるよう提示するIndexを取得する。
        ///
        /// Either<br />
        /// -1... Fontが1つも無い<br />
        /// 0... Font指定なし<br />
        /// 0<= n <Font数... Font指定あり<br />
        /// </summary>
        /// <returns></returns>
        private int GetFontFamilySelectedIndex()
        {
            // An empty list gives -1, so no item is selected.
            if(ViewModel.FontFamilies.Count == 0)
                return -1;

            int selectedIndex = 0;
            if (ViewModel.Telop != null)
            {
                // Case is folded on both sides. For example, a stored "FONT B" finds "Font B" at
                // index 1 in ["Font A", "Font B"]; with no telop or no match, the result stays 0,
                // the first font.
                string fontFamilySource = ViewModel.Telop.FontFamilySource.ToLower();

                FontFamily fontFamily =
                    ViewModel.FontFamilies.FirstOrDefault(
                        (FontFamily ff) =>
                        {
                            return string.Compare(ff.Source.ToLower(), fontFamilySource) == 0;
                        });

                if (fontFamily != null)
                {
                    selectedIndex = ViewModel.FontFamilies.IndexOf(fontFamily);
                }
            }

            return selectedIndex;
        }

        /// <summary>
        /// 横幅を更新する
        /// </summary>
        private void UpdateTelopWidth()
        {
            // Measured from the whole telop each time and rounded up, so text 120.3 wide shows as
            // 121.
            System.Drawing.SizeF sizeF = Telop.GetTelopTextSize(ViewModel.Telop);

            // 少数値は切り上げて表示する。
            ViewModel.TelopWidth = (int)Math.Ceiling(sizeF.Width);
        }

        /// <summary>
        /// 高さを更新する
        /// </summary>
        private void UpdateTelopHeight()
        {
            // Same measurement as the width, rounded up; for example, 31.01 becomes 32.
            System.Drawing.SizeF sizeF = Telop.GetTelopTextSize(ViewModel.Telop);

            // 少数値は切り上げて表示する。
            ViewModel.TelopHeight = (int)Math.Ceiling(sizeF.Height);
        }

        #endregion

        #region	Public Method

        /// <summary>
        /// テロップの保存
        /// </summary>
        public bool Save()
        {
            // Checked before the name and text checks; for example, a measured width of 70000
            // exceeds 65535 and stops the save with an error.
            if (ViewModel.TelopWidth > TelopWidthMax)
            {
                // 横幅最大値を超えている場合はメッセージを表示し、保存しない。
                MessageBoxHelper.ShowError(Owner, Resources.Msg_ErrorTelopWidth);

                return false;
            }

            // 表示名確認
            Telop telop = ViewModel.Telop;
            // Validates the edited ViewModel.Telop, not the preview telop built by the play
            // command.
            if (string.IsNullOrEmpty(telop.Name))
            {
                MessageBoxHelper.ShowError(Owner, Resources.Msg_EmptyTelopName);
                return false;
            }

            // Names are compared case-insensitively by lowering both sides, so with an existing
            // "News", a new telop named "news" counts as a duplicate.
            var allFiles = ProjectManager.GetSourceFileManager().GetAllFiles();
            if (_sourceFile == null)
            {
                if (allFiles.FirstOrDefault(
                    (SourceFile sf) => { return string.Compare(sf.Name.ToLower(), telop.Name.ToLower()) == 0; })
                    != null)
                {
                    MessageBoxHelper.ShowError(Owner, string.Format(Resources.Msg_DuplicateName, telop.Name));
                    return false;
                }
            }
            else
            {
                // In edit mode the file being edited is skipped by Id, so keeping its own name
                // passes, while taking another file's name fails.
                if (allFiles.FirstOrDefault(
                    (SourceFile sf) =>
                    {
                        return
                            sf.Id != _sourceFile.Id &&
                            string.Compare(sf.Name.ToLower(), telop.Name.ToLower()) == 0;
                    }) != null)
                {
                    MessageBoxHelper.ShowError(Owner, string.Format(Resources.Msg_DuplicateName, telop.Name));
                    return false;
                }
            }

            // 本文確認
            if (string.IsNullOrEmpty(telop.Text))
            {
                MessageBoxHelper.ShowError(Owner, Resources.Msg_EmptyTelopText);
                return false;
            }

            // A null _sourceFile means a new file chosen through the save dialog; otherwise the
            // existing path is overwritten.
            if (_sourceFile == null)
            {
                SaveFileDialog dlg = new SaveFileDialog();
                dlg.Filter = Resources.FileFilter_TelopFile + "(*.telop)|*.telop";

                // ShowDialog returns false or null on cancel, and that path falls through to the
                // final return false.
                if (dlg.ShowDialog() == true)
                {
                    string filePath = dlg.FileName;

                    string directoryPath = System.IO.Path.GetDirectoryName(filePath);
                    // Network directories are refused before the writability check, each with its
                    // own message.
                    if (ContentHelper.IsNetworkPath(directoryPath))
                    {
                        MessageBoxHelper.ShowError(Owner, Resources.Msg_TelopCantSaveRemote);
                        return false;
                    }

                    // 書き込みパスがWritableなパスか確認
                    if (!ContentHelper.IsWritableDirectory(directoryPath))
                    {
                        MessageBoxHelper.ShowError(Owner, Resources.Msg_TelopCantSaveNoWritablePath);
                        return false;
                    }

                    SourceFileManager manager = ProjectManager.Instance.SourceFileManager;

                    bool? saveResult = null;
                    MarqueeDialog.Show(Owner,
                        Resources.Msg_OnSaving, Resources.Title_SavingProject, 
                        (marquee) =>
                    {
                        // The file is written first, then registered under ViewModel.ContentName,
                        // then the manager is saved; .Result blocks this action until that save
                        // finishes.
                        telop.SaveToFile(filePath);

                        // テロップ情報の登録
                        manager.AddSourceFile(filePath, ViewModel.ContentName, false);
                        saveResult =
                            manager.SaveAsync().Result;
                    });

                    // A null result means the save did not produce an answer; a false result is a
                    // failed save.
                    if (saveResult != true)
                    {
                        MessageBoxHelper.ShowError(Owner, Resources.Msg_ServiceCommunicationError);
                        return false;
                    }

                    return true;
                }
            }
            else
            {
                // A declined overwrite confirmation returns false before any file is touched.
                if (MessageBoxHelper.ConfirmWarning(Owner, string.Format(Resources.Msg_UpdateTelopContents, _sourceFile.FilePath)) == false)
                {
                    // Cancelを返す
                    return false;
                }

                SourceFileManager manager = ProjectManager.Instance.SourceFileManager;

                bool? saveResult = null;
                MarqueeDialog.Show(Owner, 
                    Resources.Msg_OnSaving, Resources.Title_SavingProject,
                    (marquee) =>
                {
                    // Telopファイルの保存
                    telop.SaveToFile(_sourceFile.FilePath);

                    // The registered entry is looked up by path; when none is found, only the file
                    // write and the manager save happen.
                    SourceFile updateSourceFile = manager.GetSourceFile(_sourceFile.FilePath);
                    if (updateSourceFile != null)
                    {
                        Size imageSize = ContentHelper.GetContentSize(
                            _sourceFile.FilePath, updateSourceFile.ContentType);

                        // An empty size is stored as 0, because Size.Empty holds negative
                        // infinity, which the decimal cast cannot represent.
                        updateSourceFile.Width = (decimal)(imageSize.IsEmpty ? 0.0 : imageSize.Width);
                        updateSourceFile.Height = (decimal)(imageSize.IsEmpty ? 0.0 : imageSize.Height);
                    }

                    saveResult =
                        manager.SaveAsync().Result;
                });

                if (saveResult != true)
                {
                    MessageBoxHelper.ShowError(Owner, Resources.Msg_ServiceCommunicationError);
                    return false;
                }

                return true;
            }

            // Reached only when the new-file save dialog is cancelled.
            return false;
        }

        #endregion

        #region Private Method

        /// <summary>
        /// カラー選択ダイアログを表示する
        /// </summary>
        /// <param name="htmlColorText"></param>
        /// <returns>選択した色、</returns>
        private string ShowColorDialog(string htmlColorText)
        {
            string colorText = htmlColorText;

            // FromHtml parses the stored color text, and the dialog is seeded with it so it opens
            // on the current color.
            System.Drawing.Color color = System.Drawing.ColorTranslator.FromHtml(htmlColorText);
            using (System.Windows.Forms.ColorDialog dialog = new System.Windows.Forms.ColorDialog())
            {
                dialog.Color = color;

                // On cancel the original text is returned unchanged, so the caller's assignment
                // leaves the color as it was.
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // Converted through a media color back into HTML color text.
                    colorText = CommonConverter.ConvertColorToHtmlString(
                        CommonConverter.ConvertDrawColorToMediaColor(dialog.Color));
                }
            }

            return colorText;
        }

        #endregion

        #region Event handlers

        private void OnColorButtonClicked(object param)
        {
            // The command parameter names the color to edit; null or an unlisted name does
            // nothing.
            string paramText = (param == null) ? null : param.ToString();
            if (paramText == null)
            {
                return;
            }

            switch (paramText)
            {
                case "ForeGround":
                    {
                        // Reads the current color from ViewModel.Telop but writes it through the
                        // view model's own property.
                        ViewModel.ForeColor = ShowColorDialog(ViewModel.Telop.ForeColor);
                        break;
                    }
                case "BackGround":
                    {
                        ViewModel.BackColor = ShowColorDialog(ViewModel.Telop.BackColor);
                        break;
                    }
                case "Shadow":
                    {
                        ViewModel.ShadowColor = ShowColorDialog(ViewModel.Telop.ShadowColor);
                        break;
                    }
            }
        }

        /// <summary>
        /// TelopWidthプロパティが変更されたときの処理。
        /// TelopWidthプロパティはウィンドウに表示する値なのでコード内でのみ更新する。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="data"></param>
        private void On_TelopWidthChanged(object sender, object data)
        {
            // The event data is ignored; the width is always recomputed from the current telop.
            UpdateTelopWidth();
        }

        /// <summary>
        /// TelopHeightプロパティが変更されたときの処理。
        /// TelopHeightプロパティはウィンドウに表示する値なのでコード内でのみ更新する。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="data"></param>
        private void On_TelopHeightChanged(object sender, object data)
        {
            UpdateTelopHeight();
        }

        #endregion

    }
}
