namespace Garlatix.Renrenia
{
  /// <summary>
  /// IoTセンサーがブロードキャストされたことを知らせるイベントハンドラー
  /// </summary>
  /// <param name="node">見つかったIotセンサーの情報</param>
  public delegate void NodeFoundEventHandler(NodeInfo node);
}
