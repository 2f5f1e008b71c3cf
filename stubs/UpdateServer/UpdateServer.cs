// Stand-in for the software update server: a static file server on 127.0.0.1 that serves the
// files of one folder (the signed software list, icons and setup packages) under its base URL.
using System;
using System.IO;
using System.Net;
using LocalHttpServer;

namespace UpdateServer
{
    public sealed class LocalUpdateServer : IDisposable
    {
        private readonly string _root;
        private readonly HttpListener _listener = new HttpListener();

        public LocalUpdateServer(string rootDirectory)
        {
            _root = Path.GetFullPath(rootDirectory);
            BaseUrl = LocalHttp.Start(_listener, "", Serve);
        }

        /// <summary>
        /// URL of the served folder, ending in "/".
        /// </summary>
        public string BaseUrl { get; private set; }

        private void Serve(HttpListenerContext context)
        {
            using (HttpListenerResponse response = context.Response)
            {
                string relative = Uri.UnescapeDataString(context.Request.Url.AbsolutePath).TrimStart('/');
                string path = Path.GetFullPath(Path.Combine(_root, relative));
                if (!path.StartsWith(_root + Path.DirectorySeparatorChar) || !File.Exists(path))
                {
                    response.StatusCode = 404;
                    return;
                }
                byte[] body = File.ReadAllBytes(path);
                response.ContentLength64 = body.Length;
                response.OutputStream.Write(body, 0, body.Length);
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
