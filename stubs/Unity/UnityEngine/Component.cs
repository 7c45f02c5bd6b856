// Stand-in for UnityEngine.Component, Behaviour and MonoBehaviour: the life cycle messages (Awake, OnEnable, Start,
// Update, LateUpdate, OnDisable, OnDestroy) are found by name on the component's class, as Unity does.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Component : Object
    {
        static readonly ConcurrentDictionary<(Type, string), MethodInfo> messages = new ConcurrentDictionary<(Type, string), MethodInfo>();
        /// <summary>Components with Start, Update or LateUpdate, in the order they awoke.</summary>
        static readonly List<Component> updating = new List<Component>();

        internal GameObject m_gameObject;
        internal bool awoken, isOn, started;

        /// <summary>
        /// This keeps returning the GameObject after the component is destroyed, and so do the
        /// members built on it. Unity throws MissingReferenceException on a destroyed component.
        /// </summary>
        public GameObject gameObject => m_gameObject;
        public Transform transform => m_gameObject.transform;
        public override string name { get => m_gameObject.name; set => m_gameObject.name = value; }

        public T GetComponent<T>() => m_gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => m_gameObject.GetComponent(type);
        public T GetComponentInChildren<T>(bool includeInactive = false) => m_gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => m_gameObject.GetComponentsInChildren<T>(includeInactive);

        /// <summary>Whether the component itself is on (Behaviour.enabled); plain components always are.</summary>
        internal virtual bool enabledSelf => true;

        /// <summary>Runs Awake on first activation, then OnEnable/OnDisable when being on changes.</summary>
        internal void Refresh()
        {
            if (isDestroyed || isDestroying || m_gameObject.deferred) return;
            var active = m_gameObject.activeInHierarchy;
            if (active && !awoken)
            {
                awoken = true;
                if (Has("Start") || Has("Update") || Has("LateUpdate")) updating.Add(this);
                Send("Awake");
                if (isDestroyed || isDestroying) return;
                active = m_gameObject.activeInHierarchy;
            }
            var on = active && enabledSelf && awoken;
            if (on == isOn) return;
            isOn = on;
            Send(on ? "OnEnable" : "OnDisable");
        }

        MethodInfo Find(string message) => messages.GetOrAdd((GetType(), message), key =>
        {
            for (var t = key.Item1; t != null && t != typeof(Component); t = t.BaseType)
            {
                var m = t.GetMethod(key.Item2, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                    null, Type.EmptyTypes, null);
                if (m != null) return m;
            }
            return null;
        });

        bool Has(string message) => Find(message) != null;

        internal void Send(string message)
        {
            var m = Find(message);
            if (m == null) return;
            try { m.Invoke(this, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
        }

        internal static void RunUpdate()
        {
            var list = updating.ToArray();
            foreach (var c in list)
                if (c.isOn && !c.started && !c.isDestroyed) { c.started = true; c.Send("Start"); }
            foreach (var c in list)
                if (c.isOn && c.started && !c.isDestroyed) c.Send("Update");
        }

        internal static void RunLateUpdate()
        {
            foreach (var c in updating.ToArray())
                if (c.isOn && c.started && !c.isDestroyed) c.Send("LateUpdate");
        }

        internal override void DestroyNow()
        {
            if (isDestroying || isDestroyed) return;
            isDestroying = true;
            if (isOn) { isOn = false; Send("OnDisable"); }
            if (awoken) Send("OnDestroy");
            updating.Remove(this);
            m_gameObject.components.Remove(this);
            isDestroyed = true;
        }
    }

    public class Behaviour : Component
    {
        bool m_enabled = true;

        public bool enabled
        {
            get => m_enabled;
            set
            {
                if (m_enabled == value) return;
                m_enabled = value;
                Refresh();
            }
        }

        internal override bool enabledSelf => m_enabled;
    }

    public class MonoBehaviour : Behaviour
    {
    }
}
