/*
 * Touch input from the example's commands must pan and zoom the map camera, and must respect the
 * rules that govern it. A pan starts only past a tolerance, and a pinch scales the distance within
 * the view area. A tap is a click, and only one gesture runs at a time. Gestures that start over a
 * window are ignored. The touch controller's factors depend on depth. Each test builds a fresh
 * Scene, feeds commands or raw touches, and checks the camera position.
 */
using System.Collections.Generic;
using UniRx;
using com.syrorel.input;
using com.syrorel.input.gesture;
using com.ui;
using UnityEngine;
using Xunit;
using static tests.controls.MouseTests;

namespace tests.controls
{
    public class TouchTests
    {
        /// <summary>The map follows the finger once it has gone the tolerance (30 pixels, here 40 at the fourth frame).</summary>
        [Theory]
        [InlineData(540, 60)]
        [InlineData(620, 0)]
        public void OneFingerDragPansTheMapUnderTheFinger(float toX, float pixels)
        {
            using var s = new Scene();
            Scene.Cmd($"drag 640 360 {toX} 360 10");
            // Scene.Pixel(80) is about 0.128 world units, so a 60-pixel pan moves x by about 7.7.
            // The 20-pixel drag to 620 never passes the tolerance and leaves x at 50.
            Near(new Vector3(50 + pixels * Scene.Pixel(80), 30, -80), s.At);
        }

        /// <summary>The distance to the map scales as the fingers' distance, within the view area (z -130 to -30).</summary>
        [Theory]
        [InlineData(100, 200, -40)]
        [InlineData(200, 100, -130)]
        public void TwoFingerPinchZooms(float from, float to, float z)
        {
            using var s = new Scene();
            Scene.Cmd($"pinch 640 360 {from} {to} 10");
            // Spreading the fingers from 100 to 200 halves the distance from 80 to 40. Closing
            // them from 200 to 100 would double it to 160, but the view area holds it at -130.
            Near(new Vector3(50, 30, z), s.At, 0.05f);
        }

        [Fact]
        public void TapIsAClickGestureThatLeavesTheView()
        {
            using var s = new Scene();
            var clicks = new List<object>();
            using var _ = GestureManager.Instance.onGesturePerform.Subscribe(g =>
            {
                // Only click gestures are collected, so any other gesture the tap starts is left
                // out of the count.
                if (g.GestureDataType == typeof(ClickGestureObservable.ClickGestureData).FullName) g.Subscribe(clicks.Add);
            });
            Scene.Cmd("tap 300 200");
            // Exactly one click, at the tapped screen point; the camera does not move.
            Assert.Equal(new Vector2(300, 200), Assert.Single(clicks) is ClickGestureObservable.ClickGestureData d ? d.position : default);
            Near(new Vector3(50, 30, -80), s.At);
        }

        [Fact]
        public void ATouchUpIsATouchThatStayedNearItsStart()
        {
            using var s = new Scene();
            var ups = new List<Vector2>();
            using var _ = InputManager.onTouchUp.Subscribe(t => ups.Add(t.position));
            Scene.Cmd("drag 640 360 700 360 10", "tap 300 200");
            // The 60-pixel drag yields no touch-up, so only the tap's position is recorded.
            Assert.Equal(new[] { new Vector2(300, 200) }, ups);
        }

        [Fact]
        public void OneGestureAtATime()
        {
            using var s = new Scene();
            Touch F(int id, float x) => new Touch { fingerId = id, position = new Vector2(x, 360) };
            foreach (var x in new float[] { 640, 630, 620, 610, 600, 580 })
            {
                Input.SetTouches(F(0, x));
                // One finger moving 60 pixels left over six frames starts a pan.
                FrameLoop.RunFrame();
            }
            var panned = s.At;
            Assert.True(panned.x > 50);
            for (var x = 700; x <= 900; x += 20)
            {
                // A second finger spreading while the first holds still must not turn the pan into
                // a pinch.
                Input.SetTouches(F(0, 580), F(1, x));
                FrameLoop.RunFrame();
            }
            Input.SetTouches();
            FrameLoop.RunFrames(3);
            // Once all touches are lifted, the camera is still where the pan left it.
            Near(panned, s.At);
            Scene.Cmd("pinch 640 360 100 200 10");
            // A fresh pinch after release zooms as usual, from -80 to -40, and keeps the panned x.
            Near(new Vector3(panned.x, 30, -40), s.At, 0.05f);
        }

        [Theory]
        [InlineData("drag 640 360 540 360 10")]
        [InlineData("pinch 640 360 100 200 10")]
        public void GestureStartingOverAWindowDoesNothing(string command)
        {
            using var s = new Scene();
            UIManager.Instance.Show("WndAbout");
            Scene.Cmd(command);
            // With WndAbout shown, neither the drag nor the pinch moves the camera.
            Near(new Vector3(50, 30, -80), s.At);
        }

        /// <summary>The touch controller (the gesture controller off) pans by the finger's move (from the second frame
        /// on) times a factor and pushes by the fingers' spread times another, both set from the depth in the view area;
        /// switched off and on again it does so once.</summary>
        [Theory]
        [InlineData(-130, -0.018f, 120, -100)]
        [InlineData(-30, -0.75f, 80, -31)]
        public void TouchControllerFactorsFollowTheDistance(float z, float pinning, float spreadTo, float pushedZ)
        {
            using var s = new Scene(z);
            s.On<PushPullAndPinningByTouchGesture>().enabled = false;
            // Toggling the controller on, off and on checks that it does not apply each move
            // twice.
            foreach (var on in new[] { true, false, true }) s.On<PushPullAndPinningByTouch>().enabled = on;
            Scene.Cmd("drag 640 360 590 360 10");
            // A 50-pixel drag in 10 steps counts 45 pixels. At z -130, x becomes 50 + 45 × 0.018 ≈
            // 50.81; at -30 it becomes 50 + 45 × 0.75 = 83.75.
            Near(new Vector3(50 - 45 * pinning, 30, z), s.At);
            Assert.Equal(pinning, s.On<PushPullAndPinningByTouch>().PinningFactor, 3);
            Scene.Cmd($"pinch 640 360 100 {spreadTo} 2");
            // The pinch changes only depth: -130 goes to -100 when the fingers spread to 120, and
            // -30 goes to -31 when they close to 80.
            Near(new Vector3(50 - 45 * pinning, 30, pushedZ), s.At);
        }
    }
}
