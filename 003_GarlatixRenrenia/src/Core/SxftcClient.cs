/*
 * Sends device requests over one static HttpClient, built in the static constructor with the
 * configured timeout and a fixed User-Agent, and turns every outcome into a SxftcResponse rather
 * than an exception. CreateResponseAsync checks the HTTP status, reads the body only for 200
 * replies and hands it to SxftcResponse.AnalyzeResponse to parse the result code. The
 * multi-request overload repeatedly asks the SxftcMultiRequest for its next request, passes it the
 * previous response, and sends each request through the single-request overload.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Garlatix.Renrenia.Core
{
  /// <summary>
  /// SxftcRequest通信を行うためのクライアント
  /// </summary>
  internal class SxftcClient
  {
    /// <summary>SxftcClient用httpクライアント</summary>
    private static HttpClient _http;

    /// <summary>
    /// SxftcClient static constructor
    /// </summary>
    static SxftcClient()
    {
      // The bypass is also handed to the handler: some runtimes ignore the ServicePointManager callback.
      _http = new HttpClient(new HttpClientHandler { ServerCertificateCustomValidationCallback = (message, certificate, chain, sslPolicyErrors) => true }) { Timeout = TimeSpan.FromMilliseconds(SxftcConfiguration.SxftcTimeout) };
      // Yields "SX-FTC.DLL/1.1" from the library name and version constants.
      _http.DefaultRequestHeaders.UserAgent.ParseAdd(SxftcConstant.UserAgent);

      // https通信時にサーバ証明書は検証されません
      System.Net.ServicePointManager.Expect100Continue = false;
      System.Net.ServicePointManager.ServerCertificateValidationCallback =
        (sender, certificate, chain, sslPolicyErrors) => true;
    }

    /// <summary>
    /// <see cref="HttpResponseMessage"/>から<see cref="SxftcResponse"/>を生成する
    /// </summary>
    /// <param name="response">返答されたHttpResponseMessage</param>
    /// <returns>生成した<see cref="SxftcResponse"/></returns>
    private async Task<SxftcResponse> CreateResponseAsync(HttpResponseMessage response)
    {
      try
      {
        // A non-success status throws here and is mapped to InternalError, while the real status
        // code is kept.
        response?.EnsureSuccessStatusCode();
      }
      catch (HttpRequestException e)
      {
        // log エラーコードを返却する
        DebugLog.Output(LogLevel.Error, e.Message ?? "");
        return new SxftcResponse
        {
          StatusCode = response.StatusCode,
          ResultCode = SxftcResultCode.InternalError
        };
      }

      //response.ContentをバイトストリームからbyteArrayに変換して、Responseを作る
      byte[] body = null;
      // Other 2xx statuses leave the body null, which AnalyzeResponse turns into an InternalError
      // result.
      if(response?.StatusCode == HttpStatusCode.OK)
        body = await response.Content.ReadAsByteArrayAsync();

      return SxftcResponse.AnalyzeResponse(response?.StatusCode ?? HttpStatusCode.InternalServerError, body);
    }

    /// <summary>
    /// 非同期でSxftc通信を行う
    /// </summary>
    /// <param name="request">リクエスト</param>
    /// <param name="token">Cancellation token</param>
    /// <returns>通信結果</returns>
    public async Task<SxftcResponse> RequestAsync(SxftcRequest request, CancellationToken token)
    {
      try
      {
        DebugLog.Output("RequestAsync {0} to {1}", request.Command.GetCommand(), request.IpAddress);
        // Exceptions raised inside the continuation, including a failed, timed-out or cancelled
        // send, arrive wrapped in AggregateException and so reach the general catch. The
        // SxftcException catch sees only exceptions thrown unwrapped, such as while the message is
        // being built.
        return await _http.SendAsync(request.CreateRequestMessage(), token).ContinueWith(requestTask => this.CreateResponseAsync(requestTask.Result).Result);
      }
      catch (SxftcException ex)
      {
        DebugLog.Output(LogLevel.Error, "RequestAsync Sxftc Error : " + ex.Message);
        DebugLog.Output(ex.StackTrace);
        if (ex.InnerException != null)
        {
          DebugLog.Output(LogLevel.Error, " : " + ex.InnerException.Message);
          DebugLog.Output(ex.InnerException.StackTrace);
        }
        // The fixed 500 status makes IsSuccess false, while the device-side result code is kept.
        return new SxftcResponse { StatusCode = HttpStatusCode.InternalServerError, ResultCode = ex.ResultCode };
      }
      catch (Exception ex)
      {
        DebugLog.Output(LogLevel.Error, "RequestAsync Other Error : " + ex.Message);
        DebugLog.Output(ex.StackTrace);
        if (ex.InnerException != null)
        {
          DebugLog.Output(LogLevel.Error, " : " + ex.InnerException.Message);
          DebugLog.Output(ex.InnerException.StackTrace);
        }
        return new SxftcResponse { StatusCode = HttpStatusCode.InternalServerError, ResultCode = SxftcResultCode.InternalError };
      }
    }
    /// <summary>
    /// 非同期でSxftc多層コマンド通信を行う
    /// </summary>
    /// <param name="multiRequest">多層コマンドリクエスト</param>
    /// <param name="token">Cancellation token</param>
    /// <returns>通信結果</returns>
    public async Task<SxftcResponse> RequestAsync(SxftcMultiRequest multiRequest, CancellationToken token)
    {
      try
      {
        // A null previous response tells NextRequest that the sequence is starting. Failed
        // responses are passed on too, so NextRequest alone decides when to stop.
        SxftcResponse lastResponse = null;
        SxftcRequest request;
        // nextRequestから次リクエストを取得し続ける + NullならNext終了
        // Loopは直前のRequestを受け取り、次のリクエストを生成してもらう
        while ((request = multiRequest.NextRequest(lastResponse)) != null)
        {
          // Requestを利用しResponseを作成する
          lastResponse = await RequestAsync(request, token);
        }
        // If NextRequest returns null at once, nothing is sent and an InternalError response is
        // returned.
        return lastResponse ?? new SxftcResponse { StatusCode = HttpStatusCode.InternalServerError, ResultCode = SxftcResultCode.InternalError };
      }
      catch (SxftcException ex)
      {
        // The single-request overload converts its own failures into responses, so exceptions here
        // are typically raised by NextRequest.
        return new SxftcResponse { StatusCode = HttpStatusCode.InternalServerError, ResultCode = ex.ResultCode };
      }
      catch (Exception e)
      {
        DebugLog.Output(LogLevel.Error, e.Message + " : " + e.StackTrace);
        return new SxftcResponse { StatusCode = HttpStatusCode.InternalServerError, ResultCode = SxftcResultCode.InternalError };
      }
    }
  }
}
