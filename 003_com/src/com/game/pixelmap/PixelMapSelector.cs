/*
 * Maps a screen point to a pixel-map cell. It casts into the collider with the given or default
 * camera and converts the hit position to texture coordinates using the world size of one cell. It
 * then asks the map for the matching map coordinates. It returns null when there is no map or no
 * hit.
 */
using System;
using System.Buffers;
using System.Diagnostics;
using com.syrorel.input;
using Cysharp.Threading.Tasks;
using log4net;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace com.game.pixelmap
{
    public class PixelMapSelector : MonoBehaviour
    {
        [SerializeField] private Camera Camera;
        [SerializeField] public Collider Collider;
        [SerializeField] private MeshFilter MeshFilter;
        [SerializeField] private PixelMapRenderer PixelMapRenderer;
        public PixelMap PixelMap => PixelMapRenderer.PixelMap;
        private static ILog Log => LogManager.GetLogger(typeof(PixelMapSelector));

        public (int x, int y, Vector3 position)? GetPixelPointed(Vector2? screenPos = null, Camera camera = null)
        {
            if (PixelMap == null)
            {
                return null;
            }

            camera = camera == null ? Camera : camera;
            var hitPool = ArrayPool<RaycastHit>.Shared;
            // Rent may return a longer array; only the first hit is read.
            var buff = hitPool.Rent(1);
            if (!InputManager.IsPointInto(Collider, screenPos, camera, hitbuf: buff))
            {
                return null;
            }

            var hit = buff[0];

            hitPool.Return(buff);
            // Cell width is Width/Col; with Width 50 and 500 columns, a hit at x 12.34 gives
            // floor(123.4) = 123.
            var u = (ushort)Math.Floor(hit.point.x / (PixelMapRenderer.Width / PixelMap.Col));
            var v = (ushort)Math.Floor(hit.point.y / (PixelMapRenderer.Height / PixelMap.Row));
            var xy = PixelMap.UV2XY(u, v);
            return (xy.x, xy.y, hit.point);
        }
    }
}
