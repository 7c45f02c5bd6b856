// Stand-in for UnityEngine.Time: real time, advanced by the frame loop.
namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static int frameCount { get; private set; }
        public static float realtimeSinceStartup => (float)FrameLoop.RealTime;

        /// <summary>
        /// Time is unscaled real time here, whereas Unity scales both by timeScale.
        /// </summary>
        internal static void Advance(float delta, float now)
        {
            deltaTime = delta;
            time = now;
            frameCount++;
        }
    }
}
