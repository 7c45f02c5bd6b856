/*
 * Creates an xLua environment on start and loads the Lua module named byfile. It ticks the
 * environment each frame and disposes it when the object is destroyed.
 */
using UnityEngine;
using XLua;

namespace Tutorial
{
    public class ByFile : MonoBehaviour
    {
        LuaEnv luaenv;

        void Start()
        {
            luaenv = new LuaEnv();
            luaenv.DoString("require 'byfile'");
        }

        // Update is called once per frame
        void Update()
        {
            if (luaenv != null)
            {
                luaenv.Tick();
            }
        }

        void OnDestroy ()
        {
            luaenv.Dispose();
        }
    }
}
