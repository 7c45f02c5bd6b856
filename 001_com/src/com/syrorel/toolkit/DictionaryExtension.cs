/*
 * Provides a shared empty read-only dictionary per key/value type pair. It also provides a
 * read-only dictionary over an array of key/value pairs, where every lookup is a linear scan in
 * array order. Extension methods build that array-backed dictionary from arrays, sequences of
 * pairs or tuples.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace com.syrorel.toolkit {
    public static class DictionaryUtil<TK, TV> {
        /// <summary>
        /// One SortedList is created for each closed TK,TV pair and shared by all callers through
        /// the read-only interface.
        /// </summary>
        static DictionaryUtil() => Empty = new SortedList<TK, TV>();
        public static readonly IReadOnlyDictionary<TK, TV> Empty;
    }

    public class ReadOnlyKeyValuePairArray<K, V> : IReadOnlyDictionary<K, V> {
        private KeyValuePair<K, V>[] KeysData;
        
        public ReadOnlyKeyValuePairArray(KeyValuePair<K, V>[] source) {
            // The caller's array is stored as is, so later writes to that array show through this
            // dictionary.
            KeysData = source;
        }

        public ReadOnlyKeyValuePairArray(IEnumerable<(K Key, V Value)> source) {
            // Tuples are materialized once here, so the source sequence is enumerated only a
            // single time.
            KeysData = source.Select(v => new KeyValuePair<K, V>(v.Key, v.Value)).ToArray();
        }

        public IEnumerator<KeyValuePair<K, V>> GetEnumerator() {
            return KeysData.AsEnumerable().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return KeysData.GetEnumerator();
        }

        public int Count {
            get { return KeysData.Length; }
        }

        public bool ContainsKey(K key) {
            // Uses Key.Equals, not an IEqualityComparer, and scans the whole array until a match
            // is found.
            return KeysData.Any(v => v.Key.Equals(key));
        }

        public bool TryGetValue(K key, out V value) {
            // With duplicate keys, the first pair in array order wins; this also holds for the
            // indexer.
            foreach (var keyValuePair in this.KeysData) {
                if (keyValuePair.Key.Equals(key)) {
                    value = keyValuePair.Value;
                    return true;
                }
            }

            value = default;
            return false;
        }

        public V this[K key] {
            // An absent key makes First throw InvalidOperationException rather than
            // KeyNotFoundException.
            get { return KeysData.First(v => v.Key.Equals(key)).Value; }
        }

        public IEnumerable<K> Keys {
            get { return KeysData.Select(v => v.Key); }
        }

        public IEnumerable<V> Values {
            get { return KeysData.Select(v => v.Value); }
        }
    }
    
    public static class KeyValuePairExtension {
        public static ReadOnlyKeyValuePairArray<K, V> ToKeyValuePairArray<K, V>(this KeyValuePair<K, V>[] source) {
            return new ReadOnlyKeyValuePairArray<K, V>(source);
        }

        public static ReadOnlyKeyValuePairArray<K, V> ToKeyValuePairArray<K, V>(this IEnumerable<KeyValuePair<K, V>> source) {
            // Copies the sequence into a new array, unlike the array overload above.
            return new ReadOnlyKeyValuePairArray<K, V>(source.ToArray());
        }

        /// <summary>
        /// Without this on the parameter, this overload is called as a plain static method.
        /// </summary>
        public static ReadOnlyKeyValuePairArray<K, V> ToKeyValuePairArray<K, V>(IEnumerable<(K Key, V Value)> source) {
            return new ReadOnlyKeyValuePairArray<K, V>(source);
        }
    }
}
