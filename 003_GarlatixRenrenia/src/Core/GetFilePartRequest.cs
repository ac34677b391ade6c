/*
 * Builds the authenticated get-file command for one part of a file, with F holding the URL-encoded
 * path and R the byte range start-end; GetFileRequest uses it to fetch a file block by block.
 */
using System.Web;

namespace Garlatix.Renrenia.Core
{
    /// <summary>
    /// 一部データ取得を表現するコマンド実行を表現するクラス
    /// </summary>
    internal class GetFilePartRequest : SxftcGetRequest
    {
        private readonly string _filePath;

        private readonly long _startPosition;

        private readonly long _endPosition;

        public override SxftcCommand Command
        {
            get
            {
                return SxftcCommand.GetFile;
            }
        }

        public override bool DoAuthentication
        {
            get
            {
                return true;
            }
        }

        public GetFilePartRequest(string ipAddress, string password, string filePath, long start, long end)
            : base(ipAddress, password)
        {
            _filePath = filePath;
            _startPosition = start;
            _endPosition = end;
        }

        protected override string GetUrlParameter()
        {
            var urlEncode = HttpUtility.UrlEncode(_filePath);

            // A start of zero sends no range at all, whatever the end, so the first request of a
            // transfer carries only F. Start 65536 and end 131072 give "R=65536-131072".
            if (_startPosition > 0)
            {
                return $"F={urlEncode}&R={_startPosition}-{_endPosition}";
            }
            else
            {
                return $"F={urlEncode}";
            }
        }
    }
}
