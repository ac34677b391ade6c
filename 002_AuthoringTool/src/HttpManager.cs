/*
 * Sends HTTP requests to devices named by IP address and checks URLs. One shared WebClient does
 * the asynchronous string downloads and file uploads, with each address put into a URL template.
 * Static helpers check URL syntax and fetch a status code synchronously. CheckURL does the same
 * check asynchronously and reports the result through URLCheckCompleted. The request for that
 * check is kept in _request, so AbortCheckURL can cancel it from another call. A WebClient runs
 * one asynchronous operation at a time, so GetNodeStatus, GetFileList and PostFile must not
 * overlap.
 */
using System;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;

namespace AuthoringTool
{
    /// <summary>
    /// HttpによるFileTransferのためのユーティリティクラス
    /// </summary>
    public class HttpManager
    {
        /// <summary>
        /// Raised by CheckURL with a null sender. The argument is the response's HttpStatusCode, or
        /// null when no response came back. It fires on the callback thread of BeginGetResponse,
        /// not on the thread that called CheckURL.
        /// </summary>
        public EventHandler<object> URLCheckCompleted;

        #region Constructor
        /// <summary>
        ///  コンストラクタ
        /// </summary>
        public HttpManager()
        {
            // This one client is shared by every download and upload method. Starting a second
            // async call while one is still running makes WebClient throw NotSupportedException.
            _webClient = new WebClient();
            _webClient.DownloadStringCompleted += WebClientDownloadStringCompleted;
            _webClient.UploadFileCompleted += WebClientUploadFileCompleted;
            _webClient.UploadProgressChanged += WebClientUploadProgress;
        }
        #endregion

        public void Dispose()
        {
            this._webClient.DownloadStringCompleted -= this.WebClientDownloadStringCompleted;
        }


        public void GetNodeStatus(string ipAddress)
        {
            string url = string.Format(Command_GetNodeStatus, ipAddress);
            _webClient.DownloadStringAsync(new Uri(url));
        }

        public string RetrieveTitle(string resource)
        {
            string content = resource;

            // The lazy group takes the text up to the first closing tag, and \s* drops leading
            // whitespace only. "<TITLE> Home </title>" yields "Home " with its trailing space.
            // When nothing matches, the group's Value is an empty string.
            Match m = Regex.Match(content, @"\<title\b[^>]*\>\s*(?<Title>[\s\S]*?)\</title\>", RegexOptions.IgnoreCase);
            return m.Groups["Title"].Value;
        }

        public void GetFileList(string ipAddress)
        {
            string url = string.Format(Command_GetFileList, ipAddress);
            _webClient.DownloadStringAsync(new Uri(url));
        }


        /// <summary>
        /// ファイルを投げる
        /// </summary>
        /// <param name="filePath"></param>
        public void PostFile(string ipAddress, string filePath)
        {
            Uri uri = new Uri(string.Format(Command_PostFile, ipAddress));
            _webClient.UploadFileAsync(uri, "POST", filePath);
        }

        /// <summary>
        /// URLがUri形式かどうかチェックする
        /// </summary>
        /// <param name="uriString"></param>
        /// <returns></returns>
        public static bool IsUrl(string uriString)
        {
            // Accepts any absolute, well-formed URI whatever its scheme. TryUrl below also
            // requires http or https.
            return Uri.IsWellFormedUriString(uriString, UriKind.Absolute);
        }

        /// <summary>
        /// URLがUri形式かどうかチェックする
        /// Uri形式の場合はスキーマ関連チェック
        /// </summary>
        /// <param name="uriString"></param>
        /// <returns></returns>
        public static bool TryUrl(string uriString)
        {
            Uri res;
            return Uri.TryCreate(uriString, UriKind.Absolute, out res)
                && (res.Scheme == Uri.UriSchemeHttp || res.Scheme == Uri.UriSchemeHttps);
        }

        /// <summary>
        /// URLのレスポンスコードを取得する
        /// </summary>
        /// <param name="url"></param>
        /// <returns>レスポンスコード（HttpStatusCode）</returns>
        public static HttpStatusCode? GetStatusCode(string url)
        {
            // Create is outside the try, so a malformed URL or a scheme that is not HTTP throws to
            // the caller instead of returning null.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            HttpWebResponse response = null;

            HttpStatusCode? statusCode = null;

            try
            {
                response = (HttpWebResponse)request.GetResponse();
                statusCode = response.StatusCode;
            }
            catch (Exception ex)
            {
                // An HTTP error status such as 404 arrives as a WebException that carries the
                // response, so its code is still returned. Failures with no response, such as a
                // name lookup error, and any other exception type return null.
                WebException wex = ex as WebException;
                if (wex != null)
                {
                    response = (HttpWebResponse)wex.Response;
                    statusCode = (response != null ? (HttpStatusCode?)response.StatusCode : null);
                }

            }

            // The response is closed whether it came from success or from the exception, which
            // releases its connection.
            response?.Close();
            return statusCode;
        }

        /// <summary>
        /// asyncでURLを評価する
        /// </summary>
        /// <param name="url"></param>
        public void CheckURL(string url)
        {
            // The request is stored so that AbortCheckURL can cancel it while BeginGetResponse is
            // still pending.
            _request = WebRequest.Create(new Uri(url)) as HttpWebRequest;
            _request.BeginGetResponse((result) =>
            {
                try
                {

                    HttpWebResponse response = (HttpWebResponse)_request.EndGetResponse(result);

                    URLCheckCompleted?.Invoke(null, response?.StatusCode);


                    response?.Close();

                    _request = null;
                }
                catch (WebException ex)
                {
                    // An error status or an abort lands here. After Abort there is no response, so
                    // subscribers receive null.
                    HttpWebResponse response = (HttpWebResponse)ex.Response;
                    URLCheckCompleted?.Invoke(null, response?.StatusCode);

                    response?.Close();

                    _request = null;
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }

            }, null);
        }

        /// <summary>
        /// check中のURLチェックをabortする
        /// </summary>
        public void AbortCheckURL()
        {
            if (_request != null)
            {
                Console.WriteLine("Abort url check");

                // Abort makes the pending EndGetResponse throw a WebException, so
                // URLCheckCompleted still fires, with null.
                _request.Abort();
                _request = null;
            }
        }


        #region Private Method
        private void WebClientDownloadStringCompleted(
            object sender, DownloadStringCompletedEventArgs e)
        {

        }

        private void WebClientUploadFileCompleted(Object sender, UploadFileCompletedEventArgs e)
        {

        }

        private void WebClientUploadProgress(object sender, UploadProgressChangedEventArgs e)
        {

        }
        #endregion

        #region Field
        private WebClient _webClient;
        #endregion

        #region Consts
        // サーバへのコマンド
        const string Command_PostFile = @"http://{0}/";
        const string Command_GetNodeStatus = @"http://{0}/";
        const string Command_GetFileList = @"http://{0}/";

        //CheckUrl
        private HttpWebRequest _request;

        #endregion

    }
}
