/*
 * Moves the object along world z on each frame the mouse wheel turns, stepping forward by an
 * affine map and backward by its inverse.
 */
using UnityEngine;

namespace com.syrorel.input
{
    public class PushPullByMouseScrollWheel : MonoBehaviour
    {
        private float Offset = 1;
        public float Factor { get; set; } = 1;
        // Update is called once per frame
        void Update()
        {
            var data = Input.GetAxis("Mouse ScrollWheel");


            if (data > 0)
            {
                var selftransform = transform;
                var position = selftransform.position;
                position.z = Offset + Factor * position.z;
                selftransform.position = position;
            }
            else if(data < 0)
            {
                var selftransform = transform;
                var position = selftransform.position;
                // Inverse of the forward step, so Factor must be nonzero; e.g. Factor 2 and z 3 go
                // up to 7, and back to (7-1)/2 = 3.
                position.z = (position.z - Offset) / Factor;
                selftransform.position = position;
            }
        }


    }
}
