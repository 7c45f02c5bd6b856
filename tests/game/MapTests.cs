using System;
using System.Linq;
using com.game.pixelmap;
using CoordinateMapSpace;
using Xunit;

namespace tests.game {
	public class MapSummaryTests {
		[Theory]
		[InlineData(0, 0, 16_004_000)]
		public void GlobalIndexAndXYConvertBothWays(int x, int y, int index) {
			Assert.Equal(index, MapSummary.XYToGIndex(x, y));
			Assert.Equal((x, y), MapSummary.GIndexToXY(index));
			var (u, v) = MapSummary.IndexToUV(index);
			Assert.Equal((x + 4000, y + 2000), (u, v));
			Assert.Equal(index, MapSummary.UVToIndex(u, v));
		}

		[Fact]
		public void ConversionsCheckTheirRanges() {
			Assert.Throws<IndexOutOfRangeException>(() => MapSummary.XYToGIndex(-4001, -2000));
			Assert.Throws<IndexOutOfRangeException>(() => MapSummary.XYToGIndex(4000, 1999));
			Assert.Throws<InvalidOperationException>(() => MapSummary.XYToGIndex(4000, 0));
			Assert.Equal(16_008_000, MapSummary.XYToGIndex(4000, 0, false));
			Assert.Throws<IndexOutOfRangeException>(() => MapSummary.GIndexToXY(32_000_000));
			Assert.Equal((-4000, 2000), MapSummary.GIndexToXY(32_000_000, false));
			Assert.Throws<ArgumentOutOfRangeException>(() => MapSummary.UVToIndex(-1, 0));
			Assert.Throws<InvalidOperationException>(() => MapSummary.UVToIndex(8000, 0));
			Assert.Throws<IndexOutOfRangeException>(() => MapSummary.IndexToUV(-1));
		}
	}

	public class CoordinateMapTests {
		[Fact]
		public void RangeAndIndexer() {
			var m = new CoordinateMap<int>();
			m.Init(-2, 3, 4, 2, 0, 0, 7);
			Assert.Equal((-2, 3, 4, 2), (m.Xmin, m.Ymin, m.Width, m.Height));
			Assert.False(m.IsOutOfRange(-2, 3) || m.IsOutOfRange(1, 4));
			Assert.True(m.IsOutOfRange(2, 3) && m.IsOutOfRange(0, 5) && m.IsOutOfRange(-3, 4) && m.IsOutOfRange(0, 2));
			Assert.Equal(7, m[1, 4]);
			m[1, 4] = 9;
			m[-2, 3] = 1;
			Assert.Equal((9, 1, 7), (m[1, 4], m[-2, 3], m[-1, 3]));
			Assert.Throws<ArgumentOutOfRangeException>(() => m[2, 3]);
			Assert.Throws<ArgumentOutOfRangeException>(() => m[0, 5] = 1);
			m.Init(0, 0, 2, 1, 1, 2, 0);
			Assert.Equal((-1, -2, 4, 5), (m.Xmin, m.Ymin, m.Width, m.Height));
		}

		[Fact]
		public void ReDefineKeepsTheOverlapAndFillsTheRest() {
			var m = new CoordinateMap<int>();
			m.Init(0, 0, 3, 3, 0, 0, 0);
			foreach (var e in m.ToArray()) m[e.X, e.Y] = 10 * e.X + e.Y;
			m.ReDefine(1, -1, 3, 2, 0, 0, -1);
			Assert.Equal((1, -1, 3, 2), (m.Xmin, m.Ymin, m.Width, m.Height));
			Assert.Equal("1,-1:-1 2,-1:-1 3,-1:-1 1,0:10 2,0:20 3,0:-1", string.Join(" ", m.Select(e => $"{e.X},{e.Y}:{e.Value}")));
		}

		[Fact]
		public void EntriesVisitEveryCellAndWriteThrough() {
			var m = new CoordinateMap<string>();
			m.Init(5, 5, 2, 2, 0, 0, "a");
			foreach (var e in m) { var w = e; w.Value = $"{e.X}{e.Y}"; }
			Assert.Equal(new[] { "55", "65", "56", "66" }, m.Select(e => e.Value));
			Assert.Equal("66", m[6, 6]);
		}
	}
}
