using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Threading;
using Nokia.MPlatform.MItems;
using Nokia.NokiaPhotos.Controllers;
using Nokia.NokiaPhotos.Data;
using Nokia.NokiaPhotos.DataStoreLib;
using Nokia.NokiaPhotos.NPSyncLib;
using NokiaPhotos.Tests.Sync;
using UpdateServer;
using Xunit;

namespace NokiaPhotos.Tests.JobsB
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
            foreach (string title in titles)
                items += "<item><title>" + title + "</title><media:content url=\"" + _server.BaseUrl + title + ".jpg\" type=\"image/jpeg\"/></item>";
            File.WriteAllText(Path.Combine(_root, "rss.xml"),
                "<rss version=\"2.0\" xmlns:media=\"http://search.yahoo.com/mrss/\"><channel><title>Holiday</title>" + items + "</channel></rss>");
        }

        /// <summary>Runs GetFeed as LoadWebFeed does and pumps this thread's dispatcher until the feed is ready.</summary>
        private NPWebFeed Refresh(out int readyThread)
        {
            NPWebFeedReader reader = new NPWebFeedReader(_server.BaseUrl + "rss.xml");
            NPWebFeed feed = null;
            int thread = -1;
            DispatcherFrame frame = new DispatcherFrame();
            reader.FeedReadyEvent += e => { feed = e.Feed; thread = Thread.CurrentThread.ManagedThreadId; frame.Continue = false; };
            DispatcherTimer timeout = new DispatcherTimer { Interval = TimeSpan.FromSeconds(20) };
            timeout.Tick += (s, e) => frame.Continue = false;
            timeout.Start();
            reader.GetFeed();
            Dispatcher.PushFrame(frame);
            timeout.Stop();
            readyThread = thread;
            return feed;
        }

        [Fact]
        public void RefreshedFeed_IsReadAgain_AndArrivesOnTheAskingThread()
        {
            int thread;
            WriteFeed("Beach");
            Assert.Equal(new[] { "Beach" }, Refresh(out thread).Items.ConvertAll(i => i.Title));

            WriteFeed("Beach", "Hills");
            NPWebFeed refreshed = Refresh(out thread);

            Assert.Equal(Thread.CurrentThread.ManagedThreadId, thread);
            Assert.Equal(new[] { "Beach", "Hills" }, refreshed.Items.ConvertAll(i => i.Title));
            Assert.Equal(_server.BaseUrl + "Hills.jpg", refreshed.Items[1].ContentURL);
        }
    }

    /// <summary>
    /// Copy to phone and "Remove from copy to phone" on an older (2.x) phone through the program's
    /// NPSyncController, as the two command handlers call it.
    /// </summary>
    [Collection("MDataStoreUtils")]
    public class CopyToPhoneQueueTests : PhoneTestsBase
    {
        public CopyToPhoneQueueTests() : base("lifeblog,storage")
        {
        }

        private IMItem AddPicture(string title)
        {
            string file = Path.Combine(_dir, title + ".jpg");
            File.WriteAllText(file, title);
            IMItem picture = new MItemClass();
            picture.SchemaType = "Image";
            picture.Properties["Title", MdE] = title;
            picture.Properties["ItemType", MdE] = "image/jpeg";
            picture.Properties["URI", MdE] = file;
            return (IMItem)MDataStoreUtils.DataStore.Add(picture);
        }

        [Fact]
        public void RemoveFromCopyToPhone_TakesOnlyThoseItemsOutOfThePhonesQueue()
        {
            INPSyncDevice phone = ConnectPhone();
            phone.DeviceSettings.ImageResizeQuality = UserSettingsMC.ENPQuality.Original;
            phone.SaveDeviceSettings();
            NPSyncController sync = new NPSyncController();
            sync.Init(MDataStoreUtils.DataStore, MDataStoreUtils.DataStoreInfo);
            IMItem a = AddPicture("a"), b = AddPicture("b");

            sync.AddItemsToSyncSet(phone, new List<string> { a.GUID, b.GUID });
            sync.RemoveItemsFromSyncSet(phone, new List<string> { a.GUID });

            string queue = NPSyncManagerFactory.SyncMgrFactory.CreateSyncMgr(phone).GetTransferItem(phone).GUID;
            Assert.False(MDataStoreUtils.LinkExists(queue, a.GUID, MDataStoreUtils.DataStore));
            Assert.True(MDataStoreUtils.LinkExists(queue, b.GUID, MDataStoreUtils.DataStore));
            Assert.Equal(new[] { b.GUID }, phone.SyncSet);
        }
    }
}
