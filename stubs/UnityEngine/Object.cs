// Stand-in for the Unity engine: UnityEngine.Object, the base of every engine object (name, Destroy, Instantiate, null for destroyed objects).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags { None = 0, DontSave = 52 }

    public class Object
    {
        static int s_NextInstanceID = 1;
        // Every object that can be found (GameObjects, components, ScriptableObjects), in creation order.
        internal static readonly List<Object> s_Registered = new List<Object>();
        internal static readonly HashSet<Object> s_DontDestroy = new HashSet<Object>();

        [NonSerialized] internal bool m_Destroyed;
        // Set while OnDisable/OnDestroy run, so a Destroy from inside them does not start over.
        [NonSerialized] internal bool m_BeingDestroyed;
        [NonSerialized] internal int m_InstanceID;
        [NonSerialized] string m_Name;

        public Object()
        {
            m_InstanceID = s_NextInstanceID++;
        }

        public virtual string name
        {
            get { return m_Name ?? ""; }
            set { m_Name = value; }
        }

        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() { return m_InstanceID; }

        internal virtual bool IsAlive { get { return !m_Destroyed; } }

        public override string ToString() { return IsAlive ? name + " (" + GetType().FullName + ")" : "null"; }
        public override bool Equals(object other)
        {
            Object o = other as Object;
            if (o == null && other != null) return false;
            return CompareBaseObjects(this, o);
        }
        public override int GetHashCode() { return m_InstanceID; }

        static bool CompareBaseObjects(Object a, Object b)
        {
            bool aNull = (object)a == null || !a.IsAlive;
            bool bNull = (object)b == null || !b.IsAlive;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator ==(Object x, Object y) { return CompareBaseObjects(x, y); }
        public static bool operator !=(Object x, Object y) { return !CompareBaseObjects(x, y); }
        public static implicit operator bool(Object exists) { return (object)exists != null && exists.IsAlive; }

        internal static void Register(Object o) { s_Registered.Add(o); }

        // ---- Destroy ----
        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t)
        {
            if (!obj) return;
            PlayerLoop.ScheduleDestroy(obj, t);
        }
        [Obsolete("use Object.Destroy instead.")]
        public static void DestroyObject(Object obj) { Destroy(obj, 0f); }
        [Obsolete("use Object.Destroy instead.")]
        public static void DestroyObject(Object obj, float t) { Destroy(obj, t); }
        public static void DestroyImmediate(Object obj) { DestroyImmediate(obj, false); }
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (!obj) return;
            obj.DestroyNow();
        }

        internal virtual void DestroyNow()
        {
            if (m_Destroyed) return;
            m_Destroyed = true;
            int i = s_Registered.FindIndex(o => ReferenceEquals(o, this));
            if (i >= 0) s_Registered.RemoveAt(i);
            s_DontDestroy.Remove(this);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            if (!target) return;
            GameObject go = target as GameObject;
            if (go == null && target is Component) go = ((Component)target).gameObject;
            if (go != null)
            {
                Transform root = go.transform.root;
                s_DontDestroy.Add(root.gameObject);
                root.gameObject.m_Scene = SceneManagement.Scene.DontDestroyOnLoadHandle;
            }
            else s_DontDestroy.Add(target);
        }

        // ---- Find ----
        public static Object FindObjectOfType(Type type)
        {
            Object[] all = FindObjectsOfType(type);
            return all.Length > 0 ? all[0] : null;
        }
        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
        public static Object[] FindObjectsOfType(Type type) { return FindAll(type, false); }
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            Object[] all = FindObjectsOfType(typeof(T));
            T[] r = new T[all.Length];
            for (int i = 0; i < all.Length; i++) r[i] = (T)all[i];
            return r;
        }

        internal static Object[] FindAll(Type type, bool includeInactive)
        {
            List<Object> r = new List<Object>();
            foreach (Object o in s_Registered.ToArray())
            {
                if (!o || !type.IsInstanceOfType(o)) continue;
                if (!includeInactive)
                {
                    GameObject go = o as GameObject;
                    if (go == null && o is Component) go = ((Component)o).gameObject;
                    if (go != null && !go.activeInHierarchy) continue;
                }
                r.Add(o);
            }
            return r.ToArray();
        }

        // ---- Instantiate ----
        public static Object Instantiate(Object original) { return InstantiateCore(original, null, false, false, Vector3.zero, Quaternion.identity); }
        public static Object Instantiate(Object original, Transform parent) { return InstantiateCore(original, parent, false, false, Vector3.zero, Quaternion.identity); }
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) { return InstantiateCore(original, parent, instantiateInWorldSpace, false, Vector3.zero, Quaternion.identity); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return InstantiateCore(original, null, true, true, position, rotation); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) { return InstantiateCore(original, parent, true, true, position, rotation); }
        public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Instantiate((Object)original, parent); }
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object { return (T)Instantiate((Object)original, parent, worldPositionStays); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Instantiate((Object)original, position, rotation); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object { return (T)Instantiate((Object)original, position, rotation, parent); }

        static Object InstantiateCore(Object original, Transform parent, bool worldSpace, bool setPose, Vector3 position, Quaternion rotation)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject go = original as GameObject;
            Component comp = original as Component;
            if (go == null && comp != null) go = comp.gameObject;
            if (go == null)
            {
                Object copy = Cloner.CloneLoose(original);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject clone = Cloner.CloneHierarchy(go, map);
            clone.name = go.name + "(Clone)";
            Transform t = clone.transform;
            if (parent != null) t.SetParentNoNotify(parent, false);
            if (setPose) { t.position = position; t.rotation = rotation; }
            else if (parent != null && worldSpace)
            {
                t.position = go.transform.position; t.rotation = go.transform.rotation;
            }
            GameObject.RefreshActivation(clone);
            return comp != null ? map[comp] : clone;
        }
    }

    // Copies objects as Unity's serializer does: public and [SerializeField] fields, references inside the copied hierarchy remapped.
    internal static class Cloner
    {
        static readonly Assembly s_Engine = typeof(Object).Assembly;

        // The engine's own classes keep all their state; scripts keep what Unity serializes.
        static bool IsEngineType(Type t)
        {
            return t.Assembly == s_Engine && t.Namespace != null && (t.Namespace == "UnityEngine" || t.Namespace.StartsWith("UnityEngine."));
        }
        static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();

        internal static GameObject CloneHierarchy(GameObject src, Dictionary<Object, Object> map)
        {
            List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
            GameObject clone = CloneObjects(src, null, map, pairs);
            foreach (KeyValuePair<Component, Component> p in pairs)
                CopyFields(p.Key, p.Value, p.Key.GetType(), map, 0);
            return clone;
        }

        static GameObject CloneObjects(GameObject src, Transform parent, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            GameObject dst = GameObject.CreateBare(src.name, src.transform is RectTransform);
            dst.m_ActiveSelf = src.m_ActiveSelf;
            dst.m_Tag = src.m_Tag;
            dst.layer = src.layer;
            dst.isStatic = src.isStatic;
            map[src] = dst;
            Transform st = src.transform, dt = dst.transform;
            map[st] = dt;
            dt.CopyLocalFrom(st);
            if (parent != null) dt.SetParentNoNotify(parent, false);
            foreach (Component c in src.m_Components)
            {
                if (c is Transform || !c) continue;
                Component nc = dst.AddComponentBare(c.GetType());
                map[c] = nc;
                pairs.Add(new KeyValuePair<Component, Component>(c, nc));
                Behaviour sb = c as Behaviour;
                if (sb != null) ((Behaviour)nc).m_Enabled = sb.m_Enabled;
            }
            pairs.Add(new KeyValuePair<Component, Component>(st, dt));
            foreach (Transform child in st.m_Children.ToArray())
                CloneObjects(child.gameObject, dt, map, pairs);
            return dst;
        }

        internal static Object CloneLoose(Object src)
        {
            Object dst;
            if (src is ScriptableObject) dst = ScriptableObject.CreateInstance(src.GetType());
            else if (src is Material) return new Material((Material)src);
            else
            {
                try { dst = (Object)Activator.CreateInstance(src.GetType(), true); }
                catch (MissingMethodException) { dst = (Object)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(src.GetType()); }
            }
            CopyFields(src, dst, src.GetType(), new Dictionary<Object, Object>(), 0);
            return dst;
        }

        static FieldInfo[] GetFields(Type type)
        {
            FieldInfo[] r;
            if (s_Fields.TryGetValue(type, out r)) return r;
            List<FieldInfo> list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                bool engine = IsEngineType(t);
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || f.IsInitOnly || f.IsLiteral) continue;
                    if (!engine && !f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) continue;
                    if (t == typeof(Transform)) continue;
                    list.Add(f);
                }
            }
            r = list.ToArray();
            s_Fields[type] = r;
            return r;
        }

        static void CopyFields(object src, object dst, Type type, Dictionary<Object, Object> map, int depth)
        {
            foreach (FieldInfo f in GetFields(type))
            {
                object v = f.GetValue(src);
                bool ok;
                object c = CopyValue(v, f.FieldType, map, depth, out ok);
                if (ok) f.SetValue(dst, c);
            }
        }

        static bool IsSerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t.IsValueType) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (typeof(Delegate).IsAssignableFrom(t)) return false;
            if (t.IsArray) return IsSerializableType(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(t.GetGenericArguments()[0]);
            if (t.IsInterface || t == typeof(object) || t.IsAbstract) return false;
            return (t.IsSerializable && (t.Namespace == null || !t.Namespace.StartsWith("System"))) || IsEngineType(t);
        }

        static object CopyValue(object v, Type declared, Dictionary<Object, Object> map, int depth, out bool ok)
        {
            ok = IsSerializableType(declared);
            if (!ok) return null;
            if (v == null) return null;
            Object o = v as Object;
            if (o != null)
            {
                Object mapped;
                return map.TryGetValue(o, out mapped) ? mapped : o;
            }
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t.IsValueType) return v;
            if (depth > 10) { ok = false; return null; }
            if (t.IsArray)
            {
                Array a = (Array)v;
                Type et = t.GetElementType();
                Array na = Array.CreateInstance(et, a.Length);
                for (int i = 0; i < a.Length; i++) { bool eok; na.SetValue(CopyValue(a.GetValue(i), et, map, depth + 1, out eok), i); }
                return na;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList l = (IList)v;
                Type et = t.GetGenericArguments()[0];
                IList nl = (IList)Activator.CreateInstance(t);
                foreach (object e in l) { bool eok; nl.Add(CopyValue(e, et, map, depth + 1, out eok)); }
                return nl;
            }
            object n;
            try { n = Activator.CreateInstance(t, true); }
            catch { n = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t); }
            CopyFields(v, n, t, map, depth + 1);
            return n;
        }
    }
}
