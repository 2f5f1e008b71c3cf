// Stand-in for the software update server: a static file server on 127.0.0.1 that serves the
// files of one folder (the signed software list, icons and setup packages) under its base URL.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace UpdateServer
{
    public sealed class LocalUpdateServer : IDisposable
    {
        private readonly string _root;
        private readonly HttpListener _listener = new HttpListener();
        private readonly Thread _thread;

        public LocalUpdateServer(string rootDirectory)
        {
            _root = Path.GetFullPath(rootDirectory);
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            BaseUrl = "http://127.0.0.1:" + port + "/";
            _listener.Prefixes.Add(BaseUrl);
            _listener.Start();
            _thread = new Thread(Serve) { IsBackground = true };
            _thread.Start();
        }

        /// <summary>
        /// URL of the served folder, ending in "/".
        /// </summary>
        public string BaseUrl { get; private set; }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                using (HttpListenerResponse response = context.Response)
                {
                    string relative = Uri.UnescapeDataString(context.Request.Url.AbsolutePath).TrimStart('/');
                    string path = Path.GetFullPath(Path.Combine(_root, relative));
                    if (!path.StartsWith(_root + Path.DirectorySeparatorChar) || !File.Exists(path))
                    {
                        response.StatusCode = 404;
                        continue;
                    }
                    byte[] body = File.ReadAllBytes(path);
                    response.ContentLength64 = body.Length;
                    response.OutputStream.Write(body, 0, body.Length);
                }
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
