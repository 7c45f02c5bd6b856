/*
 * Wraps a Unity Color so that JSON serialisation sees only four float channels; each property
 * reads or writes the matching channel of the ignored Primivate field, so Primivate and r, g, b, a
 * always agree.
 */
using System.Text.Json.Serialization;
using UnityEngine;

namespace com.syrorel.json
{
    /// <summary>
    /// Serialises Unity Color as its four channels r, g, b, a.
    /// </summary>
    struct LayoutColor
    {
        [JsonIgnore] public Color Primivate;

        public float r
        {
            get => Primivate.r;
            set => Primivate.r = value;
        }

        public float g
        {
            get => Primivate.g;
            set => Primivate.g = value;
        }

        public float b
        {
            get => Primivate.b;
            set => Primivate.b = value;
        }

        public float a
        {
            get => Primivate.a;
            set => Primivate.a = value;
        }
    }
}
