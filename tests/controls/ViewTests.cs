/*
 * Rules that depend on the camera alone must hold over the example's map. The camera is clamped
 * into the view area, the map's shader and grid fade follow distance, the pixel cursor follows the
 * pointer unless a window blocks it, and the camera breath setting switches the Cinemachine noise.
 * Positions are set directly, or given as commands, before a few frames run.
 */
using System;
using com.game.config;
using com.game.pixelmap;
using Cinemachine;
using com.ui;
using UnityEngine;
using Xunit;
using static tests.controls.MouseTests;
using Object = UnityEngine.Object;

namespace tests.controls
{
    public class ViewTests
    {
        /// <summary>The view area (x 0..100, y 0..60, z -130..-30) less a border that grows with the distance
        /// (20 at z -130 to 0 at z -30, the example's curve).</summary>
        [Theory]
        [InlineData(-50, 200, -500, 10, 50, -130)]
        [InlineData(200, -10, 0, 100, 0, -30)]
        [InlineData(20, 20, -80, 20, 20, -80)]
        public void ViewStaysInsideTheBorderArea(float x, float y, float z, float ex, float ey, float ez)
        {
            using var s = new Scene();
            s.Camera.transform.position = new Vector3(x, y, z);
            FrameLoop.RunFrames(3);
            // Far out, the position is held at z -130 and 10 inside the edges: (-50, 200) becomes
            // (10, 50). At -30 it can reach the edges: (200, -10) becomes (100, 0). A point
            // already inside stays put.
            Near(new Vector3(ex, ey, ez), s.At);
        }

        [Fact]
        public void ShaderLevelAndGridBorderFadeFollowTheDistance()
        {
            using var s = new Scene();
            var material = s.Map.GetComponent<MeshRenderer>().material;
            // The last step goes back to -30 to check that the Grid shader and the 0.5 alpha
            // return after Plain.
            foreach (var (z, shader, alpha) in new[] { (-30f, "Grid", 0.5f), (-45f, "Grid", 0.25f), (-100f, "Plain", 0.25f), (-30f, "Grid", 0.5f) })
            {
                s.Camera.transform.position = new Vector3(50, 30, z);
                FrameLoop.RunFrames(2);
                Assert.Equal("PixelMap/" + shader, material.shader.name);
                Assert.Equal(alpha, material.GetColor("_GridBorderColor").a, 3);
            }
        }

        [Fact]
        public void CursorFollowsThePixelUnderThePointer()
        {
            using var s = new Scene();
            var cursor = Object.FindObjectOfType<PixelMapCursor>().transform;
            Scene.Cmd("mouse 640 360");
            // The screen centre, (640, 360), points at the map's middle on the z = 0 plane.
            Near(new Vector3(50, 30, 0), cursor.position);
            Scene.Cmd("mouse 960 180");
            // A pointer 320 pixels right of and 180 below the centre moves the cursor by those
            // pixels times Scene.Pixel(80).
            Near(new Vector3(50 + 320 * Scene.Pixel(80), 30 - 180 * Scene.Pixel(80), 0), cursor.position);
            UIManager.Instance.Show("WndAbout");
            Scene.Cmd("mouse 700 400");
            // With the pointer over WndAbout, the cursor keeps its last pixel.
            Near(new Vector3(50 + 320 * Scene.Pixel(80), 30 - 180 * Scene.Pixel(80), 0), cursor.position);
            // a given point is blocked by the window under it, not by the one under the mouse
            var selector = Object.FindObjectOfType<PixelMapSelector>();
            // While the mouse is over the window, a point beside the window still finds a pixel.
            Assert.NotNull(selector.GetPixelPointed(new Vector2(280, 360)));
            Scene.Cmd("mouse 280 360");
            // Once the mouse is moved off the window, the point under the window still finds none.
            Assert.Null(selector.GetPixelPointed(new Vector2(700, 400)));
        }

        [Fact]
        public void CameraBreathSettingTurnsTheNoiseOnAndOff()
        {
            // The setting is turned off before the scene starts, so the noise starts disabled.
            using var s = new Scene(before: () => AppConst.CameraBreath = false);
            var noise = s.On<CinemachineBasicMultiChannelPerlin>();
            Assert.False(noise.enabled);
            foreach (var breath in new[] { true, false, true })
            {
                AppConst.CameraBreath = breath;
                FrameLoop.RunFrames(2);
                // Two frames are enough for each change of the setting to reach the noise
                // component.
                Assert.Equal(breath, noise.enabled);
            }
        }
    }
}
