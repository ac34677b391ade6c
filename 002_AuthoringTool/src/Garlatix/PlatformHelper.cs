using System;
using System.Runtime.InteropServices;

namespace Garlatix
{
    /// <summary>
    /// プラットフォーム間の差異を吸収するクラスです。
    /// </summary>
    public static class PlatformHelper
    {
        /// <summary>
        /// OSのバージョンを判定して列挙型で返します。
        /// </summary>
        /// <returns>OSのバージョンを表す列挙型</returns>
        public static OSVersionType GetOSVersion()
        {
            // Without a compatibility manifest declaring later versions, Windows 8.1 and 10 report
            // 6.2 here, so they come back as Windows8.
            var osVersion = System.Environment.OSVersion.Version;
            if (osVersion != null)
            {
                var v = osVersion;
                if (v.Major == 6 && v.Minor == 1)
                    return OSVersionType.Windows7;

                if (v.Major == 6 && v.Minor == 2)
                    return OSVersionType.Windows8;

                if (v.Major == 6 && v.Minor == 3)
                    return OSVersionType.Windows8_1;

                if (osVersion.Major == 10)
                    return OSVersionType.Windows10;
            }
            // Any version not matched above, such as 6.0, ends up as WindowsLegacy.
            return OSVersionType.WindowsLegacy;
        }

        /// <summary>
        /// OSの種類を表す列挙型です。
        /// </summary>
        public enum OSVersionType
        {
            WindowsLegacy,
            Windows7,
            Windows8,
            Windows8_1,
            Windows10,
            /// <summary>
            /// The player OS 4.00, from which a player shows more than FullHD per screen and
            /// plays H.265; content splitting compares against it. No host version reaches it,
            /// so split contents keep the FullHD limit and H.264.
            /// </summary>
            Ver400,
        }

        /// <summary>
        /// 現在のOSタイプを取得
        /// </summary>
        /// <returns>サーバーOSならTrue</returns>
        public static bool IsServerOS() => NativeMethods.IsServerOS();

        /// <summary>
        /// Win32 APIを定義した静的クラス
        /// </summary>
        private static class NativeMethods
        {
            /// <summary>
            /// IsOS is bound by its ordinal, so EntryPoint has to stay the ordinal string rather
            /// than the function name.
            /// </summary>
            [DllImport("shlwapi.dll", SetLastError = true, EntryPoint = "#437")]
            private static extern bool IsOS(int os);

            private const int OS_ANYSERVER = 29;


            /// <summary>
            /// 現在のOSがサーバーか否かを判定する関数をラップしたメソッドです。
            /// </summary>
            public static bool IsServerOS()
            {
                bool isNotDesktop = IsOS(OS_ANYSERVER);

                return isNotDesktop;
            }
        }
    }
}
