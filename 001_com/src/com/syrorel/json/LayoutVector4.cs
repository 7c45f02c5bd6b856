/*
 * Exposes a Unity Vector4 to JSON as four float properties x, y, z and w backed by the ignored
 * Primivate field; Primivate is set before serialising and read back after the serialiser has set
 * the four properties.
 */
using System.Text.Json.Serialization;
using UnityEngine;

namespace com.syrorel.json
{
    /// <summary>
    /// Serialises Unity Vector4 as just x, y, z and w.
    /// </summary>
    struct LayoutVector4
    {
        [JsonIgnore] public Vector4 Primivate;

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

        public float w
        {
            get => Primivate.w;
            set => Primivate.w = value;
        }
    }
}
