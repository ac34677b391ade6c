using System;
using System.Collections.Generic;
using System.Linq;

namespace Garlatix
{
    public static class EnumerableExtention
    {
        /// <summary>
        /// Keeps the first item seen for each key and drops later ones, preserving source order;
        /// evaluation is lazy.
        /// </summary>
        public static IEnumerable<T> Distinct<T, TKey>(this IEnumerable<T> source, Func<T, TKey> keySelector)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            if (keySelector == null)
            {
                throw new ArgumentNullException("keySelector");
            }
            // The checks above sit outside this iterator so null arguments throw at the call, not
            // at first enumeration.
            IEnumerable<T> Iterate()
            {
                var knownKeys = new HashSet<TKey>();
                foreach (var item in source)
                {
                    if (knownKeys.Add(keySelector(item)))
                    {
                        yield return item;
                    }
                }
            }
            return Iterate();
        }

        /// <summary>
        /// An out-of-range index throws before the list is changed.
        /// </summary>
        public static void Replace<T>(this IList<T> source, int index, T newItem)
        {
            if (index < 0 || index >= source.Count)
            {
                throw new IndexOutOfRangeException();
            }
            source.RemoveAt(index);
            source.Insert(index, newItem);
        }
        /// <summary>
        /// If oldItem is absent, IndexOf gives -1 and the index overload throws.
        /// </summary>
        public static void Replace<T>(this IList<T> source, T oldItem, T newItem)
        {
            var removeIndex = source.IndexOf(oldItem);
            Replace(source, removeIndex, newItem);
        }

        public static bool TryGet<T>(this IList<T> source, int index, out T item)
        {
            // item is default(T) whenever false is returned.
            item = default(T);
            if (index < 0 || index >= source.Count)
            {
                return false;
            }
            item = source[index];
            return true;
        }
    }
}
