/*
 * Drives the crop window: it wires the view model's commands and drop event, checks the files the
 * user opens or drops, and queues crop jobs in the shared CropJobManager. AddFiles checks the
 * output folder, filters by type and .mp4 extension, runs CheckFileConvertible for size and codec
 * limits, and asks for confirmation. It then queues one CropJob per file and rebuilds JobList from
 * the queue. Manager events are marshalled to the window's dispatcher and update the row with the
 * matching job Id. Initialize must run before SetSplitManagerEvent, which uses _manager.
 */
using Microsoft.Win32;
using Garlatix;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using AuthoringTool.Properties;

namespace AuthoringTool
{
    /// <summary>
    /// クロップ対象のコンテンツウィンドウ Presenter クラス
    /// </summary>
    public class CropContentWindowPresenter : WindowPresenter<CropContentWindow, CropContentWindowModel>
    {
        #region Field

        /// <summary>
        /// Per-monitor output limit used by CheckFileConvertible when the platform OS version is
        /// Ver400 or later. Below that version, the FullHD entry of Define.ResolutionList is the
        /// limit instead.
        /// </summary>
        private static readonly int MAX_ST700_WIDTH = 3840;
        private static readonly int MAX_ST700_HEIGHT = 2160;
        /// <summary>
        /// Each monitor's share of the cropped source must be at least 100 by 100 pixels, or the
        /// file is rejected with Msg_CropSizeMinError.
        /// </summary>
        private static readonly int MIN_CROP_WIDTH = 100;
        private static readonly int MIN_CROP_HEIGHT = 100;
        /// <summary>
        /// Set to the CropJobManager singleton in Initialize. The queue lives in the manager, so
        /// jobs outlive this window and JobList is only a view of that queue.
        /// </summary>
        private CropJobManager _manager;

        #endregion

        #region Override Method

        /// <summary>
        /// Widowを開く前の処理
        /// </summary>
        protected override void OnShowing()
        {
            // 画面サイズ
            ApplicationSettings setting = SettingsManager.Instance.ApplicationSettings;
            // The saved size is restored only when both dimensions were stored. Otherwise the
            // window keeps its default size.
            if (setting.CropContentWidth.HasValue && setting.CropContentHeight.HasValue)
            {
                Window.Width = setting.CropContentWidth.Value;
                Window.Height = setting.CropContentHeight.Value;
            }
          
            // クロップマネージャ管理の初期化処理
            Initialize();

            // Viewモデルイベント登録
            SetViewModelEvent();

            // クロップのマネージャにイベント登録
            SetSplitManagerEvent();
        }

        /// <summary>
        /// Widowを閉じる前の処理
        /// </summary>
        /// <param name="isTerminate">True:Window[x]で終了,False:Closed()で終了</param>
        /// <returns>true:処理を実行 False:処理を実行しない</returns>
        protected override bool OnWindowClosing(bool isTerminate = false)
        {
            // 画面サイズ
            ApplicationSettings setting = SettingsManager.Instance.ApplicationSettings;
            // Stored in the application settings so that OnShowing can restore it the next time
            // the window opens.
            setting.CropContentWidth = Window.Width;
            setting.CropContentHeight = Window.Height;

            // クロップのマネージャからイベント登録解除
            RemoveSplitManagerEvent();

            // 完了したアイテムを削除
            RemoveCompleteItems();
      
            // 表示した時のイベントを消す
            Window.ContentRendered -= Window_ContentRendered;

            // Closing is never vetoed. Before this point, manager events are unhooked so the
            // singleton stops calling back into this presenter, and finished jobs are dropped so
            // the next opening lists only pending ones.
            return true;
        }

        #endregion

        #region Private Method

        /// <summary>
        /// CropJob管理の生成
        /// </summary>
        private void Initialize()
        {
            // クロップマネージャ管理の生成
            _manager = CropJobManager.Instance;
            // リストビューの表示する項目を取得
            SetFileListItems();

            // 表示された時のイベント登録
            Window.ContentRendered += Window_ContentRendered;

            // 初期表示は2×2
            ViewModel.Column = 2;
            // Row is set after Column. Only once both are 2 does MonitorSettingChanged see a
            // product of 4 and compute IsAvailable for the real grid.
            ViewModel.Row = 2;
            // Files added before any edits are checked against this FullHD, horizontal, 2x2
            // layout.
            ViewModel.SelectedResolution = ResolutionKey.FullHD;
            ViewModel.SelectedDirection = LayoutDirection.Horizontal;
        }

        ///<summary>
        /// 保存先のチェック
        ///</summary>
        private bool CheckSavePath()
        {
            // The output folder comes from the option settings. A missing folder is created here
            // rather than at crop time.
            string strSavePath = SettingsManager.Instance.OptionSettings.SplitOutputPath;
            // 出力フォルダ存在チェック
            if (!Directory.Exists(strSavePath))
            {
                try
                {
                    // Any failure to create the folder is caught, reported as a path that cannot
                    // be written, and makes the method return false.
                    Directory.CreateDirectory(strSavePath);
                }
                catch
                {
                    MessageBoxHelper.ShowWarning(Window, Resources.Msg_SplitContent_NotWritablePathError2);
                    return false;
                }
            }
            // 出力先が書き込み可能なディレクトリかどうか
            if (!ContentHelper.IsWritableDirectory(strSavePath))
            {
                // An existing folder can still fail this check, and it gets the same warning text
                // as a failed creation.
                MessageBoxHelper.ShowWarning(Window, Resources.Msg_SplitContent_NotWritablePathError2);
                return false;
            }

            return true;
        }

        /// <summary>
        /// CropJob管理のイベント登録
        /// </summary>
        private void SetSplitManagerEvent()
        {
            // 進捗イベントの登録
            _manager.ProgressEvent += OnProgressEvent;
            // 完了イベントの登録
            _manager.CompleteEvent += OnCompleteEvent;
        }

        /// <summary>
        /// CropJob管理のイベント登録解除
        /// </summary>
        private void RemoveSplitManagerEvent()
        {
            // 進捗イベントの解除
            _manager.ProgressEvent -= OnProgressEvent;
            // 完了イベントの解除
            _manager.CompleteEvent -= OnCompleteEvent;
        }

        /// <summary>
        /// リストビューの表示するアイテム取得
        /// </summary>
        private void SetFileListItems()
        {
            // Rebuilt from scratch so that the list follows the manager's queue order. Each model
            // copies the job's status and progress at this moment, and later changes arrive
            // through the manager's events.
            ViewModel.JobList.Clear();
            foreach (var job in _manager.GetQueue())
            {
                ViewModel.JobList.Add(new CropFileModel(job));
            }
        }

        /// <summary>
        /// 完了または失敗したJobを除去する
        /// </summary>
        private void RemoveCompleteItems()
        {
            foreach (CropFileModel file in ViewModel.JobList)
            {
                // Only Complete and Failed jobs are removed from the manager, while other statuses
                // stay queued for the next opening. JobList itself is not changed here, so the
                // foreach stays valid.
                if (file.Status == CropJobStatus.Complete || file.Status == CropJobStatus.Failed)
                {
                    _manager.RemoveQueue(file.Source);
                }
            }
        }

        /// <summary>
        ///進捗アップデート処理
        /// </summary>
        /// <param name="e"></param>
        private void ProgressUpdate(ConvertProcessProgressEvent e)
        {
            // ステータスがWindow閉じる時に変化することがあるので
            if (ViewModel == null) return;

            // 進捗をリストから探す
            CropFileModel file = ViewModel.JobList.Where(x => x.Source.Id == e.ID).FirstOrDefault();
            // Events whose Id matches no listed job are ignored.
            if (file != null)
            {   // 進捗表示はWaitingから。
                // The first progress report for a waiting job moves it to Processing, which also
                // changes the confirmation text Cancel shows. The progress value is copied
                // whatever the status.
                if (file.Status == CropJobStatus.Waiting)
                {
                    file.Status = CropJobStatus.Processing;
                }
                file.Progress = e.Progress;
            }
        }

        /// <summary>
        ///完了処理
        /// </summary>
        /// <param name="e"></param>
        private void CompleteProcess(ConvertProcessCompleteEvent e)
        {
            // ステータスがWindow閉じる時に変化することがあるので
            if (ViewModel == null) return;

            // 進捗をリストから探す
            CropFileModel file = ViewModel.JobList.Where(x => x.Source.Id == e.ID).FirstOrDefault();
            if (file != null)
            {   // 結果ステータスを返す
                // Replaces the row status with the one the manager reports. The crop tooltip
                // converter shows the remove text for Complete or Failed and the cancel text
                // otherwise.
                file.Status = e.Status;
            }
        }
        /// <summary>
        /// View model event set
        /// </summary>
        private void SetViewModelEvent()
        {
            // Dropped data reaches AddFiles through OnContentsDroped, the same path that the Open
            // dialog takes.
            ViewModel.ContentsDroped += OnContentsDroped;

            //　開くボタンクリックイベント
            ViewModel.OpenCommand = new RelayCommand(o =>
            {
                OpenFileDialog dialog = new OpenFileDialog
                {
                    Multiselect = true,
                    Filter = ContentHelper.GetContentSplitOpenDialogFilter(),
                    Title = Resources.Title_SelectCropContent
                };

                // ShowDialog returns bool?, and only an explicit true adds the selected files, so
                // closing the dialog adds nothing.
                if (dialog.ShowDialog() == true)
                {
                    AddFiles(dialog.FileNames);
                }
            });

            // 詳細ボタンクリックイベント
            ViewModel.DetailCommand = new RelayCommand(o =>
            {
                // The command parameter is the row's CropFileModel, and any other parameter is
                // ignored. CancelCommand below uses the same rule.
                if(o is CropFileModel)
                {
                    ShowDetail(o as CropFileModel);
                }
                
            });

            // キャンセルボタンクリックイベント
            ViewModel.CancelCommand = new RelayCommand(o =>
            {
                if(o is CropFileModel)
                {
                    Cancel(o as CropFileModel);
                }
               
            });

            // 呼出ボタンクリックイベント
            ViewModel.LoadCommand = new RelayCommand(o =>
            {
                // The second lambda is CanExecute: the command is disabled while GroupIndex is 0,
                // the placeholder entry added by the view model constructor.
                LoadGroupSettings();
            }, o => ViewModel != null && ViewModel.GroupIndex > 0);
        }
        ///<summary>
        /// 渡されたファイルのうち、利用可能なファイルのリストを返す
        ///</summary>
        private List<string> GetAvailableFiles(string[] files)
        {
            // The result lists all pictures first and then the .mp4 videos, each group in input
            // order. Other files are dropped without a message.
            List<string> availableFiles = new List<string>();
            // 静止画
            List<string> photoFiles = files.Where(file => ContentHelper.ContentTypeCheck(file) == ContentType.Picture).ToList();

            // ST700がH265に対応していないので、いったんH264のみに限定する
            List<string> movieFiles = files.Where(file => ContentHelper.ContentTypeCheck(file) == ContentType.Video && string.Compare(".mp4", Path.GetExtension(file), StringComparison.OrdinalIgnoreCase) == 0).ToList();

            availableFiles.AddRange( photoFiles);
            availableFiles.AddRange(movieFiles);
            return availableFiles;
        }

        /// <summary>
        ///クロップ結果コンテンツサイズ（クロップした値を正しくクロップした結果のサイズ）を取得
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="totalSize"></param>
        /// <returns></returns>
        private Size GetAfterSize(string filePath,Size totalSize)
        {
          
            // Returns the part of the source that keeps the wall's aspect ratio. Example: a
            // 1920x1080 source on a 3840x2160 wall: 1920*2160/1080 = 3840 <= 3840, so width =
            // 1920 and height = 1920*2160/3840 = 1080.
            ContentType type = ContentHelper.ContentTypeCheck(filePath);
            // Width and height are truncated to int before MulDiv, so fractional sizes lose their
            // fraction.
            Size originSize = ContentHelper.GetContentSize(filePath,type);
            Size afterSize = new Size();
            // If the source, scaled to the wall height, is no wider than the wall, its full width
            // is kept and the height is derived; otherwise its full height is kept.
            if (Utilities.MulDiv((int)originSize.Width,(int)totalSize.Height,(int)originSize.Height)<= totalSize.Width)
            {
                afterSize.Width = originSize.Width;
                afterSize.Height = Utilities.MulDiv((int)originSize.Width, (int)totalSize.Height, (int)totalSize.Width);
            }
            else
            {
                // Example: a 4000x1000 source on a 3840x2160 wall gives 4000*2160/1000 = 8640,
                // which is more than 3840. So the full height 1000 is kept and the width becomes
                // about 1000*3840/2160 = 1777.
                afterSize.Width = Utilities.MulDiv((int)originSize.Height, (int)totalSize.Width, (int)totalSize.Height);
                afterSize.Height = originSize.Height;
            }
            return afterSize;
        }

        private List<string> CheckFileConvertible(List<string> files,ref List<CropSizeErrorItem> errorList)
        {
            List<string> passList = new List<string>();

            // クロップ条件として入力されているデータ群：解像度、行、列以下クロップデータ
            Size resolution = Define.GetResolution(ViewModel.SelectedResolution);
            // The vertical direction swaps each monitor's width and height. If the selected
            // resolution is 1920x1080, a 2x2 vertical grid gives a 2160x3840 total.
            double unitWidth = ViewModel.SelectedDirection ==LayoutDirection.Horizontal? resolution.Width : resolution.Height;
            double unitHeight = ViewModel.SelectedDirection == LayoutDirection.Horizontal? resolution.Height : resolution.Width;
            double totalWidth = unitWidth * ViewModel.Column;
            double totalHeight = unitHeight* ViewModel.Row;

            //　STのOSバージョンによってスペック異なる、現OsVersionゲット方法：Utilities不動：GetOSVersion
            var os = Garlatix.PlatformHelper.GetOSVersion();
            System.Windows.Size STSpec_fullHdSize = Define.ResolutionList[ResolutionKey.FullHD].Size;
            // Below OS Ver400, the per-monitor limit is the FullHD size from
            // Define.ResolutionList. From Ver400 on, it is 3840x2160.
            double max_width_st700 = os < Garlatix.PlatformHelper.OSVersionType.Ver400 ? STSpec_fullHdSize.Width : MAX_ST700_WIDTH;
            double max_height_st700 = os < Garlatix.PlatformHelper.OSVersionType.Ver400 ? STSpec_fullHdSize.Height : MAX_ST700_HEIGHT;

            Size totalSize = new System.Windows.Size(totalWidth, totalHeight);
            
            //　クロップ条件として入力されているデータ群ここまで

            foreach (var file in files)
            {
                // Example: a 1920x1080 source on a 2x2 horizontal 3840x2160 wall keeps 1920x1080,
                // so each monitor gets 960x540, which is within both limits.
                Size afterSize = GetAfterSize(file, totalSize);
                double after_unitWidth = afterSize.Width / ViewModel.Column;
                double after_unitHeight = afterSize.Height / ViewModel.Row;
                // The checks run in order: maximum size, minimum size, then codec. Because of
                // continue, each file gets at most one error entry and is then left out of
                // passList.
                if (after_unitWidth > max_width_st700 || after_unitHeight > max_height_st700)
                {
                    errorList.Add(new CropSizeErrorItem()
                    {
                        FilePath = file,
                        AfterSize = new Size(after_unitWidth, after_unitHeight),
                        Detail = string.Format(Resources.Msg_CropSizeError, max_width_st700, max_height_st700)
                    });
                    continue;
                }

                if (after_unitWidth < MIN_CROP_WIDTH || after_unitHeight < MIN_CROP_HEIGHT)
                {
                    errorList.Add(new CropSizeErrorItem()
                    {
                        FilePath = file,
                        AfterSize = new Size(after_unitWidth, after_unitHeight),
                        Detail = Resources.Msg_CropSizeMinError
                    });

                    continue;
                }

                // ビデオはH265の場合、ST700は未対応
                if (os < Garlatix.PlatformHelper.OSVersionType.Ver400
                    && Garlatix.MpegHelper.AnalyzeFile(file) == Garlatix.MpegHelper.MpegFileType.Video_H265)
                {
                    // The codec check parses the file with MpegHelper and is made only on OS
                    // versions below Ver400. On later versions, H265 videos pass.
                    errorList.Add(new CropSizeErrorItem()
                    {
                        FilePath = file,
                        AfterSize = new Size(after_unitWidth, after_unitHeight),
                        Detail = Resources.Msg_UnsupportedVideoCodec
                    });

                    continue;
                }

                passList.Add(file);
            }
            // passList keeps input order. errorList is only appended to, never cleared, so the
            // caller passes a fresh list.
            return passList;
        }

        /// <summary>
        ///クロップの生成
        /// </summary>
        private void AddFiles(string[] files)
        {
            // 保存先のチェック
            if (!CheckSavePath())
            {
                // A bad output folder stops the whole batch before any file is inspected.
                return;
            }
            List<string> availableFiles = new List<string>();
            foreach (string filePath in files)
            {
                ContentType type = ContentType.Unknown;
                // ContentCheck also reports the detected type through the out parameter. Any
                // result other than Complete gets the generic unsupported-file warning.
                if (ContentHelper.ContentCheck(filePath,out type) == ContentRegistStatus.Complete)
                {
                    // ファイルフィルター
                    if (type != ContentType.Video && type != ContentType.Picture)
                    {
                        MessageBoxHelper.ShowWarning(Window,
                            string.Format(Resources.Msg_UnSupportCropContent, System.IO.Path.GetFileName(filePath)));
                        continue;
                    }
                    // ビデオはH264のみ
                    if (type == ContentType.Video && string.Compare(".mp4", System.IO.Path.GetExtension(filePath), StringComparison.OrdinalIgnoreCase) != 0)
                    {
                        // Videos are accepted only with an .mp4 extension, compared without regard
                        // to case. Each rejected file gets its own modal warning.
                        MessageBoxHelper.ShowWarning(Window,
                            string.Format(Resources.Msg_UnSupportCropContent, System.IO.Path.GetFileName(filePath)));
                        continue;
                    }

                    availableFiles.Add(filePath);
                   
                }
                else
                {
                    MessageBoxHelper.ShowWarning(Window,
                        string.Format(Resources.Msg_UnSupportFile, System.IO.Path.GetFileName(filePath)));
                }
            }

            // 利用できるファイルのみ以下の処理に進む
            if (availableFiles.Count ==0)
            {
                return;
            }

            List<CropSizeErrorItem> errorList = new List<CropSizeErrorItem>();
            // クロップファイルのチェック
            List<string> passedFiles =CheckFileConvertible(availableFiles, ref errorList);

            // All size and codec errors are shown together in one dialog, and the files that
            // passed still go on to confirmation.
            bool showErrorDetail = errorList.Count > 0;
            if (showErrorDetail)
            {
                CropFileSizeErrorDialog dialog2 = new CropFileSizeErrorDialog
                {
                    Items = errorList,
                    Owner = Window
                };
                dialog2.ShowDialog();
            }
            // もし変換可能なファイルがない場合、終了
            if (passedFiles.Count == 0)
            {
                return;
            }

            // 確認ダイアログ
            ConfirmCropSettingDialog dlg = new ConfirmCropSettingDialog
            {
                Column = ViewModel.Column,
                Row = ViewModel.Row,
                Resolution = ViewModel.SelectedResolution,
                Direction = ViewModel.SelectedDirection
            };
            bool? ret = dlg.ShowDialog(Window, passedFiles.ToArray());
            // Only an explicit false cancels. Otherwise every passed file is queued with the
            // settings shown in the confirmation dialog.
            if (ret == false)
            {
                return;
            }

            // リストにジョブを変換・登録
            foreach (string file in passedFiles)
            {
                ContentType type = ContentHelper.ContentTypeCheck(file);
                // 再生時間の生成
                int playTimeSec = (int)SourceFileManager.DefaultPlayTime.TotalSeconds;
                if (type == ContentType.Video)
                {
                    // Pictures use SourceFileManager's default play time. Videos use their own
                    // duration, parsed from the play-time string and truncated to whole seconds.
                    playTimeSec = (int)ContentHelper.ConvertStringToPlaytime(ContentHelper.GetPlayTimeString(file)).TotalSeconds;
                }

                // ジョブ作成
                CropJob job = new CropJob()
                {
                    FilePath = file,
                    SourceFileName = Path.GetFileName(file),
                    PlayTime = playTimeSec,
                    ContentType = type,
                    Row = ViewModel.Row,
                    Column = ViewModel.Column,
                    ResolutionKey = ViewModel.SelectedResolution,
                    Direction = ViewModel.SelectedDirection,
                    TimeStamp = File.GetLastWriteTime(file)
                };
                // ジョブ登録
                if (!_manager.AddQueue(job))
                {   // 正常にファイルが追加されたのに分割できない場合は何かしらのトラブル。 
                    // Queueing stops at the first failure. Jobs already queued in this loop stay
                    // in the manager, and JobList is not rebuilt here.
                    MessageBoxHelper.ShowError(Window, Resources.Msg_CropCommunicationError);
                    return;
                }
            }
            // クロップジョブリストを更新
            SetFileListItems();
        }

        /// <summary>
        /// 詳細を表示
        /// </summary>
        /// <param name="fileModel">詳細表示する対象のモデル</param>
        private void ShowDetail(CropFileModel fileModel)
        {
            // The dialog receives the CropJob itself rather than the list row.
            DetailCropSettingDialog dlg = new DetailCropSettingDialog { File = fileModel.Source };
            dlg.ShowDialog(Window);
        }

        /// <summary>
        /// キャンセル
        /// </summary>
        /// <param name="fileModel">キャンセルを行うモデル</param>
        private void Cancel(CropFileModel fileModel)
        {
            // キャンセル確認メッセージ
            string msg = string.Empty;

            // 処理中
            if (fileModel.Status == CropJobStatus.Processing)
            {
                // Only Processing and Waiting jobs ask for confirmation. For any other status msg
                // stays empty, and the job is removed without asking.
                msg = string.Format(Resources.Msg_CancelConvert_Processing, fileModel.Source.FilePath);
            }

            // 待機中
            if (fileModel.Status == CropJobStatus.Waiting)
            {
                msg = string.Format(Resources.Msg_CancelConvert_NotProcessing, fileModel.Source.FilePath);
            }

            if (!string.IsNullOrEmpty(msg) && !MessageBoxHelper.ConfirmQuestion(Window, msg))
            {   // キャンセル確認メッセージが未設定じゃないかつメッセージのNoの場合は何もしない
                return;
            }

            // ジョブの削除
            if (_manager.RemoveQueue(fileModel.Source))
            {
                // The row leaves JobList only when the manager reports that it removed the job, so
                // the list stays in step with the queue.
                ViewModel.JobList.Remove(fileModel);
            }
        }

        /// <summary>
        /// グループ設定を読み込む
        /// </summary>
        private void LoadGroupSettings()
        {
            // 解像度インデックス値を取得
            int GetResolutionIndex(ResolutionKey key)
            {
              
                // The position is counted in the resolution dictionary's enumeration order. A key
                // that is not found falls back to 0.
                List<KeyValuePair<ResolutionKey, LayoutResolution>> items = ViewModel.ResolutionItems.ToList();
                for (int i = 0; i < items.Count; i++)
                {
                    if (items[i].Key == key)
                    { return i; }
                }
                return 0;
            }
            // 向きインデックス値を取得
            int GetDirectionIndex(LayoutDirection key)
            {

                // Same lookup for directions, which also falls back to 0 when the key is absent.
                List<KeyValuePair<LayoutDirection, string>> items = ViewModel.DirectionItems.ToList();
                for (int i = 0; i < items.Count; i++)
                {
                    if (items[i].Key == key)
                    { return i; }
                }
                return 0;
            }

            MultiDisplayGroup selectedGroup = ViewModel.SelectedGroup;
            // Setting Row and then Column runs MonitorSettingChanged twice, so IsAvailable
            // reflects the group's grid once both are set.
            ViewModel.Row = selectedGroup.Rows;
            ViewModel.Column = selectedGroup.Columns;
            // Resolution and direction are applied through their indexes, not through
            // SelectedResolution and SelectedDirection.
            ViewModel.ResolutionIndex = GetResolutionIndex( selectedGroup.Resolution);
            ViewModel.DirectionIndex = GetDirectionIndex( selectedGroup.Direction);
        }

        /// <summary>
        /// 画面が表示された時
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_ContentRendered(object sender, System.EventArgs e)
        {

            // 保存先のチェック
            CheckSavePath();
        }

        /// <summary>
        /// コンテンツドロップ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="data"></param>
        private void OnContentsDroped(object sender, object data)
        {
            if (data is List<string>)
            {
                // The list is copied to an array for AddFiles. A drop carrying anything other than
                // a List<string> is ignored.
                AddFiles((data as List<string>).ToArray());
            }
        }

        /// <summary>
        /// 進捗状況
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnProgressEvent(object sender, ConvertProcessProgressEvent e)
        {
            // Manager events may be raised off the UI thread. Invoke runs the update on the
            // window's dispatcher and blocks the raising thread until the update finishes.
            if (Window.Dispatcher.CheckAccess())
            {
                ProgressUpdate(e);
            }
            else
            {
                Window.Dispatcher.Invoke(() => { ProgressUpdate(e); });
            }
        }

        /// <summary>
        /// 完了
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnCompleteEvent(object sender, ConvertProcessCompleteEvent e)
        {
            // Completion events are marshalled to the dispatcher in the same way as progress
            // events.
            if (Window.Dispatcher.CheckAccess())
            {
                CompleteProcess(e);
            }
            else
            {
                Window.Dispatcher.Invoke(() => { CompleteProcess(e); });
            }
        } 
        #endregion
    }
}
