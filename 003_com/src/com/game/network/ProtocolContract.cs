/*
 * Pairs a protobuf message with its wire header fields: protocol type, session, optional error
 * code and a CRC16 value. Requests are built from the message alone, and responses are built from
 * an incoming contract via CreatRespon. FromRaw and ToNetBytes convert to and from NetByteRaw, and
 * the two Deconstruct overloads let callers unpack it with tuple syntax.
 */
using System;
using Google.Protobuf;
using JetBrains.Annotations;
using log4net;
using System.Text.Json;
using com.syrorel.log4unity;

namespace com.game.network
{
    public struct ProtocolContract<T> where T : IMessage<T>
    {
        public NetByteRaw.ProtocolTypeEnum ProtocolType;
        public ushort Session;
        public T GoogleProtobuf;
        public ushort? ErrorCode;
        public ushort CRC16;

        public void Deconstruct(out NetByteRaw.ProtocolTypeEnum protocolType,
            out ushort session,
            [CanBeNull] out T googleProtobuf,
            out ushort? errorCode, out ushort crc16)
        {
            protocolType = ProtocolType;
            session = Session;
            googleProtobuf = GoogleProtobuf;
            errorCode = ErrorCode;
            crc16 = CRC16;
        }

        public void Deconstruct(out NetByteRaw.ProtocolTypeEnum protocolType,
            out ushort session,
            out T googleProtobuf,
            out ushort? errorCode)
        {
            protocolType = ProtocolType;
            session = Session;
            googleProtobuf = GoogleProtobuf;
            errorCode = ErrorCode;
        }

        public ProtocolContract(NetByteRaw.ProtocolTypeEnum protocolType, ushort session, T googleProtobuf, ushort? errorCode, ushort crc16)
        {
            // Session is asserted to be at most 32767.
            ILogUnityUtil.Assert(LogManager.GetLogger(typeof(ProtocolContract<T>)), session <= short.MaxValue, "Assert fail.");
            ProtocolType = protocolType;
            Session = session;
            GoogleProtobuf = googleProtobuf;
            ErrorCode = errorCode;
            CRC16 = crc16;
        }

        /// <summary>
        /// As request
        /// </summary>
        public ProtocolContract(T googleProtobuf)
        {
            // A new request has session 0, and its CRC16 comes from the message type's name, not
            // from the payload.
            ProtocolType = NetByteRaw.ProtocolTypeEnum.Request;
            Session = 0;
            GoogleProtobuf = googleProtobuf;
            ErrorCode = null;
            CRC16 = NetByteRaw.CRC16(typeof(T).Name);
        }

        public ProtocolContract<retT> CreatRespon<retT>(retT googleProtobuf, ushort? errorCode) where retT : IMessage<retT>
        {
            // The response copies this contract's Session and CRC16 and changes only the type,
            // message and error code. A session of 0, the value the request constructor sets, is
            // asserted against.
            ILogUnityUtil.Assert(LogManager.GetLogger(typeof(ProtocolContract<T>)), Session > 0, "base on design , session can't equal 0");

            return new ProtocolContract<retT>(NetByteRaw.ProtocolTypeEnum.Response, Session, googleProtobuf, errorCode, CRC16);
        }

        public static ProtocolContract<T1> FromRaw<T1>(NetByteRaw raw) where T1: IMessage<T1>, new()
        {
            // FromRaw is static on ProtocolContract<T> yet returns a ProtocolContract<T1>, copying
            // the raw header fields unchanged.
            var t = raw.ConvertProtocolDataRefToProtocolBufInstance<T1>();
            return new ProtocolContract<T1>(raw.ProtocolType, raw.Session, t, raw.ErrorCode, raw.RawCRC16);
        }

        public NetByteRaw ToNetBytesRaw()
        {
            return NetByteRaw.FromProtocolContract(this);
        }

        public ArraySegment<byte> ToNetBytes()
        {
            return ToNetBytesRaw().AsNetBytes();
        }

        public string ToMuliLineDebugString()
        {
            // The type name is read from the generic argument at run time, and a null message
            // prints as an empty string.
            return string.Format("[Type]{0}\n", GetType().GetGenericArguments()[0].Name) +
                string.Format("[{0}]{1}\n", nameof(ProtocolType), ProtocolType) +
                string.Format("[{0}]{1}\n", nameof(Session), Session) +
                "[ErrorCode]" + (ErrorCode.HasValue ? ErrorCode.Value.ToString() : "null") + '\n' +
                "[GoogleProtobuf:Type]" + typeof(T).Name + '\n' +
                "[GoogleProtobuf:Json]" + GoogleProtobuf?.ToString();
        }

        public string ToSimpleDebugString()
        {
            return string.Format("[Session:{0}]{1}{2}",Session, GetType().GetGenericArguments()[0].Name, GoogleProtobuf?.ToString());
        }
    }
}
