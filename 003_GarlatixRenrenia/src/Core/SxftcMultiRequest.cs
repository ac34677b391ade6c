namespace Garlatix.Renrenia.Core
{
  /// <summary>
  /// 複数通信を納めたプログラムから生成される多層コマンドクラス
  /// </summary>
  internal abstract class SxftcMultiRequest
  {
    /// <summary>
    /// コンストラクタ
    /// </summary>
    /// <param name="ipAddress">リクエストするIoTセンサーのIPアドレス</param>
    /// <param name="password">レスポンスから取得したパスワード</param>
    protected SxftcMultiRequest(string ipAddress, string password)
    {
      // NextRequest is first called with null, then with each previous response, failed or not;
      // returning null ends the run, and the last response is the result.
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
    /// 次のリクエストを生成
    /// </summary>
    /// <param name="lastResponse">直前の通信からの返信情報</param>
    /// <returns>次のリクエスト。終了の場合は、<code>null</code></returns>
    public abstract SxftcRequest NextRequest(SxftcResponse lastResponse);
  }
}
