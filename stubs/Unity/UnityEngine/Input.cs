// Stand-in for UnityEngine.Input: the host sets the mouse, the scroll axis and the fingers down; button Down/Up and
// touch phases are derived from the previous frame's state, so they last exactly one frame.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        static Vector3 mouse;
        static int held, heldLastFrame;
        static float scroll;
        static Touch[] fingers = new Touch[0], lastFrame = new Touch[0], frame;
        static int frameOf = -1;

        static Input() => FrameLoop.AfterFrame.Add(EndFrame);

        /// <summary>Host: the mouse position (screen pixels) and the buttons held (0 left, 1 right, 2 middle) from now on.</summary>
        public static void SetMouse(Vector2 position, params int[] buttonsHeld)
        {
            mouse = position;
            held = buttonsHeld.Aggregate(0, (m, b) => m | 1 << b);
        }

        /// <summary>Host: the "Mouse ScrollWheel" axis for the next frame only.</summary>
        public static void SetScroll(float delta) => scroll = delta;

        /// <summary>Host: the fingers down from now on (fingerId, position); phase and deltaPosition are derived.
        /// A finger left out is reported once more with phase Ended.</summary>
        public static void SetTouches(params Touch[] down)
        {
            fingers = down.ToArray();
            frameOf = -1;
        }

        public static bool simulateMouseWithTouches { get; set; } = true;

        static bool Simulating => simulateMouseWithTouches && fingers.Length > 0;
        static int Held => held | (Simulating ? 1 : 0);

        public static Vector3 mousePosition => Simulating ? (Vector3)fingers[0].position : mouse;
        public static bool GetMouseButton(int button) => (Held >> button & 1) != 0;
        public static bool GetMouseButtonDown(int button) => GetMouseButton(button) && (heldLastFrame >> button & 1) == 0;
        public static bool GetMouseButtonUp(int button) => !GetMouseButton(button) && (heldLastFrame >> button & 1) != 0;

        public static float GetAxis(string axisName) =>
            axisName == "Mouse ScrollWheel" ? scroll : throw new ArgumentException($"Input Axis {axisName} is not setup.");

        public static int touchCount => Frame().Length;
        public static Touch[] touches => (Touch[])Frame().Clone();
        public static Touch GetTouch(int index) => Frame()[index];

        static Touch[] Frame()
        {
            if (frameOf == Time.frameCount) return frame;
            var list = new List<Touch>();
            foreach (var f in fingers)
            {
                var t = f;
                var i = Array.FindIndex(lastFrame, l => l.fingerId == f.fingerId && l.phase < TouchPhase.Ended);
                t.deltaPosition = i < 0 ? Vector2.zero : f.position - lastFrame[i].position;
                t.phase = i < 0 ? TouchPhase.Began : t.deltaPosition == Vector2.zero ? TouchPhase.Stationary : TouchPhase.Moved;
                list.Add(t);
            }
            foreach (var l in lastFrame)
                if (l.phase < TouchPhase.Ended && !fingers.Any(f => f.fingerId == l.fingerId))
                    list.Add(new Touch { fingerId = l.fingerId, position = l.position, phase = TouchPhase.Ended });
            frameOf = Time.frameCount;
            return frame = list.ToArray();
        }

        static void EndFrame()
        {
            lastFrame = Frame();
            heldLastFrame = Held;
            scroll = 0;
            frameOf = -1;
        }
    }
}
