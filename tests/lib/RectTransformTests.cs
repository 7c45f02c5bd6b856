/*
 * Tests the RectTransform extensions on a fresh RectTransform from Make. They check how anchor
 * pairs are classified as AnchorsType flags, that setting a type moves only one axis, how edge
 * offsets and sizes are read and written, and how a rect is placed along another rect's width.
 */
using System;
using com.syrorel.util;
using UnityEngine;
using Xunit;
using static com.syrorel.util.RectTransformExtensions;

namespace tests.lib {
	public class RectTransformTests {
		/// <summary>
		/// Creating the GameObject with a RectTransform component makes its transform a
		/// RectTransform, so the cast succeeds.
		/// </summary>
		static RectTransform Make() => (RectTransform)new GameObject("r", typeof(RectTransform)).transform;

		/// <summary>
		/// Each axis is classified on its own: 0.5 to 0.5 is Center or Middle and 0 to 1 is a
		/// stretch. If either axis matches no named placement, as with x at 0.3 to 0.3, the whole
		/// result is Custom.
		/// </summary>
		[Theory]
		[InlineData(0.5f, 0.5f, 0.5f, 0.5f, AnchorsType.Center | AnchorsType.Middle)]
		[InlineData(0f, 0f, 1f, 1f, AnchorsType.HorizontalStretch | AnchorsType.VerticalStretch)]
		[InlineData(0.3f, 0.5f, 0.3f, 0.5f, AnchorsType.Custom)]
		[InlineData(0.5f, 0.2f, 0.5f, 0.7f, AnchorsType.Custom)]
		[InlineData(0f, 0.5f, 0.7f, 0.5f, AnchorsType.Custom)]
		public void AnchorsTypeFromAnchors(float minX, float minY, float maxX, float maxY, AnchorsType expected) {
			var r = Make();
			r.anchorMin = new Vector2(minX, minY);
			r.anchorMax = new Vector2(maxX, maxY);
			Assert.Equal(expected, r.GetAnchorsType());
		}

		[Fact]
		public void SetAnchorsTypeMovesOneAxis() {
			var r = Make();
			r.SetAnchorsType(AnchorsType.HorizontalStretch);
			// Top changes only the y anchors, so the x stretch of 0 to 1 is kept and the anchors
			// become (0,1) to (1,1).
			r.SetAnchorsType(AnchorsType.Top);
			Assert.Equal((new Vector2(0, 1), new Vector2(1, 1)), (r.anchorMin, r.anchorMax));
			r.SetAnchorsType(AnchorsType.Left);
			r.SetAnchorsType(AnchorsType.VerticalStretch);
			Assert.Equal((new Vector2(0, 0), new Vector2(0, 1)), (r.anchorMin, r.anchorMax));
			// Custom leaves the current anchors as they are, and an undefined value such as 42
			// throws.
			r.SetAnchorsType(AnchorsType.Custom);
			Assert.Equal((new Vector2(0, 0), new Vector2(0, 1)), (r.anchorMin, r.anchorMax));
			Assert.Throws<ArgumentOutOfRangeException>(() => r.SetAnchorsType((AnchorsType)42));
		}

		[Fact]
		public void OffsetsAndSizes() {
			var r = Make();
			r.SetWidthHeight(40, 20);
			Assert.Equal((40f, 20f), (r.GetWidth(), r.GetHeight()));
			r.anchoredPosition = new Vector2(10, 5);
			// With the default centred anchors and pivot, width 40, height 20 and position (10,5)
			// give left 10−20=−10, right 10+20=30, top 5+10=15 and bottom 5−10=−5.
			Assert.Equal((-10f, 30f, 15f, -5f), (r.GetLeft(), r.GetRight(), r.GetTop(), r.GetBottom()));
			r.SetLeftBottom(new Vector2(0, 0));
			r.SetRightTop(new Vector2(50, 10));
			Assert.Equal((new Vector2(0, 0), new Vector2(50, 10)), (r.GetLeftBottom(), r.GetRightTop()));
			// Setting the two corners fixes the size: (50,10) minus (0,0) gives a sizeDelta of
			// (50,10).
			Assert.Equal(new Vector2(50, 10), r.sizeDelta);
			r.SetHorizontalAndVerticalMiddle();
			Assert.Equal(Vector2.zero, r.anchoredPosition);
			r.anchoredPosition = new Vector2(3, 4);
			r.SetHorizontalMiddle();
			Assert.Equal(new Vector2(0, 4), r.anchoredPosition);
			r.SetVerticalMiddle();
			Assert.Equal(Vector2.zero, r.anchoredPosition);
			r.SetAnchorsType(AnchorsType.Left);
			Assert.NotEqual(AnchorsType.Right, r.GetAnchorsType());
			// SetWidthHeight throws for these anchor setups: Left, and Center followed by
			// VerticalStretch.
			Assert.Throws<NotImplementedException>(() => r.SetWidthHeight(1, 1));
			r.SetAnchorsType(AnchorsType.Center);
			r.SetAnchorsType(AnchorsType.VerticalStretch);
			Assert.Throws<NotImplementedException>(() => r.SetWidthHeight(1, 1));
		}

		[Fact]
		public void HorizontalPercentOfRangeMapsAcrossTheRange() {
			var range = Make();
			range.sizeDelta = new Vector2(200, 50);
			var r = Make();
			r.sizeDelta = new Vector2(20, 20);
			r.SetHorizontalPercentOfRange(range, 0f);
			// Percents 0, 0.5 and 1 give x values of −10, 100 and 210. The span is 220 units,
			// which is the range's width of 200 plus r's own width of 20.
			Assert.Equal(-10f, r.position.x, 3);
			r.SetHorizontalPercentOfRange(range, 0.5f);
			Assert.Equal(100f, r.position.x, 3);
			r.SetHorizontalPercentOfRange(range, 1f);
			Assert.Equal(210f, r.position.x, 3);
		}
	}
}
