using System;
using System.Collections.Generic;

namespace Nokia.NokiaPhotos.Data
{
    /// <summary>
    /// One web feed as read by NPWebFeedReader: its address, kind, title and entries, or the error
    /// that stopped the reading.
    /// </summary>
    public class NPWebFeed
    {
        private readonly List<NPWebFeedItem> _items = new List<NPWebFeedItem>();

        public NPWebFeed(string uri)
        {
            Uri = uri;
            Title = "";
            ErrorMessage = "";
            FeedType = ENPWebFeedType.Unknown;
        }

        public string Uri { get; private set; }
        public string Title { get; set; }
        public ENPWebFeedType FeedType { get; set; }
        public string ErrorMessage { get; set; }

        public List<NPWebFeedItem> Items
        {
            get { return _items; }
        }
    }
}
