// Part of the local stand-in servers for outside web services: listens on a free port of 127.0.0.1
// and hands each request to the server's own handler on a background thread.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace LocalHttpServer
{
    public static class LocalHttp
    {
        /// <summary>
        /// Starts the listener at http://127.0.0.1:&lt;free port&gt;/&lt;path&gt; and serves each request
        /// with handle until the listener is closed. Returns that base URL.
        /// </summary>
        public static string Start(HttpListener listener, string path, Action<HttpListenerContext> handle)
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string baseUrl = "http://127.0.0.1:" + port + "/" + path;
            listener.Prefixes.Add(baseUrl);
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = listener.GetContext();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    handle(context);
                }
            }) { IsBackground = true }.Start();
            return baseUrl;
        }
    }
}
