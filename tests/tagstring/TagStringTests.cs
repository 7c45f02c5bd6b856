/*
 * Tests a format in which a string opens with bracketed tags, [key:value] or a bare [key],
 * followed by free content. Parsing, enumeration, round-tripping through ToString, tag removal and
 * the TagStringDoc wrapper are all checked against literal strings. Only the tags before the
 * content count. A malformed bracket ends tag parsing and stays in the content as written.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using com.syrorel.tagstring;
using Xunit;

namespace tests.tagstring {
	public class TagStringTests {
		/// <summary>
		/// Renders a null value as "null", so a bare [a] ("a=null") can be told apart from an empty
		/// [b:] ("b="); an empty sequence gives "".
		/// </summary>
		static string Pairs(IEnumerable<KeyValuePair<string, string>> e) => string.Join("|", e.Select(kv => kv.Key + "=" + (kv.Value ?? "null")));

		[Fact]
		public void LoadParsesTagsAndContentAndWritesThemBack() {
			var ts = TagString.Load("[info:hello][warn:w]some [x:y] text");
			Assert.Equal("hello", ts[TagString.tag_info]);
			Assert.Equal("w", ts[TagString.tag_warn]);
			// Once content has begun, later brackets such as [x:y] stay part of the content.
			Assert.Equal("some [x:y] text", ts[TagString.tag_CONTENT]);
			Assert.Equal(3, ts.Count);
			Assert.Equal("[info:hello][warn:w]some [x:y] text", ts.ToString());
		}

		[Theory]
		[InlineData("", "")]
		[InlineData("plain", "CONTENT=plain")]
		[InlineData("[a]rest", "a=null|CONTENT=rest")]
		[InlineData("[a:1][b:]", "a=1|b=")]
		[InlineData("[a:1]x[b:2]", "a=1|CONTENT=x[b:2]")]
		public void GetEnumerableSplitsTagsFromContent(string s, string expected) {
			var e = TagString.GetEnumerable(s);
			Assert.Equal(expected, Pairs(e));
			// A second pass must give the same result, so the sequence has to restart rather than
			// be used up.
			Assert.Equal(expected, Pairs(e));
		}

		[Theory]
		[InlineData("[b:2")]
		[InlineData("[CONTENT:v]x")]
		[InlineData("[]x")]
		[InlineData("[abc")]
		public void MalformedTagBecomesContentVerbatim(string malformed) {
			// For "[a:1][b:2" the tag a parses, then the unclosed "[b:2" becomes the content
			// whole; a CONTENT key and an empty key are treated the same way.
			Assert.Equal("a=1|CONTENT=" + malformed, Pairs(TagString.GetEnumerable("[a:1]" + malformed)));
		}

		[Fact]
		public void NonGenericEnumeratorResetsAndRestarts() {
			var it = TagString.GetEnumerator("[a:1]x");
			Assert.True(it.MoveNext());
			// The first step yields tag a and the second yields the content "x".
			Assert.True(it.MoveNext());
			Assert.False(it.MoveNext());
			it.Reset();
			Assert.True(it.MoveNext());
			Assert.Equal(new KeyValuePair<string, string>("a", "1"), it.Current);
		}

		[Fact]
		public void LoadRejectsRepeatedTag() {
			Assert.Throws<ArgumentException>(() => TagString.Load("[a:1][a:2]"));
		}

		[Fact]
		public void ToStringPutsContentLast() {
			var ts = new TagString();
			ts[TagString.tag_CONTENT] = "body";
			ts["k"] = "v";
			Assert.Equal("[k:v]body", ts.ToString());
		}

		[Fact]
		public void DocWritesHiddenKeysAsBareValuesAndDropsBlankValues() {
			var doc = new TagStringDoc("NAME");
			doc["NAME"] = "Bob";
			doc["lv"] = "3";
			doc["gone"] = "x";
			// A whitespace-only value removes the key, which is why it reads back as null below.
			doc["gone"] = " ";
			doc.Content = "hi";
			string s = doc;
			Assert.Equal("[Bob][lv:3]hi", s);
			Assert.Null(doc["gone"]);
			var copy = new TagStringDoc(doc);
			copy["lv"] = "4";
			Assert.Equal("[Bob][lv:4]hi", copy.ToString());
			// Changing the copy must leave the source document as it was.
			Assert.Equal("[Bob][lv:3]hi", doc.ToString());
		}

		[Theory]
		[InlineData("[a]x", true)]
		[InlineData("[a:b]", true)]
		[InlineData("[]x", false)]
		[InlineData("x[a]", false)]
		[InlineData("[a", false)]
		[InlineData("", false)]
		[InlineData(null, false)]
		public void IsTagString(string s, bool expected) {
			Assert.Equal(expected, TagString.IsTagString(s));
			Assert.Equal(expected, TagString.IsTagString((object)s));
		}

		[Fact]
		public void IsTagStringOfNonStringIsFalse() => Assert.False(TagString.IsTagString((object)42));

		[Theory]
		[InlineData("B", "[a:1][b:2][c:3]", true, "[a:1][c:3]")]
		[InlineData("B", "[a:1][b:2]text", false, "[a:1][b:2]text")]
		[InlineData("c", "[a:1]x[b:2][c:3]", true, "[a:1]x[b:2][c:3]")]
		public void RemoveTag(string tag, string s, bool ignoreCase, string expected) {
			Assert.Equal(expected, TagString.RemoveTag(tag, s, ignoreCase));
		}
	}
}
