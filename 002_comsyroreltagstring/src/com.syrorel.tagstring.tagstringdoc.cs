/*
 * Builds tagged text from parts. Tag/value pairs live in Key_Value and the untagged text in
 * Content, while KeysHided lists keys whose tags print as "[value]" without the key. ToString,
 * also used by the implicit string conversion, writes the tags in dictionary order and then
 * Content. The IDictionary members see only Key_Value, so Clear, Count and Keys leave Content and
 * KeysHided untouched.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace com.syrorel.tagstring {
	/// <summary>
	/// 一个非完整化的TagString； untagged放在tagstring的前面与之融为一体； CONTENT会放到最后进行拼接
	/// </summary>
	public class TagStringDoc : IDictionary<string, string> {
		public string Content = null;
		public readonly Dictionary<string, string> Key_Value = new Dictionary<string, string>();
		public readonly SortedSet<string> KeysHided = new SortedSet<string>();
		public TagStringDoc() { }
		/// <summary>
		/// Copies both collections, so changing the new document does not affect DOC.
		/// </summary>
		public TagStringDoc(TagStringDoc DOC) {
			Content = DOC.Content;
			Key_Value = new Dictionary<string, string>(DOC.Key_Value);
			KeysHided = new SortedSet<string>(DOC.KeysHided);
		}
		public TagStringDoc(IEnumerable<string> hidedTags) {
			foreach(var s in hidedTags) KeysHided.Add(s);
		}
		/// <summary>
		/// The cast makes this call the IEnumerable overload rather than this constructor itself.
		/// </summary>
		public TagStringDoc(params string[] hidedTags) : this((IEnumerable<string>)hidedTags) { }



		public string this[string key] {
			// Returns null for a missing key instead of throwing.
			get {
				if(Key_Value.TryGetValue(key, out var value))return value;
				else return null;
			}
			// A null, empty or whitespace value deletes the tag, so this indexer never stores a
			// blank value; Add does not apply this rule.
			set {
				if(string.IsNullOrWhiteSpace(value)) Key_Value.Remove(key);
				else if(Key_Value.ContainsKey(key)) Key_Value[key] = value;
				else Key_Value.Add(key, value);
			}
		}

		public ICollection<string> Keys => Key_Value.Keys;

		public ICollection<string> Values => Key_Value.Values;

		public int Count => Key_Value.Count;

		public bool IsReadOnly => ((ICollection<KeyValuePair<string, string>>)Key_Value).IsReadOnly;

		public void Add(string key, string value) {
			Key_Value.Add(key, value);
		}

		public void Add(KeyValuePair<string, string> item) {
			((ICollection<KeyValuePair<string, string>>)Key_Value).Add(item);
		}

		public void Clear() {
			Key_Value.Clear();
		}

		public bool Contains(KeyValuePair<string, string> item) {
			return ((ICollection<KeyValuePair<string, string>>)Key_Value).Contains(item);
		}

		public bool ContainsKey(string key) {
			return Key_Value.ContainsKey(key);
		}

		public void CopyTo(KeyValuePair<string, string>[] array, int arrayIndex) {
			((ICollection<KeyValuePair<string, string>>)Key_Value).CopyTo(array, arrayIndex);
		}

		public IEnumerator<KeyValuePair<string, string>> GetEnumerator() {
			return Key_Value.GetEnumerator();
		}

		public bool Remove(string key) {
			return Key_Value.Remove(key);
		}

		public bool Remove(KeyValuePair<string, string> item) {
			return ((ICollection<KeyValuePair<string, string>>)Key_Value).Remove(item);
		}
		public override string ToString() {
			StringBuilder sb = new StringBuilder();
			// Example: with KeysHided {"t"}, pairs t="12" and lvl="warn", and Content "msg", the
			// result is "[12][lvl:warn]msg"; a null Content adds nothing.
			foreach(var kvp in Key_Value) sb.Append(KeysHided.Contains(kvp.Key) ? "[" + kvp.Value + "]" : "[" + kvp.Key + ":" + kvp.Value + "]");
			sb.Append(Content);
			return sb.ToString();
		}

		public bool TryGetValue(string key, out string value) {
			return Key_Value.TryGetValue(key, out value);
		}

		IEnumerator IEnumerable.GetEnumerator() {
			return Key_Value.GetEnumerator();
		}
		/// <summary>
		/// Throws NullReferenceException when doc is null.
		/// </summary>
		public static implicit operator string(TagStringDoc doc) {
			return doc.ToString();
		}
	}
}
