/*
 * Tests the JSON and XML extensions. Unity value types must survive a round trip through the
 * default options, enums are written by name, string sequences are written as arrays, and the
 * UTF-8 options keep non-ASCII text and include public fields. JsonToCHJson must undo the default
 * escaping. DataContract XML is written compact or indented, and input carrying a DTD is refused.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using com.syrorel.util;
using UnityEngine;
using Xunit;

namespace tests.lib {
	public class SerializationTests {
		/// <summary>
		/// Each property is a Unity struct, an enum or a sequence, so a round trip only succeeds if
		/// the default options can read and write that type.
		/// </summary>
		public class Dto {
			public Vector2 V2 { get; set; }
			public Vector3 V3 { get; set; }
			public Vector4 V4 { get; set; }
			public Vector2Int I2 { get; set; }
			public Vector3Int I3 { get; set; }
			public Color C { get; set; }
			public Color32 C32 { get; set; }
			public Rect R { get; set; }
			public Quaternion Q { get; set; }
			public Bounds B { get; set; }
			public LogType Kind { get; set; }
			public IEnumerable<string> Tags { get; set; }
		}

		/// <summary>
		/// Public fields rather than properties: S and P appear only with options that include
		/// fields.
		/// </summary>
		public class Text { public string S; public Vector3 P; }

		[DataContract]
		public class Xml { [DataMember] public int A; [DataMember] public string B; }

		[Fact]
		public void UnityValuesRoundTripThroughTheStandardOptions() {
			var d = new Dto {
				V2 = new Vector2(1, 2), V3 = new Vector3(1, 2, 3), V4 = new Vector4(1, 2, 3, 4),
				I2 = new Vector2Int(5, 6), I3 = new Vector3Int(7, 8, 9),
				C = new Color(0.5f, 0.25f, 1, 0.75f), C32 = new Color32(10, 20, 30, 40),
				R = new Rect(1, 2, 30, 40), Q = new Quaternion(0.5f, 0.5f, 0.5f, 0.5f),
				B = new Bounds(new Vector3(1, 2, 3), new Vector3(2, 4, 6)),
				Kind = LogType.Warning,
			};
			var json = d.SerializeToJson();
			// Vectors are written as objects with lowercase x, y and z keys, and the enum is
			// written as its name.
			Assert.Contains("\"V3\":{\"x\":1,\"y\":2,\"z\":3}", json);
			Assert.Contains("\"Kind\":\"Warning\"", json);
			// Bounds made with size (2,4,6) are written with extents (1,2,3), which is half the
			// size.
			Assert.Contains("\"extents\":{\"x\":1,\"y\":2,\"z\":3}", json);
			var back = json.DeserializeFromJson<Dto>();
			Assert.Equal(d.V2, back.V2);
			Assert.Equal(d.V3, back.V3);
			Assert.Equal(d.V4, back.V4);
			Assert.Equal(d.I2, back.I2);
			Assert.Equal(d.I3, back.I3);
			Assert.Equal(d.C, back.C);
			Assert.Equal(d.C32, back.C32);
			Assert.Equal(d.R, back.R);
			Assert.Equal(d.Q, back.Q);
			Assert.Equal(d.B, back.B);
			Assert.Equal(LogType.Warning, back.Kind);
			// These options map the lower-case name "v3" onto V3.
			Assert.Equal(d.V3, "{\"v3\":{\"x\":1,\"y\":2,\"z\":3}}".DeserializeFromJson<Dto>(JsonSerializerOptionsPrefab.Libprotoc3_14_0_Options).V3);
		}

		[Fact]
		public void StringSequencesAreWrittenAndReadAsArrays() {
			var json = new Dto { Tags = new List<string> { "a", null } }.SerializeToJson();
			// A null element stays null in the array.
			Assert.Contains("\"Tags\":[\"a\",null]", json);
			Assert.Equal(new[] { "a", null }, json.DeserializeFromJson<Dto>().Tags);
			Assert.Contains("\"Tags\":null", new Dto().SerializeToJson());
			// A null sequence is written as null but read back as an empty sequence.
			Assert.Empty("{\"Tags\":null}".DeserializeFromJson<Dto>().Tags);
		}

		[Fact]
		public void Utf8OptionsKeepTextAndIncludeFields() {
			var t = new Text { S = "中文", P = new Vector3(1, 0, 0) };
			var line = t.SerializeToJson(JsonSerializerOptionsPrefab.SingleLineUTF8Options);
			Assert.Equal("{\"S\":\"中文\",\"P\":{\"x\":1,\"y\":0,\"z\":0}}", line);
			var pretty = t.SerializeToJson(JsonSerializerOptionsPrefab.PretyUTF8Options);
			Assert.Contains("\n", pretty);
			Assert.Equal(t.P, pretty.DeserializeFromJson<Text>(JsonSerializerOptionsPrefab.PretyUTF8Options).P);
			var escaped = new Dictionary<string, string> { ["S"] = "中文" }.SerializeToJson();
			// The default options escape non-ASCII characters, so the raw character is absent.
			// JsonToCHJson turns the escapes back into text.
			Assert.DoesNotContain("中", escaped);
			Assert.Equal("{\"S\":\"中文\"}", escaped.JsonToCHJson());
			var quoted = new Dictionary<string, string> { ["S"] = "\"中\"" }.SerializeToJson().JsonToCHJson();
			// Quotes escaped around the character still escape correctly after JsonToCHJson, so
			// the JSON parses back to the same string.
			Assert.Equal("\"中\"", quoted.DeserializeFromJson<Dictionary<string, string>>()["S"]);
		}

		[Fact]
		public void XmlRoundTripsAndPrettyXmlIsIndented() {
			var x = new Xml { A = 5, B = "b<" };
			var xml = x.SerializeToXML();
			// The compact form has no line breaks, while the pretty form indents child elements by
			// two spaces once "\r" is removed.
			Assert.DoesNotContain("\n", xml);
			var back = xml.DeserializeFromXML<Xml>();
			Assert.Equal((5, "b<"), (back.A, back.B));
			var pretty = x.SerializeToPrettyXML();
			Assert.Contains("\n  <A>5</A>", pretty.Replace("\r", ""));
			Assert.Equal(5, pretty.DeserializeFromXML<Xml>().A);
			var dtd = Record.Exception(() => ("<!DOCTYPE x [<!ENTITY e \"v\">]>" + xml).DeserializeFromXML<Xml>());
			// The DTD refusal may come wrapped, so both the inner message and the outer message
			// are checked.
			Assert.Contains("DTD is prohibited", dtd?.InnerException?.Message ?? dtd?.Message);
		}
	}
}
