/*
 * Reads and writes the binary frame layout used on the wire, over a byte segment that it does not
 * copy. Bytes 0-3 hold a big-endian body length that excludes those four bytes, 4-5 the CRC16 of
 * the message type name, 6-7 the session with its top bit flagging a response, and 8-9 an error
 * code on responses only, followed by the protobuf or JSON body. TryGetNetByteRaw cuts complete
 * frames from a receive buffer, FromProtocolContract builds a frame from a contract, and the
 * message type is recovered by matching the CRC16 against type names in an assembly. The
 * properties read the header lazily from RawData.
 */
#region

using System;
using System.Buffers.Binary;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using com.game.config;
using com.syrorel.util;
using Google.Protobuf;
using Google.Protobuf.Examples.AddressBook;
using log4net;

#endregion

namespace com.game.network {
/// <summary>
/// 一帧传送的数据(不带副本,Clone一份出来)
/// </summary>
public readonly struct NetByteRaw {
	/// <summary>
	/// 请求/回复
	/// </summary>
	public enum ProtocolTypeEnum {
		Request,
		Response
	}

	/// <summary>
	/// Size of the length prefix only; the full header is 8 bytes for requests and 10 for
	/// responses.
	/// </summary>
	public const int HeadSize = 4;


	private readonly ArraySegment<byte> RawData;

	/// <summary>
	/// Removes empty-object entries with one adjacent comma, e.g. {"a":1,"b":{}} becomes {"a":1}.
	/// </summary>
	private static Regex InvaildObjectRegex =
		new Regex(",\"[^\"]+\":\\{\\}|\"[^\"]+\":\\{\\},", RegexOptions.Compiled);

	#region properties

	/// <summary>
	/// 控制是否使用json序列化，仅供debug使用
	/// </summary>
	public static bool UseJsonFormat {
		get => AppConst.EnableJsonNetBytes;
	}

	public bool NeedToRespon {
		get {
			// Session 0 marks a push, so only requests with a non-zero session expect a reply.
			return Session > 0 && ProtocolType == ProtocolTypeEnum.Request;
		}
	}

	/// <summary>
	/// 整个包的长度
	/// </summary>
	public uint FullLen => RawBodyLen + HeadSize;

	/// <summary>
	/// True once the segment holds at least the whole frame the length prefix announces.
	/// </summary>
	public bool IsFullEnough => RawData.Count >= FullLen;


	public uint RawBodyLen {
		get {
			var span = RawData.AsSpan();
			var headSpan = span[0..4];
			return BinaryPrimitives.ReadUInt32BigEndian(headSpan);
		}
	}

	public ushort RawCRC16 {
		get {
			var span = RawData.AsSpan();
			var headSpan = span[4..6];
			return BinaryPrimitives.ReadUInt16BigEndian(headSpan);
		}
	}

	public ProtocolTypeEnum ProtocolType {
		get {
			var span           = RawData.AsSpan();
			var reqAndRetValue = span[6];
			// The response flag is the high bit of byte 6, the top bit of the big-endian session
			// field.
			var ret            = (reqAndRetValue & 0b1000_0000) == 0b1000_0000;
			if (!ret) return ProtocolTypeEnum.Request;

			return ProtocolTypeEnum.Response;
		}
	}

	/// <summary>
	/// 保留 第一位符号位标识协议 req or ret，其他位为 Session号，见 <see cref="ProtocolType"/>
	/// </summary>
	public ushort Session {
		get {
			var span = RawData.AsSpan();
			var headSpan = span[6..8];
			var rawValue = BinaryPrimitives.ReadUInt16BigEndian(headSpan);
			// Masks off the response flag: bytes 0x80 0x05 read as a response with session 5.
			return (ushort)(rawValue & 0b0111_1111_1111_1111);
		}
	}

	/// <summary>
	/// null=没错，否则读取错误码
	/// </summary>
	public ushort? ErrorCode {
		get {
			if (ProtocolType == ProtocolTypeEnum.Request) return null;
			var span = RawData.AsSpan();
			var headSpan = span[8..10];
			return BinaryPrimitives.ReadUInt16BigEndian(headSpan);
		}
	}

	/// <summary>
	/// protocol数据，不包括头
	/// </summary>
	public ArraySegment<byte> ProtocolDataRef {
		get {
			// The error-code slot exists only in responses, so the body starts at byte 10 there
			// and at byte 8 for requests.
			var headerLen = ErrorCode != null ? 10 : 8;
			if (RawData.Count < headerLen) return default;
			return new ArraySegment<byte>(RawData.Array, RawData.Offset + headerLen, RawData.Count - headerLen);
		}
	}

	/// <summary>
	/// 校验包内元素
	/// </summary>
	public bool IsValid {
		get {
			// A frame is valid when the length prefix equals the bytes after it, e.g. prefix 12
			// with 16 bytes held.
			if (RawBodyLen != RawData.Count - HeadSize) return false;
			return true;
		}
	}

	public Type CrcType {
		get {
			var rawCrc = RawCRC16;
			// Scans the assembly that holds Person and returns the first type whose name hashes to
			// the header CRC, or null.
			return typeof(Person).Assembly
			                     .GetTypes()
			                     .FirstOrDefault(v => CRC16(v) == rawCrc);
		}
	}

	public Type InferType {
		get {
			var ret = CrcType;
			if (ret == null) return null;
			// Responses carry the request type's CRC, so the reply type is found by appending
			// "Ret" to that name.
			if (ProtocolType == ProtocolTypeEnum.Response) {
				var name = ret.Name + "Ret";
				ret = ret.Assembly
				         .GetTypes()
				         .FirstOrDefault(it => it.Name == name);
			}

			return ret;
		}
	}

	public string InferJson => ConvertProtocolDataRefToProtocolBufInstance()?.ToString();

	#endregion

	/// <summary>
	/// 构造函数，以包为初始化
	/// </summary>
	/// <param name="immutableBytes"></param>
	/// <exception cref="ArgumentNullException"></exception>
	/// <exception cref="ArgumentOutOfRangeException"></exception>
	public NetByteRaw(ArraySegment<byte> immutableBytes) {
		if (immutableBytes.Array == null) throw new ArgumentNullException(nameof(immutableBytes));
		// Only the 4-byte length prefix is required here; the segment is stored as given, not
		// copied.
		if (immutableBytes.Count < HeadSize)
			throw new ArgumentOutOfRangeException(nameof(immutableBytes));
		RawData = immutableBytes;
	}

	public NetByteRaw(byte[] immutableBytes) : this(new ArraySegment<byte>(immutableBytes)) { }

	public ArraySegment<byte> AsNetBytes() {
		return RawData;
	}

	/// <summary>
	/// 静态方法转NetBytesRaw
	/// </summary>
	/// <param name="bytes"></param>
	/// <returns></returns>
	public static NetByteRaw? AsNetBytesRaw(ArraySegment<byte> bytes) {
		// Returns null rather than throwing for short input or a length prefix that does not match
		// the byte count.
		if (bytes.Count < HeadSize) return null;

		var ret = new NetByteRaw(bytes);
		if (!ret.IsValid) return null;

		return ret;
	}

	/// <summary>
	/// 多行展示
	/// </summary>
	/// <returns></returns>
	public string ToMuilLineDebugString() {
		var sb = new StringBuilder();
		//省略头大小和长度，其为内部格式
		sb.AppendLine($"[{nameof(ProtocolType)}]{ProtocolType.ToString()}");
		sb.AppendLine($"[{nameof(RawCRC16)}]{RawCRC16}");
		sb.AppendLine($"[{nameof(InferType)}]{InferType?.Name ?? "can't found"}");
		sb.AppendLine($"[{nameof(Session)}]{Session}");
		sb.AppendLine($"[{nameof(ErrorCode)}]{(ErrorCode != null ? ErrorCode.ToString() : "null")}");
		/* 即使一个请求的 protocol 错了，也要保证服务器能反序列化，这个值只为调试使用 */
		if (!UseJsonFormat) sb.AppendLine($"[{nameof(InferJson)}]{InferJson ?? "null"}");

		sb.AppendLine(
			$"[{nameof(ProtocolDataRef)}]{(UseJsonFormat ? Encoding.UTF8.GetString(ProtocolDataRef.ToArray()).JsonToCHJson() : ProtocolDataRef.ToHexStringBaseOnElement())}");

		sb.AppendLine($"[{nameof(RawData)}]{RawData.ToHexStringBaseOnElement()}");


		return sb.ToString();
	}

	/// <summary>
	/// 单行展示
	/// </summary>
	/// <returns></returns>
	public string ToSimpleDebugString() {
		return $"[Session:{Session}]{InferType?.Name ?? "(missing)"}{InferJson ?? "(missing)"}";
	}

	public ProtocolContract<T> ToProtocolContract<T>() where T : IMessage<T>, new() {
		return ProtocolContract<T>.FromRaw<T>(this);
	}

	/// <summary>
	/// 协议转包（<see cref="ToProtocolContract{T}"/>的逆过程）
	/// </summary>
	public static NetByteRaw FromProtocolContract<T>(ProtocolContract<T> contract) where T : IMessage<T> {
		// Worked case: a response with session 5 and a 3-byte body gives 13 bytes, length prefix
		// 9, session field 0x8005 and the error code at bytes 8-9 (0 if null).
		var body = contract.GoogleProtobuf == null ? Array.Empty<byte>()
			: UseJsonFormat ? Encoding.UTF8.GetBytes(JsonFormatter.Default.Format(contract.GoogleProtobuf))
			: contract.GoogleProtobuf.ToByteArray();
		var isResponse = contract.ProtocolType == ProtocolTypeEnum.Response;
		var headerLen  = isResponse ? 10 : 8;
		var bytes      = new byte[headerLen + body.Length];
		var span       = bytes.AsSpan();
		BinaryPrimitives.WriteUInt32BigEndian(span[0..4], (uint)(bytes.Length - HeadSize));
		BinaryPrimitives.WriteUInt16BigEndian(span[4..6], contract.CRC16);
		BinaryPrimitives.WriteUInt16BigEndian(span[6..8], (ushort)(contract.Session | (isResponse ? 0b1000_0000_0000_0000 : 0)));
		if (isResponse) BinaryPrimitives.WriteUInt16BigEndian(span[8..10], contract.ErrorCode ?? 0);
		body.CopyTo(span[headerLen..]);
		return new NetByteRaw(bytes);
	}

	public T ConvertProtocolDataRefToProtocolBufInstance<T>() where T : IMessage<T>, new() {
		return (T)ConvertProtocolDataRefToProtocolBufInstance(typeof(T));
	}

	/// <summary>
	/// 反序列化指定协议（传入null则自动判断）
	/// <para>当存在空JSON时，将返回null，原因在于 Any.Parser.ParseJson 会失败</para>
	/// </summary>
	/// <param name="type">指定反序列化协议类型</param>
	/// <returns></returns>
	public IMessage ConvertProtocolDataRefToProtocolBufInstance(Type type = null) {
		if (ProtocolDataRef.IsEmpty())
			return null;

		if (type == null)
			type = InferType;
		if (type == null) return null;

		// Every generated protobuf message has a public static Parser property, which is read here
		// through reflection.
		var parser = (MessageParser)type.GetProperty("Parser", BindingFlags.Static | BindingFlags.Public).GetValue(null);
		if (UseJsonFormat) {
			string json;
			unsafe {
				// Decodes the body bytes in place as UTF-8 without copying them to a new array
				// first.
				fixed (byte* p = &ProtocolDataRef.AsSpan().GetPinnableReference())
					json = Encoding.UTF8.GetString(p, ProtocolDataRef.Count);
			}

			//python 生成过程中产生的占位数据要剔除否则不能反序列化，
			json = InvaildObjectRegex.Replace(json, "");

			try {
				return parser.ParseJson(json);
			}
			catch (Exception) {
				// Logs both the original and the cleaned JSON to show what the regex removed, then
				// rethrows.
				var log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

				string originalJson;
				unsafe {
					fixed (byte* p = &ProtocolDataRef.AsSpan().GetPinnableReference())
						originalJson = Encoding.UTF8.GetString(p, ProtocolDataRef.Count);
				}

				log.Error($"original json={originalJson},parsed json={json}");
				throw;
			}
		}

		return parser
			.ParseFrom(ProtocolDataRef.Array, ProtocolDataRef.Offset, ProtocolDataRef.Count);
	}

	/// <summary>
	/// 从流中尝试获取完整协议包
	/// </summary>
	/// <param name="source"></param>
	/// <param name="raw"></param>
	/// <param name="remaining"></param>
	/// <returns></returns>
	/// <exception cref="Exception"></exception>
	public static bool TryGetNetByteRaw(ArraySegment<byte> source,
		out NetByteRaw raw,
		out ArraySegment<byte> remaining) {
		// Returns false while the buffer lacks a full frame; the caller keeps its bytes and tries
		// again later.
		raw       = default;
		remaining = default;
		if (source.Count < HeadSize) {
			return false;
		}

		var tempRaw = new NetByteRaw(source);
		// Length prefixes above 400000 throw instead of waiting for more data.
		if (tempRaw.FullLen > 400000) throw new Exception("strange len");

		if (source.Count < tempRaw.FullLen) {
			return false;
		}

		// Worked case: 20 bytes whose prefix is 12 give a 16-byte frame and a 4-byte remaining
		// segment; an exact fit leaves remaining empty.
		var bufSize = checked((int)tempRaw.FullLen);
		var head = source.Slice(0, bufSize);
		var left = source.Count - bufSize;
		if (left > 0) {
			remaining = source.Slice(bufSize, left);
		}

		raw = new NetByteRaw(head);
		return true;
	}

	public static ushort CRC16(byte[] data) {
		//修改生成多项式
		byte[] CRC16Byte(byte[] m) {
			// Right-shifting 16-bit register held as the CH/CL pair, starting at 0xFFFF and XORing
			// 0xA001 into CH:CL whenever a 1 bit is shifted out.
			byte[] bytes = new byte[2];
			var    CRC = new byte[2];
			byte   CRCLo, CRCHi, CL, CH, SaveHi, SaveLo;
			int    i, Flag;
			CL = 0xFF;
			CH = 0xFF;
			for (i = 0; i < m.Length; i++) {
				CL = (byte)(CL ^ m[i]);
				for (Flag = 0; Flag <= 7; Flag++) {
					SaveHi = CH;
					SaveLo = CL;
					CH     = (byte)(CH >> 1);
					CL     = (byte)(CL >> 1);
					if ((SaveHi & 0x01) == 0x01) CL = (byte)(CL | 0x80); //高位移入
					if ((SaveLo & 0x01) == 0x01) {
						CH = (byte)(CH ^ 0xA0);
						CL = (byte)(CL ^ 0x01);
					}
				}
			}

			CRC[1]   = CL; //保存校验码
			CRC[0]   = CH;
			bytes[0] = CRC[0];
			bytes[1] = CRC[1];
			return bytes;
		}

		// Reading [CH, CL] little-endian puts CL in the high byte of the result.
		return BinaryPrimitives.ReadUInt16LittleEndian(CRC16Byte(data));
	}

	public static ushort CRC16(Type type) {
		// Only the simple type name is hashed, so the sender and receiver must use matching type
		// names.
		return CRC16(type.Name.ToASCIIBytes());
	}

	public static ushort CRC16(string str) {
		return CRC16(str.ToASCIIBytes());
	}


	/// <summary>
	/// 克隆一份RawData
	/// </summary>
	/// <returns></returns>
	public NetByteRaw Clone() {
		// ToArray copies just the segment's bytes, so the clone keeps no reference to the shared
		// receive buffer.
		return new NetByteRaw(RawData.ToArray());
	}
}
}
