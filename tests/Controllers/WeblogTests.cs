/*
 * Runs NPWeblogController against a local WeblogServer that accepts one username and password and
 * offers two weblogs. The constructor points the controller at an accounts file in a temporary
 * folder of its own, and Dispose stops the server and deletes that folder. Each test first
 * registers an account with UpdateAccount, which contacts the server, then builds a post with
 * Post, sends it through postService and waits on the server for it to arrive. A second controller
 * opened on the same file shows what was saved.
 */
using System;
using System.IO;
using System.Threading;
using BlogServer;
using LBDomainObjectsLib;
using LBEnumLib;
using LBWeblogServiceLib;
using Nokia.MPlatform.MItems;
using Nokia.NokiaPhotos.Controllers;
using Xunit;

namespace NokiaPhotos.Tests.Controllers
{
    /// <summary>
    /// Posting to a weblog: NPWeblogController keeps the accounts and reads their weblogs from the
    /// blog server; the post goes out through its posting service as the blog post dialog builds
    /// it (the dialog and its progress listener are WPF and do not load under Mono).
    /// </summary>
    public class WeblogTests : IDisposable
    {
        private const string MdE = "http://sw.nokia.com/MdE";
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "weblog-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Login name and password, then the weblog titles in the order the server lists them, so
        /// Holidays is index 0 and Garden index 1.
        /// </summary>
        private readonly WeblogServer _server = new WeblogServer("anna", "secret", "Holidays", "Garden");
        private readonly NPWeblogController _controller = new NPWeblogController();

        public WeblogTests()
        {
            Directory.CreateDirectory(_dir);
            // The accounts file is created in the test folder; the second argument is passed as
            // null.
            _controller.Init(Path.Combine(_dir, "WeblogAccounts.xml"), null);
        }

        public void Dispose()
        {
            _server.Dispose();
            Directory.Delete(_dir, true);
        }

        private NPWeblogAccount Account(string password)
        {
            // Only the password varies, so the refused-account test can pass a wrong one.
            return new NPWeblogAccount { URL = _server.ApiUrl, Username = "anna", Password = password, Title = "Anna's blogs" };
        }

        /// <summary>The post as NPBlogPostDialog.SendButton_Click makes it.</summary>
        private ILBWeblogPost Post(NPWeblog weblog, NPWeblogAccount account, params IMItem[] items)
        {
            ILBWeblogPost post = new LBWeblogPostClass();
            post.Title = "Day one";
            ILBWeblogs target = new LBWeblogsClass();
            // Only the index and title of the controller's weblog are copied; for the second
            // listed weblog the server records blog id "2".
            target.WeblogIndex = weblog.WeblogIndex;
            target.Title = weblog.Title;
            post.Weblog = target;
            post.MessageBodyHTML = "<B>Sunny</B>";
            post.MessageBodyText = "Sunny";
            ILBObjectEnum objects = new LBValueObjectEnumClass();
            foreach (IMItem item in items)
            {
                ILBWeblogPostObject postObject = new LBWeblogPostObjectClass();
                postObject.Caption = "At the beach";
                postObject.LBObject = item;
                objects.Add(postObject);
            }
            // The account is copied field by field into a separate object of the posting library.
            ILBWeblogAccount postAccount = new LBWeblogAccountClass();
            postAccount.URL = account.URL;
            postAccount.Username = account.Username;
            postAccount.Password = account.Password;
            postAccount.Title = account.Title;
            post.Account = postAccount;
            post.PostObjects = objects;
            return post;
        }

        [Fact]
        public void PostWithPicture_ReachesTheBlogServer()
        {
            NPWeblogAccount account = Account("secret");
            // True only when the server accepted the account and its weblogs were read.
            Assert.True(_controller.UpdateAccount(account, true));
            // Titles come back in the server's order.
            Assert.Equal(new[] { "Holidays", "Garden" }, Array.ConvertAll(new System.Collections.Generic.List<NPWeblog>(_controller.Weblogs).ToArray(), w => w.Title));
            NPWeblog garden = _controller.Weblogs[1];
            // Same checks identity: GetAccount returns the very object passed to UpdateAccount.
            Assert.Same(account, _controller.GetAccount(garden));

            string picture = Path.Combine(_dir, "beach.jpg");
            File.WriteAllBytes(picture, new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 });
            IMItem item = new MItemClass();
            item.Properties["URI", MdE] = picture;
            item.Properties["ItemType", MdE] = "image/jpeg";

            int done = 0;
            // Transfer events are items carrying a Done property in the old wrapper namespace;
            // Interlocked is used because the handler may run on another thread, and the last
            // value seen wins.
            _controller.postService.OnEvent += delegate(object e)
            {
                if (e is IMItem && ((IMItem)e).Properties.KeyExists("Done", MPlatformConstants.TransferEventNamespaces.OLDWRAPPEREVENTS))
                    Interlocked.Exchange(ref done, Convert.ToInt32(((IMItem)e).Properties["Done", MPlatformConstants.TransferEventNamespaces.OLDWRAPPEREVENTS]));
            };
            _controller.postService.PostObjects(Post(garden, account, item));

            // Waits up to 10 seconds for the server to receive a post.
            Assert.True(_server.WaitForPost(10000));
            BlogPost post = Assert.Single(_server.Posts);
            Assert.Equal("2", post.BlogId);
            Assert.Equal("Day one", post.Title);
            BlogMedia media = Assert.Single(_server.Media);
            Assert.Equal(File.ReadAllBytes(picture), media.Bits);
            // The picture is uploaded as media first, and its server URL ends up in an img tag in
            // the post body.
            Assert.Contains("<img src=\"" + media.Url + "\"", post.Description);
            // The body text keeps its HTML at the start, before any image markup.
            Assert.StartsWith("<B>Sunny</B>", post.Description);
            // One object was posted, so the last Done value reported is 1.
            Assert.Equal(1, done);

            // the account and its weblogs are kept for the next start
            NPWeblogController next = new NPWeblogController();
            // A new controller reads the same file, which shows the account and weblogs were
            // written to disk.
            next.Init(Path.Combine(_dir, "WeblogAccounts.xml"), null);
            Assert.Equal("Garden", next.Weblogs[1].Title);
            Assert.Equal(_server.ApiUrl, Assert.Single(next.Accounts).URL);
        }

        [Fact]
        public void PostWithNothingSelected_StillPostsTheText()
        {
            NPWeblogAccount account = Account("secret");
            Assert.True(_controller.UpdateAccount(account, true));

            _controller.postService.PostObjects(Post(_controller.Weblogs[0], account));

            Assert.True(_server.WaitForPost(10000));
            // The description is exactly the HTML body, with no image markup added when there are
            // no objects.
            Assert.Equal("<B>Sunny</B>", Assert.Single(_server.Posts).Description);
            Assert.Empty(_server.Media);
        }

        [Fact]
        public void AccountTheServerRefuses_IsNotKept()
        {
            // The server refuses the wrong password, so UpdateAccount returns false.
            Assert.False(_controller.UpdateAccount(Account("wrong"), true));

            // Nothing from the refused attempt stays in memory.
            Assert.Empty(_controller.Accounts);
            Assert.Empty(_controller.Weblogs);
        }
    }
}
