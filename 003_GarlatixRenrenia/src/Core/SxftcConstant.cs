/*
 * Holds fixed values for the device protocol, plus extension methods that map the command and
 * method enums onto the wire command name and the HTTP verb.
 */
using System;
using System.ComponentModel;
using System.Net.Http;
using System.Reflection;

namespace Garlatix.Renrenia.Core
{
  /// <summary>
  /// SxftcLibが使用する定数の定義用クラス
  /// </summary>
  internal static class SxftcConstant
  {
    /// <summary>SDKのバージョン</summary>
    public const string Version = "1.1";
    /// <summary>ライブラリ名</summary>
    public const string LibraryName = "SX-FTC.DLL";

    /// <summary>ユーザー名</summary>
    public const string UserName = "root";

    /// <summary>UserAgent名</summary>
    public static string UserAgent => $"{LibraryName}/{Version}";
    
    /// <summary>
    /// コマンドの文字列を取得します。
    /// </summary>
    /// <param name="command">コマンド</param>
    /// <returns>コマンドに含まれるDescription属性の文字列</returns>
    public static string GetCommand(this SxftcCommand command)
    {
      // Reads the member's DescriptionAttribute by reflection; for example, SxftcCommand.GetFile
      // yields "GetFile". A value with no named member or no attribute makes an index lookup
      // throw.
      return ((DescriptionAttribute)command.GetType().GetMember(command.ToString())[0]
        .GetCustomAttributes(typeof(DescriptionAttribute), false)[0])
        .Description;
    }

    /// <summary>
    /// 列挙型のMethod値からHttpメソッドに変換し取得する
    /// </summary>
    /// <param name="method">Method値</param>
    /// <returns>Httpメソッド</returns>
    public static HttpMethod GetHttpMethod(this SxftcMethod method)
    {
      switch (method)
      {
        case SxftcMethod.Get:
          return HttpMethod.Get;
        case SxftcMethod.Post:
          return HttpMethod.Post;
        // Any undefined method value falls back to GET.
        default:
          return HttpMethod.Get;
      }
    }
  }
}
