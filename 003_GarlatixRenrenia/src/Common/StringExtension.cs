/*
 * Converts a hexadecimal string into bytes, two characters per byte.
 */
using System;
using System.Threading.Tasks;

namespace Garlatix.Renrenia.Common
{
  /// <summary>
  /// 文字列ドメインの拡張メソッド
  /// </summary>
  internal static class StringExtension
  {
    /// <summary>
    /// 16進数文字列からbyte配列に変換する
    /// </summary>
    /// <param name="hexString">16進数文字列</param>
    /// <returns>変換したパイト配列</returns>
    public static byte[] ToByteArray(this string hexString)
    {
      // An odd trailing character is dropped: "ABC" gives length 1 and the single byte 0xAB.
      int length = hexString.Length / 2;
      var bytes = new byte[length];
      // Each pair writes its own slot, so the parallel loop needs no locking.
      Parallel.For(0, length, index => bytes[index] = Convert.ToByte(hexString.Substring(index * 2, 2), 16));

      return bytes;
    }
  }
}
