/*
 * Stores tag/value pairs parsed from text shaped like "[key:value][key]content" in a private
 * Dictionary, and exposes them through both the generic and the non-generic dictionary interfaces,
 * each member forwarding to that dictionary. Load feeds the pairs produced by TagStringEnumerator
 * into the dictionary. ToString rebuilds the text with the tags first and the CONTENT entry last.
 * Static helpers parse a string without building an instance, once (GetEnumerator) or repeatably
 * (GetEnumerable). Other helpers test whether text starts with a tag and strip a named tag from
 * the leading run of tags.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace com.syrorel.tagstring {
	/// <summary>
	/// TagString类用于解析和处理带有标签的字符串。
	/// </summary>
	public class TagString : IDictionary, IDictionary<string, string> {
		/// <summary>
		/// Tag keys, plus one value text, offered to callers; the members of this class themselves
		/// refer only to CONTENT and the literal "NAME".
		/// </summary>
		public const string tag_notic = "notice", tag_info = "info", tag_warn = "warn",
		tag_assert = "assert", tag_error = "error", tag_innerError = "innerError", tag_value_errorinnextlog = "Exception is in following log",
		tag_errormsg = "errormsg",
		tag_u3dobj = "UnityEngine.Object", tag_url= "url", tag_buff= "buff", tag_file = "file",
		tag_result = "result", tag_func= "func";
		/// <summary>
		/// Key under which the text after the tags is stored; ToString writes this entry last,
		/// after every other tag.
		/// </summary>
		public const string tag_CONTENT = "CONTENT";
		/// <summary>
		/// Backing store for every member; it holds one value per key, so Load and Add throw on a
		/// repeated tag.
		/// </summary>
		private Dictionary<string, string> tag_value = new Dictionary<string, string>();
		/// <summary>
		/// 构造函数，创建一个TagString实例。
		/// </summary>
		public TagString() { }
		/// <summary>
		/// Pairs go in through Add, so input with a tag twice, such as "[a:1][a:2]", throws
		/// ArgumentException. Example: "[a:1][b]hi" gives a="1", b=null and CONTENT="hi". The
		/// foreach disposes the enumerator, which rewinds it.
		/// </summary>
		public static TagString Load(string str) {
			var tagString = new TagString();
			var iterator = TagStringEnumerator.Load(str);
			foreach (var kv in iterator) tagString.tag_value.Add(kv.Key, kv.Value);
			return tagString;
		}

		/// <summary>
		/// 通过字符串索引器获取或设置标签的值。
		/// </summary>
		/// <param name="key">标签的键。</param>
		/// <returns>标签的值。</returns>
		public string this[string key] {
			get {
				// Throws KeyNotFoundException for a missing key; use TryGetValue or Name when the
				// tag may be absent.
				return tag_value[key];
			}
			set {
				tag_value[key] = value;
			}
		}

		/// <summary>
		/// 通过任意对象索引器获取或设置标签的值。
		/// </summary>
		/// <param name="key">标签的键。</param>
		/// <returns>标签的值。</returns>
		public object this[object key] {
			// Through the non-generic interface, get returns null for a missing or non-string key,
			// and set throws ArgumentException unless key and value are strings.
			get {
				return ((IDictionary)tag_value)[key];
			}
			set {
				((IDictionary)tag_value)[key] = value;
			}
		}

		/// <summary>
		/// 获取TagString中的所有标签键。
		/// </summary>
		public ICollection<string> Keys => tag_value.Keys;

		/// <summary>
		/// 获取TagString中的所有标签值。
		/// </summary>
		public ICollection<string> Values => tag_value.Values;

		/// <summary>
		/// 获取TagString中的标签数量。
		/// </summary>
		public int Count => tag_value.Count;

		/// <summary>
		/// 获取一个值，表示TagString是否为只读集合。
		/// </summary>
		public bool IsReadOnly => ((ICollection<KeyValuePair<string, string>>)tag_value).IsReadOnly;

		/// <summary>
		/// 获取一个值，表示TagString是否具有固定大小。
		/// </summary>
		public bool IsFixedSize => ((IDictionary)tag_value).IsFixedSize;

		/// <summary>
		/// 获取一个值，表示对TagString的访问是否同步。
		/// </summary>
		public bool IsSynchronized => ((ICollection)tag_value).IsSynchronized;

		/// <summary>
		/// 获取可用于同步访问TagString的对象。
		/// </summary>
		public object SyncRoot => ((ICollection)tag_value).SyncRoot;

		ICollection IDictionary.Keys => ((IDictionary)tag_value).Keys;

		ICollection IDictionary.Values => ((IDictionary)tag_value).Values;

		/// <summary>
		/// 添加一个标签键值对。
		/// </summary>
		/// <param name="key">标签的键。</param>
		/// <param name="value">标签的值。</param>
		public void Add(string key, string value) {
			tag_value.Add(key, value);
		}

		/// <summary>
		/// 添加一个标签键值对。
		/// </summary>
		/// <param name="item">标签的键值对。</param>
		public void Add(KeyValuePair<string, string> item) {
			((ICollection<KeyValuePair<string, string>>)tag_value).Add(item);
		}

		/// <summary>
		/// 添加一个标签键值对。
		/// </summary>
		/// <param name="key">标签的键。</param>
		/// <param name="value">标签的值。</param>
		public void Add(object key, object value) {
			((IDictionary)tag_value).Add(key, value);
		}

		/// <summary>
		/// 清除TagString中的所有标签。
		/// </summary>
		public void Clear() {
			tag_value.Clear();
		}

		/// <summary>
		/// 检查TagString中是否包含指定的标签键值对。
		/// </summary>
		/// <param name="item">要检查的标签键值对。</param>
		/// <returns>如果包含指定的标签键值对，则为true，否则为false。</returns>
		public bool Contains(KeyValuePair<string, string> item) {
			return ((ICollection<KeyValuePair<string, string>>)tag_value).Contains(item);
		}

		/// <summary>
		/// 检查TagString中是否包含指定的标签键。
		/// </summary>
		/// <param name="key">要检查的标签键。</param>
		/// <returns>如果包含指定的标签键，则为true，否则为false。</returns>
		public bool Contains(object key) {
			return ((IDictionary)tag_value).Contains(key);
		}

		/// <summary>
		/// 检查TagString中是否包含指定的标签键。
		/// </summary>
		/// <param name="key">要检查的标签键。</param>
		/// <returns>如果包含指定的标签键，则为true，否则为false。</returns>
		public bool ContainsKey(string key) {
			return tag_value.ContainsKey(key);
		}

		/// <summary>
		/// 将TagString中的标签复制到一个数组中。
		/// </summary>
		/// <param name="array">目标数组。</param>
		/// <param name="arrayIndex">数组中的起始索引。</param>
		public void CopyTo(KeyValuePair<string, string>[] array, int arrayIndex) {
			((ICollection<KeyValuePair<string, string>>)tag_value).CopyTo(array, arrayIndex);
		}

		public void CopyTo(System.Array array, int index) {
			((ICollection)tag_value).CopyTo(array, index);
		}

		/// <summary>
		/// 获取一个用于迭代TagString标签的枚举器。
		/// </summary>
		/// <returns>枚举器。</returns>
		public IEnumerator<KeyValuePair<string, string>> GetEnumerator() {
			return ((IEnumerable<KeyValuePair<string, string>>)tag_value).GetEnumerator();
		}

		/// <summary>
		/// 删除一个标签。
		/// </summary>
		/// <param name="key">要删除的标签的键。</param>
		/// <returns>如果标签已成功删除，则为true，否则为false。</returns>
		public bool Remove(string key) {
			return tag_value.Remove(key);
		}

		/// <summary>
		/// 删除一个标签。
		/// </summary>
		/// <param name="item">要删除的标签的键值对。</param>
		/// <returns>如果标签已成功删除，则为true，否则为false。</returns>
		public bool Remove(KeyValuePair<string, string> item) {
			return ((ICollection<KeyValuePair<string, string>>)tag_value).Remove(item);
		}

		/// <summary>
		/// 删除一个标签。
		/// </summary>
		/// <param name="key">要删除的标签的键。</param>
		public void Remove(object key) {
			((IDictionary)tag_value).Remove(key);
		}

		/// <summary>
		/// 尝试获取指定键的值。
		/// </summary>
		/// <param name="key">标签键。</param>
		/// <param name="value">输出参数，用于存储标签的值。</param>
		/// <returns>如果标签存在，则为true，否则为false。</returns>
		public bool TryGetValue(string key, out string value) {
			return tag_value.TryGetValue(key, out value);
		}

		/// <summary>
		/// 对使用非泛型迭代器接口继承接口（/否则非泛型无法枚举）当前实例生成的标签和内容的迭代器。
		/// </summary>
		/// <returns>迭代器。</returns>
		IEnumerator IEnumerable.GetEnumerator() {
			return ((IEnumerable)tag_value).GetEnumerator();
		}

		/// <summary>
		/// 获取一个非泛型的标签枚举迭代器。
		/// </summary>
		/// <returns>非泛型的标签枚举迭代器。</returns>
		IDictionaryEnumerator IDictionary.GetEnumerator() {
			return ((IDictionary)tag_value).GetEnumerator();
		}
		/// <summary>
		/// 重写ToString方法，将TagString转换为字符串表示形式。
		/// </summary>
		/// <returns>字符串表示形式。</returns>
		public override string ToString() {
			// Example: entries CONTENT="hi" and a="1" yield "[a:1]hi", and a null value prints as
			// "[b:]"; tags come out in the dictionary's enumeration order.
			StringBuilder sb = new StringBuilder();
			string content;
			foreach (var kvp in tag_value) {
				// CONTENT is skipped here so that it is appended after all tags, wherever it sits
				// in the dictionary.
				if (kvp.Key == tag_CONTENT) { } else
					sb.Append("[" + kvp.Key + ":" + kvp.Value + "]");
			}
			if (tag_value.TryGetValue(tag_CONTENT, out content)) {
				sb.Append(content);
			}
			return sb.ToString();
		}
		/// <summary>
		/// 获取一个非泛型的标签枚举迭代器。
		/// </summary>
		/// <param name="str">要分析的标签式语句</param>
		/// <returns>非泛型的标签枚举迭代器。</returns>
		public static IEnumerator GetEnumerator(string str) {
			// Returns one enumerator that parses lazily, one tag per MoveNext, and is not tied to
			// any TagString instance.
			return TagStringEnumerator.Load(str);
		}
		/// <summary>
		/// 获取一个泛型的标签IEnumerable接口，以说明可以多次生成迭代器
		/// </summary>
		/// <param name="str">要分析的标签式语句</param>
		/// <returns>泛型的标签IEnumerable接口。</returns>
		public static IEnumerable<KeyValuePair<string, string>> GetEnumerable(string str) {
			// Each enumeration of the result starts a fresh parse of str, so it can be looped over
			// more than once.
			return new TagStringEnumable(str);
		}
		/// <summary>
		/// 获取NAME标签的值，不存在时返回null
		/// </summary>
		public string Name {
			get {
				// A missing NAME tag yields null rather than the exception the string indexer
				// would throw.
				if (tag_value.TryGetValue("NAME", out var name)) {
					return name;
				} else return null;
			}
		}

		/// <summary>
		/// 判断输入字符串是否是标签式语句，若是返回true;
		/// </summary>
		/// <param name="str"></param>
		/// <returns></returns>
		public static bool IsTagString(string str) {
			// The first char must be '[' and the first ']' must sit at index 2 or later, so "[]x"
			// and "x[a]" fail while "[a]" passes; no colon is required.
			return str != null && str != "" && str[0] == '[' && str.IndexOf(']') > 1;
		}
		public static bool IsTagString(object str) {
			return !(str is string) ? false : IsTagString(str.ToString());
		}
		public static string RemoveTag(string tag, string tagstring, bool ignorecase) {
			// The lookbehind lets a match start only where everything before it is a run of
			// bracketed tags from the string's start, so removing "b" from "[a:1][b:2]x[b:3]"
			// gives "[a:1]x[b:3]". The tag must be followed by ':' or ']', so "b" leaves "[bc:1]"
			// alone. tag is inserted unescaped and is read as regex syntax.
			return ignorecase ?
				System.Text.RegularExpressions.Regex.Replace(tagstring, @"(?<=^(\[[^\]]*])*)\[" + tag + @"(:[^\]]*)?]", "",
				System.Text.RegularExpressions.RegexOptions.CultureInvariant | System.Text.RegularExpressions.RegexOptions.IgnoreCase) :
				System.Text.RegularExpressions.Regex.Replace(tagstring, @"(?<=^(\[[^\]]*])*)\[" + tag + @"(:[^\]]*)?]", "");
		}
		public static string RemoveTag(string tag, string tagstring) {
			// Matches case-insensitively, so "B" also removes "[b:2]".
			return RemoveTag(tag, tagstring, true);
		}
	}
}
