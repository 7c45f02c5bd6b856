// Stand-in for what the Unity editor and player keep for the game: scenes and prefabs, here built in code by the
// host (example, tests), serialized fields set by name, and a reset between runs. Not part of Unity's API.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Host
    {
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static readonly Dictionary<string, Func<GameObject>> prefabBuilders = new Dictionary<string, Func<GameObject>>();
        static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
        internal static string buildingScene;
        static List<GameObject> building;

        /// <summary>The builder creates the scene's GameObjects when SceneManager loads the scene.</summary>
        public static void RegisterScene(string name, Action builder) => scenes[name] = builder;

        /// <summary>Resources.Load(path) gives the prefab; each Instantiate of it calls the builder for a fresh copy.</summary>
        public static void RegisterPrefab(string path, Func<GameObject> builder)
        {
            prefabBuilders[path] = builder;
            prefabs.Remove(path);
        }

        /// <summary>Sets a field (any access, declared on the object's class or a base class) or property by name,
        /// as the editor sets [SerializeField] fields.</summary>
        public static void Set(object target, string fieldName, object value)
        {
            for (var t = target.GetType(); t != null; t = t.BaseType)
            {
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                var f = t.GetField(fieldName, flags);
                if (f != null) { f.SetValue(target, value); return; }
                var p = t.GetProperty(fieldName, flags);
                if (p != null && p.CanWrite) { p.SetValue(target, value); return; }
            }
            throw new MissingFieldException(target.GetType().FullName, fieldName);
        }

        /// <summary>Destroys every live GameObject at once (OnDisable/OnDestroy run) and forgets loaded scenes' objects.</summary>
        public static void Reset()
        {
            foreach (var go in GameObject.all.ToArray().Reverse())
                if (go.transform.parent == null) FrameLoop.Invoke(go.DestroyNow);
            foreach (var go in GameObject.all.ToArray()) FrameLoop.Invoke(go.DestroyNow);
        }

        internal static bool HasScene(string name) => scenes.ContainsKey(name);

        internal static GameObject Prefab(string path)
        {
            if (prefabs.TryGetValue(path, out var prefab)) return prefab;
            if (!prefabBuilders.TryGetValue(path, out var builder)) return null;
            return prefabs[path] = new GameObject(path.Substring(path.LastIndexOf('/') + 1), builder);
        }

        internal static void Created(GameObject go)
        {
            GameObject.all.Add(go);
            if (building == null) return;
            go.deferred = true;
            building.Add(go);
        }

        /// <summary>Runs a scene builder; Awake/OnEnable of what it made run when it has finished, as after loading.</summary>
        internal static void BuildScene(string name)
        {
            buildingScene = name;
            try { Build(() => { scenes[name](); return null; }, null); }
            finally { buildingScene = null; }
        }

        /// <summary>Runs a builder with Awake/OnEnable held back until the whole object is made, named and parented.</summary>
        internal static GameObject Build(Func<GameObject> builder, Transform parent, string name = null)
        {
            var outer = building;
            building ??= new List<GameObject>();
            try
            {
                var go = builder();
                if (go == null) return null;
                if (name != null) go.name = name;
                if (parent != null) go.transform.SetParent(parent, false);
                return go;
            }
            finally
            {
                if (outer == null)
                {
                    var made = building;
                    building = null;
                    buildingScene = null;
                    foreach (var go in made) go.deferred = false;
                    foreach (var go in made)
                    foreach (var c in go.components.ToArray())
                        c.Refresh();
                }
            }
        }

        internal static void UnloadScene(string name)
        {
            foreach (var go in GameObject.all.ToArray())
                if (go.scene == name && go.transform.parent == null) FrameLoop.Invoke(go.DestroyNow);
        }
    }
}
