/*
 * Each LateUpdate, keeps this object inside a box that narrows with its depth. The z position is
 * placed within the depth range of the bounds, DistanceCurve turns that into an inset, and the
 * width and height are shrunk by that inset before the position is clamped. Bounds come from
 * Collider when one is assigned, otherwise from a stored value.
 */
using System;
using com.syrorel.util.math;
using UnityEngine;

namespace com.game
{
    public class BorderSideArea : MonoBehaviour
    {
        [SerializeField]
        public BoxCollider Collider;
        private Bounds _Bounds;

        [SerializeField]
        public AnimationCurve DistanceCurve;

        public Camera Camera;
        
        /// <summary>
        /// The setter throws while Collider is assigned, because the getter would ignore the stored
        /// value in that case.
        /// </summary>
        private Bounds Bounds
        {
            get => Collider ? Collider.bounds : _Bounds;
            set
            {
                if (Collider)
                {
                    throw new Exception("collider not null.please set my Collider null before set my Bounds");
                }
                _Bounds = value;
            }
        }

        public float BlankAmount { get; private set; } = 1;

        private float DistanceViewPointToCamera => Mathf.Abs(Camera.transform.position.z - transform.position.z);
        

        private void LateUpdate()
        {
            var minDepth = Bounds.center.z - Bounds.extents.z;
            var maxDepth = Bounds.center.z + Bounds.extents.z;
            var fromValue = transform.position.z;
            // The z position is taken relative to the front and back faces of the bounds and
            // passed to Remap with a 0 to 1 target range.
            var blank01 = MathLibrary.Remap(fromValue, minDepth, maxDepth, 0f, 1f);
            BlankAmount = DistanceCurve.Evaluate(blank01);
            // The new Vector3 has z = 0, so only width and height shrink; for example, a size of
            // 4x3x2 with BlankAmount 1 gives 3x2x2.
            var newBoundSize = Bounds.size - new Vector3(BlankAmount, BlankAmount);
            // Each side is floored at 0.01 so a large BlankAmount cannot make the box flat or
            // negative.
            if (newBoundSize.x < 0.01)
            {
                newBoundSize.x = 0.01f;
            }

            if (newBoundSize.y < 0.01)
            {
                newBoundSize.y = 0.01f;
            }
            var newBounds = new Bounds(Bounds.center, 
                newBoundSize);
            // Only a position outside the box is moved, to the nearest point on it; the box keeps
            // its full depth, so z is clamped to the original depth range.
            if (!newBounds.Contains(transform.position))
            {
                var closestPoint = newBounds.ClosestPoint(transform.position);
                transform.position = closestPoint;
            }
        }
    }
}
