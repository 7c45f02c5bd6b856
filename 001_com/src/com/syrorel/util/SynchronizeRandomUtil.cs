using System;
using UnityEngine;

namespace com.syrorel.util
{
    /// <summary>
    /// Random values from one shared SynchronizeRandom, so they can be drawn from several threads at once.
    /// </summary>
    public static class SynchronizeRandomUtil
    {
        private static readonly SynchronizeRandom Random = new SynchronizeRandom();

        private static float Range(float min, float max) => (float) (min + (max - min) * Random.NextDouble());

        /// <summary>
        /// A colour with hue, saturation, value and alpha each drawn in its range (all in [0, 1]).
        /// </summary>
        public static Color ColorHSV(float hueMin, float hueMax, float saturationMin, float saturationMax,
                                     float valueMin, float valueMax, float alphaMin, float alphaMax)
        {
            var h = Range(hueMin, hueMax);
            var s = Range(saturationMin, saturationMax);
            var v = Range(valueMin, valueMax);
            var a = Range(alphaMin, alphaMax);
            // HSV to RGB: the hue picks a sector of the colour wheel, f is the position inside it.
            var sector = h * 6f;
            var i = (int) Math.Floor(sector);
            var f = sector - i;
            var p = v * (1f - s);
            var q = v * (1f - s * f);
            var t = v * (1f - s * (1f - f));
            switch (((i % 6) + 6) % 6)
            {
                case 0: return new Color(v, t, p, a);
                case 1: return new Color(q, v, p, a);
                case 2: return new Color(p, v, t, a);
                case 3: return new Color(p, q, v, a);
                case 4: return new Color(t, p, v, a);
                default: return new Color(v, p, q, a);
            }
        }
    }
}
