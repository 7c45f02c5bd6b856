/*
 * Wraps single values as sequences or arrays, passes field, property and method access by name on
 * to ReflectionUtil, and reads the text of a DescriptionAttribute on a named field or enum member.
 */
namespace com.syrorel.util {
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Reflection;

    public static class ObjectExtensions {
        /// <summary>
        /// A null argument yields an empty sequence instead of one null element; the class
        /// constraint is what makes the null test possible.
        /// </summary>
        public static IEnumerable<T> WarpAsOneElementEnumerable<T>(this T obj) where T : class {
            if (obj == null) {
                yield break;
            }

            yield return obj;
        }

        /// <summary>
        /// Unlike the enumerable version, a null argument here becomes a one-element array holding
        /// null.
        /// </summary>
        public static T[] WarpAsOneElementArray<T>(this T obj) {
            return new[] {obj};
        }

        public static bool TryGetFieldOrProperty<T>(this object ins, string name, out T res) {
            return ReflectionUtil.TryGetFieldOrProperty(ins, name, out res);
        }

        [Obsolete("see TrySetFieldOrProperty ExceptionVersion")]
        public static bool TrySetFieldOrProperty<T>(this object ins, string name, T value) {
            return ReflectionUtil.TrySetFieldOrProperty(ins, name, value);
        }

        [Obsolete("see TrySetFieldOrProperty ExceptionVersion")]
        public static bool TrySetFieldOrProperty(this object ins, string name, object value, Type valuetype) {
            return ReflectionUtil.TrySetFieldOrProperty(ins, name, value, valuetype);
        }

        public static bool TrySetFieldOrProperty(this object ins, string name, object value) {
            return ReflectionUtil.TrySetFieldOrProperty(ins, name, value);
        }

        public static object InvokeMethod(this object ins, string name, object[] args) {
            // A null result can mean either that ReflectionUtil reported failure or that the
            // invoked method returned null.
            if (ReflectionUtil.TryInvokeMethod(ins, name, args, out var res)) return res;
            return default;
        }

        public static string GetDescriptionStrByAttribute(this object obj,
                                                          string membername) //obj 是eunm 查不到标题。查到的是当前obj的类型用名并非传入值。
        {
            var objtype = obj.GetType();

            // GetField(string) finds only public fields of the object's runtime type. A missing
            // field or a field without the attribute both give null.
            var fieldinfo = objtype.GetField(membername);
            if (fieldinfo != default) {
                var descriptionattribute = fieldinfo.GetCustomAttribute<DescriptionAttribute>();
                return descriptionattribute?.Description;
            }

            return default;
        }


        /// <summary>
        /// Enum members are public static fields named as ToString prints them, so a combined flags
        /// value or an undefined number finds no field and returns null.
        /// </summary>
        [JetBrains.Annotations.CanBeNull]
        public static string GetDescriptionStrByAttribute([JetBrains.Annotations.NotNull] this Enum @enum) {
            var objtype = @enum.GetType();

            var fieldinfo = objtype.GetField(@enum.ToString());
            var descriptionattribute = fieldinfo?.GetCustomAttribute<DescriptionAttribute>();
            return descriptionattribute?.Description;
        }
    }
}
