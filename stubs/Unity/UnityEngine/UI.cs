// Stand-in for UnityEngine.UI and UnityEngine.Events: UI graphics (the EventSystem finds them under a screen point),
// Button with its onClick event. Nothing is drawn.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => listeners.Add(call);

        public void Invoke()
        {
            foreach (var l in listeners.ToArray()) l();
        }
    }
}

namespace UnityEngine.UI
{
    /// <summary>A UI element the EventSystem's raycast reports while it is enabled on an active object.</summary>
    public abstract class Graphic : MonoBehaviour
    {
    }

    public class Image : Graphic
    {
    }

    public class Text : Graphic
    {
        public string text { get; set; }
    }

    /// <summary>Clicked by the EventSystem when a press and its release are both over it.</summary>
    public class Button : MonoBehaviour
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }
}
