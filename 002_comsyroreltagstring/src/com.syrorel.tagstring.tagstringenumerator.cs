/*
 * Parses a tag string one tag per MoveNext, walking the characters once and building keys and
 * values in a shared StringBuilder. Each "[key:value]" or "[key]" yields a pair, with a null value
 * for the latter. The first character outside a tag, or any malformed tag, turns the rest of the
 * string into a single CONTENT pair, and enumeration ends after it. Dispose and Reset rewind to
 * the string's start.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace com.syrorel.tagstring {
	/// <summary>
	/// TagStringEnumerator 类用于解析字符串中的标签式语句，提供迭代器枚举标签。
	///注意使用时须调用reset资源避免资源泄漏和对象创建开销问题
	/// </summary>
	class TagStringEnumerator : IEnumerator<KeyValuePair<string, string>>  {
		private CharEnumerator stritor;
		private string key;
		private string value;
		/// <summary>
		/// True while no key has been read in the current tag, meaning the incoming characters
		/// still belong to the key.
		/// </summary>
		bool IsMachingKey=>key == null;

		private System.Text.StringBuilder sb = new StringBuilder();

		private TagStringEnumerator(string str) {
			stritor = str.GetEnumerator();
		}
		public static TagStringEnumerator Load(string str) =>new TagStringEnumerator( str);

		/// <summary>
		/// 获取迭代器当前的标签。
		/// </summary>
		public KeyValuePair<string, string> Current {
			get {
				return new KeyValuePair<string, string>(key, value);
			}
		}
		object IEnumerator.Current { get => Current; }


		public void Dispose() {
			Reset();
		}

		/// <summary>
		/// 获取用于迭代标签的迭代器。
		/// </summary>
		/// <returns>迭代器。</returns>
		public IEnumerator<KeyValuePair<string, string>> GetEnumerator() {
			return this;
		}

		/// <summary>
		/// 移动到下一个标签，返回true表示已找到下一个标签，否则返回false。
		/// </summary>
		/// <returns>如果找到下一个标签，则为true；否则为false。</returns>
		public bool MoveNext() {
			// CONTENT is always the final pair, so once it has been returned enumeration stops.
			if(key=="CONTENT") return false;
			key = null;
			value = null;
			if(stritor.MoveNext()) {
				char c = stritor.Current;
				if(c == '[') {
					while(stritor.MoveNext()) {
						c = stritor.Current;
						if(IsMachingKey) {
							if(c == ':') {
								key = sb.ToString();
								sb.Clear();
								// A key named CONTENT, or a blank key, is not taken as a tag: the
								// raw text from '[' to the end becomes CONTENT, e.g. "[ :x]y"
								// gives CONTENT="[ :x]y".
								if(key == "CONTENT" || string.IsNullOrWhiteSpace(key)) {       //在此方法不对空值、非载荷标记（如[a:a:u]）律师处理，仅转化为CONTENT
									while(stritor.MoveNext()) {
										sb.Append(stritor.Current);
									}
									value = "[" + key + ":" + sb.ToString();
									key = "CONTENT";
									return true;
								}
							} else {
								if(c == ']') {
									//没遇到冒号直接遇到右框，只有标签
									key = sb.ToString();  //给key赋值
															//可能是用户没正确将内容和标签分离的写法
									sb.Clear();
									if(key == "CONTENT" || string.IsNullOrWhiteSpace(key)) {       //在此方法不对空值、非载荷标记（如[a:a:u]）律师处理，仅转化为CONTENT
										while(stritor.MoveNext()) {
											sb.Append(stritor.Current);
										}
										value = "[" + key + "]" + sb.ToString();
										key = "CONTENT";
										return true;
									}
									// A bare tag such as "[b]" returns key "b" with value left
									// null.
									return true;
								} else {                            //不是:/]则放到键值对的key栏中累计
									sb.Append(c);
								}
							}
						} else {
							if(c == ']') {
								value = sb.ToString();
								sb.Clear();
								return true;
							}      //接下来就是匹配value的，不匹配：/；/[不太常见不处理
							else sb.Append(c);
						}
					}
					// The input ended inside a tag, and the unfinished text is returned as
					// CONTENT: "[abc" gives "[abc", and "[a:b" gives "[a:b".
					if(IsMachingKey) {
						key = "CONTENT";
						value = "[" + sb.ToString();
						return true;
					} else {       //没匹配到 说明格式为 [a:a的状况 不标准，采取兜底措施将key累积的值返回。
						value = "[" + key + ":" + sb.ToString();
						key = "CONTENT";
						return true;
					}

				} else {                // char不是左框代表内容文本                
					// Example: after "[a:1]", the rest " hi" becomes CONTENT=" hi", including any
					// later '[' characters.
					key = "CONTENT";
					sb.Clear();
					sb.Append(c);                   //缓冲已经移动的第一个字符
					while(stritor.MoveNext()) {     //遍历直到结尾
                        sb.Append(stritor.Current);     //不管是不是左框代表也是内容
					}
					value = sb.ToString();
					return true;

				}
			} else {
				return false;
			}
		}

		/// <summary>
		/// 如果要重用，强制重置枚举器，以解除资源锁定
		/// </summary>
		public void Reset() {
			// Clearing key matters, because a CONTENT key left from the last pair would make the
			// next MoveNext return false at once.
			key = null;
			value = null;
			sb.Clear();
			stritor.Reset();
		}

	}
}
