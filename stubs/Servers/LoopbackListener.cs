// Stands in for the servers' hosting: an HTTP listener on a free 127.0.0.1 port answering each request on the thread pool.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

static class LoopbackListener
{
    // Starts listening on a free loopback port; url is the base URL.
    public static HttpListener Start(string name, Action<HttpListenerContext> answer, out string url)
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        url = string.Format("http://127.0.0.1:{0}/", port);
        var listener = new HttpListener();
        listener.Prefixes.Add(url);
        listener.Start();
        var thread = new Thread(() => Serve(listener, answer));
        thread.IsBackground = true;
        thread.Name = name;
        thread.Start();
        return listener;
    }

    static void Serve(HttpListener l, Action<HttpListenerContext> answer)
    {
        while (l.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = l.GetContext();
            }
            catch (Exception)
            {
                return;
            }
            ThreadPool.QueueUserWorkItem(_ => answer(context));
        }
    }
}
