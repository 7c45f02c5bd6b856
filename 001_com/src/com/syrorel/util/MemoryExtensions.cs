using System;
using System.IO;

namespace com.syrorel.util {
    /// <summary>
    /// Shifts span elements in place, filling vacated slots from a callback, and exposes a
    /// MemoryStream's written bytes as a segment of its buffer.
    /// </summary>
    public static class MemoryExtensions {
        /// <summary>
        /// 对一段内存进行移位填充。如果目标无法提供值，则使用默认值。
        /// </summary>
        /// <param name="span"></param>
        /// <param name="count">移的位数。负数为左移。</param>
        /// <param name="defaultT"> 默认填充的值。如果为空则用null或0值。</param>
        /// <typeparam name="T"></typeparam>
        public static void Panning<T>(this Span<T> span, int count = 1, Func<int, T> defaultT = null) {
            var length = span.Length;
            if (count == 0) throw new ArgumentException(nameof(count));
            if (defaultT == null) defaultT = _ => default;
            // A negative count reads from lower indices, so the loop runs backward to read each
            // source before it is overwritten. With [a,b,c,d] and -1 the result is
            // [fill(-1),a,b,c].
            if (count < 0) {
                for (var i = length - 1; i >= 0; i--) {
                    var lookindex = i + count;
                    span[i] = lookindex < 0 || lookindex >= length ? defaultT(lookindex) : span[lookindex];
                }
            }
            else {
                // A positive count reads ahead, so the loop runs forward. With [a,b,c,d] and 1 the
                // result is [b,c,d,fill(4)]. When the absolute count is at least the length, every
                // slot is filled.
                for (var i = 0; i < length; i++) {
                    var lookindex = i + count;
                    span[i] = lookindex < 0 || lookindex >= length ? defaultT(lookindex) : span[lookindex];
                }
            }
        }

        public static ArraySegment<byte> AsSegment(this MemoryStream mem) {
            if (!mem.TryGetBuffer(out var segment)) {
                throw new Exception("MemoryStream must can be read and write.");
            }

            // The segment ends at Position, not Length, so bytes after a backward seek are left
            // out. The checked cast throws if Position exceeds int.MaxValue.
            return segment.Slice(0, checked((int) mem.Position));
        }
    }
}
