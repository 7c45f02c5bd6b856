// Stand-in for Collections.Pooled (PooledList, PooledDictionary): plain BCL collections with the members the project calls.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Collections.Pooled
{
    public enum ClearMode { Always }

    public class PooledList<T> : List<T>, IDisposable
    {
        public PooledList() { }
        public PooledList(ClearMode clearMode) { }
        public PooledList(IEnumerable<T> collection) : base(collection) { }

        /// <summary>The live elements, as a span over the list's storage.</summary>
        public Span<T> Span => CollectionsMarshal.AsSpan(this);

        public void Dispose()
        {
            Clear();
            Capacity = 0;
        }
    }

    public class PooledDictionary<TKey, TValue> : Dictionary<TKey, TValue>, IDisposable
    {
        public void Dispose() => Clear();
    }

    public static class PooledExtensions
    {
        public static PooledList<T> ToPooledList<T>(this IEnumerable<T> items) => new PooledList<T>(items);
    }
}
