using System;

namespace AuthoringTool
{
    /// <summary>
    /// ウィンドウの遷移要求を行うときのイベント引数
    /// </summary>
    public class WindowTransitionRequestEventArgs : EventArgs
    {
        /// <summary>
        /// メニュー
        /// </summary>
        public LauncherControlMenus Menu { get; set; }

        /// <summary>
        /// ウィンドウに渡すデータ
        /// </summary>
        public object Data { get; set; }

        /// <summary>
        /// デフォルトコンストラクタ
        /// </summary>
        public WindowTransitionRequestEventArgs()
        {
        }

        /// <summary>
        /// 値を指定する引数付きコンストラク
        /// </summary>
        /// <param name="menu">メニュー</param>
        /// <param name="data">ウィンドウに渡すデータ</param>
        public WindowTransitionRequestEventArgs(LauncherControlMenus menu, object data)
        {
            this.Menu = menu;
            this.Data = data;
        }
    }
}
