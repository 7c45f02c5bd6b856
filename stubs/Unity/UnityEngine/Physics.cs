// Stand-in for UnityEngine's physics queries: rays against enabled BoxColliders of active objects (world-axis-aligned
// boxes), nearest first; a ray starting inside a box does not hit it, as in Unity. Rigidbody only holds its velocity.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Vector3 point { get; internal set; }
        public float distance { get; internal set; }
    }

    public abstract class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public abstract Bounds bounds { get; }

        /// <summary>The point of the collider nearest to the position (the position itself when inside).</summary>
        public Vector3 ClosestPoint(Vector3 position) => bounds.ClosestPoint(position);
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        public override Bounds bounds => new Bounds(transform.position + center, size);
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = -5;

        /// <summary>Hits of the ray up to maxDistance, nearest first, as many as the buffer holds; returns their count.
        /// Layers are not modelled: the mask is not applied.</summary>
        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var hits = new List<RaycastHit>();
            foreach (var go in GameObject.all.ToArray())
            {
                if (!go.activeInHierarchy) continue;
                foreach (var c in go.components)
                    if (c is Collider col && col.enabled && !col.isDestroyed
                        && !(col.isTrigger && queryTriggerInteraction == QueryTriggerInteraction.Ignore)
                        && Enter(ray, col.bounds, out var d) && d <= maxDistance)
                        hits.Add(new RaycastHit { collider = col, point = ray.GetPoint(d), distance = d });
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            var n = Math.Min(hits.Count, results.Length);
            hits.CopyTo(0, results, 0, n);
            return n;
        }

        /// <summary>Slab test: the distance along the ray where it enters the box, when it does ahead of its origin.</summary>
        static bool Enter(Ray ray, Bounds b, out float enter)
        {
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            Vector3 o = ray.origin, dir = ray.direction, lo = b.min, hi = b.max;
            float[] os = { o.x, o.y, o.z }, ds = { dir.x, dir.y, dir.z }, los = { lo.x, lo.y, lo.z }, his = { hi.x, hi.y, hi.z };
            enter = 0;
            for (var i = 0; i < 3; i++)
            {
                if (Math.Abs(ds[i]) < 1e-9f)
                {
                    if (os[i] < los[i] || os[i] > his[i]) return false;
                    continue;
                }
                float t1 = (los[i] - os[i]) / ds[i], t2 = (his[i] - os[i]) / ds[i];
                tmin = Math.Max(tmin, Math.Min(t1, t2));
                tmax = Math.Min(tmax, Math.Max(t1, t2));
                if (tmin > tmax) return false;
            }
            enter = tmin;
            return tmin >= 0;
        }
    }
}
