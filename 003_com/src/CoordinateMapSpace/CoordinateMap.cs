/*
 * Stores one value per integer cell of a rectangle in a flat row-major array, reached by world
 * coordinates through IndexOf, which throws outside the rectangle. Init fixes the bounds and fills
 * every cell; ReDefine moves the bounds while keeping the values in the overlap. The indexer,
 * Entry and enumeration all read and write through the same array, and Dispose drops it, after
 * which access fails.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace CoordinateMapSpace
{
    /// <summary>
    /// 坐标格子：x∈[Xmin,Xmin+Width) y∈[Ymin,Ymin+Height)。
    /// Init/ReDefine 的 paddingX/paddingY：在给定范围的两侧各加宽的格数（0 即不加宽）。
    /// </summary>
    public sealed class CoordinateMap<T> : IEnumerable<CoordinateMap<T>.Entry>, IDisposable
    {
        private T[] _values;

        public int Xmin { get; private set; }
        public int Ymin { get; private set; }
        public int Width { get; private set; }
        public int Height { get; private set; }

        public void Init(int xmin, int ymin, int width, int height, int paddingX, int paddingY, T fill)
        {
            Xmin = xmin - paddingX;
            Ymin = ymin - paddingY;
            Width = width + 2 * paddingX;
            Height = height + 2 * paddingY;
            // Example: width 3, height 2, padding 1 and 1 gives a 5 by 4 grid of 20 cells.
            _values = new T[Width * Height];
            Array.Fill(_values, fill);
        }

        /// <summary>重新定义范围：新旧范围重叠的格子保留原值，其余为 fill。</summary>
        public void ReDefine(int xmin, int ymin, int width, int height, int paddingX, int paddingY, T fill)
        {
            var (old, ox, oy, ow, oh) = (_values, Xmin, Ymin, Width, Height);
            Init(xmin, ymin, width, height, paddingX, paddingY, fill);
            if (old == null) return;
            // Loops over the intersection only; when the ranges do not overlap, the bounds cross
            // and nothing is copied.
            for (int y = Math.Max(Ymin, oy); y < Math.Min(Ymin + Height, oy + oh); y++)
            for (int x = Math.Max(Xmin, ox); x < Math.Min(Xmin + Width, ox + ow); x++)
                _values[IndexOf(x, y)] = old[(y - oy) * ow + (x - ox)];
        }

        public T this[int x, int y]
        {
            get => _values[IndexOf(x, y)];
            set => _values[IndexOf(x, y)] = value;
        }

        public bool IsOutOfRange(int x, int y)
        {
            return x < Xmin || x >= Xmin + Width || y < Ymin || y >= Ymin + Height;
        }

        private int IndexOf(int x, int y)
        {
            if (IsOutOfRange(x, y))
                throw new ArgumentOutOfRangeException($"({x},{y}) out of {ToDebugString()}");
            // Row-major: with Xmin 2, Ymin 1 and Width 5, cell (4, 3) is at (3 - 1) * 5 + (4 - 2)
            // = 12.
            return (y - Ymin) * Width + (x - Xmin);
        }

        public string ToDebugString()
        {
            return $"CoordinateMap<{typeof(T).Name}>x∈[{Xmin},{Xmin + Width}) y∈[{Ymin},{Ymin + Height})" +
                   (_values == null ? "(no data)" : "");
        }

        public IEnumerator<Entry> GetEnumerator()
        {
            // Rows in ascending y, each left to right; each Entry refers back to the map rather
            // than holding a copy of the value.
            for (int y = Ymin; y < Ymin + Height; y++)
            for (int x = Xmin; x < Xmin + Width; x++)
                yield return new Entry(this, x, y);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Dispose()
        {
            _values = null;
        }

        /// <summary>
        /// Setting Value writes into the map, and reading it after the map is disposed fails.
        /// </summary>
        public readonly struct Entry
        {
            private readonly CoordinateMap<T> _map;
            public readonly int X;
            public readonly int Y;

            public Entry(CoordinateMap<T> map, int x, int y)
            {
                _map = map;
                X = x;
                Y = y;
            }

            public T Value
            {
                get => _map[X, Y];
                set => _map[X, Y] = value;
            }
        }
    }
}
