/*
 * Pans the object this is attached to while the right mouse button is held. Pressing records the
 * starting mouse and object positions. Each later frame sets the position from the total mouse
 * movement since the press, scaled by MoveSpeed, and keeps z unchanged.
 */
using Cinemachine;
using UnityEngine;

namespace com.game.camera
{
    public class CameraDragController : MonoBehaviour
    {
        public bool Draging { get; private set;} = false;
        public float MoveSpeed = 0.02f;

        private Vector2 StartMousePos;
        private Vector2 StartObjPos;
        private Vector2 Offset;

        public bool RevertX = false;
        public bool RevertY = false;

        // Start is called before the first frame update
        void Start()
        {
        }

        // Update is called once per frame
        void Update()
        {
            if (!Draging)
            {
                if (Input.GetMouseButton(1))
                {
                    StartMousePos = Input.mousePosition;
                    StartObjPos = transform.position;
                    Draging = true;
                }
            }
            else
            {
                if (!Input.GetMouseButton(1))
                {
                    Draging = false;
                    return;
                }

                // Offset is measured from the press point, not from the previous frame. Dragging
                // 100 pixels right gives Offset.x = -100, so at MoveSpeed 0.02 x ends 2 units left
                // of StartObjPos.
                Offset = StartMousePos - (Vector2)Input.mousePosition;
                Vector3 targetPosition = StartObjPos + Offset * MoveSpeed;
                // RevertX flips the sign, so the same drag moves x 2 units right instead.
                if (this.RevertX)
                {
                    targetPosition.x = StartObjPos.x - Offset.x * MoveSpeed;
                }

                if (this.RevertY)
                {
                    targetPosition.y = StartObjPos.y - Offset.y * MoveSpeed;
                }

                var t = transform;
                targetPosition.z = t.position.z;
                t.position = targetPosition;
            }
        }
    }
}
