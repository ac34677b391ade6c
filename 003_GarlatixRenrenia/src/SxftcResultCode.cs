namespace Garlatix.Renrenia
{
  /// <summary>
  /// IoTセンサーから返却された通信の成否情報
  /// </summary>
  public enum SxftcResultCode
  {
    /// <summary>要求された動作を終了し正常に結果や本文を返却できる事を示す。</summary>
    OK = 20,
    /// <summary>存在しないコマンドであることを示す。</summary>
    CommandNotFound = 40,
    /// <summary>不明なパラメータ名が存在し、この行の解析ができないことを示す。</summary>
    UnknownParameter = 41,
    /// <summary>コマンド実行を決定するパラメータが存在しないことを示す。</summary>
    ParameterMissing = 42,
    /// <summary>PostされたBODYが途中で途切れている。等、HTTPプロトコルの解析に失敗したことを示す。</summary>
    DataBodyMissing = 43,
    /// <summary>BODYのデータ構造が不正、等々 願われたデータを作成するにあたり不足があることを示す。</summary>
    DataBodyError = 44,
    /// <summary>要求されたコマンドを受け付けるステートでないことを示す。</summary>
    CommandNotSupport = 45,
    /// <summary>ファイル管理系等々 実行途中のコマンドがあり、並列実行ができない等を示す。</summary>
    ContentIsLocked = 50,
    /// <summary>指定されたファイル名が見つからないことを示す。</summary>
    FileNotFound = 60,
    /// <summary>生成要求のファイル名と同名のファイルが存在していることを示す。</summary>
    FileIsExist = 61,
    /// <summary>デバイスが何らか異常を起こしていることを示す。</summary>
    InternalError = 81,
  }

}
