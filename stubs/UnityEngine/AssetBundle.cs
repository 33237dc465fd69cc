// Stand-in for the Unity engine: AssetBundle (a bundle file is known by name; its assets are not rebuilt, so loads find nothing).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public class AssetBundleCreateRequest : AsyncOperation
    {
        internal AssetBundle m_Bundle;
        public AssetBundle assetBundle { get { return m_Bundle; } }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        internal Object m_Asset;
        public Object asset { get { return m_Asset; } }
    }

    public sealed class AssetBundle : Object
    {
        static readonly List<AssetBundle> s_Loaded = new List<AssetBundle>();
        [NonSerialized] byte[] m_Bytes;

        internal static AssetBundle FromBytes(string name, byte[] bytes)
        {
            AssetBundle b = new AssetBundle();
            b.name = name; b.m_Bytes = bytes;
            s_Loaded.Add(b);
            return b;
        }

        public static AssetBundle LoadFromFile(string path) { return LoadFromFile(path, 0, 0); }
        public static AssetBundle LoadFromFile(string path, uint crc) { return LoadFromFile(path, crc, 0); }
        public static AssetBundle LoadFromFile(string path, uint crc, ulong offset)
        {
            if (!File.Exists(path)) { Debug.LogError("Unable to open archive file: " + path); return null; }
            return FromBytes(Path.GetFileName(path), File.ReadAllBytes(path));
        }
        public static AssetBundleCreateRequest LoadFromFileAsync(string path) { return LoadFromFileAsync(path, 0, 0); }
        public static AssetBundleCreateRequest LoadFromFileAsync(string path, uint crc) { return LoadFromFileAsync(path, crc, 0); }
        public static AssetBundleCreateRequest LoadFromFileAsync(string path, uint crc, ulong offset)
        {
            AssetBundleCreateRequest r = new AssetBundleCreateRequest();
            r.m_Bundle = LoadFromFile(path, crc, offset);
            r.m_IsDone = true;
            return r;
        }
        public bool Contains(string name) { return false; }
        public Object LoadAsset(string name) { return null; }
        public Object LoadAsset(string name, Type type) { return null; }
        public T LoadAsset<T>(string name) where T : Object { return null; }
        [Obsolete("Method Load has been deprecated. Script updater cannot update it as the loading behaviour has changed. Please use LoadAsset instead and check the documentation for details.", false)]
        public Object Load(string name) { return null; }
        [Obsolete("Method Load has been deprecated. Script updater cannot update it as the loading behaviour has changed. Please use LoadAsset instead and check the documentation for details.", false)]
        public Object Load(string name, Type type) { return null; }
        static AssetBundleRequest Done(Object o) { AssetBundleRequest r = new AssetBundleRequest(); r.m_Asset = o; r.m_IsDone = true; return r; }
        public void Unload(bool unloadAllLoadedObjects) { s_Loaded.Remove(this); }
    }
}
