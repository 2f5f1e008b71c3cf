// Stands in for the legacy-store weblog posting COM service (LBWeblogServiceLib). It lists an
// account's weblogs and posts to a weblog through the MetaWeblog XML-RPC API at the account's URL
// (blogger.getUsersBlogs, metaWeblog.newMediaObject, metaWeblog.newPost), reporting progress
// through OnEvent as the real service did.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using LBDomainObjectsLib;
using LBEnumLib;
using Nokia.MPlatform.MItems;

namespace LBWeblogServiceLib
{
    public enum ELBWeblogPostingEventType
    {
        eLBWPEvent_Transfer = 0,
        eLBWPEvent_TransferCompleted = 1,
        eLBWPEvent_TransferError = 2,
        eLBWPEvent_ItemDone = 3,
    }

    public interface ILBWeblogPostingEvent
    {
        int Type { get; }
        string ToString();
    }

    public class LBWeblogPostingEventClass : ILBWeblogPostingEvent
    {
        public LBWeblogPostingEventClass(ELBWeblogPostingEventType type, string text)
        {
            Type = (int)type;
            Text = text;
        }

        public int Type { get; private set; }
        public string Text { get; private set; }

        public override string ToString()
        {
            return ((ELBWeblogPostingEventType)Type).ToString() + (Text == null ? "" : ": " + Text);
        }
    }

    public delegate void ILBWeblogPostingServiceEvents_OnEventEventHandler(object piEvent);

    public interface ILBWeblogPostingService
    {
        /// <summary>ILBObjectEnum of ILBWeblogs: the weblogs the account may post to.</summary>
        ILBObjectEnum GetWeblogs(ILBWeblogAccount account);
        /// <summary>Starts posting an ILBWeblogPost; progress and the result come through OnEvent.</summary>
        void PostObjects(object weblogPost);
        void Cancel();
        event ILBWeblogPostingServiceEvents_OnEventEventHandler OnEvent;
    }

    public class LBWeblogPostingServiceClass : ILBWeblogPostingService
    {
        /// <summary>The namespace and codes of the per-item transfer events (old wrapper events).</summary>
        public const string TransferEventNamespace = "http://www.nokia.com/Me2e/ns/transfer#event";
        public const int TransferEventItemDone = 2;
        public const int TransferEventTransferError = 3;
        private const string MdeNs = "http://sw.nokia.com/MdE";

        private volatile bool _cancel;
        private SynchronizationContext _context;

        public event ILBWeblogPostingServiceEvents_OnEventEventHandler OnEvent;

        public ILBObjectEnum GetWeblogs(ILBWeblogAccount account)
        {
            ILBObjectEnum weblogs = new LBNormalObjectEnumClass();
            object[] blogs = (object[])XmlRpc.Call(account.URL, "blogger.getUsersBlogs", "", account.Username, account.Password);
            for (int i = 0; i < blogs.Length; i++)
            {
                Dictionary<string, object> blog = (Dictionary<string, object>)blogs[i];
                ILBWeblogs weblog = new LBWeblogsClass();
                weblog.Title = Convert.ToString(blog["blogName"]);
                weblog.URL = blog.ContainsKey("url") ? Convert.ToString(blog["url"]) : account.URL;
                weblog.WAUID = account.WAUID;
                weblog.WeblogIndex = i;
                weblogs.Add(weblog);
            }
            return weblogs;
        }

        public void PostObjects(object weblogPost)
        {
            _cancel = false;
            // Like the COM server's events, progress reaches the caller through its own thread's
            // message loop, so a listener attached right after this call misses nothing.
            _context = SynchronizationContext.Current;
            ILBWeblogPost post = (ILBWeblogPost)weblogPost;
            Thread worker = new Thread(delegate() { Post(post); });
            worker.IsBackground = true;
            worker.Start();
        }

        public void Cancel()
        {
            _cancel = true;
        }

        /// <summary>
        /// Uploads each post object's file, then posts the text with the uploaded media appended.
        /// </summary>
        private void Post(ILBWeblogPost post)
        {
            ILBWeblogAccount account = (ILBWeblogAccount)post.Account;
            ILBWeblogs weblog = (ILBWeblogs)post.Weblog;
            Raise(new LBWeblogPostingEventClass(ELBWeblogPostingEventType.eLBWPEvent_Transfer, account.URL));
            try
            {
                object[] blogs = (object[])XmlRpc.Call(account.URL, "blogger.getUsersBlogs", "", account.Username, account.Password);
                string blogId = Convert.ToString(((Dictionary<string, object>)blogs[weblog.WeblogIndex])["blogid"]);

                StringBuilder body = new StringBuilder(post.MessageBodyHTML ?? "");
                ILBObjectEnum objects = (ILBObjectEnum)post.PostObjects;
                int count = objects == null ? 0 : objects.GetCount();
                for (int i = 0; i < count; i++)
                {
                    if (_cancel)
                        return;
                    ILBWeblogPostObject postObject = (ILBWeblogPostObject)objects.GetAt(i);
                    IMItem item = (IMItem)postObject.LBObject;
                    string file = Convert.ToString(item.Properties["URI", MdeNs]);
                    string type = item.Properties.KeyExists("ItemType", MdeNs) ? Convert.ToString(item.Properties["ItemType", MdeNs]) : "application/octet-stream";

                    Dictionary<string, object> media = new Dictionary<string, object>();
                    media["name"] = Path.GetFileName(file);
                    media["type"] = type;
                    media["bits"] = File.ReadAllBytes(file);
                    Dictionary<string, object> uploaded = (Dictionary<string, object>)XmlRpc.Call(account.URL, "metaWeblog.newMediaObject", blogId, account.Username, account.Password, media);
                    string url = Convert.ToString(uploaded["url"]);
                    string caption = System.Security.SecurityElement.Escape(postObject.Caption ?? "");
                    if (type.StartsWith("image/"))
                        body.Append("<p><img src=\"").Append(url).Append("\" alt=\"").Append(caption).Append("\" /><br />").Append(caption).Append("</p>");
                    else
                        body.Append("<p><a href=\"").Append(url).Append("\">").Append(caption.Length > 0 ? caption : Path.GetFileName(file)).Append("</a></p>");

                    MItemClass done = new MItemClass();
                    done.Properties["EventType", TransferEventNamespace] = TransferEventItemDone;
                    done.Properties["Done", TransferEventNamespace] = i + 1;
                    Raise(done);
                }

                Dictionary<string, object> content = new Dictionary<string, object>();
                content["title"] = post.Title ?? "";
                content["description"] = body.ToString();
                XmlRpc.Call(account.URL, "metaWeblog.newPost", blogId, account.Username, account.Password, content, true);
                Raise(new LBWeblogPostingEventClass(ELBWeblogPostingEventType.eLBWPEvent_TransferCompleted, null));
            }
            catch (Exception ex)
            {
                MItemClass error = new MItemClass();
                error.Properties["EventType", TransferEventNamespace] = TransferEventTransferError;
                error.Properties["ErrorXML", TransferEventNamespace] = "<error>" + System.Security.SecurityElement.Escape(ex.Message) + "</error>";
                Raise(error);
            }
        }

        private void Raise(object piEvent)
        {
            SynchronizationContext context = _context;
            if (context != null)
            {
                context.Post(delegate { RaiseNow(piEvent); }, null);
            }
            else
            {
                RaiseNow(piEvent);
            }
        }

        private void RaiseNow(object piEvent)
        {
            ILBWeblogPostingServiceEvents_OnEventEventHandler handler = OnEvent;
            if (handler != null)
                handler(piEvent);
        }
    }
}
