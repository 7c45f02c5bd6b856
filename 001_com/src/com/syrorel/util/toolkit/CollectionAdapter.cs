/*
 * Presents any IEnumerable<T> as an ICollection<T> without copying it, answering every member
 * through LINQ over the held sequence. Add, Clear and Remove replace that sequence with a new
 * deferred query built on the old one. Count and Contains therefore re-enumerate the whole chain
 * on each call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;


namespace com.syrorel.util.toolkit
{
    /// <summary>
    /// 将Enumable转包装为Collection
    /// </summary>
    public class CollectionAdapter<T>:ICollection<T>
    {
        private IEnumerable<T> vs;

        public CollectionAdapter([NotNullAttribute] IEnumerable<T> vs)
        {
            this.vs = vs ?? throw new ArgumentNullException("vs");
        }

        public int Count => vs.Count();

        public bool IsReadOnly => true;

        public void Add(T item)
        {
            // Append is deferred, so each Add layers one more lazy iterator over the previous
            // sequence. Nothing is evaluated until the collection is enumerated.
            vs = vs.Append(item);
        }

        public void Clear()
        {
            vs = Enumerable.Empty<T>();
        }

        public bool Contains(T item)
        {
            return vs.Contains(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            vs.CopyTo(array, arrayIndex);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return vs.GetEnumerator();
        }

        public bool Remove(T item)
        {
            if (vs.Contains(item))
            {
                // Counts the elements before the first one equal under the default comparer, then
                // keeps everything except that single position. For example, removing a from
                // [a,b,a] gives index 0, and Take(0) plus Skip(1) yields [b,a].
                var index = vs.TakeWhile(v => !EqualityComparer<T>.Default.Equals(v, item)).Count();
                vs = vs.Take(index).Concat(vs.Skip(index + 1));
                return true;
            }
            else
                return false;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return vs.GetEnumerator();
        }
    }
}
