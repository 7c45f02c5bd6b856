/*
 * Mouse input from the example's commands must move the camera over a 100x60 map that starts at
 * (50, 30, -80). Button-1 drags pan, CameraDragController can reverse either axis, and the scroll
 * wheel changes depth. Near is the position check, and the other test classes share it.
 */
using com.game.camera;
using com.syrorel.input;
using UnityEngine;
using Xunit;

namespace tests.controls
{
    public class MouseTests
    {
        /// <summary>
        /// Passes when the two points are closer than tolerance; the message shows both so a miss
        /// can be read.
        /// </summary>
        internal static void Near(Vector3 expected, Vector3 actual, float tolerance = 0.01f) =>
            Assert.True((expected - actual).magnitude < tolerance, $"expected {expected}, was {actual}");

        [Fact]
        public void RightButtonDragPansTheViewOtherButtonsDoNot()
        {
            using var s = new Scene();
            // The button-1 drag of 100 pixels left and 100 up moves the camera 5 in x and -5 in y;
            // drags with buttons 0 and 2 then leave it there.
            Scene.Cmd("mouse 100 100", "mousedrag 1 640 360 540 460 10");
            Near(new Vector3(55, 25, -80), s.At);
            Scene.Cmd("mousedrag 0 640 360 540 360 10", "mousedrag 2 640 360 540 360 10");
            Near(new Vector3(55, 25, -80), s.At);
        }

        [Theory]
        [InlineData(false, false, 52, 28)]
        [InlineData(true, false, 48, 28)]
        [InlineData(false, true, 52, 32)]
        public void DragControllerMovesByTheDragFromItsStartReversedAsSet(bool revertX, bool revertY, float x, float y)
        {
            using var s = new Scene();
            s.On<PinningByMouse>().enabled = false;
            var drag = s.On<CameraDragController>();
            (drag.enabled, drag.RevertX, drag.RevertY) = (true, revertX, revertY);
            Scene.Cmd("mousedrag 1 640 360 540 460 10", "mouse 0 0");
            // Unreversed, the camera ends at (52, 28); RevertX flips the x move to 48, RevertY
            // flips the y move to 32.
            Near(new Vector3(x, y, -80), s.At);
            Assert.False(drag.Draging);
        }

        [Fact]
        public void ScrollWheelPushesAndPulls()
        {
            using var s = new Scene();
            Scene.Cmd("scroll 1");
            // Each scroll unit moves the depth by 1: -80 goes to -79, then two steps of -1 end at
            // -81.
            Near(new Vector3(50, 30, -79), s.At);
            Scene.Cmd("scroll -1", "scroll -1");
            Near(new Vector3(50, 30, -81), s.At);
        }

        [Fact]
        public void ZControllerHoldsItsStartDepthPlusTheScroll()
        {
            using var s = new Scene();
            s.On<PushPullByMouseScrollWheel>().enabled = false;
            s.On<CameraZController>().enabled = true;
            // The frame lets the controller take -80 as its start depth; a scroll of 0.5 then
            // gives -80 + 5 = -75.
            Scene.Cmd("frames 1", "scroll 0.5");
            Near(new Vector3(50, 30, -75), s.At);
            s.Camera.transform.position = new Vector3(50, 30, -100);
            Scene.Cmd("scroll -0.2");
            // The depth follows the start depth plus the summed scroll, -80 + 5 - 2 = -77, not the
            // -100 set by hand.
            Near(new Vector3(50, 30, -77), s.At);
        }
    }
}
