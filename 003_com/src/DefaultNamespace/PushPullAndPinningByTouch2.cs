/*
 * Measures how many world units one screen pixel spans on the plane that faces the camera and
 * passes through the pixel map renderer. It uses the Camera and PixelMapRenderer fields set in the
 * inspector.
 */
using System;
using System.Threading;
using com.game.pixelmap;
using Cysharp.Threading.Tasks;
using UnityEngine;
using DG.Tweening;
using UniRx;
using UniRx.Triggers;

namespace DefaultNamespace
{
    public class PushPullAndPinningByTouch2
    {
        [SerializeField] 
        public Camera Camera;

        [SerializeField] 
        public PixelMapRenderer PixelMapRenderer;

        public float GetScale()
        {

            // The rays go through screen pixels (0,0) and (0,1), one pixel apart vertically.
            var ray0 = Camera.ScreenPointToRay(Vector3.zero);
            var ray1 = Camera.ScreenPointToRay(new Vector3(0,1,0));
            Plane plane = new Plane(Camera.transform.forward, PixelMapRenderer.transform.position);
            float d;
            plane.Raycast(ray0, out d);
            var p0 = ray0.GetPoint(d);
            // The second ray reuses the first ray's distance d, so p1 is taken at the same range
            // rather than at its own plane hit.
            var p1 = ray1.GetPoint(d);
            return Vector3.Distance(p0, p1);
        }

        readonly CancellationTokenSource CancellationTokenSourceForDisposing = new CancellationTokenSource();

        private void Start()
        {
            UniTask.Run<UniTaskVoid>(UpdateAsync, true);
        }

        async UniTaskVoid UpdateAsync()
        {
            while (true)
            {
                await UniTask.NextFrame();
            }
        }
    }
}
