// Stand-in for UnityEngine.EventSystems: the EventSystem finds the UI under a screen point (Graphics and Buttons whose
// RectTransform's screen rect holds it, topmost first) and clicks a Button when a touch or the left mouse button is
// pressed and released over it.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
        public PointerEventData(EventSystem eventSystem)
        {
        }

        public Vector2 position { get; set; }
        public Vector2 pressPosition { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
    }

    public class EventSystem : MonoBehaviour
    {
        static readonly List<EventSystem> enabledSystems = new List<EventSystem>();
        /// <summary>The button pressed by each pointer: finger id, or -1 for the left mouse button.</summary>
        readonly Dictionary<int, Button> pressed = new Dictionary<int, Button>();

        public static EventSystem current => enabledSystems.Count > 0 ? enabledSystems[0] : null;

        void OnEnable() => enabledSystems.Add(this);
        void OnDisable() => enabledSystems.Remove(this);

        /// <summary>The UI objects under eventData.position, topmost (last drawn in hierarchy order) first.</summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            var p = eventData.position;
            foreach (var go in GameObject.all.Where(go => go.transform.parent == null).ToArray().SelectMany(Drawn).Reverse())
            {
                if (!(go.transform is RectTransform rt)
                    || !go.components.Any(c => (c is Graphic || c is Button) && ((Behaviour)c).enabled && !c.isDestroyed)) continue;
                var r = rt.rect;
                var d = p - (Vector2)rt.position;
                if (d.x >= r.x && d.x < r.x + r.width && d.y >= r.y && d.y < r.y + r.height)
                    raycastResults.Add(new RaycastResult { gameObject = go });
            }
        }

        /// <summary>Active objects in drawing order: a parent before its children, siblings in order.</summary>
        static IEnumerable<GameObject> Drawn(GameObject go) =>
            go.activeInHierarchy
                ? new[] { go }.Concat(go.transform.children.ToArray().SelectMany(t => Drawn(t.gameObject)))
                : Enumerable.Empty<GameObject>();

        void Update()
        {
            if (Input.touchCount > 0)
            {
                foreach (var t in Input.touches)
                    if (t.phase == TouchPhase.Began) pressed[t.fingerId] = ButtonAt(t.position);
                    else if (t.phase >= TouchPhase.Ended) Release(t.fingerId, t.position);
                return;
            }
            if (Input.GetMouseButtonDown(0)) pressed[-1] = ButtonAt(Input.mousePosition);
            if (Input.GetMouseButtonUp(0)) Release(-1, Input.mousePosition);
        }

        void Release(int pointer, Vector2 position)
        {
            if (pressed.Remove(pointer, out var button) && button != null && button == ButtonAt(position)) button.onClick.Invoke();
        }

        /// <summary>The enabled Button on the topmost UI object under the point or on one of its parents.</summary>
        Button ButtonAt(Vector2 position)
        {
            var hits = new List<RaycastResult>();
            RaycastAll(new PointerEventData(this) { position = position }, hits);
            if (hits.Count == 0) return null;
            for (var t = hits[0].gameObject.transform; t != null; t = t.parent)
            {
                var b = t.gameObject.components.OfType<Button>().FirstOrDefault(c => c.enabled && !c.isDestroyed);
                if (b != null) return b;
            }
            return null;
        }
    }
}
