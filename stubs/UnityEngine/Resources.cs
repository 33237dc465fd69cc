// Stand-in for the Unity engine: Resources (files under the folders in Resources.Folders; absent: null) and TextAsset.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        [SerializeField] string m_Text;
        [SerializeField] byte[] m_Bytes;

        public TextAsset() : this("") { }
        public TextAsset(string text) { m_Text = text; m_Bytes = Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(byte[] bytes) { m_Bytes = bytes; m_Text = Encoding.UTF8.GetString(bytes); }
        public string text { get { return m_Text; } }
        public byte[] bytes { get { return m_Bytes; } }
        public override string ToString() { return text; }
    }

    public static class Resources
    {
        // Stand-in specific: the folders that play the part of the project's Resources folders.
        public static readonly List<string> Folders = new List<string>();
        // Stand-in specific: the objects the build holds under a Resources path (its prefabs), found before the folders' files.
        public static readonly Dictionary<string, Object> Assets = new Dictionary<string, Object>();

        static readonly string[] s_TextExtensions = { ".json", ".txt", ".xml", ".bytes", ".csv", ".html", ".htm", ".yaml" };
        static readonly string[] s_ImageExtensions = { ".png", ".jpg", ".jpeg" };
        static readonly string[] s_AudioExtensions = { ".wav", ".ogg", ".mp3" };

        static Object LoadFile(string file, Type type)
        {
            string ext = Path.GetExtension(file).ToLowerInvariant();
            string name = Path.GetFileNameWithoutExtension(file);
            Object o = null;
            if (Array.IndexOf(s_TextExtensions, ext) >= 0)
            {
                if (type.IsAssignableFrom(typeof(TextAsset))) o = new TextAsset(File.ReadAllBytes(file));
            }
            else if (Array.IndexOf(s_ImageExtensions, ext) >= 0)
            {
                Texture2D tex = new Texture2D(2, 2);
                tex.LoadImage(File.ReadAllBytes(file));
                tex.name = name;
                if (type.IsAssignableFrom(typeof(Texture2D))) o = tex;
                else if (type == typeof(Sprite)) o = Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f));
            }
            else if (Array.IndexOf(s_AudioExtensions, ext) >= 0)
            {
                if (type.IsAssignableFrom(typeof(AudioClip))) o = AudioClip.Create(name, 0, 1, 44100, false);
            }
            if (o != null) o.name = name;
            return o;
        }

        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
        public static Object Load(string path, Type systemTypeInstance)
        {
            if (path == null) return null;
            Object asset;
            if (Assets.TryGetValue(path, out asset) && asset && systemTypeInstance.IsInstanceOfType(asset)) return asset;
            foreach (string folder in Folders)
            {
                string full = Path.Combine(folder, path.Replace('\\', '/'));
                string dir = Path.GetDirectoryName(full);
                if (!Directory.Exists(dir)) continue;
                string stem = Path.GetFileName(full);
                foreach (string file in Directory.GetFiles(dir))
                {
                    if (Path.GetFileNameWithoutExtension(file) != stem) continue;
                    Object o = LoadFile(file, systemTypeInstance);
                    if (o != null) return o;
                }
            }
            return null;
        }

        public static Object[] LoadAll(string path) { return LoadAll(path, typeof(Object)); }
        public static T[] LoadAll<T>(string path) where T : Object
        {
            Object[] all = LoadAll(path, typeof(T));
            T[] r = new T[all.Length];
            for (int i = 0; i < all.Length; i++) r[i] = (T)all[i];
            return r;
        }
        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            List<Object> r = new List<Object>();
            foreach (string folder in Folders)
            {
                string dir = Path.Combine(folder, (path ?? "").Replace('\\', '/'));
                if (!Directory.Exists(dir)) continue;
                foreach (string file in Directory.GetFiles(dir, "*", SearchOption.AllDirectories))
                {
                    Object o = LoadFile(file, systemTypeInstance);
                    if (o != null) r.Add(o);
                }
            }
            return r.ToArray();
        }

        public static ResourceRequest LoadAsync(string path) { return LoadAsync(path, typeof(Object)); }
        public static ResourceRequest LoadAsync<T>(string path) where T : Object { return LoadAsync(path, typeof(T)); }
        public static ResourceRequest LoadAsync(string path, Type type)
        {
            ResourceRequest r = new ResourceRequest();
            r.m_Asset = Load(path, type);
            r.m_IsDone = true;
            return r;
        }

        public static Object[] FindObjectsOfTypeAll(Type type) { return Object.FindAll(type, true); }
        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            Object[] all = FindObjectsOfTypeAll(typeof(T));
            T[] r = new T[all.Length];
            for (int i = 0; i < all.Length; i++) r[i] = (T)all[i];
            return r;
        }
        public static void UnloadAsset(Object assetToUnload) { }
        public static AsyncOperation UnloadUnusedAssets()
        {
            AsyncOperation op = new AsyncOperation();
            op.m_IsDone = true;
            return op;
        }
    }
}
