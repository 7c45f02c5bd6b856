using System.Text.Json.Serialization;
using UnityEngine;

namespace com.syrorel.json
{
    /// <summary>
    /// Serialises Unity Vector2 as just x and y.
    /// </summary>
    struct LayoutVector2
    {
        [JsonIgnore] public Vector2 Primivate;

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
    }
}
