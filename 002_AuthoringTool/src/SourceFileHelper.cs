/*
 * Tells whether a source file's pixel size equals Define.Display_4K, accepting both landscape and
 * portrait orientation by also testing width and height swapped.
 */
using System.Windows;

namespace AuthoringTool
{
    public static class SourceFileHelper
    {
        /// <summary>
        /// 4Kコンテンツなら<c>true</c>
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public static bool IsFourkContent(SourceFile file)
        {
            Size s = Define.Display_4K;
            return file.Width == (decimal)s.Width &&
                file.Height == (decimal)s.Height ||
                file.Height == (decimal)s.Width &&
                file.Width == (decimal)s.Height;
        }
    }
}
