/*
 * A shared constant vector with both components 0.5.
 */
using UnityEngine;

namespace com.syrorel.util
{
    public static class VectorUtil
    {
        public static readonly Vector2 Half = new Vector2(.5f, .5f);
    }
}
