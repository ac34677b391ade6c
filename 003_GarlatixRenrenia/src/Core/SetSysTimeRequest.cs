/*
 * Builds the unauthenticated command that sets the device clock; the time travels as a UTC string
 * in T, and there is no POST body.
 */
using System;

namespace Garlatix.Renrenia.Core
{
    /// <summary>
    /// Sxeye時間変更コマンド実行を表現するクラス
    /// </summary>
    internal class SetSysTimeRequest : SxftcPostRequest
    {
        private readonly string _urlParameter;

        public override SxftcCommand Command
        {
            get
            {
                return SxftcCommand.SetSysTime;
            }
        }

        public override bool DoAuthentication
        {
            get
            {
                return false;
            }
        }

        public SetSysTimeRequest(string ipAddress, DateTime dateTime)
            : base(ipAddress, null)
        {
            // ToUniversalTime treats a DateTime of unspecified kind as local time. The trailing Z
            // marks the value as UTC, in the form "T=yyyy-MM-ddTHH:mm:ssZ".
            _urlParameter = "T=" + dateTime.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss") + "Z";
        }

        public override byte[] GetPostData() => null;       // データ不要

        protected override string GetUrlParameter() => _urlParameter;

        public override int GetPostDataLength() => 0;
    }
}
