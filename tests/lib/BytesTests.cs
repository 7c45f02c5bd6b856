/*
 * Pins down the byte-formatting, conversion and small utility helpers. These cover hex and binary
 * text, reversing, hex digits and colours, CRC16, Guids that hold an int, shifting a span,
 * MemoryStream segments, bit casts and a lock-guarded Random.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using com.syrorel.util;
using UnityEngine;
using Xunit;

#pragma warning disable CS0612
namespace tests.lib {
	public class BytesTests {
		static IEnumerable<byte> Lazy(params byte[] b) { foreach (var x in b) yield return x; }

		[Fact]
		public void HexAndBinaryText() {
			var b = new byte[] { 0x0A, 0xFF, 0x00 };
			// Hex text puts one space between bytes for arrays, lists, lazy sequences and segments
			// alike, and empty input gives an empty string.
			Assert.Equal("0A FF 00", b.ToHexStringBaseOnElement());
			Assert.Equal("0A FF 00", ((IEnumerable<byte>)b.ToList()).ToHexStringBaseOnElement());
			Assert.Equal("0A FF 00", Lazy(b).ToHexStringBaseOnElement());
			Assert.Equal("FF", new ArraySegment<byte>(b, 1, 1).ToHexStringBaseOnElement());
			Assert.Equal("", Lazy().ToHexStringBaseOnElement());
			Assert.Equal("", new byte[0].ToHexStringBaseOnElement());
			// ToHexStringBaseOnBinary shows an int's bytes in memory order, low byte first.
			Assert.Equal("04 03 02 01", 0x01020304.ToHexStringBaseOnBinary());
			// These are the string's UTF-16 bytes: "A" is 0x41 followed by 0x00.
			Assert.Equal("41 00", "A".AsByteSpanBaseOnBinary().ToArray().ToHexStringBaseOnElement());
			Assert.Equal("00000101 11111111", new byte[] { 5, 255 }.ToBinStringBaseOnElements());
			Assert.Equal("00000101", new Span<byte>(new byte[] { 5 }).ToBinStringBaseOnElements());
			Assert.Throws<ArgumentNullException>(() => ((IEnumerable<byte>)null).ToHexStringBaseOnElement());
		}

		[Fact]
		public void LongHexIsCutWithDotsAndABufferMustBeLargeEnough() {
			var s = new ReadOnlySpan<byte>(new byte[501]).ToHexStringBaseOnElement();
			// The 501 bytes are cut to 499: 499 pairs with 498 spaces make 1496 chars, and the
			// trailing "..." brings the total to 1499.
			Assert.Equal(1499, s.Length);
			Assert.EndsWith("00 00...", s);
			var buffer = new char[5];
			// As these cases show, a caller's buffer must hold three chars per byte: five chars
			// fail for two bytes, while three suffice for one.
			Assert.Throws<OutOfMemoryException>(() => new byte[] { 1, 2 }.ToHexStringBaseOnElement(buffer));
			Assert.Equal("01", new byte[] { 1 }.ToHexStringBaseOnElement(new char[3]));
		}

		[Fact]
		public void Reversing() {
			Assert.Equal(new byte[] { 3, 2, 1 }, new ReadOnlySpan<byte>(new byte[] { 1, 2, 3 }).ReverseAndToArray());
			// Lengths 0, 4 and 5 cover an empty span, an even one and an odd one.
			foreach (var n in new[] { 0, 4, 5 }) {
				var a = Enumerable.Range(1, n).Select(i => (byte)i).ToArray();
				new Span<byte>(a).Reverse();
				Assert.Equal(Enumerable.Range(1, n).Reverse().Select(i => (byte)i), a);
			}
		}

		/// <summary>
		/// Hex letters are read in either case.
		/// </summary>
		[Theory]
		[InlineData('4', 'f', 0x4F)]
		[InlineData('A', '0', 0xA0)]
		[InlineData('0', '9', 0x09)]
		public void HexCharPairs(char hi, char lo, int expected) => Assert.Equal(expected, ByteUtil.FromHexChar(hi, lo));

		[Fact]
		public void NonHexCharIsRejected() => Assert.Throws<ArgumentOutOfRangeException>(() => ByteUtil.FromHexChar('g'));

		[Theory]
		[InlineData("#FF8000", 255, 128, 0, 7)]
		[InlineData("0a0B0c80", 10, 11, 12, 128)]
		public void HexColours(string hex, int r, int g, int b, int a) {
			// The second argument is the alpha used when the text has none: "#FF8000" gets 7,
			// while "0a0B0c80" supplies its own 0x80.
			Assert.Equal(new Color32((byte)r, (byte)g, (byte)b, (byte)a), ColorUtil.ToColor32(hex, 7));
		}

		[Fact]
		public void ShortHexColourIsRejected() => Assert.Throws<ArgumentOutOfRangeException>(() => ColorUtil.ToColor32("FF80"));

		[Fact]
		public void Crc16() {
			var data = Encoding.ASCII.GetBytes("123456789");
			// The CRC bytes come low byte first, and with no data the result is the 0xFFFF
			// starting value.
			Assert.Equal(new byte[] { 0x4B, 0x37 }, CryptographyUtil.CRC16Bytes(data));
			Assert.Equal(0x374B, CryptographyUtil.CRC16UInt16(data));
			Assert.Equal(new byte[] { 0xFF, 0xFF }, CryptographyUtil.CRC16Bytes(new byte[0]));
		}

		[Theory]
		[InlineData(1)]
		public void SubsetGuidRoundTrips(int n) {
			var g = GuidUtil.Int32ToSubsetGuid(n);
			Assert.Equal(n, GuidUtil.SubsetGuidToInt32(g));
		}

		[Fact]
		public void SubsetGuidRejectsZeroEmptyAndForeignGuids() {
			// The int goes big-endian into the first four Guid bytes, which Guid prints as a
			// little-endian group, so 0x01000000 shows as 00000001.
			Assert.Equal("00000001-0000-0000-0000-000000000000", GuidUtil.Int32ToSubsetGuid(0x01000000).ToString());
			// Zero, the empty Guid and a Guid with other nonzero bytes are all refused.
			Assert.Throws<Exception>(() => GuidUtil.Int32ToSubsetGuid(0));
			Assert.Throws<Exception>(() => GuidUtil.SubsetGuidToInt32(Guid.Empty));
			Assert.Throws<Exception>(() => GuidUtil.SubsetGuidToInt32(Guid.Parse("00000001-0000-0000-0000-0000000000ff")));
		}

		[Theory]
		[InlineData(1, "2,3,0")]
		[InlineData(-1, "0,1,2")]
		public void Panning(int count, string expected) {
			var a = new[] { 1, 2, 3 };
			// A positive count shifts left and a negative one shifts right, and vacated slots get
			// the default value, so 1,2,3 shifted by 1 gives 2,3,0.
			new Span<int>(a).Panning(count);
			Assert.Equal(expected, string.Join(",", a));
		}

		[Fact]
		public void PanningFillsFromTheDefaultFunctionAndRejectsZero() {
			var a = new[] { 1, 2, 3 };
			// Here the filler supplies -20 and -10 for the two slots opened by a shift of -2.
			new Span<int>(a).Panning(-2, i => i * 10);
			Assert.Equal("-20,-10,1", string.Join(",", a));
			Assert.Throws<ArgumentException>(() => new Span<int>(a).Panning(0));
		}

		[Fact]
		public void MemoryStreamSegmentEndsAtPosition() {
			var m = new MemoryStream();
			m.Write(new byte[] { 1, 2, 3, 4 });
			m.Position = 3;
			// The segment ends at Position 3, not at the stream's length of 4.
			Assert.Equal(new byte[] { 1, 2, 3 }, m.AsSegment().ToArray());
			// A stream made over a caller's array does not expose its buffer, so AsSegment throws.
			Assert.Throws<Exception>(() => new MemoryStream(new byte[4]).AsSegment());
		}

		[Fact]
		public void BaseTypeConverterKeepsTheBits() {
			// The conversions keep the bits, so -1 and uint.MaxValue map to each other.
			Assert.Equal(uint.MaxValue, BaseTypeConverter.ByteConvertToUInt32(-1));
			Assert.Equal(-1, BaseTypeConverter.ByteConvertToInt32(uint.MaxValue));
		}

		[Fact]
		public void SynchronizeRandomSurvivesConcurrentUse() {
			var r = new SynchronizeRandom();
			// Eight parallel loops hammer one instance. An unsynchronized Random can be left
			// returning only zeros, so afterwards the values must still vary and stay in range.
			Parallel.For(0, 8, _ => { for (var i = 0; i < 20000; i++) { r.Next(); r.Next(10); r.NextDouble(); } });
			var later = Enumerable.Range(0, 50).Select(_ => r.Next(1000)).ToArray();
			Assert.True(later.Distinct().Count() > 10);
			Assert.All(later, v => Assert.InRange(v, 0, 999));
		}
	}
}
