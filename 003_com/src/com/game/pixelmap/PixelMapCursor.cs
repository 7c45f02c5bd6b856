/*
 * Each frame, moves this object to the world point where the selector's ray hits the pixel map,
 * and leaves it where it is when nothing is hit.
 */
using UnityEngine;

namespace com.game.pixelmap
{
    public class PixelMapCursor : MonoBehaviour
    {
        public PixelMapSelector Selector;

        private void Update()
        {
            if (Selector)
            {
                var pixOption = Selector.GetPixelPointed();
                if (!pixOption.HasValue) return;
                transform.position = pixOption.Value.position;
            }
        }
    }
}
