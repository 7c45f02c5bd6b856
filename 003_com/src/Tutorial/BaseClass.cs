/*
 * Exposes a class with a shared static field and an instance property, each logged by its own
 * method, to Lua through xLua. It also exposes extension methods that log and return one of those
 * values, or call a generic method with string as its type argument.
 */
using UnityEngine;
using XLua;

namespace Tutorial
{
    [LuaCallCSharp(XLua.GenFlag.No)]
    public class BaseClass
    {
        /// <summary>
        /// Static, so every instance and BSFunc read the same value, starting at 1.
        /// </summary>
        static public int BSF = 1;

        public static void BSFunc()
        {
            Debug.Log("Derived Static Func, BSF = " + BSF);
        }

        public int BMF { get; set; }

        public void BMFunc()
        {
            Debug.Log("Derived Member Func, BMF = " + BMF);
        }
    }

    [LuaCallCSharp(XLua.GenFlag.No)]
    public static class DerivedClassExtensions
    {
        public static int GetSomeData(this DerivedClass obj)
        {
            Debug.Log("GetSomeData ret = " + obj.DMF);
            return obj.DMF;
        }

        public static int GetSomeBaseData(this BaseClass obj)
        {
            Debug.Log("GetSomeBaseData ret = " + obj.BMF);
            return obj.BMF;
        }

        public static void GenericMethodOfString(this DerivedClass obj)
        {
            obj.GenericMethod<string>();
        }
    }
}
