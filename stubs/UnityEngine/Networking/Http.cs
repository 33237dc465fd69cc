// Stand-in for the Unity engine: the HTTP transfer that WWW and UnityWebRequest share (System.Net.Http on a background task).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    internal sealed class HttpTransfer
    {
        static readonly HttpClient s_Client = new HttpClient(new HttpClientHandler { UseCookies = false, AllowAutoRedirect = true }) { Timeout = Timeout.InfiniteTimeSpan };

        public volatile bool Done;
        public string Error;
        public long ResponseCode;
        public byte[] Body;
        public long Received;
        public long Expected;
        public bool NetworkError;
        public Dictionary<string, string> Headers = new Dictionary<string, string>();
        public string StatusLine;
        readonly CancellationTokenSource m_Cancel = new CancellationTokenSource();

        public void Start(string url, string method, byte[] body, Dictionary<string, string> headers, int timeoutSeconds)
        {
            Task.Run(() => Run(url, method, body, headers, timeoutSeconds));
        }

        public void Abort() { try { m_Cancel.Cancel(); } catch (ObjectDisposedException) { } }

        async Task Run(string url, string method, byte[] body, Dictionary<string, string> headers, int timeoutSeconds)
        {
            try
            {
                Uri uri;
                if (!Uri.TryCreate(url, UriKind.Absolute, out uri)) throw new HttpRequestException("Cannot resolve destination host");
                if (uri.IsFile)
                {
                    Body = File.ReadAllBytes(uri.LocalPath);
                    Received = Expected = Body.Length;
                    ResponseCode = 0;
                    return;
                }
                if (timeoutSeconds > 0) m_Cancel.CancelAfter(TimeSpan.FromSeconds(timeoutSeconds));
                using (HttpRequestMessage req = new HttpRequestMessage(new HttpMethod(method), uri))
                {
                    if (body != null && method != "GET" && method != "HEAD") req.Content = new ByteArrayContent(body);
                    if (headers != null)
                        foreach (KeyValuePair<string, string> h in headers)
                        {
                            if (h.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase))
                            {
                                if (req.Content == null) req.Content = new ByteArrayContent(new byte[0]);
                                req.Content.Headers.Remove(h.Key);
                                req.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                            }
                            else req.Headers.TryAddWithoutValidation(h.Key, h.Value);
                        }
                    if (req.Content != null && req.Content.Headers.ContentType == null && body != null && body.Length > 0)
                        req.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
                    using (HttpResponseMessage resp = await s_Client.SendAsync(req, HttpCompletionOption.ResponseHeadersRead, m_Cancel.Token).ConfigureAwait(false))
                    {
                        ResponseCode = (long)resp.StatusCode;
                        StatusLine = "HTTP/" + resp.Version + " " + (int)resp.StatusCode + " " + resp.ReasonPhrase;
                        Dictionary<string, string> hs = new Dictionary<string, string>();
                        foreach (KeyValuePair<string, IEnumerable<string>> h in resp.Headers) hs[h.Key] = string.Join(", ", h.Value);
                        foreach (KeyValuePair<string, IEnumerable<string>> h in resp.Content.Headers) hs[h.Key] = string.Join(", ", h.Value);
                        Headers = hs;
                        Expected = resp.Content.Headers.ContentLength ?? -1;
                        using (Stream s = await resp.Content.ReadAsStreamAsync().ConfigureAwait(false))
                        using (MemoryStream ms = new MemoryStream())
                        {
                            byte[] buf = new byte[16384];
                            int n;
                            while ((n = await s.ReadAsync(buf, 0, buf.Length, m_Cancel.Token).ConfigureAwait(false)) > 0)
                            {
                                ms.Write(buf, 0, n);
                                Interlocked.Add(ref Received, n);
                            }
                            Body = ms.ToArray();
                        }
                        if (ResponseCode >= 400) Error = "HTTP/1.1 " + ResponseCode + " " + resp.ReasonPhrase;
                    }
                }
            }
            catch (OperationCanceledException)
            {
                NetworkError = true;
                Error = m_Cancel.IsCancellationRequested ? "Request timeout" : "Request aborted";
            }
            catch (Exception e)
            {
                NetworkError = true;
                Exception inner = e;
                while (inner.InnerException != null) inner = inner.InnerException;
                Error = inner is System.Net.Sockets.SocketException ? "Cannot connect to destination host" : inner.Message;
            }
            finally
            {
                if (Body == null) Body = new byte[0];
                Done = true;
            }
        }
    }
}
