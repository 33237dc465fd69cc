// Stand-in for the Unity engine: PlayerPrefs, kept as JSON in a file in Application.persistentDataPath.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public class PlayerPrefs
    {
        static readonly object s_Lock = new object();
        static Dictionary<string, object> s_Values;

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

        internal static void Reload()
        {
            lock (s_Lock) s_Values = null;
        }

        static Dictionary<string, object> Values
        {
            get
            {
                if (s_Values != null) return s_Values;
                Dictionary<string, object> v = new Dictionary<string, object>();
                string path = FilePath;
                if (File.Exists(path))
                {
                    try
                    {
                        JObject o = JObject.Parse(File.ReadAllText(path));
                        foreach (KeyValuePair<string, JToken> p in o)
                        {
                            switch (p.Value.Type)
                            {
                                case JTokenType.Integer: v[p.Key] = (int)p.Value; break;
                                case JTokenType.Float: v[p.Key] = (float)p.Value; break;
                                default: v[p.Key] = (string)p.Value; break;
                            }
                        }
                    }
                    catch (Exception e) { Debug.LogWarning("PlayerPrefs: could not read " + path + ": " + e.Message); }
                }
                s_Values = v;
                return v;
            }
        }

        static T Get<T>(string key, T defaultValue)
        {
            lock (s_Lock)
            {
                object o;
                return Values.TryGetValue(key, out o) && o is T ? (T)o : defaultValue;
            }
        }
        static void Set(string key, object value) { lock (s_Lock) Values[key] = value; }

        public static void SetInt(string key, int value) { Set(key, value); }
        public static int GetInt(string key, int defaultValue) { return Get(key, defaultValue); }
        public static int GetInt(string key) { return Get(key, 0); }
        public static void SetFloat(string key, float value) { Set(key, value); }
        public static float GetFloat(string key, float defaultValue) { return Get(key, defaultValue); }
        public static float GetFloat(string key) { return Get(key, 0f); }
        public static void SetString(string key, string value) { Set(key, value ?? ""); }
        public static string GetString(string key, string defaultValue) { return Get(key, defaultValue); }
        public static string GetString(string key) { return Get(key, ""); }
        public static bool HasKey(string key) { lock (s_Lock) return Values.ContainsKey(key); }
        public static void DeleteKey(string key) { lock (s_Lock) Values.Remove(key); }

        public static void Save()
        {
            lock (s_Lock)
            {
                if (s_Values == null) return;
                JObject o = new JObject();
                foreach (KeyValuePair<string, object> p in s_Values) o[p.Key] = JToken.FromObject(p.Value);
                string path = FilePath;
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, o.ToString(Formatting.Indented));
            }
        }
    }
}
