using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    // Pictures from a url on a UI Image (club friends, announcements): fetched from a picture server the test starts
    // on 127.0.0.1, kept for reuse.
    public class ApiUrlToUIImageTests : IDisposable
    {
        private static readonly byte[] Png = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0, 0, 0, 13, 0x49, 0x48, 0x44, 0x52, 0, 0, 0, 50, 0, 0, 0, 40, 8, 6, 0, 0, 0 };

        private readonly HttpListener server = new HttpListener();
        private readonly string baseUrl;
        private int pictureRequests;
        private readonly GameObject picture;

        public ApiUrlToUIImageTests()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            baseUrl = string.Format("http://127.0.0.1:{0}/", port);
            server.Prefixes.Add(baseUrl);
            server.Start();
            new Thread(Serve) { IsBackground = true }.Start();

            UpdateMgr unused = UpdateMgr.InstGuaranteed;
            picture = new GameObject("FriendPicture", typeof(Image), typeof(UrlToUIImage));
        }

        public void Dispose()
        {
            UnityEngine.Object.Destroy(picture);
            server.Close();
        }

        private void Serve()
        {
            try
            {
                while (server.IsListening)
                {
                    HttpListenerContext context = server.GetContext();
                    if (context.Request.Url.AbsolutePath == "/friend.png")
                    {
                        Interlocked.Increment(ref pictureRequests);
                        context.Response.OutputStream.Write(Png, 0, Png.Length);
                    }
                    else
                    {
                        context.Response.StatusCode = 404;
                    }
                    context.Response.Close();
                }
            }
            catch (Exception)
            {
                // the listener was closed
            }
        }

        private static void RunUntil(Func<bool> done)
        {
            for (int i = 0; i < 500 && !done(); i++)
            {
                PlayerLoop.RunFrames(1, 0.02f);
                Thread.Sleep(2);
            }
        }

        [Fact]
        public void ADownloadedPictureGoesOnTheImageAndIsReusedWithoutFetchingItAgain()
        {
            var downloader = picture.GetComponent<UrlToUIImage>();
            bool done = false;
            downloader.onDoneDownloading += () => done = true;

            CoroutineHandle download = downloader.DownloadImage(baseUrl + "friend.png");
            RunUntil(() => done);

            Sprite shown = picture.GetComponent<Image>().sprite;
            Assert.True(download.IsDone);
            Assert.NotNull(shown);
            Assert.Equal(50f, shown.rect.width);
            Assert.Equal(40f, shown.rect.height);

            Sprite again = null;
            downloader.GetSprite(baseUrl + "friend.png", s => again = s);
            RunUntil(() => again != null);
            Assert.Same(shown, again);
            Assert.Equal(1, pictureRequests);
        }

        [Fact]
        public void AMissingPictureLeavesTheImageAsItWasAndAnswersNull()
        {
            var downloader = picture.GetComponent<UrlToUIImage>();
            bool answered = false;
            Sprite got = null;

            downloader.GetSprite(baseUrl + "gone.png", s => { answered = true; got = s; });
            RunUntil(() => answered);

            Assert.True(answered);
            Assert.Null(got);
            Assert.Null(picture.GetComponent<Image>().sprite);
        }
    }
}
