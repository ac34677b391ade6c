/*
 * Builds the authenticated file-list command. The constructor turns the optional directory,
 * subdirectory and hidden settings into one query string once, and GetUrlParameter returns that
 * cached string on every call.
 */
using System.Text;
using System.Web;

namespace Garlatix.Renrenia.Core
{

    /// <summary>
    /// ファイルリスト取得コマンド実行を表現するクラス
    /// </summary>
    internal class GetFileListRequest : SxftcGetRequest
    {
        const string PARAM_TRUE = "True";
        const string PARAM_FALSE = "False";

        private readonly string _urlParameter;

        public override SxftcCommand Command
        {
            get
            {
                return SxftcCommand.GetFileList;
            }
        }

        public override bool DoAuthentication
        {
            get
            {
                return true;
            }
        }

        public GetFileListRequest(string ipAddress, string password, ParameterBuilder.GetFiLeList param)
            : base(ipAddress, password)
        {
            // Stays null when param is null or none of its three settings is set, so the request
            // then carries no parameters.
            _urlParameter = null;
            if (param != null)
            {
                StringBuilder builder = null;
                if (param.DirectoryPath != null)
                {
                    var urlEncode = HttpUtility.UrlEncode(param.DirectoryPath);
                    builder = (builder ?? new StringBuilder()).Append("D=" + urlEncode);
                }
                if (param.SubDirectory.HasValue)
                {
                    // An ampersand is appended only when an earlier key has already started the
                    // builder. For DirectoryPath "x" and Hidden true the result is "D=x&H=True",
                    // with S left out.
                    builder = (builder?.Append("&") ?? new StringBuilder())
                        .Append("S=" + (param.SubDirectory.Value ? PARAM_TRUE : PARAM_FALSE));
                }
                if (param.Hidden.HasValue)
                {
                    builder = (builder?.Append("&") ?? new StringBuilder())
                        .Append("H=" + (param.Hidden.Value ? PARAM_TRUE : PARAM_FALSE));
                }
                _urlParameter = builder?.ToString();
            }
        }

        protected override string GetUrlParameter()
        {
            return _urlParameter;
        }
    }
}
