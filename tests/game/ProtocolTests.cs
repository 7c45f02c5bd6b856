/*
 * Checks the wire format of game messages and the key-exchange and DES helpers. A ProtocolContract
 * is built from a protobuf body, a session, an optional error code and the CRC16 of the message
 * type name. It is turned into raw net bytes and read back, and TryGetNetByteRaw cuts such frames
 * out of a receive buffer. One Crypt instance plays both peers of the key exchange.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using com.game.config;
using com.game.network;
using Google.Protobuf;
using icom.src.clientnet.tcp;
using Xunit;
using static com.game.network.NetByteRaw;

namespace tests.game {
	public class FramingTests {
		/// <summary>
		/// The message type is named on the wire by the CRC16 of its name, so the tests compute it
		/// once from "getMap".
		/// </summary>
		static readonly ushort GetMapCrc = CRC16("getMap");

		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void ContractGoesToBytesAndBack(bool json) {
			// The JSON switch is global static state, so the finally block puts it back to false
			// for the tests that follow.
			AppConst.EnableJsonNetBytes = json;
			try {
				var req = new ProtocolContract<getMap>(ProtocolTypeEnum.Request, 300, new getMap { Mid = 3, Ver = 7 }, null, GetMapCrc).ToNetBytesRaw();
				var bytes = req.AsNetBytes().ToArray();
				// The first four bytes are a big-endian length that counts everything after them.
				Assert.Equal(bytes.Length - 4, (int)System.Buffers.Binary.BinaryPrimitives.ReadUInt32BigEndian(bytes));
				// Next come the type CRC, high byte first, and then the session: 300 is 0x012C.
				Assert.Equal(new byte[] { (byte)(GetMapCrc >> 8), (byte)GetMapCrc, 0x01, 0x2C }, bytes[4..8]);
				Assert.True(req.IsValid);
				Assert.Equal((ProtocolTypeEnum.Request, (ushort)300, (ushort?)null, typeof(getMap)), (req.ProtocolType, req.Session, req.ErrorCode, req.InferType));
				Assert.True(req.NeedToRespon);
				Assert.Equal(new getMap { Mid = 3, Ver = 7 }, req.ToProtocolContract<getMap>().GoogleProtobuf);
				var empty = new ProtocolContract<getMap>(ProtocolTypeEnum.Request, 300, new getMap(), null, GetMapCrc).ToNetBytesRaw().ToProtocolContract<getMap>();
				Assert.StartsWith("[Session:300]getMap", empty.ToSimpleDebugString());
				Assert.Contains("[Session]300", empty.ToMuliLineDebugString());

				var body = new getMapRet { Ver = 9, Point = { new points { Color = { 1, 2 }, Offset = 5, Flag = 2 } } };
				// A request turned into a response carries getMapRet, the return type inferred
				// from the request's CRC, along with the error code it was given.
				var ret = new ProtocolContract<getMap>(ProtocolTypeEnum.Request, 300, null, null, GetMapCrc).CreatRespon(body, 513).ToNetBytesRaw();
				var rb = ret.AsNetBytes().ToArray();
				// Session 300 with its top bit set gives 0x812C, which marks a response, and error
				// code 513 follows as 0x0201.
				Assert.Equal(new byte[] { 0x81, 0x2C, 0x02, 0x01 }, rb[6..10]);
				Assert.Equal((ProtocolTypeEnum.Response, (ushort)300, (ushort?)513, GetMapCrc), (ret.ProtocolType, ret.Session, ret.ErrorCode, ret.RawCRC16));
				Assert.False(ret.NeedToRespon);
				Assert.Equal(typeof(getMapRet), ret.InferType);
				Assert.Equal(body, ret.ConvertProtocolDataRefToProtocolBufInstance());
				// A response built with a null error code reads back as 0, not as null.
				Assert.Equal((ushort?)0, new ProtocolContract<getMapRet>(ProtocolTypeEnum.Response, 1, body, null, GetMapCrc).ToNetBytesRaw().ErrorCode);
			}
			finally {
				AppConst.EnableJsonNetBytes = false;
			}
		}

		[Fact]
		public void Crc16IsModbusAndNamesTheType() {
			// 0x374B is the Modbus CRC16 check value for "123456789".
			Assert.Equal(0x374B, CRC16("123456789"));
			// A CRC that names no known type leaves InferType null.
			Assert.Null(new ProtocolContract<getMap>(ProtocolTypeEnum.Response, 1, new getMap(), 0, CRC16("nosuch")).ToNetBytesRaw().InferType);
		}

		static byte[] Frame(ushort session) =>
			new ProtocolContract<getMap>(ProtocolTypeEnum.Request, session, new getMap { Mid = session }, null, GetMapCrc).ToNetBytes().ToArray();

		[Fact]
		public void TryGetNetByteRawWaitsForAWholeFrameAndSplitsTwo() {
			var a = Frame(1);
			var b = Frame(2);
			// Three bytes do not even hold the length prefix, and a frame one byte short is still
			// incomplete, so in both cases the call waits for more data.
			Assert.False(TryGetNetByteRaw(new ArraySegment<byte>(a, 0, 3), out _, out _));
			Assert.False(TryGetNetByteRaw(new ArraySegment<byte>(a, 0, a.Length - 1), out _, out _));
			Assert.Null(AsNetBytesRaw(new ArraySegment<byte>(a, 0, a.Length - 1)));

			var both = a.Concat(b).ToArray();
			// With two frames back to back, the first is cut out whole and the rest is left for
			// the next call, which then empties the buffer.
			Assert.True(TryGetNetByteRaw(both, out var first, out var rest));
			Assert.Equal(a, first.AsNetBytes().ToArray());
			Assert.Equal(b, rest.ToArray());
			Assert.True(TryGetNetByteRaw(rest, out var second, out var none));
			Assert.Equal(2, second.ToProtocolContract<getMap>().GoogleProtobuf.Mid);
			Assert.Equal(0, none.Count);
		}

		[Fact]
		public void TryGetNetByteRawRefusesAStrangeLength() {
			var bytes = new byte[10];
			System.Buffers.Binary.BinaryPrimitives.WriteUInt32BigEndian(bytes, 400000);
			// A prefix of 400000 is refused outright. A prefix of 399996 is accepted as a length,
			// and the call only reports that ten bytes hold too little.
			Assert.Equal("strange len", Assert.Throws<Exception>(() => TryGetNetByteRaw(bytes, out _, out _)).Message);
			System.Buffers.Binary.BinaryPrimitives.WriteUInt32BigEndian(bytes, 399996);
			Assert.False(TryGetNetByteRaw(bytes, out _, out _));
		}
	}

	public class CryptTests {
		[Fact]
		public void BothSidesOfTheKeyExchangeReachOneSecret() {
			// One Crypt serves both sides of the exchange.
			using var c = new Crypt();
			var (a, b) = (c.Randomkey(), c.Randomkey());
			Assert.Equal(8, a.Length);
			Assert.NotEqual(a, b);
			// Each side combines the other's exchanged value with its own key, and both sides
			// reach the same secret.
			Assert.Equal(c.DHSecret(c.DHExchange(b), a), c.DHSecret(c.DHExchange(a), b));
			byte[] N(ulong v) { var r = new byte[8]; System.Buffers.Binary.BinaryPrimitives.WriteUInt64BigEndian(r, v); return r; }
			// Fixed keys pin down the arithmetic: key 2 exchanges to 25, and the second pair gives
			// a secret of 1.
			Assert.Equal(N(25), c.DHExchange(N(2)));
			Assert.Equal(N(1), c.DHSecret(N(0xFFFFFFFFFFFFFFC4), N(2)));
		}

		[Fact]
		public void DesencodeIsDesOfTheDataUnderTheKey() {
			using var c = new Crypt();
			var key = Convert.FromHexString("133457799BBCDFF1");
			var enc = c.Desencode(key, Convert.FromHexString("0123456789ABCDEF"));
			// Eight bytes in give sixteen bytes out, because PKCS7 adds a whole block of padding
			// after a full block. The first block is the plain DES result under the key.
			Assert.Equal(16, enc.Length);
			Assert.Equal("85E813540F0AB405", Convert.ToHexString(enc, 0, 8));
			using var des = DES.Create();
			des.Key = key;
			// Decrypting with ECB and PKCS7 recovers the text, so Desencode works as ECB with that
			// padding.
			Assert.Equal("user", System.Text.Encoding.ASCII.GetString(des.DecryptEcb(c.Desencode(key, "user"u8.ToArray()), PaddingMode.PKCS7)));
		}
	}
}
