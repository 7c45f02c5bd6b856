/*
 * Maps an int to a Guid by writing it big-endian into the first 4 of 16 otherwise zero bytes, and
 * maps such a Guid back after checking that the other 12 bytes are zero.
 */
namespace com.syrorel.util {
    using System;
    using System.Buffers.Binary;

    public static class GuidUtil {
        public static Guid Int32ToSubsetGuid(int interge) {
            var bytes = new byte[16];
            var span = new Span<byte>(bytes);
            BinaryPrimitives.WriteInt32BigEndian(span, interge);
            var guid = new Guid(bytes);
            // Only input 0 leaves all bytes zero, so 0 is the one integer that cannot be mapped.
            if (guid == Guid.Empty) {
                throw new Exception("this integer is ban.");
            }

            return guid;
        }

        public static int SubsetGuidToInt32(Guid guid) {
            if (guid == Guid.Empty) throw new Exception("can't be empty guid");
            var bytes = guid.ToByteArray();
            var bytesspan = new ReadOnlySpan<byte>(bytes);
            // Bytes 4 to 15 must be zero.
            foreach (var valueOne in bytesspan.Slice(4, bytesspan.Length - 4)) {
                if (valueOne != 0) {
                    throw new Exception("not a subset guid.make sure it creat from Int32ToSubsetGuid");
                }
            }

            // ToByteArray returns the same byte order the constructor took, so reading the first
            // four bytes big-endian restores the original int.
            return BinaryPrimitives.ReadInt32BigEndian(bytesspan);
        }
    }
}
