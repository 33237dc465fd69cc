using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Raltero.Utils.Net;
using Xunit;

namespace Game.Tests
{
    public class UtilsDownloadTests : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        readonly string folder = Path.Combine(Path.GetTempPath(), "utils-dl-" + Guid.NewGuid().ToString("N"));
        readonly byte[] content = new byte[300 * 1024];
        readonly string url;

        // A loopback server: /asset.bin answers the content, /broken.bin breaks off a third of the way, anything else 404.
        public UtilsDownloadTests()
        {
            Directory.CreateDirectory(folder);
            new Random(7).NextBytes(content);
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            url = string.Format("http://127.0.0.1:{0}/", ((IPEndPoint)probe.LocalEndpoint).Port);
            probe.Stop();
            listener.Prefixes.Add(url);
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); } catch (Exception) { return; }
                    if (context.Request.Url.AbsolutePath == "/asset.bin")
                    {
                        context.Response.ContentLength64 = content.Length;
                        context.Response.OutputStream.Write(content, 0, content.Length);
                    }
                    else if (context.Request.Url.AbsolutePath == "/broken.bin")
                    {
                        context.Response.ContentLength64 = content.Length;
                        context.Response.OutputStream.Write(content, 0, content.Length / 3);
                        context.Response.OutputStream.Flush();
                        context.Response.Abort();
                        continue;
                    }
                    else
                    {
                        context.Response.StatusCode = 404;
                    }
                    context.Response.Close();
                }
            }) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            listener.Close();
            Directory.Delete(folder, true);
        }

        DownloadTracker Download(string path, string target)
        {
            var tracker = new DownloadTracker(url + path, "item", null);
            var done = new ManualResetEventSlim();
            tracker.StateChanged += (s, e) => { if (tracker.IsFinal) done.Set(); };
            HttpDownloadClient.Download(url + path, new FileReceiver(target), tracker, DateTime.MinValue);
            Assert.True(done.Wait(10000));
            return tracker;
        }

        [Fact]
        public void DownloadWritesTheFileAndTracksProgress()
        {
            string target = Path.Combine(folder, "asset.bin.tmp");

            var tracker = Download("asset.bin", target);

            Assert.Equal(DownloadTracker.DownloadState.Complete, tracker.State);
            Assert.Equal(content.Length, tracker.Size);
            Assert.Equal((ulong)content.Length, tracker.BytesRead);
            Assert.Equal("item", tracker.GetUserData<string>());
            Assert.Equal(content, File.ReadAllBytes(target));
        }

        [Theory]
        [InlineData("missing.bin")]
        [InlineData("broken.bin")]
        public void FailedDownloadLeavesNoFile(string path)
        {
            string target = Path.Combine(folder, path + ".tmp");

            var tracker = Download(path, target);

            Assert.Equal(DownloadTracker.DownloadState.Failed, tracker.State);
            Assert.False(File.Exists(target));
        }
    }
}
