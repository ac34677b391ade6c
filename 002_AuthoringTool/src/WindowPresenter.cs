/*
 * Base class that creates and shows a window with a new view model as its DataContext, and relays
 * its closing and closed lifecycle. Each Show overload calls InitializeComponent, which builds a
 * fresh window and replaces Window, then calls OnShowing and Window.Show. A close started through
 * Close consults OnWindowClosing and sets _closeByApi, so the Closing handler does not ask again.
 * A user-initiated close is checked in the Closing handler and can be cancelled there. After
 * Closed, the handlers are detached and Window is reset to null.
 */
using Garlatix;
using System;
using System.ComponentModel;
using System.Windows;

namespace AuthoringTool
{
    /// <summary>
    /// ウィンドウの表示に責任を負う基本クラスを表す。
    /// </summary>
    /// <typeparam name="TWindow">表示に使用するビューの型。</typeparam>
    /// <typeparam name="TViewModel">ビューモデルの型。</typeparam>
    public abstract class WindowPresenter<TWindow, TViewModel> : IPresenter
        where TWindow : Window, new()
        where TViewModel : ViewModel, new()
    {
        /// <summary>
        /// Set to true only by a successful Close call, and reset by InitializeComponent for each
        /// new window.
        /// </summary>
        private bool _closeByApi;

        /// <summary>
        /// ウィンドウに渡す値
        /// </summary>
        public object PassingData;

        /// <summary>
        /// ビューを取得する。
        /// </summary>
        public TWindow Window { get; private set; }

        /// <summary>
        /// ビューモデルを取得する。
        /// </summary>
        protected TViewModel ViewModel => (Window as FrameworkElement)?.DataContext as TViewModel;

        /// <summary>
        /// ウィンドウの表示状態を取得する。
        /// </summary>
        public bool IsShown => (Window as UIElement)?.IsVisible ?? false;

        /// <summary>
        /// ウィンドウが閉じられる直前に発生する。
        /// </summary>
        public event EventHandler<EventArgs> WindowClosing;

        /// <summary>
        /// ウィンドウが閉じられた後に発生する。
        /// </summary>
        public event EventHandler<EventArgs> WindowClosed;

        /// <summary>
        /// ウィンドウの画面遷移が要求された場合に発生する。
        /// </summary>
        public event EventHandler<WindowTransitionRequestEventArgs> WindowTransitionRequested;

        /// <summary>
        /// ウィンドウが表示される直前に呼び出される。
        /// </summary>
        protected virtual void OnShowing()
        {
            // 記述なし
        }

        /// <summary>
        /// ウィンドウが閉じられる直前に呼び出される。
        /// </summary>
        /// <param name="isTerminate">終了処理かどうか</param>
        /// <returns>閉じてよい場合は真</returns>
        protected virtual bool OnWindowClosing(bool isTerminate = false)
        {
            // 記述なし
            return true;
        }

        /// <summary>
        /// ウィンドウが閉じられた後に呼び出される。
        /// </summary>
        protected virtual void OnWindowClosed()
        {
            // 記述なし
        }

        /// <summary>
        /// ウィンドウが閉じられる直前に発生する。
        /// </summary>
        private void OnWindowClosing(object sender, CancelEventArgs e)
        {
            // Example: the user closes the window, _closeByApi is false, and
            // OnWindowClosing(false) returns false. The close is then cancelled and the handler
            // stays attached for the next attempt.
            if (!_closeByApi && !OnWindowClosing(false))
            {
                e.Cancel = true;
                return;
            }
            WindowClosing?.Invoke(this, new EventArgs());
            // Detached only once closing is allowed, so WindowClosing is raised once per window
            // from this handler.
            Window.Closing -= OnWindowClosing;
        }

        /// <summary>
        /// ウィンドウが閉じられた後に発生する。
        /// </summary>
        protected void OnWindowClosed(object sender, EventArgs e)
        {
            Window.Closed -= OnWindowClosed;

            OnWindowClosed();
            WindowClosed?.Invoke(this, new EventArgs());

            // From here on, IsShown is false and Close returns true at once.
            Window = default(TWindow);
        }

        /// <summary>
        /// コンポーネントを初期化する。
        /// </summary>
        /// <param name="owner">ウィンドウの所有者。</param>
        /// <param name="location">ウィンドウの左上角の表示位置。</param>
        protected void InitializeComponent(Window owner, Point? location)
        {
            _closeByApi = false;
            Window = CreateWindow();
            Window.DataContext = CreateViewModel();
            Window.Owner = owner;
            if (location != null)
            {
                Window.SetPosition(location.Value);
            }
            Window.Closing += OnWindowClosing;
            Window.Closed += OnWindowClosed;
        }

        /// <summary>
        /// このコントローラーが持つビューで使用するビューモデルを作成する。
        /// </summary>
        protected virtual TViewModel CreateViewModel()
        {
            return new TViewModel();
        }

        /// <summary>
        /// ウィンドウを作成する。
        /// </summary>
        protected virtual TWindow CreateWindow()
        {
            return new TWindow();
        }

        /// <summary>
        /// このプレゼンターが受け持つウィンドウを表示する。
        /// </summary>
        public void Show()
        {
            Show((Window)null);
        }

        /// <summary>
        /// 別のウィンドウの所有者を取得または設定して、このプレゼンターが受け持つウィンドウを表示する。
        /// </summary>
        /// <param name="owner">このウィンドウを所有するウィンドウ。</param>
        public void Show(Window owner)
        {
            InitializeComponent(owner, null);
            OnShowing();
            Window.Show();
        }

        /// <summary>
        /// ウィンドウの左上角の表示位置を指定して、ウィンドウを表示する。
        /// </summary>
        /// <param name="location">ウィンドウの左上角の表示位置。</param>
        public void Show(Point location)
        {
            Show(null, location);
        }

        /// <summary>
        /// ウィンドウの所有者とウィンドウの左上角の表示位置を指定して、ウィンドウを表示する。
        /// </summary>
        /// <param name="owner">表示するウィンドウの所有者。</param>
        /// <param name="location">ウィンドウの左上角の表示位置。</param>
        public void Show(Window owner, Point location)
        {
            InitializeComponent(owner, location);
            OnShowing();
            Window.Show();
        }

        /// <summary>
        /// 表示位置、渡す値を指定してウィンドウを表示する。
        /// </summary>
        /// <param name="location">表示位置</param>
        /// <param name="data">渡す値</param>
        public void Show(Point location,Object data)
        {
            // PassingData is stored before the window and view model are created, so
            // CreateViewModel and OnShowing can read it; the other overloads leave any earlier
            // value in place.
            PassingData = data;
            Show(null, location);
        }

        /// <summary>
        /// ウィンドウを閉じる。
        /// </summary>
        /// <param name="isTerminate">終了処理かどうか</param>
        /// <returns>閉じた場合は真</returns>
        public bool Close(bool isTerminate = false)
        {
            if (Window == null)
            {
                return true;
            }

            // The subclass can veto an API close; on false nothing closes and the caller gets
            // false. isTerminate reaches OnWindowClosing only by this path.
            if (OnWindowClosing(isTerminate))
            {
                _closeByApi = true;
                Window.Close();
                return true;
            }
            return false;
        }

        /// <summary>
        /// ウィンドウの画面遷移要求イベントの発生を要請する。
        /// </summary>
        /// <param name="e">画面遷移要求の情報</param>
        public void OnWindowTransitionRequested(WindowTransitionRequestEventArgs e)
        {
            WindowTransitionRequested?.Invoke(this, e);
        }

        /// <summary>
        /// このプレゼンターが受け持つウィンドウを取得する。
        /// </summary>
        /// <returns>このプレゼンターが受け持つウィンドウ。</returns>
        public Window GetWindow()
        {
            return Window;
        }
    }
}
