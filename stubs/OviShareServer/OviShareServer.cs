// Stand-in for the sharing service's REST API 1.0 (the server 024 OviShareNet talks to): a local HTTP server
// on 127.0.0.1 that checks each request's MD5 signature and answers login, contributable channels, channel
// creation, media upload, the user's media list and media details from the accounts, channels and media it
// holds; it serves each picture (unsigned, as the client fetches it) in full and as a thumbnail.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using LocalHttpServer;
using System.Security.Cryptography;
using System.Linq;
using System.Text;
using System.Web;
using System.Xml.Linq;

namespace OviShareServer
{
    public class UploadedMedia
    {
        public string MediaName, ChannelName, Owner, Title, FileName;
        public byte[] Data;
    }

    public sealed class OviShareServer : IDisposable
    {
        private const int ThumbnailSide = 120; // long side in pixels of a thumbnail
        private readonly string apiKey, secret;
        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<string, string> passwords = new Dictionary<string, string>();
        private readonly Dictionary<string, string> tokens = new Dictionary<string, string>(); // token -> user
        private readonly List<XElement> channels = new List<XElement>();
        private readonly Dictionary<XElement, string> channelOwners = new Dictionary<XElement, string>();
        public readonly List<UploadedMedia> Media = new List<UploadedMedia>();

        /// <summary>Base URL to hand to OviShareNet.Initialize, ending in "/".</summary>
        public string BaseUrl { get; }

        public OviShareServer(string apiKey, string secret)
        {
            this.apiKey = apiKey;
            this.secret = secret;
            BaseUrl = LocalHttp.Start(listener, "api/rest/1.0/", Serve);
        }

        public void AddAccount(string user, string password)
        {
            lock (this) passwords[user] = password;
        }

        public void Dispose()
        {
            listener.Close();
        }

        private void Serve(HttpListenerContext context)
        {
            string reply = null;
            int status = 200;
            byte[] body;
            lock (this) body = Picture(context.Request, ref status);
            if (body == null)
            {
                lock (this) reply = Handle(context.Request, ref status);
                body = Encoding.UTF8.GetBytes(reply ?? "");
            }
            context.Response.StatusCode = status;
            context.Response.ContentType = reply == null ? "image/jpeg" : "text/xml; charset=utf-8";
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        private string PathOf(HttpListenerRequest request)
        {
            return request.Url.AbsolutePath.Substring(new Uri(BaseUrl).AbsolutePath.Length);
        }

        // GET images/{size}/{media}: the picture at that size (a thumbnail fits in ThumbnailSide, any other size is
        // the picture as uploaded); null for any other request.
        private byte[] Picture(HttpListenerRequest request, ref int status)
        {
            string[] parts = PathOf(request).Split('/');
            if (request.HttpMethod != "GET" || parts.Length != 3 || parts[0] != "images") return null;
            UploadedMedia media = Media.Find(m => m.MediaName == parts[2]);
            if (media == null)
            {
                status = 404;
                return new byte[0];
            }
            if (parts[1] != "thumbnail") return media.Data;
            using (Image image = Image.FromStream(new MemoryStream(media.Data)))
            {
                double scale = Math.Min(1.0, (double)ThumbnailSide / Math.Max(image.Width, image.Height));
                if (scale == 1.0) return media.Data;
                using (Bitmap thumbnail = new Bitmap(image, Math.Max(1, (int)(image.Width * scale)), Math.Max(1, (int)(image.Height * scale))))
                using (MemoryStream jpeg = new MemoryStream())
                {
                    thumbnail.Save(jpeg, ImageFormat.Jpeg);
                    return jpeg.ToArray();
                }
            }
        }

        private string Handle(HttpListenerRequest request, ref int status)
        {
            string path = PathOf(request);
            byte[] body;
            using (var m = new MemoryStream()) { request.InputStream.CopyTo(m); body = m.ToArray(); }

            UploadedMedia file = null;
            NameValueCollection fields;
            string contentType = request.ContentType ?? "";
            if (contentType.StartsWith("multipart/form-data"))
            {
                fields = ParseMultipart(body, contentType.Substring(contentType.IndexOf("boundary=") + 9), out file);
            }
            else if (request.HttpMethod == "GET" || request.HttpMethod == "DELETE")
            {
                fields = HttpUtility.ParseQueryString(request.Url.Query);
            }
            else
            {
                fields = HttpUtility.ParseQueryString(Encoding.UTF8.GetString(body));
            }

            if (fields["apikey"] != apiKey || fields["signature"] != Sign(fields))
            {
                return Error(100, "InvalidSignature", "The api key or the request signature is not valid");
            }

            string[] parts = path.Split('/');
            string method = request.HttpMethod;
            // POST members/{user}/token
            if (method == "POST" && parts.Length == 3 && parts[0] == "members" && parts[2] == "token")
            {
                string password;
                if (!passwords.TryGetValue(parts[1], out password) || password != fields["password"])
                {
                    return Error(101, "InvalidLogin", "Wrong username or password");
                }
                string token = Guid.NewGuid().ToString("N");
                tokens[token] = parts[1];
                return new XElement("auth", new XElement("token", token), new XElement("twangoId", parts[1])).ToString();
            }

            string user;
            if (fields["token"] == null || !tokens.TryGetValue(fields["token"], out user))
            {
                return Error(102, "InvalidToken", "The token is not valid");
            }
            // GET members/{user}/contributablechannels
            if (method == "GET" && parts.Length == 3 && parts[0] == "members" && parts[2] == "contributablechannels")
            {
                return new XElement("channels", channels.FindAll(c => channelOwners[c] == parts[1])).ToString();
            }
            // GET members/{user}/media: one page of the user's media
            if (method == "GET" && parts.Length == 3 && parts[0] == "members" && parts[2] == "media")
            {
                int count = int.Parse(fields["count"]), page = int.Parse(fields["page"]);
                return new XElement("mediaList", Media.FindAll(m => m.Owner == parts[1]).Skip((page - 1) * count).Take(count)
                    .Select(m => MediaElement(m, fields["size"]))).ToString();
            }
            // GET media/{media}
            if (method == "GET" && parts.Length == 2 && parts[0] == "media")
            {
                UploadedMedia media = Media.Find(m => m.MediaName == parts[1]);
                return media == null ? Error(105, "MediaNotFound", "No media " + parts[1]) : MediaElement(media, "large").ToString();
            }
            // PUT channels/{user}.public_{name} or .private_{name}
            if (method == "PUT" && parts.Length == 2 && parts[0] == "channels" && parts[1].StartsWith(user + "."))
            {
                string access = fields["publicOrPrivate"];
                string name = parts[1].Substring(user.Length + access.Length + 2);
                if (FindChannel(parts[1]) != null)
                {
                    return Error(103, "ChannelExists", "The channel already exists");
                }
                var channel = new XElement("channel", new XElement("channelName", parts[1]),
                    new XElement("channelTitle", name), new XElement("channelAccess", access));
                channels.Add(channel);
                channelOwners[channel] = user;
                return new XElement("channel", channel.Elements()).ToString();
            }
            // POST media or channels/{channel}/media (multipart)
            bool toChannel = parts.Length == 3 && parts[0] == "channels" && parts[2] == "media";
            if (method == "POST" && file != null && (path == "media" || toChannel))
            {
                if (toChannel && FindChannel(parts[1]) == null)
                {
                    return Error(104, "ChannelNotFound", "No channel " + parts[1]);
                }
                file.MediaName = "media" + (Media.Count + 1);
                file.ChannelName = toChannel ? parts[1] : "";
                file.Owner = user;
                file.Title = fields["title"];
                Media.Add(file);
                return MediaElement(file, "large").ToString();
            }
            status = 404;
            return Error(404, "NotFound", method + " " + path);
        }

        private XElement MediaElement(UploadedMedia media, string size)
        {
            return new XElement("media", new XElement("mediaName", media.MediaName), new XElement("mediaTitle", media.Title),
                new XElement("channelName", media.ChannelName), new XElement("imageMediaUrl", BaseUrl + "images/" + size + "/" + media.MediaName));
        }

        private XElement FindChannel(string channelName)
        {
            return channels.Find(c => (string)c.Element("channelName") == channelName);
        }

        // Lowercase hex MD5 of "k1=v1k2=v2..." over every field but the signature, keys sorted, then the secret.
        private string Sign(NameValueCollection fields)
        {
            var keys = new List<string>();
            foreach (string key in fields.AllKeys)
            {
                if (key != "signature") keys.Add(key);
            }
            keys.Sort();
            var text = new StringBuilder();
            foreach (string key in keys) text.Append(key).Append('=').Append(fields[key]);
            text.Append(secret);
            var hex = new StringBuilder();
            foreach (byte b in MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(text.ToString()))) hex.Append(b.ToString("x2"));
            return hex.ToString();
        }

        private static string Error(int code, string name, string message)
        {
            return new XElement("error", new XElement("errorCode", code), new XElement("errorName", name),
                new XElement("errorMessage", message)).ToString();
        }

        // Splits a multipart body on "--boundary"; a part whose headers carry filename= is the file.
        private static NameValueCollection ParseMultipart(byte[] body, string boundary, out UploadedMedia file)
        {
            var fields = new NameValueCollection();
            file = null;
            string text = Encoding.GetEncoding(28591).GetString(body); // one char per byte, so indexes match
            string[] parts = text.Split(new[] { "--" + boundary }, StringSplitOptions.None);
            foreach (string part in parts)
            {
                int headerEnd = part.IndexOf("\r\n\r\n");
                if (headerEnd < 0) continue;
                string headers = part.Substring(0, headerEnd);
                string content = part.Substring(headerEnd + 4);
                if (content.EndsWith("\r\n")) content = content.Substring(0, content.Length - 2);
                byte[] data = Encoding.GetEncoding(28591).GetBytes(content);
                string fileName = Attribute(headers, "filename");
                if (fileName != null)
                {
                    file = new UploadedMedia { FileName = fileName, Data = data };
                }
                else if (Attribute(headers, "name") != null)
                {
                    fields[Attribute(headers, "name")] = Encoding.UTF8.GetString(data);
                }
            }
            return fields;
        }

        private static string Attribute(string headers, string name)
        {
            int start = headers.IndexOf(" " + name + "=\"");
            if (start < 0) start = headers.IndexOf(";" + name + "=\"");
            if (start < 0) return null;
            start += name.Length + 3;
            return headers.Substring(start, headers.IndexOf('"', start) - start);
        }
    }
}
