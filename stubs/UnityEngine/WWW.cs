// Stand-in for the Unity engine: WWW and WWWForm (real HTTP through System.Net.Http, yieldable in a coroutine).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine.Networking;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly HttpTransfer m_Transfer = new HttpTransfer();
        readonly string m_Url;
        Texture2D m_Texture;

        public WWW(string url) : this(url, null, (Dictionary<string, string>)null) { }
        public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }
        public WWW(string url, byte[] postData) : this(url, postData, (Dictionary<string, string>)null) { }
        [Obsolete("This overload is deprecated. Use UnityEngine.WWW.WWW(string, byte[], System.Collections.Generic.Dictionary<string, string>) instead.")]
        public WWW(string url, byte[] postData, string[] headers) : this(url, postData, Pairs(headers)) { }
        public WWW(string url, byte[] postData, Hashtable headers) : this(url, postData, FromTable(headers)) { }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            m_Url = url;
            m_Transfer.Start(url, postData != null ? "POST" : "GET", postData, headers, 0);
        }

        static Dictionary<string, string> Pairs(string[] h)
        {
            Dictionary<string, string> d = new Dictionary<string, string>();
            if (h != null) for (int i = 0; i + 1 < h.Length; i += 2) d[h[i]] = h[i + 1];
            return d;
        }
        static Dictionary<string, string> FromTable(Hashtable h)
        {
            Dictionary<string, string> d = new Dictionary<string, string>();
            if (h != null) foreach (DictionaryEntry e in h) d[e.Key.ToString()] = e.Value == null ? "" : e.Value.ToString();
            return d;
        }

        public override bool keepWaiting { get { return !m_Transfer.Done; } }
        public bool isDone { get { return m_Transfer.Done; } }
        public string url { get { return m_Url; } }
        public float progress
        {
            get
            {
                if (m_Transfer.Done) return 1f;
                long e = m_Transfer.Expected;
                return e > 0 ? Mathf.Clamp01((float)m_Transfer.Received / e) : 0f;
            }
        }
        public int size { get { return m_Transfer.Done ? m_Transfer.Body.Length : 0; } }
        public string error { get { return m_Transfer.Done ? m_Transfer.Error : null; } }
        public byte[] bytes { get { return m_Transfer.Done ? m_Transfer.Body : new byte[0]; } }
        public string text { get { return m_Transfer.Done ? DecodeText(m_Transfer.Body) : ""; } }
        internal static string DecodeText(byte[] b)
        {
            if (b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF) return Encoding.UTF8.GetString(b, 3, b.Length - 3);
            return Encoding.UTF8.GetString(b);
        }
        // Unity's WWW reports the header names in upper case, with the status line under "STATUS".
        public Dictionary<string, string> responseHeaders
        {
            get
            {
                Dictionary<string, string> d = new Dictionary<string, string>();
                if (!m_Transfer.Done) return d;
                if (m_Transfer.StatusLine != null) d["STATUS"] = m_Transfer.StatusLine;
                foreach (KeyValuePair<string, string> h in m_Transfer.Headers) d[h.Key.ToUpperInvariant()] = h.Value;
                return d;
            }
        }
        public Texture2D texture
        {
            get
            {
                if (m_Texture == null) { m_Texture = new Texture2D(2, 2); if (m_Transfer.Done) m_Texture.LoadImage(m_Transfer.Body); }
                return m_Texture;
            }
        }
        public void LoadImageIntoTexture(Texture2D tex) { if (tex != null && m_Transfer.Done) tex.LoadImage(m_Transfer.Body); }
        public AudioClip GetAudioClip(bool threeD) { return AudioClip.Create(Path.GetFileNameWithoutExtension(m_Url), 0, 1, 44100, false); }
        public AssetBundle assetBundle { get { return m_Transfer.Done && m_Transfer.Error == null ? AssetBundle.FromBytes(Path.GetFileName(m_Url), m_Transfer.Body) : null; } }
        public void Dispose() { if (!m_Transfer.Done) m_Transfer.Abort(); }
    }

    public class WWWForm
    {
        readonly List<string> m_Names = new List<string>();
        readonly List<string> m_Values = new List<string>();

        public void AddField(string fieldName, string value) { m_Names.Add(fieldName); m_Values.Add(value ?? ""); }

        public Dictionary<string, string> headers
        {
            get
            {
                Dictionary<string, string> d = new Dictionary<string, string>();
                d["Content-Type"] = "application/x-www-form-urlencoded";
                return d;
            }
        }

        public byte[] data
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < m_Names.Count; i++)
                {
                    if (i > 0) sb.Append('&');
                    sb.Append(Uri.EscapeDataString(m_Names[i])).Append('=').Append(Uri.EscapeDataString(m_Values[i]));
                }
                return Encoding.UTF8.GetBytes(sb.ToString());
            }
        }
    }
}
