/*
 * Sequence helpers: FindArray returns the first index where target occurs as a contiguous run
 * inside source, or -1 if it never does, and SubArray slices a sequence by start position and
 * count.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Garlatix
{
   internal static class ArrayExtension
    {
        public static int FindArray<T>(this IEnumerable<T> source, IEnumerable<T> target)
        {
            int sl = source.Count();
            int tl = target.Count();

            // This is the last start position that still leaves room for the whole target. If
            // target is longer, seek is negative, the loop never runs and the result is -1. An
            // empty target matches at 0.
            var seek = sl - tl;
            for (int i = 0; i <= seek; i++)
            {
                var isMatch = true;
                for (int j = 0; j < tl; j++)
                {
                    if (!source.ElementAt(i + j).Equals(target.ElementAt(j)))
                    {
                        isMatch = false;
                        break;
                    }
                }

                if (isMatch)
                {
                    return i;
                }
            }

            return -1;
        }

        public static IEnumerable<T> SubArray<T>(this IEnumerable<T> source, int startIndex, int length)
        {
            return source.Skip(startIndex).Take(length);
        }
    }
}
