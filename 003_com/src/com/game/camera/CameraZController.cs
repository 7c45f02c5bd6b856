using Cinemachine;
using UnityEngine;

namespace com.game.camera
{
    public class CameraZController : MonoBehaviour
    {
        public float Speed = 10f;
        private float OrginalZ;
        private float RollDistance;

        private const string AxisName = "Mouse ScrollWheel";
        // Start is called before the first frame update
        void Start()
        {
            OrginalZ = transform.position.z;
        }

        // Update is called once per frame
        void Update()
        {
            float roll = Input.GetAxis(AxisName);
            RollDistance += roll * Speed;
            var t = transform;
            var p = t.position;
            p.z = OrginalZ + RollDistance;
            t.position = p;
        }
    }
}
