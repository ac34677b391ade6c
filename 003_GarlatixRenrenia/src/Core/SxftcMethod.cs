namespace Garlatix.Renrenia.Core
{
  /// <summary>
  /// SxftcRequestから設定するHttpメソッド
  /// </summary>
  internal enum SxftcMethod
  {
    /// <summary>Http GET</summary>
    Get,
    /// <summary>Http POST</summary>
    Post
  }
}
