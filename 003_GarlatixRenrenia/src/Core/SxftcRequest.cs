/*
 * Base class for device requests. Subclasses supply the command, HTTP method, authentication flag,
 * URL parameter and POST data, and CreateRequestMessage assembles them into an HttpRequestMessage.
 * The URL scheme follows the secure-HTTP setting, the path is fixed, and the command name travels
 * in the C query parameter.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

namespace Garlatix.Renrenia.Core
{
  /// <summary>
  /// 通信プログラムから生成されるリクエストの基底クラス
  /// </summary>
  internal abstract class SxftcRequest
  {
    /// <summary>
    /// コンストラクタ
    /// </summary>
    /// <param name="ipAddress">リクエストするIoTセンサーのIPアドレス</param>
    /// <param name="password">レスポンスから取得したパスワード</param>
    protected SxftcRequest(string ipAddress, string password)
    {
      this.IpAddress = ipAddress;
      this.Password = password;
    }
    /// <summary>
    /// リクエストするIoTセンサーのIPアドレス
    /// </summary>
    public string IpAddress { get; set; }
    /// <summary>
    /// リクエストするIoTセンサーのパスワード
    /// </summary>
    public string Password { get; set; }

    /// <summary>
    /// 継承クラスに指定するコマンド
    /// </summary>
    public abstract SxftcCommand Command { get; }
    /// <summary>
    /// 継承クラスのURLパラメータまたはコンテントパラメータに指定するメソッド
    /// </summary>
    public abstract SxftcMethod Method { get; }
    /// <summary>
    /// 継承クラスに指定する認証の要否
    /// </summary>
    public abstract bool DoAuthentication { get; }

    /// <summary>
    /// 継承クラスに指定するURLパラメータ
    /// </summary>
    protected abstract string GetUrlParameter();
    /// <summary>
    /// 継承クラスに指定するPOST時のデータ長さ
    /// </summary>
    public abstract int GetPostDataLength();
    /// <summary>
    /// 継承クラスに指定するPOST時のデータ
    /// </summary>
    public abstract byte[] GetPostData();

    /// <summary>
    /// HttpRequestMessageを生成する
    /// </summary>
    /// <returns>生成したHttpRequestMessage</returns>
    public HttpRequestMessage CreateRequestMessage()
    {
      var request = new HttpRequestMessage
      {
        Method = this.Method.GetHttpMethod(),
        RequestUri = new Uri(CreateUrl())
      };

      // A body is attached only for POST with a positive length; a POST of length zero is sent
      // without content, and GET ignores the post data.
      if (this.Method == SxftcMethod.Post && this.GetPostDataLength() > 0)
      {
        var content = new ByteArrayContent(this.GetPostData());
        // Join Reqest with post parameter
        content.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");
        request.Content = content;
        DebugLog.Output("Set Post Contents " + content.ToString());
      }

      // add Authentication
      if (this.DoAuthentication)
      {
        // Basic credentials pair the fixed user name with this request's password; ASCII encoding
        // turns any non-ASCII character into '?'.
        request.Headers.Authorization = new AuthenticationHeaderValue("Basic", 
          Convert.ToBase64String(Encoding.ASCII.GetBytes((SxftcConstant.UserName + ":" + this.Password))));
      }
      DebugLog.Output(string.Format("CreateRequestMessage : Method[{0}] URL {1}", request.Method, request.RequestUri));

      return request;
    }

    /// <summary>
    /// URLを生成する
    /// </summary>
    /// <returns>生成したURL</returns>
    private string CreateUrl()
    {
      string protocol = SxftcConfiguration.UseSecureHttp ? "https" : "http";

      // クエリ形式 "https://{IPADDRESS}/sxftc?C={COMMAND}"
      var tmpQuery = protocol + "://" + this.IpAddress + "/sxftc?C=" + this.Command.GetCommand();
      var parameter = this.GetUrlParameter();

      // クエリにBody以外にパラメータがあるか確認
      if (!string.IsNullOrEmpty(parameter))
      {
        // クエリパラメータが複数存在するため"&"で連結する
        return tmpQuery + "&" + parameter;
      }
      // An empty or null parameter leaves the URL with only the command query.
      return tmpQuery;
    }

  }
}
