// Stands in for a weblog server that the blog accounts point at: a small HTTP server on
// 127.0.0.1 that answers the MetaWeblog XML-RPC API (blogger.getUsersBlogs,
// metaWeblog.newMediaObject, metaWeblog.newPost) for one user, and keeps the posts and uploaded
// media it receives. It uses the XML-RPC encoding of the LBWeblogServiceLib stand-in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using LocalHttpServer;
using System.Text;
using System.Threading;
using LBWeblogServiceLib;

namespace BlogServer
{
    public class BlogMedia
    {
        public string BlogId;
        public string Name;
        public string Type;
        public byte[] Bits;
        public string Url;
    }

    public class BlogPost
    {
        public string BlogId;
        public string PostId;
        public string Title;
        public string Description;
        public bool Publish;
    }

    public class WeblogServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _user;
        private readonly string _password;
        private readonly string[] _blogNames;

        public readonly List<BlogPost> Posts = new List<BlogPost>();
        public readonly List<BlogMedia> Media = new List<BlogMedia>();

        /// <summary>Starts serving one user with the named blogs (blog ids "1", "2"...).</summary>
        public WeblogServer(string user, string password, params string[] blogNames)
        {
            _user = user;
            _password = password;
            _blogNames = blogNames;
            BaseUrl = LocalHttp.Start(_listener, "", Serve);
        }

        public string BaseUrl { get; private set; }

        /// <summary>The XML-RPC endpoint an account's URL names.</summary>
        public string ApiUrl { get { return BaseUrl + "xmlrpc"; } }

        private void Serve(HttpListenerContext context)
        {
            string reply;
            try
            {
                string body;
                using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    body = reader.ReadToEnd();
                string method;
                object[] args = XmlRpc.ReadCall(body, out method);
                reply = XmlRpc.WriteResponse(Call(method, args));
            }
            catch (XmlRpcFaultException fault)
            {
                reply = XmlRpc.WriteFault(fault.Code, fault.Message);
            }
            catch (Exception ex)
            {
                reply = XmlRpc.WriteFault(1, ex.Message);
            }
            byte[] bytes = Encoding.UTF8.GetBytes(reply);
            context.Response.ContentType = "text/xml";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private object Call(string method, object[] args)
        {
            // Every call has the user name and password after its first argument (the application
            // key for blogger.getUsersBlogs, the blog id for the others).
            const int user = 1;
            if ((string)args[user] != _user || (string)args[user + 1] != _password)
                throw new XmlRpcFaultException(403, "Wrong user name or password.");
            lock (this)
            {
                switch (method)
                {
                    case "blogger.getUsersBlogs":
                        object[] blogs = new object[_blogNames.Length];
                        for (int i = 0; i < _blogNames.Length; i++)
                        {
                            Dictionary<string, object> blog = new Dictionary<string, object>();
                            blog["blogid"] = (i + 1).ToString();
                            blog["blogName"] = _blogNames[i];
                            blog["url"] = BaseUrl + "blog/" + (i + 1) + "/";
                            blogs[i] = blog;
                        }
                        return blogs;
                    // The stub checks the blog id against nothing and keeps the uploaded bits only
                    // in Media; the returned URL is built from a running count.
                    case "metaWeblog.newMediaObject":
                        Dictionary<string, object> file = (Dictionary<string, object>)args[3];
                        BlogMedia media = new BlogMedia();
                        media.BlogId = (string)args[0];
                        media.Name = (string)file["name"];
                        media.Type = (string)file["type"];
                        media.Bits = (byte[])file["bits"];
                        media.Url = BaseUrl + "media/" + (Media.Count + 1) + "/" + media.Name;
                        Media.Add(media);
                        Dictionary<string, object> uploaded = new Dictionary<string, object>();
                        uploaded["url"] = media.Url;
                        return uploaded;
                    // Unlike a real weblog server, which rejects an unknown blog, this stub stores
                    // any blog id as sent. It publishes nothing whatever the publish flag says: it
                    // only adds the post to Posts and wakes WaitForPost.
                    case "metaWeblog.newPost":
                        Dictionary<string, object> content = (Dictionary<string, object>)args[3];
                        BlogPost post = new BlogPost();
                        post.BlogId = (string)args[0];
                        post.PostId = (Posts.Count + 1).ToString();
                        post.Title = content.ContainsKey("title") ? (string)content["title"] : "";
                        post.Description = content.ContainsKey("description") ? (string)content["description"] : "";
                        post.Publish = (bool)args[4];
                        Posts.Add(post);
                        Monitor.PulseAll(this);
                        return post.PostId;
                    default:
                        throw new XmlRpcFaultException(-32601, "Unknown method " + method + ".");
                }
            }
        }

        /// <summary>Waits until a post has arrived; false on timeout.</summary>
        public bool WaitForPost(int timeoutMs)
        {
            lock (this)
            {
                DateTime end = DateTime.Now.AddMilliseconds(timeoutMs);
                while (Posts.Count == 0)
                {
                    int left = (int)(end - DateTime.Now).TotalMilliseconds;
                    if (left <= 0 || !Monitor.Wait(this, left))
                        return Posts.Count > 0;
                }
                return true;
            }
        }

        public void Dispose()
        {
            _listener.Stop();
            _listener.Close();
        }
    }
}
