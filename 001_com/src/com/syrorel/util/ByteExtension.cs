/*
 * Formats bytes as space-separated hex or 8-digit binary text, reverses byte order, and exposes
 * unmanaged values and strings as spans over their raw memory. The hex overloads for spans,
 * arrays, memory and segments all lead to one pointer-based formatter, which caps output at
 * maxByteCount bytes. The enumerable overload first dispatches on the runtime type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Text;

namespace com.syrorel.util
{
    public static class ByteExtension
    {
        #region ByteToHexOrBin

        public static string ToHexStringBaseOnElement(this IEnumerable<byte> bytespan)
        {
            if (bytespan == null) throw new ArgumentNullException(nameof(bytespan));
            // A byte[] goes to the span-based array overload, so it is subject to the 500-byte
            // cap; an IList<byte> uses the StringBuilder version; any other sequence is formatted
            // here.
            switch (bytespan)
            {
                case byte[] bytes:
                    return ToHexStringBaseOnElement(bytes);
                case IList<byte> list:
                    return ToHexStringBaseOnElement(list);
            }

            if (bytespan.IsEmpty()) return "";
            var sb = new StringBuilder();
            foreach (var b in bytespan)
            {
                sb.Append(b.ToHexString());
                sb.Append(' ');
            }

            // Drops the trailing separator, e.g. {0x0A, 0xFF} gives "0A FF".
            sb.Remove(sb.Length - 1, 1);
            return sb.ToString();
        }

        public static string ToHexStringBaseOnElement(this IList<byte> bytes)
        {
            if (bytes == null) throw new ArgumentNullException(nameof(bytes));
            if (bytes.Count == 0) return "";
            var sb = new StringBuilder(bytes.Count * 3);
            foreach (var b in bytes)
            {
                sb.Append(b.ToHexString());
                sb.Append(' ');
            }

            sb.Remove(sb.Length - 1, 1);
            return sb.ToString();
        }


        public static string ToHexString(this byte byte1)
        {
            // Two upper-case digits, e.g. 10 gives "0A".
            return byte1.ToString("X2");
        }

        public static string ToBinStringBaseOnElements(this ReadOnlySpan<byte> bytespan)
        {
            if (bytespan.Length == 0) return "";
            // Each byte uses 8 digits plus a separator, hence 9 chars.
            var sb = new StringBuilder(bytespan.Length * 9);
            foreach (var b in bytespan)
            {
                sb.Append(b.ToBinString());
                sb.Append(' ');
            }

            sb.Remove(sb.Length - 1, 1);
            return sb.ToString();
        }

        public static string ToBinStringBaseOnElements(this Span<byte> span)
        {
            return ((ReadOnlySpan<byte>)span).ToBinStringBaseOnElements();
        }

        public static string ToBinStringBaseOnElements(this byte[] bytes)
        {
            if (bytes == null) throw new ArgumentNullException(nameof(bytes));
            if (bytes.Length == 0) return "";
            var sb = new StringBuilder(bytes.Length * 9);
            foreach (var b in bytes)
            {
                sb.Append(b.ToBinString());
                sb.Append(' ');
            }

            sb.Remove(sb.Length - 1, 1);
            return sb.ToString();
        }

        public static string ToBinString(this byte byte1)
        {
            // Pads to a full byte, e.g. 5 gives "101", then "00000101".
            return Convert.ToString(byte1, 2).PadLeft(8, '0');
        }

        public static string ToBinStringBaseOnElements(this ReadOnlyMemory<byte> memory)
        {
            return memory.Span.ToBinStringBaseOnElements();
        }

        public static string ToBinStringBaseOnElements(this Memory<byte> memory)
        {
            return memory.Span.ToBinStringBaseOnElements();
        }

        /// <summary>
        /// Builds a new reversed array and leaves the input unchanged; {1,2,3} gives {3,2,1}.
        /// </summary>
        public static byte[] ReverseAndToArray(this ReadOnlySpan<byte> bytespan)
        {
            if (bytespan.Length == 0) return new byte[0];
            var length = bytespan.Length;
            var result = new byte[length];
            var index = length - 1;
            foreach (var b in bytespan)
            {
                result[index] = b;
                index--;
            }

            return result;
        }

        public static Span<byte> AsByteSpanBaseOnBinary<T>(ref this T value) where T : unmanaged
        {
            // The span aliases the caller's variable, so writes change it; its length is the size
            // of T and its bytes are in machine order.
            return MemoryMarshal.AsBytes(MemoryMarshal.CreateSpan(ref value, 1));
        }

        public static ReadOnlySpan<byte> AsByteSpanBaseOnBinary(this string str)
        {
            // Views the string's UTF-16 code units, two bytes per char, as read-only bytes.
            return MemoryMarshal.AsBytes(str.AsSpan());
        }

        /// <summary>
        /// For bytes that count is greater than maxByteCount ,they will be tailored:'...'
        /// A given charbuffer should be big enough; stackalloc is a costless way.
        /// </summary>
        public static unsafe string ToHexStringBaseOnElement(this ReadOnlySpan<byte> bytes,
            Span<char> charbuffer = default, int maxByteCount = 500)
        {
            if (bytes.Length == 0)
            {
                return "";
            }

            var overflow = bytes.Length > maxByteCount;
            // Three chars per byte: a space and two digits.
            var strCount = overflow ? maxByteCount * 3 : bytes.Length * 3;
            if (charbuffer.IsEmpty)
            {
                charbuffer = new char[strCount];
            }
            else if (charbuffer.Length < strCount)
            {
                // A buffer supplied by the caller must hold strCount chars; an empty buffer is
                // replaced by a new array.
                throw new OutOfMemoryException("charbuffer has not enough space to restore string.");
            }

            fixed (char* cptr = &charbuffer.GetPinnableReference())
            {
                char* chars = cptr; //backup ref. for ToString index.
                fixed (byte* b = &bytes.GetPinnableReference())
                {
                    var bytesIter = b;
                    // Stops after strCount chars, which is at most maxByteCount bytes even when
                    // bytes is longer.
                    while (chars - cptr < strCount)
                    {
                        *chars = ' ';
                        chars++;

                        // Splits the byte into nibbles; 0 to 9 map to '0' to '9' and 10 to 15 map
                        // to 'A' to 'F', e.g. 0xA0 gives 'A' and '0'.
                        var hight = *bytesIter >> 4;
                        *chars = hight < 10 ? (char)(hight + '0') : (char)(hight - 10 + 'A');
                        chars++;

                        var low = *bytesIter & 0x0F;
                        *chars = low < 10 ? (char)(low + '0') : (char)(low - 10 + 'A');
                        chars++;
                        bytesIter++;
                    }
                }

                // With maxByteCount 2 and three bytes 1F A0 33, the buffer " 1F A0" becomes "
                // 1F..." and the last shown byte is replaced by the dots.
                if (overflow)
                {
                    cptr[strCount - 1] = '.';
                    cptr[strCount - 2] = '.';
                    cptr[strCount - 3] = '.';
                }

                // The result starts at index 1, so " 1F A0" is returned as "1F A0".
                return new string(cptr, 1, strCount - 1); //ignore fist ' ' empty
            }
        }

        public static string ToHexStringBaseOnElement(this byte[] bytes, Span<char> charbuffer = default)
        {
            return new ReadOnlySpan<byte>(bytes).ToHexStringBaseOnElement(charbuffer);
        }

        public static string ToHexDebugString(this Span<byte> bytes, Span<char> charbuffer = default)
        {
            return ((ReadOnlySpan<byte>)bytes).ToHexStringBaseOnElement(charbuffer);
        }

        public static string ToHexDebugString(this Memory<byte> bytes, Span<char> charbuffer = default)
        {
            return bytes.Span.ToHexStringBaseOnElement(charbuffer);
        }

        public static string ToHexDebugString(this ReadOnlyMemory<byte> bytes, Span<char> charbuffer = default)
        {
            return bytes.Span.ToHexStringBaseOnElement(charbuffer);
        }

        public static string ToHexStringBaseOnElement(this ArraySegment<byte> bytes, Span<char> charbuffer = default)
        {
            return ((ReadOnlySpan<byte>)bytes).ToHexStringBaseOnElement(charbuffer);
        }


        public static string ToHexStringBaseOnBinary<T>(this T value, Span<char> charbuffer = default)
            where T : unmanaged
        {
            // value is a by-value copy, so the span covers that copy's bytes in memory order.
            return AsByteSpanBaseOnBinary(ref value).ToHexStringBaseOnElement(charbuffer);
        }

        /// <summary>
        /// 自定义化反转方法
        /// </summary>
        public static unsafe void Reverse(this Span<byte> span)
        {
            int length = span.Length;
            if (length == 0) return;
            fixed (byte* start = &span.GetPinnableReference())
            {
                var head = start;
                var tailed = start + length - 1;
                // The XOR swap needs two distinct addresses; the loop stops before the pointers
                // meet, so an odd middle byte stays in place.
                while (tailed > head)
                {
                    *head = (byte)(*head ^ *tailed);
                    *tailed = (byte)(*tailed ^ *head);
                    *head = (byte)(*head ^ *tailed);
                    head++;
                    tailed--;
                }
            }
        }

        #endregion
    }
}
