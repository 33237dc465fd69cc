// Stand-in for the Unity engine: UnityWebRequest with its download and upload handlers (real HTTP through System.Net.Http).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequest m_Request;
        internal override bool IsDoneCore { get { return m_Request.isDone; } }
        internal override float ProgressCore { get { return m_Request.downloadProgress; } }
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress = 0, Success = 1, ConnectionError = 2, ProtocolError = 3, DataProcessingError = 4 }

        public const string kHttpVerbGET = "GET";
        public const string kHttpVerbPOST = "POST";
        public const string kHttpVerbPUT = "PUT";
        public const string kHttpVerbDELETE = "DELETE";

        HttpTransfer m_Transfer;
        readonly Dictionary<string, string> m_Headers = new Dictionary<string, string>();
        bool m_Aborted;

        public UnityWebRequest() { method = kHttpVerbGET; }
        public UnityWebRequest(string url) : this() { this.url = url; }
        public UnityWebRequest(Uri uri) : this(uri.AbsoluteUri) { }
        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public UnityWebRequest(Uri uri, string method) : this(uri.AbsoluteUri, method) { }
        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        {
            this.url = url; this.method = method; this.downloadHandler = downloadHandler; this.uploadHandler = uploadHandler;
        }

        public string url { get; set; }
        public Uri uri { get { return new Uri(url); } set { url = value.AbsoluteUri; } }
        public string method { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public bool disposeDownloadHandlerOnDispose { get; set; } = true;
        public bool disposeUploadHandlerOnDispose { get; set; } = true;
        public int timeout { get; set; }

        public bool isDone
        {
            get
            {
                if (m_Aborted) return true;
                if (m_Transfer == null || !m_Transfer.Done) return false;
                if (downloadHandler != null && !downloadHandler.m_Received) downloadHandler.Receive(m_Transfer.Body, m_Transfer.Headers);
                return true;
            }
        }
        public Result result
        {
            get
            {
                if (!isDone) return Result.InProgress;
                if (m_Aborted || m_Transfer.NetworkError) return Result.ConnectionError;
                if (m_Transfer.ResponseCode >= 400) return Result.ProtocolError;
                return Result.Success;
            }
        }
        public string error
        {
            get
            {
                if (m_Aborted) return "Request aborted";
                if (m_Transfer == null || !m_Transfer.Done) return null;
                if (m_Transfer.NetworkError) return m_Transfer.Error;
                if (m_Transfer.ResponseCode >= 400) return "HTTP/1.1 " + m_Transfer.ResponseCode + " " + Reason(m_Transfer.ResponseCode);
                return null;
            }
        }
        static string Reason(long code)
        {
            try { return ((System.Net.HttpStatusCode)code).ToString(); } catch { return ""; }
        }
        public long responseCode { get { return m_Transfer != null && m_Transfer.Done ? m_Transfer.ResponseCode : -1; } }
        public float downloadProgress
        {
            get
            {
                if (m_Transfer == null) return -1f;
                if (m_Transfer.Done) return 1f;
                return m_Transfer.Expected > 0 ? Mathf.Clamp01((float)m_Transfer.Received / m_Transfer.Expected) : 0f;
            }
        }

        public void SetRequestHeader(string name, string value) { m_Headers[name] = value; }
        public Dictionary<string, string> GetResponseHeaders()
        {
            return m_Transfer != null && m_Transfer.Done ? new Dictionary<string, string>(m_Transfer.Headers) : null;
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (m_Transfer != null) throw new InvalidOperationException("UnityWebRequest has already been sent; cannot begin sending the request again");
            m_Transfer = new HttpTransfer();
            Dictionary<string, string> headers = new Dictionary<string, string>(m_Headers);
            byte[] body = null;
            if (uploadHandler != null)
            {
                body = uploadHandler.data;
                if (uploadHandler.contentType != null && !headers.ContainsKey("Content-Type")) headers["Content-Type"] = uploadHandler.contentType;
            }
            m_Transfer.Start(url, method, body, headers, timeout);
            UnityWebRequestAsyncOperation op = new UnityWebRequestAsyncOperation { m_Request = this };
            PlayerLoop.Track(op);
            return op;
        }
        [Obsolete("Use SendWebRequest.  It returns a UnityWebRequestAsyncOperation which contains a reference to the WebRequest object.", false)]
        public AsyncOperation Send() { return SendWebRequest(); }

        public void Abort() { m_Aborted = true; if (m_Transfer != null) m_Transfer.Abort(); }
        public void Dispose()
        {
            if (m_Transfer != null && !m_Transfer.Done) m_Transfer.Abort();
            if (disposeDownloadHandlerOnDispose && downloadHandler != null) downloadHandler.Dispose();
            if (disposeUploadHandlerOnDispose && uploadHandler != null) uploadHandler.Dispose();
        }

        // ---- factories ----
        public static UnityWebRequest Get(string uri) { return new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null); }
        public static UnityWebRequest Get(Uri uri) { return Get(uri.AbsoluteUri); }
        public static UnityWebRequest Delete(string uri) { return new UnityWebRequest(uri, kHttpVerbDELETE); }
        public static UnityWebRequest Put(string uri, byte[] bodyData) { return new UnityWebRequest(uri, kHttpVerbPUT, new DownloadHandlerBuffer(), new UploadHandlerRaw(bodyData)); }
        public static UnityWebRequest Put(string uri, string bodyData) { return Put(uri, Encoding.UTF8.GetBytes(bodyData)); }
        public static UnityWebRequest Post(string uri, string postData)
        {
            UnityWebRequest r = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), null);
            UploadHandlerRaw up = new UploadHandlerRaw(Encoding.UTF8.GetBytes(EscapeURL(postData ?? "")));
            up.contentType = "application/x-www-form-urlencoded";
            r.uploadHandler = up;
            return r;
        }
        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            UnityWebRequest r = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), new UploadHandlerRaw(formData.data));
            foreach (KeyValuePair<string, string> h in formData.headers) r.SetRequestHeader(h.Key, h.Value);
            return r;
        }
        public static UnityWebRequest Post(string uri, Dictionary<string, string> formFields)
        {
            WWWForm f = new WWWForm();
            foreach (KeyValuePair<string, string> p in formFields) f.AddField(p.Key, p.Value);
            return Post(uri, f);
        }
        public static UnityWebRequest Post(string uri, string postData, string contentType)
        {
            UnityWebRequest r = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), new UploadHandlerRaw(Encoding.UTF8.GetBytes(postData ?? "")));
            r.uploadHandler.contentType = contentType;
            return r;
        }
        [Obsolete("UnityWebRequest.GetTexture is obsolete. Use UnityWebRequestTexture.GetTexture instead (UnityUpgradable) -> [UnityEngine] UnityWebRequestTexture.GetTexture(*)", false)]
        public static UnityWebRequest GetTexture(string uri) { return UnityWebRequestTexture.GetTexture(uri); }
        [Obsolete("UnityWebRequest.GetAssetBundle is obsolete. Use UnityWebRequestAssetBundle.GetAssetBundle instead (UnityUpgradable) -> [UnityEngine] UnityWebRequestAssetBundle.GetAssetBundle(*)", false)]
        public static UnityWebRequest GetAssetBundle(string uri) { return UnityWebRequestAssetBundle.GetAssetBundle(uri); }
        [Obsolete("UnityWebRequest.GetAssetBundle is obsolete. Use UnityWebRequestAssetBundle.GetAssetBundle instead (UnityUpgradable) -> [UnityEngine] UnityWebRequestAssetBundle.GetAssetBundle(*)", false)]
        public static UnityWebRequest GetAssetBundle(string uri, uint version, uint crc) { return UnityWebRequestAssetBundle.GetAssetBundle(uri); }

        public static string EscapeURL(string s) { return EscapeURL(s, Encoding.UTF8); }
        public static string EscapeURL(string s, Encoding e)
        {
            if (s == null) return null;
            StringBuilder sb = new StringBuilder();
            foreach (byte b in e.GetBytes(s))
            {
                char c = (char)b;
                if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || "-_.!*'()".IndexOf(c) >= 0) sb.Append(c);
                else if (c == ' ') sb.Append('+');
                else sb.Append('%').Append(((int)b).ToString("x2"));
            }
            return sb.ToString();
        }
    }

    public class DownloadHandler : IDisposable
    {
        internal bool m_Received;
        internal byte[] m_Data;
        public bool isDone { get { return m_Received; } }
        public byte[] data { get { return GetData(); } }
        public string text { get { return GetText(); } }
        public string error { get { return null; } }
        protected virtual byte[] GetData() { return m_Data; }
        protected virtual string GetText() { byte[] d = GetData(); return d == null ? null : WWW.DecodeText(d); }
        internal virtual void Receive(byte[] body, Dictionary<string, string> headers) { m_Data = body; m_Received = true; ReceiveData(body, body.Length); CompleteContent(); }
        protected virtual bool ReceiveData(byte[] data, int dataLength) { return true; }
        protected virtual void CompleteContent() { }
        public virtual void Dispose() { }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
        public static string GetContent(UnityWebRequest www) { return www.downloadHandler != null ? www.downloadHandler.text : null; }
    }

    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        Texture2D m_Texture;
        public DownloadHandlerTexture() { }
        public Texture2D texture
        {
            get
            {
                if (m_Texture == null && m_Data != null) { m_Texture = new Texture2D(2, 2); m_Texture.LoadImage(m_Data); }
                return m_Texture;
            }
        }
        public static Texture2D GetContent(UnityWebRequest www) { DownloadHandlerTexture h = www.downloadHandler as DownloadHandlerTexture; return h != null ? h.texture : null; }
    }

    public sealed class DownloadHandlerAssetBundle : DownloadHandler
    {
        readonly string m_Url;
        AssetBundle m_Bundle;
        public DownloadHandlerAssetBundle(string url, uint crc) { m_Url = url; }
        public AssetBundle assetBundle
        {
            get { if (m_Bundle == null && m_Data != null) m_Bundle = AssetBundle.FromBytes(Path.GetFileName(m_Url), m_Data); return m_Bundle; }
        }
        public static AssetBundle GetContent(UnityWebRequest www) { DownloadHandlerAssetBundle h = www.downloadHandler as DownloadHandlerAssetBundle; return h != null ? h.assetBundle : null; }
    }

    public class UploadHandler : IDisposable
    {
        internal byte[] m_Data;
        public byte[] data { get { return m_Data; } }
        public string contentType { get; set; }
        public float progress { get { return 0f; } }
        public void Dispose() { }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { m_Data = data; }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) { return new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerTexture(), null); }
        public static UnityWebRequest GetTexture(string uri, bool nonReadable) { return GetTexture(uri); }
    }

    public static class UnityWebRequestAssetBundle
    {
        public static UnityWebRequest GetAssetBundle(string uri) { return new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerAssetBundle(uri, 0), null); }
        public static UnityWebRequest GetAssetBundle(string uri, uint crc) { return GetAssetBundle(uri); }
        public static UnityWebRequest GetAssetBundle(string uri, uint version, uint crc) { return GetAssetBundle(uri); }
        public static UnityWebRequest GetAssetBundle(string uri, Hash128 hash, uint crc) { return GetAssetBundle(uri); }
    }
}
