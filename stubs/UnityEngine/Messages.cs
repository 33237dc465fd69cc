// Stand-in for the Unity engine: calls script messages (Awake, Update, SendMessage targets …) found by reflection at any access level.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Messages
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<string, MethodInfo> s_Cache = new Dictionary<string, MethodInfo>();

        // The most derived method of that name taking paramCount parameters (-1: none preferred, else one).
        internal static MethodInfo Find(Type type, string name, int paramCount)
        {
            string key = type.AssemblyQualifiedName + ":" + name + ":" + paramCount;
            MethodInfo r;
            lock (s_Cache)
            {
                if (s_Cache.TryGetValue(key, out r)) return r;
            }
            for (Type t = type; t != null && t != typeof(object) && r == null; t = t.BaseType)
            {
                MethodInfo one = null;
                foreach (MethodInfo m in t.GetMethods(Flags))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition) continue;
                    int n = m.GetParameters().Length;
                    if (paramCount < 0) { if (n == 0) { r = m; break; } if (n == 1 && one == null) one = m; }
                    else if (n == paramCount) { r = m; break; }
                }
                if (r == null && one != null) r = one;
            }
            lock (s_Cache) { s_Cache[key] = r; }
            return r;
        }

        internal static bool Has(object target, string name) { return Find(target.GetType(), name, 0) != null; }

        // Calls the message if the object has it; exceptions are logged as Unity does.
        internal static bool Call(object target, string name, params object[] args)
        {
            MethodInfo m = Find(target.GetType(), name, args == null ? 0 : args.Length);
            if (m == null) return false;
            Invoke(target, m, args);
            return true;
        }

        internal static void Invoke(object target, MethodInfo m, object[] args)
        {
            object result;
            try { result = m.Invoke(target, args != null && args.Length == 0 ? null : args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, target as Object); return; }
            catch (ArgumentException e) { Debug.LogException(e, target as Object); return; }
            IEnumerator routine = result as IEnumerator;
            MonoBehaviour mb = target as MonoBehaviour;
            if (routine != null && mb != null && mb.gameObject != null && mb.gameObject.activeInHierarchy) mb.StartCoroutine(routine);
        }

        // SendMessage: every script on the object with a method of that name (no parameter, or one for the value).
        internal static bool Send(GameObject go, string name, object value)
        {
            bool any = false;
            foreach (Component c in go.m_Components.ToArray())
            {
                if (!(c is MonoBehaviour) || !c) continue;
                MethodInfo m = Find(c.GetType(), name, -1);
                if (m == null) continue;
                any = true;
                Invoke(c, m, m.GetParameters().Length == 0 ? null : new[] { value });
            }
            return any;
        }
    }
}
