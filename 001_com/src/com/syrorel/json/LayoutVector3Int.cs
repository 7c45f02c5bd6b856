/*
 * Exposes a Unity Vector3Int to JSON as three integer properties x, y and z that read and write
 * the ignored Primivate field, so the serialised form holds only those three numbers.
 */
using System.Text.Json.Serialization;
using UnityEngine;

namespace com.syrorel.json
{
    /// <summary>
    /// Serialises Unity Vector3Int as just x, y and z.
    /// </summary>
    struct LayoutVector3Int
    {
        [JsonIgnore] public Vector3Int Primivate;

        public int x
        {
            get => Primivate.x;
            set => Primivate.x = value;
        }

        public int y
        {
            get => Primivate.y;
            set => Primivate.y = value;
        }

        public int z
        {
            get => Primivate.z;
            set => Primivate.z = value;
        }
    }
}
