// Stand-in for UnityEngine.Object: destroyed objects compare equal to null; Destroy runs at the end of the frame.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        static readonly List<Object> pendingDestroy = new List<Object>();
        internal bool isDestroyed, isDestroying;
        string m_name;

        static Object()
        {
            FrameLoop.AfterFrame.Add(RunPendingDestroys);
            FrameLoop.Update.Add(Component.RunUpdate);
            FrameLoop.LateUpdate.Add(Component.RunLateUpdate);
        }

        public virtual string name { get => m_name; set => m_name = value; }

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.isDestroyed;
        public static bool operator ==(Object x, Object y) => IsNull(x) ? IsNull(y) : !IsNull(y) && ReferenceEquals(x, y);
        public static bool operator !=(Object x, Object y) => !(x == y);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => $"{name} ({GetType().FullName})";

        /// <summary>Destroys the object at the end of the frame (AfterFrame phase).</summary>
        public static void Destroy(Object obj)
        {
            if (IsNull(obj)) return;
            lock (pendingDestroy) pendingDestroy.Add(obj);
        }

        static void RunPendingDestroys()
        {
            Object[] list;
            lock (pendingDestroy) { list = pendingDestroy.ToArray(); pendingDestroy.Clear(); }
            foreach (var o in list) FrameLoop.Invoke(o.DestroyNow);
        }

        internal virtual void DestroyNow() => isDestroyed = true;

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject.scene = GameObject.DontDestroyOnLoadScene;
        }

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();

        /// <summary>Live objects of type T (GameObjects or components) on active GameObjects.</summary>
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var result = new List<T>();
            foreach (var go in GameObject.all.ToArray())
            {
                if (!go.activeInHierarchy) continue;
                if (go is T t) result.Add(t);
                foreach (var c in go.components) if (c is T tc && !c.isDestroyed) result.Add(tc);
            }
            return result.ToArray();
        }

        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null);

        /// <summary>A prefab (or an object built by a prefab builder) is built afresh; other objects are copied.</summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            var go = original as GameObject ?? (original as Component)?.gameObject;
            if (go == null) return (T)original.MemberwiseClone(); // another asset (a TextAsset): a copy, as Unity makes
            // A prefab is rebuilt by its builder, so changes made to the original after it was
            // built do not reach the copy, whereas Unity copies the object as it stands.
            var copy = go.prefabBuilder != null
                ? Host.Build(go.prefabBuilder, parent, go.name + "(Clone)")
                : Host.Build(() => GameObject.ShallowCopy(go, parent), null, go.name + "(Clone)");
            copy.prefabBuilder = go.prefabBuilder;
            if (original is GameObject) return copy as T;
            // A component original gives the first component of its type found in the clone, which
            // need not be the counterpart Unity returns when the prefab holds several of that
            // type.
            return copy.GetComponentInChildren(original.GetType(), true) as T;
        }
    }
}
