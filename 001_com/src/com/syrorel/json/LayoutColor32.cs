using System.Text.Json.Serialization;
using UnityEngine;

namespace com.syrorel.json
{
    /// <summary>
    /// Serialises Unity Color32 as its four byte channels r, g, b, a.
    /// </summary>
    struct LayoutColor32
    {
        [JsonIgnore] public Color32 Primivate;

        public byte r
        {
            get => Primivate.r;
            set => Primivate.r = value;
        }

        public byte g
        {
            get => Primivate.g;
            set => Primivate.g = value;
        }

        public byte b
        {
            get => Primivate.b;
            set => Primivate.b = value;
        }

        public byte a
        {
            get => Primivate.a;
            set => Primivate.a = value;
        }
    }
}
