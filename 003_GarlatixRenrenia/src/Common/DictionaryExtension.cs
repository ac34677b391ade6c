/*
 * Looks up a dictionary value, either by exact key or, for string keys with the prefix flag set,
 * by the first stored string key that begins with the given text.
 */
using System.Collections.Generic;
using System.Linq;

namespace Garlatix.Renrenia.Common
{
  /// <summary>
  /// Dictionaryの拡張メソッド
  /// </summary>
  static class DictionaryExtension
  {
    /// <summary>
    /// キーがプレフィックスOIDなのかを含めて、適応しキーと一致する値を取得します。
    /// </summary>
    /// <param name="dictionary">検索場所辞書</param>
    /// <param name="key">キー</param>
    /// <param name="preFix">キーがプレフィックスOIDなのかを示す値</param>
    /// <param name="value">見つかった値、キーが存在しない場合は、値のタイプの初期化の初期値</param>
    /// <returns>一致するキーが見つかった場合は<see langword="true" />、それ以外は<see langword="false" />。</returns>
    public static bool TryGetValue<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key, bool preFix, out TValue value)
    {
      var keyString = key as string;
      // Non-string keys always use the exact lookup, so the prefix flag only matters when the key
      // is a string.
      if (keyString == null) return dictionary.TryGetValue(key, out value);
      if (!preFix) return dictionary.TryGetValue(key, out value);

      // Takes the first match in enumeration order, so if both "1.3.6" and "1.3.9" are stored,
      // prefix "1.3" returns whichever the dictionary yields first.
      var columnKey = dictionary.Keys.FirstOrDefault(k =>
      {
        var s = k as string;
        return s != null && s.StartsWith(keyString);
      });

      if (columnKey != null)
      {
        return dictionary.TryGetValue(columnKey, out value);
      }
      value = default(TValue);
      return false;
    }
  }
}
