/*
 * Extends BaseClass with an integer property and a generic method that logs its type argument
 * together with that value.
 */
using UnityEngine;
using XLua;

namespace Tutorial
{
    [LuaCallCSharp(XLua.GenFlag.No)]
    public class DerivedClass : BaseClass
    {
        public int DMF { get; set; }

        public void GenericMethod<T>()
        {
            Debug.Log("GenericMethod<" + typeof(T) + ">, DMF = " + DMF);
        }
    }
}
