/*
 * Carries an NPWebFeed to handlers of a feed-ready event. The feed starts null and is set through
 * Feed.
 */
using System;
using Nokia.NokiaPhotos.Controls;
using Nokia.NokiaPhotos.Utilities;
using System.Windows;

namespace Nokia.NokiaPhotos.Data
{
    public class FeedReadyEventArgs : EventArgs
    {
        private NPWebFeed feed;

        public FeedReadyEventArgs()
        {
        }

        public NPWebFeed Feed
        {
            get { return feed; }
            set { feed = value; }
        }
    }
}
