/*
 * Helpers over sequences that take the ICollection<T> shortcut where it exists and otherwise walk
 * the enumerator.
 */
using System.Collections.Generic;

namespace com.syrorel.util
{
    public static class EnumerableExtensions
    {
        public static bool IsEmpty<T>(this IEnumerable<T> source)
        {
            // Count avoids enumerating; otherwise one MoveNext tells emptiness, and the enumerator
            // is disposed.
            if (source is ICollection<T> collection) return collection.Count == 0;
            using (var enumerator = source.GetEnumerator())
            {
                return !enumerator.MoveNext();
            }
        }

        /// <summary>
        /// Copies the elements in order into array from arrayIndex on; throws when they do not fit.
        /// </summary>
        public static void CopyTo<T>(this IEnumerable<T> source, T[] array, int arrayIndex)
        {
            if (source is ICollection<T> collection)
            {
                collection.CopyTo(array, arrayIndex);
                return;
            }

            // There is no bounds check here: the array indexer throws IndexOutOfRangeException
            // once items run past the end, after the earlier ones were written.
            foreach (var item in source)
            {
                array[arrayIndex++] = item;
            }
        }

        /// <summary>
        /// Flattens lazily, one inner sequence at a time.
        /// </summary>
        public static IEnumerable<T> SelectMany<T>(this IEnumerable<IEnumerable<T>> source)
        {
            foreach (var inner in source)
            {
                foreach (var item in inner)
                {
                    yield return item;
                }
            }
        }
    }
}
