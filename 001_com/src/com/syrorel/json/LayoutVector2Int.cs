using System.Text.Json.Serialization;
using UnityEngine;

namespace com.syrorel.json
{
    /// <summary>
    /// Serialises Unity Vector2Int as just x and y.
    /// </summary>
    struct LayoutVector2Int
    {
        [JsonIgnore] public Vector2Int Primivate;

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
    }
}
