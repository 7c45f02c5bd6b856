// Stand-in for UnityEngine.GameObject: components, activation and the hierarchy (through its Transform).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Components are made by reflection, private constructors included. Unlike Unity's
    /// Instantiate, ShallowCopy keeps only part of the Transform: the local position and, for a
    /// RectTransform, its anchors, size and anchored position. Rotation and scale are lost.
    /// </summary>
    public sealed class GameObject : Object
    {
        internal const string DontDestroyOnLoadScene = "DontDestroyOnLoad";
        /// <summary>Live GameObjects (not prefabs), in creation order.</summary>
        internal static readonly List<GameObject> all = new List<GameObject>();

        internal readonly List<Component> components = new List<Component>();
        internal Func<GameObject> prefabBuilder;   // set on prefabs and on what a prefab builder made
        internal bool isPrefab, deferred;
        internal string scene;
        bool m_active = true;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            scene = Host.buildingScene;
            Host.Created(this);
            var t = components.FirstOrDefault(typeof(Transform).IsAssignableFrom) ?? typeof(Transform);
            transform = (Transform)Create(t);
            foreach (var c in components) if (!typeof(Transform).IsAssignableFrom(c)) AddComponent(c);
        }

        internal GameObject(string name, Func<GameObject> prefabBuilder)
        {
            this.name = name;
            isPrefab = true;
            m_active = false;
            this.prefabBuilder = prefabBuilder;
            transform = (Transform)Create(typeof(Transform));
        }

        public Transform transform { get; private set; }
        public bool activeSelf => m_active;
        public bool activeInHierarchy => m_active && !isPrefab && !isDestroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (m_active == value) return;
            m_active = value;
            RefreshHierarchy();
        }

        /// <summary>Brings every component below this object up to date with its activation (Awake, OnEnable, OnDisable).</summary>
        internal void RefreshHierarchy()
        {
            foreach (var c in components.ToArray()) c.Refresh();
            foreach (var child in transform.children.ToArray()) child.gameObject.RefreshHierarchy();
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>Creates the component (private constructors allowed); Awake/OnEnable run at once when the object is active.</summary>
        public Component AddComponent(Type componentType)
        {
            if (typeof(Transform).IsAssignableFrom(componentType) && transform != null)
            {
                if (componentType.IsInstanceOfType(transform)) return transform;
                var replaced = transform;
                components.Remove(replaced);
                transform = (Transform)Create(componentType);
                transform.TakeOver(replaced);
                return transform;
            }
            var c = Create(componentType);
            c.Refresh();
            return c;
        }

        Component Create(Type componentType)
        {
            var c = (Component)Activator.CreateInstance(componentType, true);
            c.m_gameObject = this;
            components.Add(c);
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type) => components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.isDestroyed);

        public T GetComponentInChildren<T>(bool includeInactive = false) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);

        public Component GetComponentInChildren(Type type, bool includeInactive = false) =>
            Walk(includeInactive).SelectMany(go => go.components).FirstOrDefault(c => type.IsInstanceOfType(c) && !c.isDestroyed);

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
            Walk(includeInactive).SelectMany(go => go.components).Where(c => !c.isDestroyed).OfType<T>().ToArray();

        /// <summary>This object and its descendants, depth first; inactive ones only when asked.</summary>
        IEnumerable<GameObject> Walk(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            yield return this;
            foreach (var child in transform.children.ToArray())
            foreach (var go in child.gameObject.Walk(includeInactive))
                yield return go;
        }

        internal override void DestroyNow()
        {
            if (isDestroying || isDestroyed) return;
            isDestroying = true;
            foreach (var child in transform.children.ToArray()) child.gameObject.DestroyNow();
            foreach (var c in components.ToArray().Reverse()) c.DestroyNow();
            transform.SetParent(null);
            all.Remove(this);
            isDestroyed = true;
        }

        /// <summary>Copy of a live object that no prefab builder made: name, activation, components with the
        /// fields their own (non-engine) classes declare, children.</summary>
        internal static GameObject ShallowCopy(GameObject original, Transform parent)
        {
            var copy = new GameObject(original.name, original.transform.GetType());
            copy.transform.SetParent(parent, false);
            copy.transform.localPosition = original.transform.localPosition;
            if (original.transform is RectTransform from && copy.transform is RectTransform to)
            {
                to.anchorMin = from.anchorMin; to.anchorMax = from.anchorMax;
                to.sizeDelta = from.sizeDelta; to.anchoredPosition = from.anchoredPosition;
            }
            foreach (var c in original.components)
            {
                if (c is Transform || c.isDestroyed) continue;
                var cc = copy.AddComponent(c.GetType());
                // Unlike Unity's Instantiate, this copies every instance field, serialized or not,
                // that classes outside the stub's assembly declare, assigning each value as it
                // stands, so references into the copied hierarchy still point at the original's
                // objects.
                for (var t = c.GetType(); t != null && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        f.SetValue(cc, f.GetValue(c));
                if (c is Behaviour b) ((Behaviour)cc).enabled = b.enabled;
            }
            foreach (var child in original.transform.children.ToArray()) ShallowCopy(child.gameObject, copy.transform);
            copy.m_active = original.m_active;
            return copy;
        }
    }
}
