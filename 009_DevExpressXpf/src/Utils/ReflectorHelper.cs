/*
 * Wraps Type.GetProperty and Type.GetMethod with fixed binding flags, either public instance or
 * public static. It also reads or writes property values by name on an object's runtime type.
 * Overloads without flags pass public instance flags to the overloads with flags.
 */
using System;
using System.Reflection;

namespace DevExpress.Xpf.Utils {
    public static class ReflectorHelper {
        public static PropertyInfo GetProperty(Type type, string propertyName, BindingFlags flags) {
            return type.GetProperty(propertyName, flags);
        }

        public static PropertyInfo GetProperty(Type type, string propertyName) {
            return GetProperty(type, propertyName, BindingFlags.Instance | BindingFlags.Public);
        }

        public static PropertyInfo GetStaticProperty(Type type, string propertyName) {
            return type.GetProperty(propertyName, BindingFlags.Public | BindingFlags.Static);
        }

        public static MethodInfo GetMethod(Type type, string methodName) {
            // Type.GetMethod throws AmbiguousMatchException when several public instance overloads
            // share this name.
            return type.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public);
        }

        public static MethodInfo GetStaticMethod(Type type, string methodName) {
            return type.GetMethod(methodName, BindingFlags.Public | BindingFlags.Static);
        }

        public static object GetValue(object obj, string propertyName, BindingFlags flags) {
            // The lookup result is used directly, so a null obj or an unknown property name raises
            // NullReferenceException. The null index argument suits only non-indexed properties.
            return GetProperty(obj.GetType(), propertyName, flags).GetValue(obj, null);
        }

        public static object GetValue(object obj, string propertyName) {
            return GetProperty(obj.GetType(), propertyName).GetValue(obj, null);
        }

        public static void SetValue(object obj, string propertyName, object value) {
            GetProperty(obj.GetType(), propertyName).SetValue(obj, value, null);
        }
    }
}
