/*
 * Exposes a key plus an existing element sequence as an IGrouping<TKey,TElement>, the type LINQ
 * GroupBy produces. Enumeration goes straight to the given sequence, and Key is computed through a
 * delegate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;

namespace com.syrorel.util.toolkit
{
    public class GroupingAdapter<TKey,TElement> : IGrouping<TKey, TElement>
    {
        [NotNull]
        private IEnumerable<TElement> Elements;
        [NotNull]
        private Func<TKey> _Key;

        /// <summary>
        /// Re-invokes the key delegate on every read, so a delegate-based key can change between
        /// reads.
        /// </summary>
        [NotNull]
        public TKey Key => _Key();

        public GroupingAdapter([NotNull] Func<TKey> key, [NotNull] IEnumerable<TElement> element)
        {
            Elements = element ?? throw new ArgumentNullException("element");
            _Key = key ?? throw new ArgumentNullException("key");
        }

        public GroupingAdapter([NotNull] TKey key, [NotNull] IEnumerable<TElement> element)
        {
            Elements = element ?? throw new ArgumentNullException("element");
            // Captures the value in a closure so every read of Key returns that same value.
            _Key = () => key;
        }

        public IEnumerator<TElement> GetEnumerator()
        {
            return Elements.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
