/*
 * Describes a rectangular map region on an 8000-column by 4000-row grid, and converts a cell
 * between three addresses: a row-major global index, absolute (U,V) coordinates counted from the
 * grid's corner, and (X,Y) coordinates relative to the point (4000,2000). Each conversion can
 * verify itself by running its inverse with checking turned off and comparing the result, which
 * catches inputs that run past a row and land on a different cell. An instance stores its region's
 * corner in U,V and exposes that corner in relative form through GX and GY.
 */
using System;
using System.Text.Encodings.Web;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace com.game.pixelmap {

    /// <summary>
    /// 坐标系：左下角为(0,0)，y为列，x为栏,中心点坐标为(4000,2000)
    /// 向右下角为y++,向右下角为x++ ，向右上角x--,向左上角为y--
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct MapSummary {
        [JsonIgnore]
        public const int SERVERMAP_COL = 8000;
        [JsonIgnore]
        public const int SERVERMAP_ROW = 4000;

        /// <summary>
        /// This is the origin of the relative (X,Y) system in U,V terms. It must stay declared
        /// above IndexOfZeroOfCoodAlpha, because static initializers run in text order and that
        /// field reads this one.
        /// </summary>
        public static readonly (int, int) UVOfZeroOfCoodAlpha = (SERVERMAP_ROW, SERVERMAP_COL / 4);

        [JsonIgnore]
        public static readonly int IndexOfZeroOfCoodAlpha = XYToGIndex(0, 0, true);

        public int ID { get; set; }

        public int Height { get; set; }
        public int Width { get; set; }

        public int U { get; set; }
        public int V { get; set; }

        /// <summary>
        /// GX and GY shift the stored corner into the relative system, so U = 4500 and V = 1800
        /// give (500, -200).
        /// </summary>
        public int GX {
            get {
                return U - UVOfZeroOfCoodAlpha.Item1;
            }
        }

        public int GY {
            get {
                return V - UVOfZeroOfCoodAlpha.Item2;
            }
        }

        public string Name { get; set; }

        /// <summary>
        /// The output lists the instance properties, including the computed GX and GY, but no
        /// constants or statics. A null Name is still written because the ignore condition is
        /// Never, and relaxed escaping leaves non-ASCII names readable.
        /// </summary>
        public string ToDebugString() {
            return JsonSerializer.Serialize(this, new JsonSerializerOptions() { IncludeFields = false, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping, DefaultIgnoreCondition = JsonIgnoreCondition.Never });
        }

        /// <summary>
        /// 用另一种坐标系统计算全局索引
        /// </summary>
        /// <param name="x">an X value in the range of(-4000,4000)</param>
        /// <param name="y">a Y value in the range of (-2000,2000)</param>
        /// <param name="checkResult"> whether theck the retrun </param>
        /// <returns></returns>
        public static int XYToGIndex(int x, int y, bool checkResult = true) {
            var (u, v) = UVOfZeroOfCoodAlpha;
            // Because of checked, an arithmetic overflow throws OverflowException instead of
            // wrapping to a wrong index.
            var result = checked(x + u + (y + v) * SERVERMAP_COL);
            if (checkResult) {
                if (result < 0 || result >= SERVERMAP_COL * SERVERMAP_ROW) {
                    throw new IndexOutOfRangeException($"the result is outside the range [0,{SERVERMAP_COL * SERVERMAP_ROW - 1}]");
                } else {
                    // The inverse is called with checking off so the two methods do not recurse
                    // into each other. An X outside [-4000, 3999] spills into a neighbouring row:
                    // (4000, 0) gives 16008000, which reads back as (0, 1), so this throws
                    // InvalidOperationException.
                    var (nx, ny) = GIndexToXY(result,false);
                    if (nx != x || ny != y) {
                        throw new InvalidOperationException($"args is $({x},{y}),index calc is {result},but backward is ({nx},{ny})");
                    }
                }
            }
            return result;
        }

        public static int UVToIndex(int u, int v, bool checkResult = true) {
            // Negative coordinates are rejected up front, since the row-major formula could
            // otherwise turn them into an index that passes the range test.
            if (u < 0 || v < 0) {
                throw new ArgumentOutOfRangeException($"uv=({u},{v})");
            }
            var result = checked(u + v * SERVERMAP_COL);
            if (checkResult) {
                if (result < 0 || result >= SERVERMAP_COL * SERVERMAP_ROW) {
                    throw new IndexOutOfRangeException($"the result is outside the range [0,{SERVERMAP_COL * SERVERMAP_ROW - 1}]");
                } else {
                    var (nu, nv) = IndexToUV(result, false);
                    // This is the same round trip as in XYToGIndex: a U of 8000 or more wraps into
                    // the next row and fails here.
                    if (nu != u || nv != v) {
                        throw new InvalidOperationException();
                    }
                }
            }
            return result;
        }

        public static (int, int) GIndexToXY(int index, bool check = true) {
            if (check) {
                if (index < 0 || index >= SERVERMAP_COL * SERVERMAP_ROW) {
                    throw new IndexOutOfRangeException($"the result is outside the range [0,{SERVERMAP_COL * SERVERMAP_ROW}]");
                }
            }
            var (u, v) = UVOfZeroOfCoodAlpha;
            // The remainder gives the column and the quotient gives the row, and both are then
            // shifted by the origin, so 16004000 gives (4000, 2000) and then (0, 0).
            var x = index % SERVERMAP_COL;
            var y = index / SERVERMAP_COL;
            x = checked(x - u);
            y = checked(y - v);
            if (check) {
                var nindex = XYToGIndex(x, y, false);
                if (index != nindex) {
                    throw new InvalidOperationException($"args is {index},result is ({x},{y}),but backward is {nindex} ");
                }
            }
            return (x, y);
        }

        public static (int, int) IndexToUV(int index, bool check = true) {
            if (check) {
                if (index < 0 || index >= SERVERMAP_COL * SERVERMAP_ROW) {
                    throw new IndexOutOfRangeException($"the result is outside the range [0,{SERVERMAP_COL * SERVERMAP_ROW - 1}]");
                }
            }
            var u = index % SERVERMAP_COL;
            var v = index / SERVERMAP_COL;
            if (check) {
                // UVToIndex runs with its own check on, but that inner pass calls IndexToUV with
                // checking off, so the mutual calls stop after one level.
                if (UVToIndex(u, v) != index) {
                    throw new InvalidOperationException();
                }
            }
            return (u, v);
        }

        /// <summary>
        /// 用U，V坐标初始化
        /// </summary>
        public MapSummary(mapDef def) {
            this.ID = def.Mid;
            // Height and Width are the differences between the corner coordinates. U,V take the
            // bottom-left corner, so GX and GY report that corner relative to the center.
            this.Height = def.TopRight.Y - def.BottomLeft.Y;
            this.Width = def.TopRight.X - def.BottomLeft.X;
            this.U = def.BottomLeft.X;
            this.V = def.BottomLeft.Y;
            this.Name = def.Nick;
        }
    }

}
