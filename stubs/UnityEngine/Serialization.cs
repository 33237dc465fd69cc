// Stand-in for the Unity engine: what its serializer gives a new component or asset, empty values in its serialized fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class SerializedFields
    {
        const int MaxDepth = 7;

        // Each serialized field still null gets what Unity's serializer gives it: an empty array, list or string,
        // or a new instance of a [Serializable] class, whose own fields are filled the same way.
        internal static void Fill(object target) { Fill(target, 0); }

        static void Fill(object target, int depth)
        {
            // The engine's own classes set up their own state.
            for (Type t = target.GetType(); t != null && t != typeof(object) && !IsEngineType(t); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || f.IsInitOnly || f.IsLiteral) continue;
                    if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) continue;
                    Type ft = f.FieldType;
                    if (ft.IsValueType)
                    {
                        if (IsSerializableClass(ft) && depth < MaxDepth)
                        {
                            object boxed = f.GetValue(target);
                            Fill(boxed, depth + 1);
                            f.SetValue(target, boxed);
                        }
                        continue;
                    }
                    if (f.GetValue(target) != null) continue;
                    object v = Empty(ft, depth);
                    if (v != null) f.SetValue(target, v);
                }
        }

        static object Empty(Type ft, int depth)
        {
            if (ft == typeof(string)) return "";
            if (ft.IsArray && ft.GetArrayRank() == 1 && IsElement(ft.GetElementType())) return Array.CreateInstance(ft.GetElementType(), 0);
            if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>) && IsElement(ft.GetGenericArguments()[0])) return Activator.CreateInstance(ft);
            if (IsSerializableClass(ft) && depth < MaxDepth && ft.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                object o;
                try { o = Activator.CreateInstance(ft, true); }
                catch (TargetInvocationException) { return null; }
                Fill(o, depth + 1);
                return o;
            }
            return null;
        }

        static bool IsEngineType(Type t)
        {
            return t.Namespace != null && (t.Namespace == "UnityEngine" || t.Namespace.StartsWith("UnityEngine."));
        }

        static bool IsElement(Type t)
        {
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || IsSerializableClass(t);
        }

        static bool IsSerializableClass(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t.IsAbstract || t.IsInterface || t.IsArray || t.IsGenericTypeDefinition) return false;
            if (typeof(Object).IsAssignableFrom(t) || typeof(Delegate).IsAssignableFrom(t)) return false;
            string ns = t.Namespace ?? "";
            if (ns == "System" || ns.StartsWith("System.") || ns.StartsWith("Newtonsoft") || ns.StartsWith("Microsoft")) return false;
            return t.IsDefined(typeof(SerializableAttribute), false);
        }
    }
}
