/*
 * Gets, sets and invokes members by name at runtime, each returning false instead of throwing when
 * the member is missing or the value does not fit. Fields are tried before properties of the same
 * name, and every type check goes through Fits.
 */
namespace com.syrorel.util {
    using System;
    using System.Linq;
    using System.Reflection;

    /// <summary>
    /// Members are looked up by name on the object's runtime type, public or not. A value fits a
    /// member when its type is assignable to the member's type (null fits any type that can hold it).
    /// </summary>
    public static class ReflectionUtil {
        /// <summary>
        /// Static members are not searched.
        /// </summary>
        private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        public static bool TryGetFieldOrProperty<T>(object ins, string name, out T res) {
            res = default;
            var type = ins.GetType();
            object value;
            var field = type.GetField(name, Flags);
            if (field != null) {
                value = field.GetValue(ins);
            } else {
                var property = type.GetProperty(name, Flags);
                if (property == null || !property.CanRead || property.GetIndexParameters().Length != 0) return false;
                value = property.GetValue(ins);
            }

            // With a null value, typeof(T) is passed as the value type and Fits only asks whether
            // T can hold null, so for T int the call returns false and res stays 0.
            if (!Fits(typeof(T), value, value?.GetType() ?? typeof(T))) return false;
            res = (T) value;
            return true;
        }

        public static bool TrySetFieldOrProperty<T>(object ins, string name, T value) {
            return TrySetFieldOrProperty(ins, name, value, typeof(T));
        }

        public static bool TrySetFieldOrProperty(object ins, string name, object value, Type valuetype) {
            var type = ins.GetType();
            var field = type.GetField(name, Flags);
            if (field != null) {
                // Readonly fields are refused.
                if (field.IsInitOnly || !Fits(field.FieldType, value, valuetype)) return false;
                field.SetValue(ins, value);
                return true;
            }

            var property = type.GetProperty(name, Flags);
            // Indexers and properties without a setter are refused.
            if (property == null || !property.CanWrite || property.GetIndexParameters().Length != 0 ||
                !Fits(property.PropertyType, value, valuetype)) return false;
            property.SetValue(ins, value);
            return true;
        }

        public static bool TrySetFieldOrProperty(object ins, string name, object value) {
            // The runtime type of value is used; for null the type does not matter, as Fits then
            // only checks that the member can hold null.
            return TrySetFieldOrProperty(ins, name, value, value?.GetType() ?? typeof(object));
        }

        /// <summary>
        /// Invokes the first method of that name whose parameters take args; res is its result (null for void).
        /// </summary>
        public static bool TryInvokeMethod(object ins, string name, object[] args, out object res) {
            res = null;
            args ??= Array.Empty<object>();
            // Methods are tried in the order GetMethods returns them, and the first whose
            // parameters all take args wins; open generic methods are skipped.
            var method = ins.GetType().GetMethods(Flags).FirstOrDefault(m => m.Name == name && !m.ContainsGenericParameters &&
                                                                         Takes(m.GetParameters(), args));
            if (method == null) return false;
            res = method.Invoke(ins, args);
            return true;
        }

        private static bool Takes(ParameterInfo[] parameters, object[] args) {
            if (parameters.Length != args.Length) return false;
            for (var i = 0; i < args.Length; i++) {
                var type = parameters[i].ParameterType;
                // ref and out parameters are refused; a null argument fits only a reference or
                // Nullable parameter.
                if (type.IsByRef || !Fits(type, args[i], args[i]?.GetType() ?? typeof(object))) return false;
            }

            return true;
        }

        private static bool Fits(Type memberType, object value, Type valueType) {
            if (value == null) return !memberType.IsValueType || Nullable.GetUnderlyingType(memberType) != null;
            // Both checks are needed: valueType may be a declared type that the value is not an
            // instance of, e.g. typeof(string) passed with an int.
            return memberType.IsAssignableFrom(valueType) && valueType.IsInstanceOfType(value);
        }
    }
}
