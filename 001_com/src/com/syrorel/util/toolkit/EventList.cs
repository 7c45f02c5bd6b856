/*
 * Wraps an IList<T>, which is a new List<T> by default, and raises per-item added and removed
 * events plus a changed event for each successful operation. Filter events are consulted first and
 * can veto any addition or removal. Both the generic and the non-generic IList interfaces are
 * served, with the object-based members casting to T and reusing the generic paths. Add, Insert
 * and the range calls silently do nothing once disposed. Dispose fires the disposing event,
 * optionally disposes the items, clears the list while removal handlers are still attached, and
 * then detaches every handler.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;



namespace com.syrorel.util.toolkit
{
    public class EventStructList<T> where T:class
    {
        public EventStructList()
        {
       
        }

       
    }

    /// <summary>
    /// 带有事件通知功能的类
    /// </summary>
    public class EventList<T>:ICollection<T>,IDisposaEventer<EventList<T>>, IList<T>, IReadOnlyList<T>,IList where T : class
    {
        /// <summary>
        /// Public and readonly: edits made directly on InnerLst skip the filters and raise no
        /// events.
        /// </summary>
        public readonly IList<T> InnerLst;

        public bool IsDisposed { get; private set; }=false;

        /// <summary>
        /// 当Dispose时是否直接释放掉集合中的item 
        /// </summary>
        public bool IsDisposeAllItemOnDisposing = false;

        public EventList(IList<T> value)
        {
            if (value == null) throw new ArgumentNullException("value");
            this.InnerLst = value;
        }

        /// <summary>
        /// Wraps a fresh List&lt;T&gt;, so the list starts empty.
        /// </summary>
        public EventList() : this(new List<T>())
        {
        }

        public event Action onChangedEvent;
        public event Action<T> onAddedEvent;
        public event Action<T> onRemovedEvent;
        
        /// <summary>
        /// Every subscribed filter must return true for an item to be added or removed; the IsCross
        /// helpers evaluate them one at a time.
        /// </summary>
        public event Func<T, bool> onAddingFliter;
        public event Func<T, bool> onRemovingFliterEvent;
        
        /// <summary>
        /// 当容器释放时
        /// </summary>
        public event Action<EventList<T>> onDisposingTEvent;

        public T this[int index]
        {
            get
            {
                return InnerLst[index];
            }
            set
            {
                // Reading the current element first means an out-of-range index throws from the
                // inner list before any filter runs.
                T curV = InnerLst[index];
                if (curV == null && value == null)
                {
                }
                else if (curV == null && value != null)
                {
                    if (!IsCrossAddingFliter(value)) return;
                    InnerLst[index] = value;
                    onAddedEvent?.Invoke(value);
                    onChangedEvent?.Invoke();
                }
                else if (curV != null && value == null)
                {
                    if (!IsCrossRemovingFliter(curV)) return;
                    InnerLst[index] = null;
                    onRemovedEvent?.Invoke(curV);
                    onChangedEvent?.Invoke();
                }
                else if (curV != null && value != null)
                {
                    // A replacement needs approval from both the removing and the adding filter.
                    // It then reports the old item as removed and the new one as added.
                    if (!IsCrossRemovingFliter(curV) || !IsCrossAddingFliter(value)) return;
                    InnerLst[index] = value;
                    onRemovedEvent?.Invoke(curV);
                    onAddedEvent?.Invoke(value);
                    onChangedEvent?.Invoke();
                }
            }
        }

        public int Count => InnerLst.Count;

        public bool IsReadOnly => InnerLst.IsReadOnly;

        /// <summary>
        /// Throws NotSupportedException when the wrapped list does not also implement the
        /// non-generic IList.
        /// </summary>
        public bool IsFixedSize => (InnerLst as IList ?? throw new NotSupportedException()).IsFixedSize;

        public bool IsSynchronized => (InnerLst as ICollection ).IsSynchronized;

        public object SyncRoot => (InnerLst as ICollection).SyncRoot;

        /// <summary>
        /// Writes through the non-generic indexer are ignored after Dispose. A value that is not a
        /// T fails the cast with InvalidCastException.
        /// </summary>
        object IList.this[int index] { get => this[index]; set { if (!IsDisposed) this[index]=(T)value ; } }

        public void Add(T item)
        {
            // A disposed list or a refused item makes Add a silent no-op, and no event fires.
            if (IsDisposed||!IsCrossAddingFliter(item)) return;
            InnerLst.Add(item);
            onAddedEvent?.Invoke(item);
            onChangedEvent?.Invoke();
        }

        /// <summary>
        /// 放入
        /// </summary>
        public void AddWithoutFilter(T item)
        {
            if (IsDisposed) return;
            InnerLst.Add(item);
            onAddedEvent?.Invoke(item);
            onChangedEvent?.Invoke();
        }

        /// <summary>
        /// 批量加入
        /// </summary>
        public void AddRange(IEnumerable<T> ts)
        {
            // Raises onAddedEvent per accepted item but onChangedEvent only once at the end. For
            // example, adding [a,b,c] with b refused gives Added(a), Added(c), then one Changed.
            if (IsDisposed) return;
            if (ts == null) return;
            bool IsNotify = false;
            foreach (T item in ts)
            {
                if (!IsCrossAddingFliter(item)) continue;
                InnerLst.Add(item);
                onAddedEvent?.Invoke(item);
                IsNotify = true;
            }
            if (IsNotify)
                onChangedEvent?.Invoke();
        }

        public void Clear()
        {
            // Clear ignores the removing filter and the disposed flag. The snapshot lets each
            // removed item be reported, and Changed fires only if something was there.
            T[] vs = InnerLst.ToArray();
            InnerLst.Clear();
            foreach (var item in vs)
            {
                onRemovedEvent?.Invoke(item);
            }
            if(vs.Length!=0)
                onChangedEvent?.Invoke();
        }

        /// <summary>
        /// Items the filter refuses stay in the list. Remove takes the first equal occurrence, so a
        /// list [a,a] loses one a per snapshot entry.
        /// </summary>
        public void ClearWithFliter()
        {
            T[] vs = InnerLst.ToArray();
          
            bool IsNotify = false;
            foreach (var item in vs)
            {
                if (!IsCrossRemovingFliter(item))
                    continue;
                InnerLst.Remove(item);
                onRemovedEvent?.Invoke(item);
                if (!IsNotify) IsNotify = true;
            }
            if (IsNotify)
                onChangedEvent?.Invoke();
        }

        public bool Contains(T item)
        {
            return InnerLst.Contains(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            InnerLst.CopyTo(array, arrayIndex);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return this.InnerLst.GetEnumerator();
        }

        public int IndexOf(T item)
        {
            return this.InnerLst.IndexOf(item);
        }

        public void Insert(int index, T item)
        {
            if (IsDisposed) return;
            if (!IsCrossAddingFliter(item)) return;
            this.InnerLst.Insert(index, item);
            onAddedEvent?.Invoke(item);
            onChangedEvent?.Invoke();
        }

        /// <summary>
        /// 移除
        /// </summary>
        public bool Remove(T item)
        {
            // The filter runs before knowing whether the item is present, so it can see items that
            // are absent. False means refused or not found.
            if (!IsCrossRemovingFliter(item))return false;
            bool IsSuc = InnerLst.Remove(item);
            if (IsSuc)
            {
                onRemovedEvent?.Invoke(item);
                onChangedEvent?.Invoke();
            }
            return IsSuc;
        }

        /// <summary>
        /// 批量移除
        /// </summary>
        public bool RemoveRange(IEnumerable<T> ts)
        {
            
            // Returns true when at least one item was removed, which is also the condition for the
            // single changed event.
            if (IsDisposed) return false;
            if (ts == null) return false;
            bool IsNotify = false;
            foreach (T item in ts)
            {
               
                if (!IsCrossRemovingFliter(item)) continue;
                bool IsSuc = InnerLst.Remove(item);
                if (IsSuc)
                {
                    onRemovedEvent?.Invoke(item);
                    if (!IsNotify) IsNotify = true;
                }
                   
            }
            if(IsNotify)
                onChangedEvent?.Invoke();
            return IsNotify;
        }

        public void RemoveAt(int index)
        {
            
            // An out-of-range index is ignored rather than thrown.
            if (index >= InnerLst.Count || index < 0) return;
            T item = InnerLst[index];
            // A null slot is removed without consulting the filter and without onRemovedEvent;
            // only the changed event fires.
            if (item == null)
            {
                InnerLst.RemoveAt(index);
                onChangedEvent?.Invoke();
                return;
            }
            if (!IsCrossRemovingFliter(item)) return;
            InnerLst.RemoveAt(index);
            onRemovedEvent?.Invoke(item);
            onChangedEvent?.Invoke();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.InnerLst.GetEnumerator();
        }

        /// <summary>
        /// Follows the same per-handler walk as the dictionary's IsCross: a null event passes, and
        /// the first false refuses.
        /// </summary>
        private bool IsCrossAddingFliter(T item)
        {
            if (onAddingFliter == null) return true;
            foreach (Func<T, bool> func in onAddingFliter.GetInvocationList())
            {
                if (!func(item)) return false;
            }
            return true;
        }

        private bool IsCrossRemovingFliter(T item)
        {
            if (onRemovingFliterEvent == null) return true;
            foreach (Func<T, bool> func in onRemovingFliterEvent.GetInvocationList())
            {
                if (!func(item)) return false;
            }
            return true;
        }

        /// <summary>
        /// Returns -1 when disposed or refused. Otherwise it returns the index the inner
        /// non-generic Add reports, and events fire only when that index is not -1.
        /// </summary>
        int IList.Add(object value)
        {
            if (IsDisposed|| !IsCrossAddingFliter((T)value)) return -1;
            int index = (InnerLst as IList).Add(value);
            if (index != -1)
            {
                onAddedEvent?.Invoke((T)value);
                onChangedEvent?.Invoke();
            }
            return index;
        }

        public bool Contains(object value)
        {
            return  InnerLst.Contains(value);
        }

        /// <summary>
        /// Casts to T, so a value of another type throws InvalidCastException instead of returning
        /// -1.
        /// </summary>
        public int IndexOf(object value)
        {
            return InnerLst.IndexOf((T)value);
        }

        void IList.Insert(int index, object value)
        {
            Insert(index, (T)value);
        }

        void IList.Remove(object value)
        {
            Remove((T)value);
        }

        public void CopyTo(Array array, int index)
        {
            (InnerLst as ICollection).CopyTo(array, index);
        }

        public void Dispose()
        {
            
            if (IsDisposed) return;
            IsDisposed = true;
            // Subscribers to the disposing event still see the full list here.
            onDisposingTEvent?.Invoke(this);
            onDisposingTEvent = null;
            // Items are disposed before Clear runs, so removal handlers receive items that are
            // already disposed when this flag is set.
            if (IsDisposeAllItemOnDisposing)
            {
                foreach (var item in InnerLst.ToArray())
                {
                    (item as IDisposable)?.Dispose();
                }
            }
            // Clear runs while the added, removed and changed handlers are still attached, so
            // subscribers get a removal notice for every item before they are detached.
            this.Clear();
            this.onAddingFliter = null;
            this.onRemovingFliterEvent = null;
            this.onAddedEvent = null;
            this.onRemovedEvent = null;
            this.onChangedEvent = null;
        }
    }
}
