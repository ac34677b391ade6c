using System;

namespace Garlatix.Renrenia.Core
{
  /// <summary>
  /// SxftcLib内部の例外定義
  /// </summary>
  class SxftcException : Exception
  {
    /// <summary>
    /// センサー側のエラーコード
    /// </summary>
    public SxftcResultCode ResultCode { get; private set; }
    
    /// <summary>
    /// コンストラクタ
    /// </summary>
    /// <param name="resultCode">エラーの内容</param>
    public SxftcException(SxftcResultCode resultCode) : base($"{(int)resultCode} {resultCode}")
    {
      // The message is the number and name, e.g. "81 InternalError"; ResultCode keeps the value so
      // callers can return it in a response.
      this.ResultCode = resultCode;
    }
  }
}
