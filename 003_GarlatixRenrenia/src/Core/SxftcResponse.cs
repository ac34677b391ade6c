/*
 * Wraps a device reply: the first line of the body, up to CRLF, carries a numeric result code
 * followed by text, and the bytes after it become the response body. AnalyzeResponse combines the
 * HTTP status with this parse, and IsSuccess requires both a 200 status and result code OK.
 */
using System;
using System.Linq;
using System.Net;
using System.Text;

namespace Garlatix.Renrenia.Core
{
  /// <summary>
  /// 通信プログラムから生成されるレスポンスの基底クラス
  /// </summary>
  internal class SxftcResponse
  {
    /// <summary>
    /// IoTセンサーから返却されたHttpステータスコード
    /// </summary>
    public HttpStatusCode StatusCode { get; set; }

    /// <summary>
    /// IoTセンサーから返却された通信の成否情報
    /// </summary>
    public SxftcResultCode ResultCode { get; set; }

    /// <summary>
    /// IoTセンサーから返却されたレスポンスのボディ情報（Byte配列）
    /// </summary>
    public byte[] ResponseBodyArray { get; set; }

    /// <summary>
    /// 通信の成功を確認する
    /// </summary>
    /// <returns>成功ならtrue</returns>
    public bool IsSuccess => this.StatusCode == HttpStatusCode.OK && this.ResultCode == SxftcResultCode.OK;
    /// <summary>
    /// レスポンスの本文から文字列を取得する
    /// </summary>
    /// <returns>取得した文字列</returns>
    public string GetResponseBody()
    {
      // A null body array makes GetString throw; the exception is logged here and the method
      // returns null.
      try
      {
        // バイト配列を文字列に変換する
        return Encoding.UTF8.GetString(this.ResponseBodyArray);
      }
      catch (Exception e)
      {
        // エラーログ
        DebugLog.Output(LogLevel.Error, e.Message + " : " + e.StackTrace);
      }
      return null;
    }

    /// <summary>
    /// レスポンスに含まれる結果コードを取得する
    /// </summary>
    /// <param name="body">取出し用のボディ</param>
    /// <param name="remainedBody">結果コードを分離して取得したボディ</param>
    /// <returns>取得した結果コード</returns>
    private static SxftcResultCode GetResultCode(byte[] body, out byte[] remainedBody)
    {
      //データ本体の先頭付近に改行があるか探して、改行を境界に文字配列を分割します
      byte[] delimiter = { (byte)0x0d, (byte)0x0a };

      // Every failure path leaves the remaining body null, so a parse failure yields InternalError
      // with no body.
      remainedBody = null;
      if(body == null)
        return SxftcResultCode.InternalError;

      int index = body.FindArray(delimiter);

      // Without CRLF, the whole body is treated as the status line.
      if(index < 0)
        index = body.Length;

      // The line must split on spaces into at least two parts: "20 OK" passes, a bare "20" does
      // not.
      var rcStr = Encoding.ASCII.GetString(body.SubArray(0, index).ToArray()).Split(' ');
      if (rcStr == null || rcStr.Length < 2)
      {
        return SxftcResultCode.InternalError;
      }

      // 値がマイナスになることはないため、int.TryParseでチェック可能
      if (!int.TryParse(rcStr[0], out int code))
      {
        // intに変換できない文言が来た場合、異常扱い
        return SxftcResultCode.InternalError;
      }

      // 数値を現行の例外コードにキャスト
      if(!Enum.IsDefined(typeof(SxftcResultCode), code))
      {
        // 数値から判別不可能なためデバイスのエラー
        return SxftcResultCode.InternalError;
      }
      // For "20 OK\r\nabc" the CRLF is at index 5, so the remainder starts at 7 with length 3,
      // giving "abc".
      remainedBody = body.SubArray(index + delimiter.Length, body.Length - index - delimiter.Length).ToArray();
      return (SxftcResultCode)Enum.ToObject(typeof(SxftcResultCode), code);
    }


    /// <summary>
    /// Httpステータスコードとデータ本体から<see cref="SxftcResponse"/>を生成する
    /// </summary>
    /// <param name="statusCode">Httpステータスコード</param>
    /// <param name="body">データ本体</param>
    /// <returns>生成した<see cref="SxftcResponse"/></returns>
    public static SxftcResponse AnalyzeResponse(HttpStatusCode statusCode, byte[] body)
    {
      byte[] body2;
      return new SxftcResponse
      {
        StatusCode = statusCode,
        ResultCode = GetResultCode(body, out body2),
        ResponseBodyArray = body2
      };
    }
  }
}
