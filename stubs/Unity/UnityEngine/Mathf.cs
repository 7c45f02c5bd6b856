// Stand-in for UnityEngine.Mathf and AnimationCurve/Keyframe (a curve is linear between its keys).
using System;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Unity's AnimationCurve bends between keys along their tangents, but this Keyframe has no
    /// tangents, so keys (0, 0) and (2, 4) give exactly 2 at time 1.
    /// </summary>
    public static class Mathf
    {
        public static int CeilToInt(float f) => (int)MathF.Ceiling(f);
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
        public static float Clamp01(float value) => Clamp(value, 0f, 1f);
        public static float Abs(float f) => MathF.Abs(f);
        public static int Abs(int i) => Math.Abs(i);
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
    }

    public struct Keyframe
    {
        public float time { get; set; }
        public float value { get; set; }
        public Keyframe(float time, float value) { this.time = time; this.value = value; }
    }

    public class AnimationCurve
    {
        readonly Keyframe[] keys;

        public AnimationCurve(params Keyframe[] keys) { this.keys = keys.OrderBy(k => k.time).ToArray(); }

        /// <summary>Linear between the keys; clamped to the first and last key outside them.</summary>
        public float Evaluate(float time)
        {
            if (keys.Length == 0) return 0;
            if (time <= keys[0].time) return keys[0].value;
            for (int i = 1; i < keys.Length; i++)
            {
                if (time > keys[i].time) continue;
                var a = keys[i - 1]; var b = keys[i];
                return Mathf.Lerp(a.value, b.value, (time - a.time) / (b.time - a.time));
            }
            return keys[keys.Length - 1].value;
        }
    }
}
