/*
 * Adds an extension form of Mathf.CeilToInt, rounding a float up to an int.
 */
using UnityEngine;

namespace syrorel.util.math
{
    public static class FloatExtension
    {
        public static int CeilToInt(this float flo) => Mathf.CeilToInt(flo);
    }
}
