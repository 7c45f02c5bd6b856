using System.Text.Json.Serialization;
using UnityEngine;

namespace com.syrorel.json
{
    /// <summary>
    /// Serialises Unity Vector3 as just x, y and z.
    /// </summary>
    struct LayoutVector3
    {
        [JsonIgnore] public Vector3 Primivate;

        public float x
        {
            get => Primivate.x;
            set => Primivate.x = value;
        }

        public float y
        {
            get => Primivate.y;
            set => Primivate.y = value;
        }

        public float z
        {
            get => Primivate.z;
            set => Primivate.z = value;
        }
    }
}
