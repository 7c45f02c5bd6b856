using System.Collections.Generic;

namespace com.syrorel.util.math
{
    public static class MathLibrary
    {
        private static readonly SynchronizeRandom Random = new SynchronizeRandom();

        /// <summary>
        /// Maps value linearly from [from1, to1] onto [from2, to2]; values outside the range are extrapolated.
        /// </summary>
        public static float Remap(float value, float from1, float to1, float from2, float to2)
        {
            return (value - from1) / (to1 - from1) * (to2 - from2) + from2;
        }

        /// <summary>
        /// One element picked at random, with its index. The list must not be empty.
        /// </summary>
        public static (int index, T element) Draw<T>(IList<T> list)
        {
            var index = Random.Next(list.Count);
            return (index, list[index]);
        }
    }
}
