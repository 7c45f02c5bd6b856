/*
 * Wraps an IDictionary<K,V> and passes every read straight through to it. Writes made through this
 * wrapper first consult the adding or removing filter events, then raise add, remove and change
 * events. A filter that returns false vetoes the change silently, leaving the inner dictionary as
 * it was. A null value counts as no entry, so the indexer treats null-to-value as an add,
 * value-to-null as a remove, and value-to-value as a remove plus an add. Dispose raises the
 * disposing event once and then drops every subscriber.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;


namespace com.syrorel.util.toolkit
{
    /// <summary>
    /// 带有事件功能的依赖于IDictionary接口的字典类
    /// </summary>
    /// <typeparam name="K">字典类型</typeparam>
    /// <typeparam name="V">字典类型</typeparam>
    public class EventDictionary<K, V> : IDictionary<K, V>, IDisposaEventer<EventDictionary<K, V>> where V : class
    {
        /// <summary>
        /// Changes made directly on this dictionary bypass the filters and events.
        /// </summary>
        private IDictionary<K, V> InnerDic;

        public EventDictionary(IDictionary<K,V> o)
        {
            if (o == null) throw new ArgumentNullException("o");
            InnerDic = o;
        }

        /// <summary>
        /// 添加过滤器
        /// </summary>
        public event Func<K, V, bool> AddingFliter;

        /// <summary>
        /// 删除过滤器
        /// </summary>
        public event Func<K, V, bool> RemovingFliter;

        /// <summary>
        /// 当item放入时
        /// </summary>
        public event Action<K, V> onKVPAddEvent;

        /// <summary>
        /// 当item放入时
        /// </summary>
        public event Action<V> onAddedEvent;

        /// <summary>
        /// 当item移除时
        /// </summary>
        public event Action<K, V> onKVPRemoveEvent;

        /// <summary>
        /// 当item移除时
        /// </summary>
        public event Action<V> onRemovedEvent;

        /// <summary>
        /// 当集合改变时
        /// </summary>
        public event Action onChangedEvent;

        /// <summary>
        /// Invoking a multicast Func yields only the last handler's result, so each handler in the
        /// invocation list is called separately. The walk stops at the first false, and later
        /// filters are not called. With no handlers the change passes; with handlers returning true
        /// then false, it is refused.
        /// </summary>
        private bool IsCross(Func<K, V, bool> fliter, K key, V value)
        {
            if (fliter == null) return true;
            foreach (Func<K, V, bool> item in fliter.GetInvocationList())
            {
                if (!item(key, value)) return false;
            }
            return true;
        }

        /// <summary>
        /// 当容器释放时
        /// </summary>
        public event Action<EventDictionary<K, V>> onDisposingTEvent;

        public V this[K key]
        {
            get
            {
                return InnerDic[key];
            }
            set
            {
                // Because V is a class, a missing key leaves curV null, so an absent key and a key
                // holding null are treated alike.
                InnerDic.TryGetValue(key, out V curV);
                // Null over null does nothing, so an absent key stays absent.
                if (curV == null && value == null)
                {
                }
                else if (curV == null && value != null)
                {
                    if (!IsCross(AddingFliter, key, value)) return;
                    InnerDic[key] = value;
                    onKVPAddEvent?.Invoke(key, value);
                    onAddedEvent?.Invoke(value);
                    onChangedEvent?.Invoke();
                }
                else if (curV != null && value == null)
                {
                    if (!IsCross(RemovingFliter, key, curV)) return;
                    // The key is kept with a null value rather than removed, yet removal events
                    // still fire with the old value.
                    InnerDic[key] = null;
                    onKVPRemoveEvent?.Invoke(key, curV);
                    onRemovedEvent?.Invoke(curV);
                    onChangedEvent?.Invoke();
                }
                else if (curV != null && value != null)
                {
                    // Both filters must pass: removal of the old value is checked first, and the
                    // adding filter is skipped if that check refuses.
                    if (!IsCross(RemovingFliter, key, curV) || !IsCross(AddingFliter, key, value)) return;
                    InnerDic[key] = value;
                    onKVPRemoveEvent?.Invoke(key, curV);
                    onRemovedEvent?.Invoke(curV);
                    onKVPAddEvent?.Invoke(key, value);
                    onAddedEvent?.Invoke(value);
                    onChangedEvent?.Invoke();
                }
            }
        }

        public ICollection<K> Keys => InnerDic.Keys;

        public ICollection<V> Values => InnerDic.Values;

        public int Count => InnerDic.Count;

        public bool IsReadOnly => InnerDic.IsReadOnly;

        public void Add(K key, V item)
        {
            if (!IsCross(AddingFliter, key, item)) return;
            // The events fire only after the inner Add returns, so whatever the inner dictionary
            // does with a duplicate key happens before any notification.
            InnerDic.Add(key, item);
            onKVPAddEvent?.Invoke(key, item);
            onAddedEvent?.Invoke(item);
            onChangedEvent?.Invoke();
        }

        public void Add(KeyValuePair<K, V> item)
        {
            // Routed through the keyed Add so the adding filter and events apply to pairs as well.
            this.Add(item.Key, item.Value);
        }

        public void Clear()
        {
            // The snapshot keeps each removed pair available for the removal events. The removing
            // filter is not consulted, and the changed event fires even when the dictionary was
            // already empty.
            var vs = InnerDic.ToArray();
            InnerDic.Clear();
            foreach (var item in vs)
            {
                onKVPRemoveEvent?.Invoke(item.Key, item.Value);
                onRemovedEvent?.Invoke(item.Value);
            }
            onChangedEvent?.Invoke();
        }

        public bool Contains(KeyValuePair<K, V> item)
        {
            return InnerDic.Contains(item);
        }

        public bool ContainsKey(K key)
        {
            return InnerDic.ContainsKey(key);
        }

        public void CopyTo(KeyValuePair<K, V>[] array, int arrayIndex)
        {
            InnerDic.CopyTo(array, arrayIndex);
        }

        public IEnumerator<KeyValuePair<K, V>> GetEnumerator()
        {
            return InnerDic.GetEnumerator();
        }

        public bool Remove(K key)
        {
            if (InnerDic.TryGetValue(key, out V v))
            {
                // A refusal returns false just as a missing key does, so callers cannot tell the
                // two apart.
                if (!IsCross(RemovingFliter, key, v))return false;
                InnerDic.Remove(key);
                onKVPRemoveEvent?.Invoke(key, v);
                onRemovedEvent?.Invoke(v);
                onChangedEvent?.Invoke();
                return true;
            }
            return false;
        }

        public bool Remove(KeyValuePair<K, V> item)
        {
            if (InnerDic.TryGetValue(item.Key, out V v))
            {
                // With V a class, != compares references, so an equal but distinct value object
                // does not match and nothing is removed.
                if (item.Value != v) return false;
                if (!IsCross(RemovingFliter, item.Key, v)) return false;
                InnerDic.Remove(item.Key);
                onKVPRemoveEvent?.Invoke(item.Key, v);
                onRemovedEvent?.Invoke(v);
                onChangedEvent?.Invoke();
                return true;
            }
            return false;
        }

        public bool TryGetValue(K key, out V value)
        {
            return InnerDic.TryGetValue(key, out value);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return InnerDic.GetEnumerator();
        }

        public bool IsDisposed { get; private set; }

        public void Dispose()
        {
            if (IsDisposed) return;
            IsDisposed = true;
            // Subscribers are notified while they are still attached; afterwards every event is
            // cleared. The inner dictionary and its contents are left untouched.
            onDisposingTEvent?.Invoke(this);
            onDisposingTEvent = null;
            AddingFliter=null;
            RemovingFliter = null;
            onKVPAddEvent = null;
            onAddedEvent = null;
            onKVPRemoveEvent = null;
            onRemovedEvent = null;
            onChangedEvent = null;
        }

        public override string ToString()
        {
            return InnerDic.ToString();
        }
    }
}
