/*
 * Wraps a string so that each GetEnumerator call makes a new TagStringEnumerator, parsing the text
 * afresh each time, so the result can be enumerated repeatedly.
 */
using System.Collections;
using System.Collections.Generic;

namespace com.syrorel.tagstring {
	class TagStringEnumable : IEnumerable<KeyValuePair<string, string>> {
		private string str;
		public TagStringEnumable(string str)  {
			this.str = str;
		}
		public IEnumerator<KeyValuePair<string, string>> GetEnumerator() {
			return TagStringEnumerator.Load(str);
		}
		System.Collections.IEnumerator IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}
	}
}
