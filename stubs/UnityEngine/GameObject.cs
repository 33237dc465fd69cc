// Stand-in for the Unity engine: GameObject (components, hierarchy activation, Find by name and tag).
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> m_Components = new List<Component>();
        [NonSerialized] internal bool m_ActiveSelf = true;
        [NonSerialized] internal string m_Tag = "Untagged";
        [NonSerialized] internal int m_Scene;
        // activeInHierarchy as last dispatched to the components (Awake/OnEnable/OnDisable).
        [NonSerialized] internal bool m_WasActive;
        [NonSerialized] Transform m_Transform;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, new Type[0]) { }
        public GameObject(string name, params Type[] components)
        {
            bool rect = components != null && Array.IndexOf(components, typeof(RectTransform)) >= 0;
            Init(name, rect);
            m_WasActive = true;
            if (components != null)
                foreach (Type t in components)
                    if (t != typeof(Transform) && t != typeof(RectTransform)) AddComponent(t);
        }

        GameObject(string name, bool rect, bool bare) { Init(name, rect); }

        void Init(string name, bool rect)
        {
            this.name = name;
            m_Scene = SceneManager.s_CreationScene;
            Register(this);
            Component.s_Constructing = this;
            try { m_Transform = rect ? new RectTransform() : new Transform(); }
            finally { Component.s_Constructing = null; }
            m_Components.Add(m_Transform);
        }

        internal static GameObject CreateBare(string name, bool rect) { return new GameObject(name, rect, true); }

        public Transform transform { get { return m_Transform; } }
        public GameObject gameObject { get { return this; } }
        public int layer { get; set; }
        public bool isStatic { get; set; }
        public Scene scene { get { return new Scene(m_Scene); } }

        public string tag { get { return m_Tag; } set { m_Tag = value; } }
        public bool CompareTag(string tag) { return m_Tag == tag; }

        public bool activeSelf { get { return m_ActiveSelf; } }
        [Obsolete("GameObject.active is obsolete. Use GameObject.SetActive(), GameObject.activeSelf or GameObject.activeInHierarchy.")]
        public bool active { get { return activeInHierarchy; } set { SetActive(value); } }
        public bool activeInHierarchy
        {
            get
            {
                if (m_Destroyed || !m_ActiveSelf) return false;
                Transform p = m_Transform.m_Parent;
                return p == null || p.gameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            if (m_Destroyed || m_ActiveSelf == value) return;
            m_ActiveSelf = value;
            RefreshActivation(this);
        }

        // Calls Awake/OnEnable/OnDisable on the objects under root whose activeInHierarchy changed.
        internal static void RefreshActivation(GameObject root)
        {
            if (root.m_Destroyed) return;
            bool now = root.activeInHierarchy;
            if (now != root.m_WasActive)
            {
                root.m_WasActive = now;
                foreach (Component c in root.m_Components.ToArray())
                {
                    Behaviour b = c as Behaviour;
                    if (b == null || b.m_Destroyed) continue;
                    if (now) b.Activate();
                    else
                    {
                        b.SyncLive();
                        MonoBehaviour mb = b as MonoBehaviour;
                        if (mb != null) mb.StopAllCoroutines();
                    }
                }
            }
            foreach (Transform t in root.m_Transform.m_Children.ToArray()) RefreshActivation(t.gameObject);
        }

        // ---- components ----
        public Component AddComponent(Type componentType)
        {
            foreach (object a in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                RequireComponent r = (RequireComponent)a;
                foreach (Type req in new[] { r.m_Type0, r.m_Type1, r.m_Type2 })
                    if (req != null && GetComponent(req) == null && !req.IsAbstract) AddComponent(req);
            }
            if (componentType == typeof(Transform)) return m_Transform;
            if (componentType == typeof(RectTransform))
            {
                RectTransform rt = m_Transform as RectTransform;
                if (rt == null) { rt = (RectTransform)AddComponentBare(typeof(RectTransform)); }
                return rt;
            }
            Component c = AddComponentBare(componentType);
            Behaviour b = c as Behaviour;
            if (b != null && activeInHierarchy) b.Activate();
            return c;
        }
        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        internal Component AddComponentBare(Type componentType)
        {
            Component c;
            Component.s_Constructing = this;
            try { c = (Component)Activator.CreateInstance(componentType, true); }
            catch (System.Reflection.TargetInvocationException e) { throw e.InnerException; }
            finally { Component.s_Constructing = null; }
            c.m_GameObject = this;
            SerializedFields.Fill(c);
            if (c is RectTransform && !(m_Transform is RectTransform))
            {
                Transform old = m_Transform;
                RectTransform rt = (RectTransform)c;
                rt.CopyLocalFrom(old);
                rt.m_Parent = old.m_Parent;
                if (old.m_Parent != null) old.m_Parent.m_Children[old.m_Parent.m_Children.IndexOf(old)] = rt;
                rt.m_Children.AddRange(old.m_Children);
                foreach (Transform ch in rt.m_Children) ch.m_Parent = rt;
                m_Components[m_Components.IndexOf(old)] = rt;
                m_Transform = rt;
                old.m_Destroyed = true;
                return rt;
            }
            m_Components.Add(c);
            Register(c);
            return c;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_Components)
                if (c && type.IsInstanceOfType(c)) return c;
            return null;
        }
        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(string type)
        {
            foreach (Component c in m_Components)
                if (c && (c.GetType().Name == type || c.GetType().FullName == type)) return c;
            return null;
        }

        public Component[] GetComponents(Type type)
        {
            List<Component> r = new List<Component>();
            foreach (Component c in m_Components) if (c && type.IsInstanceOfType(c)) r.Add(c);
            return r.ToArray();
        }
        public T[] GetComponents<T>() { return Cast<T>(GetComponents(typeof(T))); }
        public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(GetComponents<T>()); }

        public Component GetComponentInChildren(Type type) { return GetComponentInChildren(type, false); }
        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            Component[] all = GetComponentsInChildren(type, includeInactive);
            return all.Length > 0 ? all[0] : null;
        }
        public T GetComponentInChildren<T>() { return (T)(object)GetComponentInChildren(typeof(T), false); }
        public T GetComponentInChildren<T>(bool includeInactive) { return (T)(object)GetComponentInChildren(typeof(T), includeInactive); }

        public Component[] GetComponentsInChildren(Type type) { return GetComponentsInChildren(type, false); }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive)
        {
            List<Component> r = new List<Component>();
            CollectInChildren(this, type, includeInactive, r);
            return r.ToArray();
        }
        static void CollectInChildren(GameObject go, Type type, bool includeInactive, List<Component> r)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            foreach (Component c in go.m_Components) if (c && type.IsInstanceOfType(c)) r.Add(c);
            foreach (Transform t in go.m_Transform.m_Children) CollectInChildren(t.gameObject, type, includeInactive, r);
        }
        public T[] GetComponentsInChildren<T>() { return Cast<T>(GetComponentsInChildren(typeof(T), false)); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return Cast<T>(GetComponentsInChildren(typeof(T), includeInactive)); }
        public void GetComponentsInChildren<T>(List<T> results) { results.Clear(); results.AddRange(GetComponentsInChildren<T>()); }
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { results.Clear(); results.AddRange(GetComponentsInChildren<T>(includeInactive)); }

        public Component GetComponentInParent(Type type) { return GetComponentInParent(type, false); }
        public Component GetComponentInParent(Type type, bool includeInactive)
        {
            Component[] all = GetComponentsInParent(type, includeInactive);
            return all.Length > 0 ? all[0] : null;
        }
        public T GetComponentInParent<T>() { return (T)(object)GetComponentInParent(typeof(T), false); }
        public T GetComponentInParent<T>(bool includeInactive) { return (T)(object)GetComponentInParent(typeof(T), includeInactive); }
        public Component[] GetComponentsInParent(Type type, bool includeInactive)
        {
            List<Component> r = new List<Component>();
            for (Transform t = m_Transform; t != null; t = t.m_Parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
                foreach (Component c in t.gameObject.m_Components) if (c && type.IsInstanceOfType(c)) r.Add(c);
            }
            return r.ToArray();
        }

        internal static T[] Cast<T>(Component[] a)
        {
            T[] r = new T[a.Length];
            for (int i = 0; i < a.Length; i++) r[i] = (T)(object)a[i];
            return r;
        }

        // ---- messages ----
        public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            if (!Messages.Send(this, methodName, value) && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
        public void BroadcastMessage(string methodName) { BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void BroadcastMessage(string methodName, object parameter) { BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver); }
        public void BroadcastMessage(string methodName, SendMessageOptions options) { BroadcastMessage(methodName, null, options); }
        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
        {
            if (!Broadcast(this, methodName, parameter) && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
        }
        static bool Broadcast(GameObject go, string methodName, object parameter)
        {
            bool any = Messages.Send(go, methodName, parameter);
            foreach (Transform t in go.m_Transform.m_Children.ToArray()) any |= Broadcast(t.gameObject, methodName, parameter);
            return any;
        }

        // ---- find ----
        public static GameObject Find(string name)
        {
            if (name == null) return null;
            bool rooted = name.StartsWith("/");
            string path = rooted ? name.Substring(1) : name;
            int slash = path.IndexOf('/');
            string first = slash < 0 ? path : path.Substring(0, slash);
            foreach (Object o in s_Registered.ToArray())
            {
                GameObject go = o as GameObject;
                if (go == null || !go || go.name != first || !go.activeInHierarchy) continue;
                if (rooted && go.m_Transform.m_Parent != null) continue;
                if (slash < 0) return go;
                Transform t = go.m_Transform.Find(path.Substring(slash + 1));
                if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
            }
            return null;
        }
        public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }
        public static GameObject FindGameObjectWithTag(string tag)
        {
            GameObject[] all = FindGameObjectsWithTag(tag);
            return all.Length > 0 ? all[0] : null;
        }
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            List<GameObject> r = new List<GameObject>();
            foreach (Object o in s_Registered)
            {
                GameObject go = o as GameObject;
                if (go != null && go && go.m_Tag == tag && go.activeInHierarchy) r.Add(go);
            }
            return r.ToArray();
        }

        // ---- destroy ----
        internal override void DestroyNow()
        {
            if (m_Destroyed || m_BeingDestroyed) return;
            m_BeingDestroyed = true;
            List<GameObject> all = new List<GameObject>();
            Collect(this, all);
            foreach (GameObject go in all)
                foreach (Component c in go.m_Components.ToArray())
                {
                    if (c.m_Destroyed || c.m_BeingDestroyed) continue;
                    c.m_BeingDestroyed = true;
                    c.BeforeDestroy();
                }
            if (m_Transform.m_Parent != null) m_Transform.m_Parent.m_Children.Remove(m_Transform);
            m_Transform.m_Parent = null;
            foreach (GameObject go in all)
            {
                foreach (Component c in go.m_Components) c.MarkDestroyed();
                go.MarkGameObjectDestroyed();
            }
        }

        void MarkGameObjectDestroyed()
        {
            base.DestroyNow();
            m_WasActive = false;
        }

        static void Collect(GameObject go, List<GameObject> all)
        {
            all.Add(go);
            foreach (Transform t in go.m_Transform.m_Children) Collect(t.gameObject, all);
        }
    }

    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }
}
