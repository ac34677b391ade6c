/*
 * Drives the multi-page "add device" dialog. It lets the user either find devices on the network
 * or import them from a CSV file, and exposes the chosen devices through SearchResult. ShowDialog
 * must be called first: it builds all three page models, reads the project's existing devices,
 * creates the dialog and its view model, and then shows the selection page. The OK button
 * dispatches on the type of the current PageViewModel. From the selection page it moves to the
 * search or import page; from those pages it stores SearchResult and closes. Event handlers
 * attached for the search and import pages are detached in Closing, whichever way the dialog
 * closes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Remoting.Contexts;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

using Garlatix;
using AuthoringTool.SearchDevice;

namespace AuthoringTool
{
    /// <summary>
    /// Each ShowDialog call re-creates every page model, so one instance can be shown again.
    /// SearchResult is only replaced when the user finishes with OK, so a cancel leaves the
    /// previous value in place.
    /// </summary>
    public class AddDeviceDialogPresenter
    {
        /// <summary>ダイアログ</summary>
        private AddDeviceDialog _dialog;

        /// <summary>検出デバイス一覧画面モデル</summary>
        private AddDeviceDialogModel _viewModel;

        /// <summary>現在のプロジェクトに登録されてるデバイス</summary>
        private IEnumerable<Device> _exDeviceList;

        /// <summary>検索結果の外部出力用（プロパティは非推奨、本来コマンドを利用すべき)</summary>
        public IEnumerable<Device> SearchResult { get; private set; }

        #region ページ選択画面

        /// <summary>ページ選択画面</summary>
        private SelectionPageModel _selectionModel;

        /// <summary>ページ選択画面を初期化します。</summary>
        private void InitializeSelectionPage()
        {

            // Network is the default mode, so the network search page is where OK leads unless the
            // user picks the CSV option.
            _selectionModel = new SelectionPageModel();
            {
                _selectionModel.NavigationMode = DeviceNavigationMode.Network;
            };
        }

        /// <summary>ページ選択画面を表示します。</summary>
        private void ShowSelectionPage()
        {
            _viewModel.PageViewModel = _selectionModel;
        }

        /// <summary>ページ選択画面からの遷移</summary>
        private void NavigateFromSelectionPage()
        {
            // Any mode other than Network or CsvImport does nothing, and the dialog stays on the
            // selection page.
            switch (_selectionModel.NavigationMode)
            {
                case DeviceNavigationMode.Network:
                    ShowSearchPage();
                    break;
                case DeviceNavigationMode.CsvImport:
                    ShowImportPage();
                    break;
            }
        }
        #endregion

        #region ネットワーク探索

        /// <summary>ネットワーク探索画面</summary>
        private SearchPageModel _searchModel;

        /// <summary>
        /// This is the same collection that is assigned to _searchModel.ItemsSource. OnNodeFound
        /// reads it through ItemsSource for duplicate checks and adds to it directly.
        /// </summary>
        private ObservableCollection<SearchDeviceModel> _collection;

        /// <summary>ネットワーク探索画面を初期化します。</summary>
        private void InitializeSearchPage()
        {
            _collection = new ObservableCollection<SearchDeviceModel>();

            _searchModel = new SearchPageModel();
            _searchModel.SearchCommand = new RelayCommand(
               OnSearchClick,
               CanClickSearch
               );
            _searchModel.ItemsSource = _collection;
        }

        /// <summary>
        /// ネットワーク探索画面を表示します。
        /// </summary>
        private void ShowSearchPage()
        {
            // The OK button text changes from "next" to "complete" because OK on this page ends
            // the dialog.
            _viewModel.OKButtonText = AuthoringTool.Properties.Resources.Button_Complete;
            _viewModel.PageViewModel = _searchModel;
            // The handler must be attached before the search starts so no replies are missed. It
            // is detached again in NavigateFromSearchPage or Closing.
            ServiceMediator.Mediator.NodeFound += OnNodeFound;

            // 探索開始
            OnSearchClick(null);

        }

        /// <summary>
        /// A found node is skipped when its Ethernet address already belongs to a project device
        /// (compared with MACAddress) or is already listed. Both comparisons ignore case, so
        /// "AA-BB" and "aa-bb" count as the same device. The checks run on the event's thread, but
        /// the add is marshalled to the dialog's UI thread, because the collection is bound to the
        /// view. New rows start selected.
        /// </summary>
        private void OnNodeFound(object sender, DeviceNode device)
        {
            if (_exDeviceList.Any(dev => string.Compare(dev.MACAddress, device.EthernetAddress, true) == 0))
            {
                return;
            }

            if (_searchModel.ItemsSource.Any(dev => string.Compare(dev.EthernetAddress, device.EthernetAddress, true) == 0))
            {
                return;
            }

            _dialog.Dispatcher.Invoke(() =>
            {
                Console.WriteLine("Found " + device.ModelName + " " + device.HostName);
                _collection.Add(new SearchDeviceModel()
                {
                    EthernetAddress = device.EthernetAddress,
                    IPAddress = device.IPAddress,
                    IsSelected = true,
                    Name = device.HostName,
                    Model = device.ModelName,
                    CanInitStorage = device.CanInitStorage
                });
            });
        }

        /// <summary>
        /// ネットワーク探索コマンドがクリックイベントハンドラ
        /// </summary>
        /// <remarks>ネットワーク探索処理を開始します。</remarks>
        private async void OnSearchClick(object param)
        {
            // Setting the flag and then calling InvalidateRequerySuggested makes WPF re-query
            // CanClickSearch, which disables the search button while a search runs.
            _isSearching = true;
            CommandManager.InvalidateRequerySuggested();

            // Old results are cleared before every search, so a repeated search rebuilds the list
            // from the replies that arrive afterwards.
            _collection.Clear();

            // A communication error or failed request shows a message, unless the dialog is already
            // closed, but does not stop the method; the flag is
            // still cleared after the delay, so the search can be retried.
            await ServiceMediator.Mediator.RequestSearchAsync().ContinueWith(t =>
            {
                if (t.Status != TaskStatus.RanToCompletion || t.Result == ServiceMediator.PipeResultCode.CommunicationError)
                {
                    // _dialog is copied to a local because ShowDialog sets the field to null once
                    // the window has closed. It is checked again on the UI thread, since the
                    // window may close between the two checks.
                    var dialog = _dialog;
                    if (dialog == null) { return; }
                    dialog.Dispatcher.Invoke(() =>
                    {
                        if (_dialog == null) { return; }
                        MessageBoxHelper.ShowError(_dialog, AuthoringTool.Properties.Resources.Msg_ServiceCommunicationError);
                    });
                    return;
                }
            });
               
            // The button stays disabled for one more second after the request completes, so
            // replies that arrive shortly after it can still be added before the user can start
            // another search.
            await Task.Delay(1000);

            _isSearching = false;
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>"網羅的"な探索中かどうか</summary>
        private bool _isSearching = false;

        /// <summary>ネットワーク探索コマンドが実行可能かを調べる。</summary>
        private bool CanClickSearch(object param)
        {
            return !_isSearching;
        }

        /// <summary>ネットワーク探索画面からの遷移</summary>
        private void NavigateFromSearchPage()
        {
            // The handler is detached before the result is built so that no more nodes are added
            // while the dialog closes.
            ServiceMediator.Mediator.NodeFound -= OnNodeFound;

            //ネットワーク検索の結果を返すようにする
            SearchResult = _searchModel.SelectedItems
                .Where(model => model is SearchDeviceModel)
                .Cast<SearchDeviceModel>()
                .Select(device => device.SourceDevice);
            // SearchResult is a deferred LINQ query. It is only evaluated when the caller
            // enumerates it, which is after the dialog has closed.
            Close(true);
        }
        #endregion

        #region 読込画面

        /// <summary>インポート画面</summary>
        private ImportPageModel _importPageModel;

        /// <summary>ファイルインポート画面を初期化します。</summary>
        private void InitializeImportPage()
        {
            _importPageModel = new ImportPageModel();
            _importPageModel.FilePath = string.Empty;
            // This handler runs the CSV import whenever FilePath is set to a non-empty value.
            // Closing detaches it only if the import page is current at that point.
            _importPageModel.PropertyChanged += OnImportPgaePropertyChanged;
        }

        /// <summary>ファイルインポート画面のプロパティチェンジイベントハンドラ</summary>
        private void OnImportPgaePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // ファイルのパスが指定されたときだけ処理を行う
            // 2回発生する為に起こるパターンを避けるため ファイルパスの書き換えを「プロパティ内」ではなく外部記述にて行う。
            if (e.PropertyName == "FilePath")
            {
                if (string.IsNullOrEmpty(_importPageModel.FilePath)) { return; }
                // A modal marquee dialog owned by the main dialog is shown while the import runs
                // on a worker thread.
                var dialog = new MarqueeDialog();
                dialog.Owner = _dialog;
                dialog.Title = AuthoringTool.Properties.Resources.Import_Title;
                dialog.MessageText = AuthoringTool.Properties.Resources.Import_Message;
                Task.Run<IEnumerable<Device>>(() =>
                {
                    var sw = Stopwatch.StartNew();
                    var devices = CSVControl.Import_DeviceList(_importPageModel.FilePath);
                    sw.Stop();
                    // This pads the import to at least 500 ms in total; for example, a 120 ms
                    // import waits a further 380 ms.
                    if (sw.ElapsedMilliseconds < 500) Task.Delay((int)(500 - sw.ElapsedMilliseconds)).Wait();
                    // Returning null means the file could not be read or held no devices. That
                    // case is reported as an invalid file rather than as "no new devices".
                    if (devices == null || !devices.Any()) { return null; }
                    // Devices the project already has are dropped using Contains, which relies on
                    // the Device type's equality. The Where is deferred, so it is evaluated later
                    // on the UI thread by Any and ToList.
                    return devices.Where(dev => !_exDeviceList.Contains(dev));
                }).ContinueWith((task) =>
                {
                    // The continuation runs on a pool thread. All UI work, including closing the
                    // marquee, is marshalled to the dialog's dispatcher.
                    _dialog.Dispatcher.Invoke(() =>
                    {
                        dialog.Close();
                        // If the import threw, reading task.Result rethrows the exception, wrapped
                        // in an AggregateException.
                        var result = task.Result;
                        if (result == null)
                        {
                            MessageBoxHelper.ShowError(_dialog, AuthoringTool.Properties.Resources.Msg_InvalidImportFile);
                            return;
                        }
                        if (!result.Any())
                        {
                            MessageBoxHelper.ShowInformation(_dialog, AuthoringTool.Properties.Resources.Msg_NoneNewDevices);
                            return;
                        }
                        // ToList fixes the result once. Each row wraps its device in a
                        // ResultDeviceModel, which starts selected.
                        _importPageModel.ItemsSource = result
                            .Select(device => new ResultDeviceModel(device))
                            .ToList();

                    });

                });
                // This blocks in a nested message loop until the continuation closes the marquee.
                // The dispatcher invocation runs inside that loop.
                dialog.ShowDialog();
            }
        }

        /// <summary>ファイルインポート画面を表示します。</summary>
        private void ShowImportPage()
        {
            _viewModel.PageViewModel = _importPageModel;
            _viewModel.OKButtonText = AuthoringTool.Properties.Resources.Button_Complete;
        }

        /// <summary>導入画面からの遷移</summary>
        private void NavigateFromImportPage()
        {
            //CSV読み込みの結果を返すようにする
            SearchResult = _importPageModel.SelectedItems
                .Where(model => model is ResultDeviceModel)
                .Cast<ResultDeviceModel>()
                .Select(device => device.SourceDevice);
            // As with the search page, the result is a deferred query over the items selected when
            // it is enumerated.
            Close(true);
        }

        #endregion

        #region ダイアログ

        /// <summary>ダイアログのViewModelを初期化します。</summary>
        private AddDeviceDialogModel CreateDialogModel()
        {
            var model = new AddDeviceDialogModel();
            // The first page is the selection page, so OK starts out labelled "next".
            // ShowSearchPage and ShowImportPage relabel it.
            model.OKButtonText = AuthoringTool.Properties.Resources.Button_Next;
            model.DialogButton = new RelayCommand<DialogButtonType>(
                DialogButtonClick,
                CanClickDialogButton
                );
            return model;
        }

        /// <summary>ダイアログを作成します。</summary>
        private AddDeviceDialog CreateDialog()
        {
            return new AddDeviceDialog();
        }

        /// <summary>デバイス探索画面からの遷移処理を行う。</summary>
        private void Navigate()
        {
            // 選択画面からの遷移
            if (_viewModel.PageViewModel is SelectionPageModel)
            {
                NavigateFromSelectionPage();
            }
            // ネットワーク探索からの遷移
            else if (_viewModel.PageViewModel is SearchPageModel)
            {
                NavigateFromSearchPage();
            }
            // ファイルインポートからの遷移
            else if (_viewModel.PageViewModel is ImportPageModel)
            {
                NavigateFromImportPage();
            }
        }

        /// <summary>デバイス探索画面のボタンクリックイベントハンドラ</summary>
        private void DialogButtonClick(DialogButtonType buttonType)
        {
            switch (buttonType)
            {
                case DialogButtonType.OK:
                    Navigate();
                    break;
                case DialogButtonType.Cancel:
                    Close(false);
                    break;
            }
        }

        /// <summary>ダイアログに表示するボタンの有効/無効状態を判別します。</summary>
        private bool CanClickDialogButton(DialogButtonType buttonType)
        {
            // WPF polls this through the command's CanExecute. Cancel is always enabled, while OK
            // on a result page needs at least one selected item.
            if (buttonType == DialogButtonType.Cancel)
            {
                return true;
            }

            // デバイス選択単一の場合、OKは有効
            if (_viewModel.PageViewModel is SelectionPageModel)
            {
                return true;
            }
            // ネットワーク探索から選択の場合、選択状態を確認する
            else if (_viewModel.PageViewModel is SearchPageModel)
            {
                return (_viewModel.PageViewModel as SearchPageModel).SelectedCount > 0;
            }
            // ファイルインポートから選択の場合、選択状態を確認する
            else if (_viewModel.PageViewModel is ImportPageModel)
            {
                return (_viewModel.PageViewModel as ImportPageModel).SelectedCount > 0;
            }
            return true;
        }

        /// <summary>ダイアログのクローズ後の事後処理を行います。</summary>
        private void Closing()
        {
            // Only the handler for the current page is detached. The other page's handler stays
            // attached, because that page was never shown or was already left.
            if (_viewModel.PageViewModel is SearchPageModel)
            {
                ServiceMediator.Mediator.NodeFound -= OnNodeFound;
            }
            else if (_viewModel.PageViewModel is ImportPageModel)
            {
                (_viewModel.PageViewModel as ImportPageModel).PropertyChanged -= OnImportPgaePropertyChanged;
            }
        }

        /// <summary>ダイアログを閉じます。</summary>
        /// <param name="result">ダイアログの結果</param>
        private void Close(bool result)
        {
            // The cleanup runs before DialogResult is set, so OnDialogClosing sees a value and
            // does not run Closing a second time.
            Closing();
            _dialog.DialogResult = result;
            _dialog.Close();
        }

        /// <summary>ダイアログのClosingイベントハンドラ</summary>
        private void OnDialogClosing(object sender, CancelEventArgs e)
        {
            var dialog = sender as Dialog;
            if (dialog != null)
            {
                // DialogResult が未設定の場合はCloseメソッド以外からダイアログが閉じられた場合なので事後処理メソッドを呼ぶ
                if (!dialog.DialogResult.HasValue)
                {
                    Closing();
                }
            }

        }

        /// <summary>ダイアログを表示します。</summary>
        /// <param name="owner">所有者ウィンドウ</param>
        public bool? ShowDialog(Window owner)
        {
            InitializeComponent();
            _dialog.Owner = owner;
            _dialog.Closing += OnDialogClosing;
            ShowSelectionPage();
            bool? result = _dialog.ShowDialog();
            // The field is cleared after the modal loop ends, so late search callbacks see null
            // and skip their error message.
            _dialog = null;
            return result;
        }

        /// <summary>デバイス検出ダイアログを初期化します</summary>
        private void InitializeComponent()
        {
            //ページ画面の初期化
            InitializeSelectionPage();
            InitializeSearchPage();
            InitializeImportPage();
            //現在のプロジェクトに登録されてるデバイス
            _exDeviceList = ProjectManager.GetDeviceManager().GetAllDevices();

            //ダイアログの作成
            _dialog = CreateDialog();
            _viewModel = CreateDialogModel();
            _dialog.DataContext = _viewModel;
        }
        #endregion
    }
}
