/*
 * Checks that reading a feed again picks up changes to its file, and that the ready event fires on
 * the thread that called GetFeed. A temp folder served by a local update server holds rss.xml.
 * WriteFeed rewrites that file, and Refresh runs the reader on a fresh thread that pumps a
 * dispatcher frame until the event handler ends it.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Threading;
using Nokia.NokiaPhotos.Data;
using UpdateServer;
using Xunit;

namespace NokiaPhotos.Tests.Web
{
    /// <summary>
    /// Refreshing a web feed (F5, RefreshWebFeedCommand, RefreshAllWebFeedsCommand): the feed's source
    /// item reads it again in the background (NPWebFeedSourceItem.LoadWebFeed through
    /// NPWebFeedReader.GetFeed) and gets it back on the thread that asked.
    /// </summary>
    public class WebFeedRefreshTests : IDisposable
    {
        private readonly string _root = Path.Combine(Path.GetTempPath(), "feedrefresh-" + Guid.NewGuid().ToString("N"));
        private readonly LocalUpdateServer _server;

        public WebFeedRefreshTests()
        {
            Directory.CreateDirectory(_root);
            _server = new LocalUpdateServer(_root);
        }

        public void Dispose()
        {
            _server.Dispose();
            Directory.Delete(_root, true);
        }

        private void WriteFeed(params string[] titles)
        {
            string items = "";
            // Each title becomes an item whose media:content points at the title plus ".jpg" under
            // the server base, so "Hills" yields BaseUrl + "Hills.jpg", as the test checks.
            foreach (string title in titles)
                items += "<item><title>" + title + "</title><media:content url=\"" + _server.BaseUrl + title + ".jpg\" type=\"image/jpeg\"/></item>";
            File.WriteAllText(Path.Combine(_root, "rss.xml"),
                "<rss version=\"2.0\" xmlns:media=\"http://search.yahoo.com/mrss/\"><channel><title>Holiday</title>" + items + "</channel></rss>");
        }

        /// <summary>Runs GetFeed as LoadWebFeed does, on a thread that runs its dispatcher until the feed is ready.</summary>
        private NPWebFeed Refresh(out int askingThread, out int readyThread)
        {
            NPWebFeed feed = null;
            int asking = -1, ready = -1;
            Thread ui = new Thread(() =>
            {
                asking = Thread.CurrentThread.ManagedThreadId;
                NPWebFeedReader reader = new NPWebFeedReader(_server.BaseUrl + "rss.xml");
                DispatcherFrame frame = new DispatcherFrame();
                // The handler runs on whichever thread raises the event; recording that thread's
                // ID lets the test compare it with the asking thread.
                reader.FeedReadyEvent += e =>
                {
                    feed = e.Feed;
                    ready = Thread.CurrentThread.ManagedThreadId;
                    frame.Continue = false;
                };
                reader.GetFeed();
                // This pumps the thread's dispatcher until the handler sets Continue to false;
                // without the pump, a result delivered through this thread's dispatcher would
                // never arrive.
                Dispatcher.PushFrame(frame);
            });
            ui.IsBackground = true;
            ui.Start();
            // The wait is capped at twenty seconds, so a lost event fails the test instead of
            // hanging it; IsBackground lets the process exit even if the thread is still blocked.
            Assert.True(ui.Join(20000), "the feed was not read");
            askingThread = asking;
            readyThread = ready;
            return feed;
        }

        [Fact]
        public void RefreshedFeed_IsReadAgain_AndArrivesOnTheAskingThread()
        {
            int asking, ready;
            WriteFeed("Beach");
            Assert.Equal(new[] { "Beach" }, Refresh(out asking, out ready).Items.ConvertAll(i => i.Title));

            WriteFeed("Beach", "Hills");
            NPWebFeed refreshed = Refresh(out asking, out ready);

            // Equal IDs show the feed came back to the calling thread rather than to a background
            // worker.
            Assert.Equal(asking, ready);
            Assert.Equal(new[] { "Beach", "Hills" }, refreshed.Items.ConvertAll(i => i.Title));
            Assert.Equal(_server.BaseUrl + "Hills.jpg", refreshed.Items[1].ContentURL);
        }
    }
}
