using System.ComponentModel;

namespace Garlatix.Renrenia.Core
{
  /// <summary>
  /// 各コマンドの定義
  /// </summary>
  internal enum SxftcCommand
  {
    /// <summary>
    /// 機能を参照する「機能参照コマンド」
    /// </summary>
    [Description("GetStatus")] GetStatus,
    /// <summary>
    /// デバイスに保存されているファイルの一覧を参照するコマンド
    /// </summary>
    [Description("GetFileList")] GetFileList,
    /// <summary>
    /// デバイスからのファイルを取得するコマンド
    /// </summary>
    [Description("GetFile")] GetFile,
    /// <summary>
    /// デバイスへファイルを送信するコマンド
    /// </summary>
    [Description("SendFile")] SendFile,
    /// <summary>
    /// デバイス内のファイルを削除するコマンド
    /// </summary>
    [Description("DeleteFile")] DeleteFile,
    /// <summary>
    /// 計測を開始するコマンド
    /// </summary>
    [Description("StartTransfer")] StartTransfer,
    /// <summary>
    /// 計測を終了するコマンド
    /// </summary>
    [Description("EndTransfer")] EndTransfer,
    /// <summary>
    /// 日時を設定するコマンド
    /// </summary>
    [Description("SetSysTime")] SetSysTime,
    /// <summary>
    /// ストレージの初期化を行うコマンド
    /// </summary>
    [Description("InitStorage")] InitStorage,
  }

}
