// Stand-in for UnityEngine.Camera: a perspective camera looking along its transform's forward; rays from the screen
// (Screen.width/height) through its vertical field of view. Camera.main is the first enabled camera on an active object.
using System;
using System.Linq;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;

        public static Camera main => GameObject.all.Where(go => go.activeInHierarchy).SelectMany(go => go.components)
            .OfType<Camera>().FirstOrDefault(c => c.enabled && !c.isDestroyed);

        /// <summary>The ray from the camera's position through the screen point (pixels, origin bottom left).</summary>
        public Ray ScreenPointToRay(Vector3 pos)
        {
            var h = (float)Math.Tan(fieldOfView * Math.PI / 360);
            var x = (pos.x / Screen.width * 2 - 1) * h * Screen.width / Screen.height;
            var y = (pos.y / Screen.height * 2 - 1) * h;
            return new Ray(transform.position, new Vector3(x, y, 1));
        }
    }
}
