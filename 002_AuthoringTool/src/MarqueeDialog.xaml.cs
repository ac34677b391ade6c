using Garlatix;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace AuthoringTool
{
    /// <summary>
    /// 実行中のProgressBarを持つダイアログ
    /// </summary>
    public partial class MarqueeDialog : Dialog
    {
        /// <summary>
        /// 表示メッセージ
        /// </summary>
        public string MessageText
        {
            set { MessageLabel.Content = value; }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MarqueeDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// ダイアログを表示
        /// </summary>
        /// <param name="owner">オーナーウインドウ</param>
        public bool? ShowDialog(Window owner)
        {
            Owner = owner;
            return ShowDialog();
        }

        /// <summary>
        /// 表示メッセージを設定する
        /// </summary>
        /// <param name="message">表示メッセージ</param>
        public void SetMessageText(string message)
        {
            // Lets the background action change the text from its worker thread. Invoke returns
            // after the label is set.
            Dispatcher.Invoke(() => { MessageText = message; });
        }

        /// <summary>
        /// 指定した文字列をキャプションと本文に表示するダイアログを表示する。
        /// 別タスクで処理を実行し、完了したらダイアログを自動的に閉じる。
        /// </summary>
        /// <param name="owner">親ウィンドウ</param>
        /// <param name="message">本文に表示する文字列</param>
        /// <param name="caption">キャプションに表示する文字列</param>
        /// <param name="backgroundAction">別タスクで実行する処理</param>
        public static void Show(Window owner, string message, string caption, Action<MarqueeDialog> backgroundAction)
        {
            var dialog = new MarqueeDialog() { Owner = owner, MessageText = message, Title = caption };
            // The action receives the dialog so it can call SetMessageText while it runs.
            var task = Task.Run(() =>
            {
                try
                {
                    // With a null action, the dialog closes as soon as it is shown.
                    backgroundAction?.Invoke(dialog);
                }
                finally
                {
                    // Invoke waits for the UI thread, which handles it only once ShowDialog is pumping
                    // messages, so Close always follows the show.
                    dialog.Dispatcher.Invoke(dialog.Close);
                }
            });
            // Callers read a failed action from the state it leaves, e.g. a result still null, so
            // the fault is logged, not rethrown.
            task.ContinueWith(t => SystemLog.Error("MarqueeDialog action failed: " + t.Exception.GetBaseException().Message),
                TaskContinuationOptions.OnlyOnFaulted);
            dialog.ShowDialog();
        }
    }
}
