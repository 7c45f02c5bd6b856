/*
 * Reflection helpers that create an instance from a Type and test whether a type derives from or
 * implements another.
 */
using System;

namespace com.syrorel.util
{
    public static class TypeExtensions
    {
        public static object CreatInstance(this Type type)
        {
            // Any exception, such as a missing parameterless constructor, yields null.
            try { return Activator.CreateInstance(type); } catch { }
            return null;
        }

        public static T CreatInstance<T>(this Type type) where T : class
        {
            // Null casts to null; a non-null object of another type throws InvalidCastException.
            return (T)CreatInstance(type);
        }
        public static bool IsClassAndExtend(this Type type, Type base1)
        {
            return type.IsClass
                && base1 != type
                && base1.IsAssignableFrom(type);
        }

        public static bool IsStructAndExtend(this Type type, Type base1)
        {
            return type.IsValueType
                && base1.IsAssignableFrom(type);
        }
    }
}
