// Stand-in for UnityEngine.Transform and RectTransform: position and the hierarchy (no rotation, no scale).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform m_parent;
        Vector3 m_localPosition;

        public Transform parent { get => m_parent; set => SetParent(value); }
        public Transform root => m_parent == null ? this : m_parent.root;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        /// <summary>
        /// A root transform always reports 0 here, whereas Unity gives its index among the scene's
        /// root objects.
        /// </summary>
        public int GetSiblingIndex() => m_parent == null ? 0 : m_parent.children.IndexOf(this);

        public void SetAsLastSibling()
        {
            // A root transform is not reordered here, whereas Unity moves it among the scene's
            // root objects.
            if (m_parent == null) return;
            m_parent.children.Remove(this);
            m_parent.children.Add(this);
        }

        public virtual Vector3 localPosition { get => m_localPosition; set => m_localPosition = value; }

        public Vector3 position
        {
            get => m_parent == null ? localPosition : m_parent.position + localPosition;
            set => localPosition = m_parent == null ? value : value - m_parent.position;
        }

        public Vector3 forward => Vector3.forward;

        public void Translate(Vector3 translation) => position += translation;

        public void SetParent(Transform p) => SetParent(p, true);

        public void SetParent(Transform p, bool worldPositionStays)
        {
            // No check stops a transform from being parented to one of its own descendants. Unity
            // refuses such a parent with an error.
            if (p == m_parent) return;
            Vector3 pos = position;
            m_parent?.children.Remove(this);
            m_parent = p;
            p?.children.Add(this);
            if (worldPositionStays) position = pos;
            gameObject.RefreshHierarchy();
        }

        /// <summary>Takes the place of the transform this one replaces (AddComponent of a RectTransform).</summary>
        internal void TakeOver(Transform old)
        {
            m_parent = old.m_parent;
            if (m_parent != null) m_parent.children[m_parent.children.IndexOf(old)] = this;
            foreach (var c in old.children) { c.m_parent = this; children.Add(c); }
            old.children.Clear();
            old.m_parent = null;
            localPosition = old.m_localPosition;
        }
    }

    /// <summary>UI rectangle: local position follows the anchors and anchoredPosition within the parent's rect
    /// (the screen for a root), as in Unity; the pivot is the centre.</summary>
    public class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
        float z;

        Rect ParentRect => parent is RectTransform p ? p.rect
            : parent == null ? new Rect(0, 0, Screen.width, Screen.height) : new Rect(0, 0, 0, 0);

        public Rect rect
        {
            get
            {
                var size = sizeDelta + (anchorMax - anchorMin) * ParentRect.size;
                return new Rect(-size.x / 2, -size.y / 2, size.x, size.y);
            }
        }

        /// <summary>The point in the parent's space the anchors refer to.</summary>
        Vector2 AnchorReference
        {
            get
            {
                var pr = ParentRect;
                var a = (anchorMin + anchorMax) / 2;
                return pr.min + a * pr.size;
            }
        }

        public override Vector3 localPosition
        {
            get { var p = AnchorReference + anchoredPosition; return new Vector3(p.x, p.y, z); }
            set { anchoredPosition = (Vector2)value - AnchorReference; z = value.z; }
        }

        public Vector2 offsetMin
        {
            get => anchoredPosition - sizeDelta / 2;
            set
            {
                var max = offsetMax;
                sizeDelta = max - value;
                anchoredPosition = value + sizeDelta / 2;
            }
        }

        public Vector2 offsetMax
        {
            get => anchoredPosition + sizeDelta / 2;
            set
            {
                var min = offsetMin;
                sizeDelta = value - min;
                anchoredPosition = min + sizeDelta / 2;
            }
        }
    }
}
