// Stand-in for the UnityEngine attributes the game marks its fields and methods with (editor hints only).
using System;

namespace UnityEngine
{
    public sealed class SerializeField : Attribute { }

    public sealed class HideInInspector : Attribute { }

    public sealed class MultilineAttribute : Attribute
    {
        public readonly int lines;
        public MultilineAttribute(int lines) { this.lines = lines; }
    }

    public sealed class ContextMenu : Attribute
    {
        public readonly string menuItem;
        public ContextMenu(string itemName) { menuItem = itemName; }
    }
}
