namespace Garlatix.Renrenia
{
  /// <summary>
  /// 送信データサイズの通知デリゲート
  /// </summary>
  /// <param name="sentSize">送信サイズ</param>
  /// <param name="totalSize">総データサイズ</param>
  public delegate void NotifyFileSizeSentDelegate(long sentSize, long totalSize);
}
