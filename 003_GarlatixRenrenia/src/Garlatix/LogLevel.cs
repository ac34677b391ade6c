using System;

namespace Garlatix
{
    /// <summary>
    /// ログレベル
    /// </summary>
    [Flags]
    internal enum LogLevel
    {
        /// <summary>
        /// ログを出力しない
        /// </summary>
        None = 0,

        /// <summary>
        /// Error
        /// </summary>
        Error = 1,

        /// <summary>
        /// Warning以上
        /// </summary>
        Warning = Error + 2,

        /// <summary>
        /// Information以上
        /// </summary>
        Information = Warning + 4,

        /// <summary>
        /// 開発用デバッグログまで出す
        /// </summary>
        Debug = Information + 8
    }
}
