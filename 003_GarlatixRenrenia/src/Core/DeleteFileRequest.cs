/*
 * Builds the authenticated delete command: F carries the URL-encoded path, and R=True is added
 * only when forced removal is asked for. For example, path "a b" with force gives "F=a+b&R=True".
 */
using System.Web;

namespace Garlatix.Renrenia.Core
{
    /// <summary>
    /// 削除コマンド実行を表現するクラス
    /// </summary>
    internal class DeleteFileRequest : SxftcGetRequest
    {
        private readonly string _filePath;

        private readonly bool _forceRemove;

        public override SxftcCommand Command
        {
            get
            {
                return SxftcCommand.DeleteFile;
            }
        }

        public override bool DoAuthentication
        {
            get
            {
                return true;
            }
        }

        public DeleteFileRequest(string ipAddress, string password, string filePath, bool forceRemove)
            : base(ipAddress, password)
        {
            _filePath = filePath;
            _forceRemove = forceRemove;
        }

        protected override string GetUrlParameter()
        {
            var urlEncode = HttpUtility.UrlEncode(_filePath);

            // Without force, the R key is left out entirely rather than sent as False.
            if (!_forceRemove)
            {
                return "F=" + urlEncode;
            }
            return "F=" + urlEncode + "&R=True";
        }
    }
}
