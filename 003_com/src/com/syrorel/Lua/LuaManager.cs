/*
 * Keeps a single persistent host for an XLua LuaEnv. Install creates a GameObject named
 * "LuaManager" carrying this component. Awake keeps the first instance across scene loads,
 * destroys any duplicate, and calls Init, which builds the environment and runs the Resources
 * script "Lua/OnLuaManagerInstalling" if it exists. Update ticks the environment at most once per
 * GCInterval second. Dispose can be called repeatedly and is also reached from OnDestroy.
 */
using UnityEngine;
using System;
using com.syrorel.util;

namespace com.syrorel.Lua
{
    public class LuaManager : MonoBehaviour, IDisposaEventer<LuaManager>
    {
        public static LuaManager? Instance { get; private set; }


        private const string _Name = "LuaManager";

        public static string Name
        {
            get { return _Name; }
        }

        public bool IsLoaded { get; private set; }
        public bool IsDisposed { get; private set; }

        public XLua.LuaEnv? luaEnv { get; private set; }


        private LuaManager()
        {
        }

        void Awake()
        {
            if (Instance != null)
            {
                if (Instance != this)
                {
                    // A duplicate destroys its whole GameObject and skips Init, so its luaEnv
                    // stays null.
                    Destroy(this.gameObject);
                }

                return;
            }

            DontDestroyOnLoad(this.gameObject);
            Instance = this;
            Init();
        }

        public static void Install()
        {
            if (Instance == null)
            {
                // AddComponent on the new active object runs Awake immediately, so Instance is set
                // before Install returns.
                new GameObject(_Name).AddComponent<LuaManager>();
            }
        }

        void Init()
        {
            luaEnv = new XLua.LuaEnv();
            var initLuaAsset = Resources.Load<TextAsset>("Lua/OnLuaManagerInstalling");
            if (initLuaAsset)
            {
                luaEnv.DoString(initLuaAsset.text,"chunk");
            }
            IsLoaded = true;
        }

        private float lastGCTime;
        const float GCInterval = 1;


        void Update()
        {
            if (Time.time - lastGCTime > GCInterval)
            {
                luaEnv?.Tick();
                lastGCTime = Time.time;
            }
        }

        public void Dispose()
        {
            // Destroy below later triggers OnDestroy, which calls Dispose again; this flag makes
            // that second call a no-op.
            if(this.IsDisposed) return;
            IsDisposed = true;
            // Listeners run while luaEnv is still alive, before it is disposed and cleared.
            onDisposingTEvent?.Invoke(this);
            onDisposingTEvent = null;
            luaEnv?.Dispose();
            luaEnv = null;
            if (Instance == this) Instance = null;
            UnityEngine.Object.Destroy(this.gameObject) ;
        }
        
        void OnDestroy()
        {
            Dispose();
        }

        public event Action<LuaManager>? onDisposingTEvent;
    }
}
