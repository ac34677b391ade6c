namespace Garlatix.Renrenia
{
  /// <summary>
  /// ファイルステータス
  /// </summary>
  public enum SxftcFileStatus
  {
    /// <summary>
    /// ファイルopen成功
    /// </summary>
    NoError,

    /// <summary>
    /// ファイルopen失敗
    /// </summary>
    OpenError
  }
}
