/*
 * Carries one already-read chunk of an upload as the POST body of an authenticated send-file
 * command, together with the query string SendFileRequest built for it.
 */
namespace Garlatix.Renrenia.Core
{
    /// <summary>
    /// ファイル書き込みコマンド実行を表現するクラス
    /// </summary>
    internal class SendFilePartRequest : SxftcPostRequest
    {
        private byte[] _postData;

        private string _urlParameter;

        public override SxftcCommand Command
        {
            get
            {
                return SxftcCommand.SendFile;
            }
        }

        public override bool DoAuthentication
        {
            get
            {
                return true;
            }
        }
        public SendFilePartRequest(string ipAddress, string password, string urlParameter, byte[] data)
            : base(ipAddress, password)
        {
            _postData = data;
            _urlParameter = urlParameter;
            DebugLog.Output($"Create SendFilePart Size={_postData?.Length}, Param={urlParameter}");
        }

        public override byte[] GetPostData() => _postData;

        /// <summary>
        /// A null chunk, which SendFileRequest passes for an empty file, reports a body length of
        /// 0.
        /// </summary>
        public override int GetPostDataLength() => _postData?.Length ?? 0;

        protected override string GetUrlParameter() => _urlParameter;
    }
}
