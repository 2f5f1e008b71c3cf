/*
 * Serves hand-written RSS, Atom and HTML files from a temp folder through a local update server
 * and reads them with GetFeedDirect, which returns the feed without waiting on an event. The tests
 * check feed type, title, item titles and picture addresses, which come from media:content or from
 * an img tag inside escaped HTML. They also cover an item with no picture, a tag with no address,
 * and an address that is missing or is not a feed. The constructor writes shared files; some tests
 * add their own.
 */
using System;
using System.IO;
using Nokia.NokiaPhotos.Data;
using UpdateServer;
using Xunit;

namespace NokiaPhotos.Tests.Web
{
    /// <summary>
    /// Reading a web feed as the organise page does when one is added (NPWebFeedItemSource.AddNewWebFeed)
    /// over HTTP from a local web server. Finding the feeds a page names (NPWebFeedAutoDiscovery) cannot
    /// run here: its constructor sets the WPF wait cursor, and PresentationCore does not load under Mono.
    /// </summary>
    public class WebFeedTests : IDisposable
    {
        private readonly string _root = Path.Combine(Path.GetTempPath(), "feeds-" + Guid.NewGuid().ToString("N"));
        private readonly LocalUpdateServer _server;

        public WebFeedTests()
        {
            Directory.CreateDirectory(_root);
            _server = new LocalUpdateServer(_root);
            string url = _server.BaseUrl;
            File.WriteAllText(Path.Combine(_root, "photos.html"),
                "<html><head><link rel=\"stylesheet\" href=\"style.css\"></head><body>Photos</body></html>");
            // The third item has no picture; the first test expects only Beach and Hills, so an
            // item without a picture address is left out of Items.
            File.WriteAllText(Path.Combine(_root, "rss.xml"),
                "<rss version=\"2.0\" xmlns:media=\"http://search.yahoo.com/mrss/\"><channel><title>Holiday</title>" +
                "<item><title>Beach</title><link>" + url + "beach</link><media:content url=\"" + url + "beach.jpg\" type=\"image/jpeg\"/></item>" +
                "<item><title>Hills</title><link>" + url + "hills</link><description>&lt;p&gt;&lt;img src=\"" + url + "hills.jpg\"/&gt;&lt;/p&gt;</description></item>" +
                "<item><title>No picture</title><description>text only</description></item>" +
                "</channel></rss>");
            File.WriteAllText(Path.Combine(_root, "atom.xml"),
                "<feed xmlns=\"http://www.w3.org/2005/Atom\"><title>Holiday</title>" +
                "<entry><title>Beach</title><link rel=\"alternate\" href=\"" + url + "beach\"/><content type=\"html\">&lt;img src=\"" + url + "beach.jpg\"/&gt;</content></entry>" +
                "<entry><title>Hills</title><link rel=\"alternate\" href=\"" + url + "hills\"/><content type=\"html\">&lt;img src=\"" + url + "hills.jpg\"/&gt;</content></entry>" +
                "</feed>");
        }

        public void Dispose()
        {
            _server.Dispose();
            Directory.Delete(_root, true);
        }

        [Fact]
        public void PicturesOfRssAndAtomFeedsAreRead()
        {
            // The query string with & must not stop the read; the result is expected to match the
            // Atom file's title, items and addresses.
            NPWebFeed rss = new NPWebFeedReader(_server.BaseUrl + "rss.xml?a=1&b=2").GetFeedDirect();
            NPWebFeed atom = new NPWebFeedReader(_server.BaseUrl + "atom.xml").GetFeedDirect();

            Assert.Equal(ENPWebFeedType.RSS, rss.FeedType);
            Assert.Equal(ENPWebFeedType.Atom, atom.FeedType);
            foreach (NPWebFeed feed in new[] { rss, atom })
            {
                Assert.Equal("Holiday", feed.Title);
                Assert.Equal(new[] { "Beach", "Hills" }, feed.Items.ConvertAll(i => i.Title));
                Assert.Equal(new[] { _server.BaseUrl + "beach.jpg", _server.BaseUrl + "hills.jpg" }, feed.Items.ConvertAll(i => i.ContentURL));
            }
        }

        [Fact]
        public void PictureWithoutAnAddressLeavesTheRestOfTheFeedRead()
        {
            string url = _server.BaseUrl;
            // The empty media:thumbnail and the img that has only alt both lack an address; the
            // asserts show that the rest of each feed is still read.
            File.WriteAllText(Path.Combine(_root, "noaddress.xml"),
                "<rss version=\"2.0\" xmlns:media=\"http://search.yahoo.com/mrss/\"><channel><title>Holiday</title>" +
                "<item><title>Beach</title><media:thumbnail/><media:content url=\"" + url + "beach.jpg\" type=\"image/jpeg\"/></item>" +
                "<item><title>Hills</title><description>&lt;p&gt;&lt;img src=\"" + url + "hills.jpg\"/&gt;&lt;img alt=\"map\"/&gt;&lt;/p&gt;</description></item>" +
                "</channel></rss>");
            File.WriteAllText(Path.Combine(_root, "noaddress-atom.xml"),
                "<feed xmlns=\"http://www.w3.org/2005/Atom\"><title>Holiday</title>" +
                "<entry><title>Hills</title><content type=\"html\">&lt;img src=\"" + url + "hills.jpg\"/&gt;&lt;img alt=\"map\"/&gt;</content></entry>" +
                "</feed>");

            NPWebFeed rss = new NPWebFeedReader(url + "noaddress.xml").GetFeedDirect();
            NPWebFeed atom = new NPWebFeedReader(url + "noaddress-atom.xml").GetFeedDirect();

            // Beach keeps its media:content address even though an empty thumbnail comes before
            // it.
            Assert.Equal(url + "beach.jpg", rss.Items.Find(i => i.Title == "Beach").ContentURL);
            // The check uses Contains rather than an exact list, leaving open whether the
            // address-less img adds an item.
            Assert.Contains(rss.Items, i => i.ContentURL == url + "hills.jpg");
            Assert.Contains(atom.Items, i => i.ContentURL == url + "hills.jpg");
        }

        [Fact]
        public void PublishedDateOfAtomEntryIsRead()
        {
            File.WriteAllText(Path.Combine(_root, "published.xml"),
                "<feed xmlns=\"http://www.w3.org/2005/Atom\"><title>Holiday</title>" +
                "<entry><title>Beach</title><published>2009-06-01T12:00:00Z</published><content type=\"html\">&lt;img src=\"" + _server.BaseUrl + "beach.jpg\"/&gt;</content></entry>" +
                "</feed>");

            NPWebFeed atom = new NPWebFeedReader(_server.BaseUrl + "published.xml").GetFeedDirect();

            // The published value comes back exactly as written in the feed, not reformatted.
            Assert.Equal("2009-06-01T12:00:00Z", atom.Items[0].PubDate);
        }

        [Fact]
        public void AddressThatIsNoFeedGivesNoFeedOrAnUnknownOne()
        {
            // An address that does not exist gives null rather than a feed object.
            Assert.Null(new NPWebFeedReader(_server.BaseUrl + "missing.xml").GetFeedDirect());

            NPWebFeed page = new NPWebFeedReader(_server.BaseUrl + "photos.html").GetFeedDirect();
            // The HTML page's link tag is never closed, so the page is not well-formed XML; the
            // reader still returns a feed, of type Unknown, whose ErrorMessage carries the parse
            // error.
            Assert.Equal(ENPWebFeedType.Unknown, page.FeedType);
            Assert.StartsWith("Xml parsing error", page.ErrorMessage);
        }
    }
}
