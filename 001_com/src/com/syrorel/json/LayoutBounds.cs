/*
 * Wraps a Unity Bounds so System.Text.Json serializes only its center and extents, which read and
 * write straight through to the ignored field.
 */
using System.Text.Json.Serialization;
using UnityEngine;

namespace com.syrorel.json
{
    struct LayoutBounds
    {
        [JsonIgnore] public Bounds Primivate;
    
        public Vector3 center
        {
            get => Primivate.center;
            set => Primivate.center = value;
        }

        public Vector3 extents
        {
            get => Primivate.extents;
            set => Primivate.extents = value;
        }
    }
}
