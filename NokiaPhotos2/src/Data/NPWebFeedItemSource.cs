/*
 * Acts as the top-level web-feed source, exposing the feeds stored in the data store as sorted
 * NPWebFeedSourceItem children. The constructor loads them through ReadWebFeeds. AddNewWebFeed can
 * run auto-discovery, then reads the feed, returns an existing child when a stored feed has the
 * same title and URI, and otherwise stores a new item and adds a child. Adding or removing a child
 * raises SubItems and resets the Objects cache, which at this level is an empty collection.
 */
using System;
using System.Collections.Generic;
using Nokia.MPlatform.MItems;
using Nokia.NokiaPhotos.DataStoreLib;
using System.Windows;
using Nokia.NokiaPhotos.ContentTypes;
using Nokia.NokiaPhotos.NPResources;
using Nokia.NokiaPhotos.Dialogs;
using System.Windows.Threading;
using System.Collections.ObjectModel;
using Nokia.NokiaPhotos.Controllers.DataStoreFilters;

namespace Nokia.NokiaPhotos.Data
{
    public class NPWebFeedItemSource : NPSourceItem
    {
        /// <summary>
        /// Backing list of feed children. SubItems hands out copies of it, so callers never modify
        /// it directly.
        /// </summary>
        List<NPSourceItem> _subitems;
        ObservableCollection<NPObjectContainer> _cachedObjects = null;
        NPMainLevelItemSources _host;

        public NPWebFeedItemSource(string name, NPMainLevelItemSources host)
        {
            _name = name;
            _host = host;
            _subitems = new List<NPSourceItem>();
            ReadWebFeeds();
            m_eType = ENPSourceItemType.WebFeedMainItem;
        }

        /// <summary>
        /// Null entries sort before non-null ones. Otherwise feeds are ordered by a
        /// culture-sensitive comparison of their Name.
        /// </summary>
        static int CompareFeeds(NPSourceItem a, NPSourceItem b)
        {
            if (a == null)
            {
                if (b == null)
                    return 0;
                return -1;
            }
            if (b == null)
                return 1;
           
            return a.Name.CompareTo(b.Name);
        }

        /// <summary>
        /// Clears the list and rebuilds it from every "WebFeed" item in the store, using its MdE
        /// Title property as the name. No feed content is read at this point, so null is passed for
        /// the feed.
        /// </summary>
        public void ReadWebFeeds()
        {
            IMEnum feeds = NPUIGlobals.ContentController.GetItems("WebFeed", 
                                                                  "", 
                                                                  "", 
							                                      Controllers.DataStoreFilters.ENPViewTypeFilter.None,
                                                                  DataStore);
            _subitems.Clear();

            string titleProperty;
            foreach (IMItem item in feeds)
            {
                titleProperty = (string)item.Properties["Title", "http://sw.nokia.com/MdE"];
                _subitems.Add(new NPWebFeedSourceItem(titleProperty, this, item, null));
            }

            _subitems.Sort(CompareFeeds);
        }

        public NPSourceItem AddNewWebFeed(string uri, bool prompt)
        {
            string inputUri = uri;

            // When prompting, a discovered feed address replaces the typed one only if discovery
            // found at least one candidate. inputUri is kept so the error message shows what the
            // user entered.
            if (prompt)
            {
                NPWebFeedAutoDiscovery auto = new NPWebFeedAutoDiscovery(uri);
                List<NPFeedCandidate> candidates = auto.GetCandidates();
                if (candidates.Count > 0)
                {
                    uri = auto.GetSelectedFeed();
    
                }
                else
                {
                    uri = inputUri;
                }
            }



            // An empty address returns null without showing a message. A null address leaves feed
            // as null and leads to the error box below.
            if (uri == "")
                return null;

            NPWebFeed feed = null;

            if (uri != null)
            {
                NPWebFeedReader reader = new NPWebFeedReader(uri);
                feed = reader.GetFeedDirect();
            }

            if (feed == null || feed.FeedType == ENPWebFeedType.Unknown)
            {
                NPMessageBox.Show(NPUIGlobals.MainWindow,
                                    string.Format(NPResourceUtilities.GetUIString("IDS_WEBFEED_CANNOT_READ"), inputUri),
                                NPResourceUtilities.GetUIString("IDS_ADD_NEW_RSS_FEED"),
                                MessageBoxButton.OK,
                                ENPMessageBoxIcon.IconAlert);

                return null;
            }

            ENPWebFeedType type = feed.FeedType;
            string title = feed.Title;

            IMEnum feeds = NPUIGlobals.ContentController.GetItems("WebFeed", 
                                                                  "", "",
                                                                  ENPViewTypeFilter.None,
                                                                   DataStore);
            // If a stored feed with the same title and URI exists, the matching child is returned
            // instead of a duplicate being added. Null is returned when no child carries that
            // item's GUID.
            foreach (IMItem item in feeds)
            {
                if ( ((string)item.Properties["Title", "http://sw.nokia.com/MdE"] == title 
                    && (string)item.Properties["URI", "http://sw.nokia.com/MdE"] == uri))
                {
                    foreach (NPWebFeedSourceItem ns in _subitems)
                    {
                        if (ns.DatabaseItem.GUID == item.GUID)
                            return ns;
                    }
                    return null;
                }
            }

            string mimeType = "";
            // Only RSS and Atom get a MIME type. Any other type returns null before anything is
            // written to the store.
            switch (type)
            {
                case ENPWebFeedType.RSS:
                    mimeType = "application/rss+xml";
                    break;

                case ENPWebFeedType.Atom:
                    mimeType = "application/atom+xml";
                    break;

                default:
                    return null;
            }

            // The item is added to the data store first, then to the child list. The list is
            // sorted again and SubItems and Objects are raised so views pick up the new feed.
            IMItem NewItem = MDataStoreUtils.CreateWebFeed(uri, title, mimeType);
            DataStore.Add(NewItem, 0);
            NPWebFeedSourceItem added = new NPWebFeedSourceItem(title, this, NewItem, feed);
            _subitems.Add(added);
            _subitems.Sort(CompareFeeds);
            OnPropertyChanged("SubItems");
            ResetCachedObjects();
            return added;
        }

        /// <summary>
        /// Deletes the stored item and removes the child. A source item without a database item is
        /// ignored.
        /// </summary>
        public override void RemoveSourceItem(NPSourceItem sourceitem)
        {
            if (sourceitem != null && sourceitem.DatabaseItem != null)
            {
                DataStore.Delete(sourceitem.DatabaseItem);
                _subitems.Remove(sourceitem);
                OnPropertyChanged("SubItems");
                ResetCachedObjects();
            }
        }

        public void ResetCachedObjects()
        {
            this._cachedObjects = null;
            OnPropertyChanged("Objects");
        }
        #region DisposePattern

        /// <summary>
        /// Disposes every child before dropping the references, then lets the base class finish.
        /// </summary>
        public override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_subitems != null)
                {
                    foreach (NPSourceItem item in _subitems)
                    {
                        item.Dispose(disposing);
                    }
                    _subitems = null;
                }
                if (_cachedObjects != null)
                    _cachedObjects = null;
                _host = null;
            }
            base.Dispose(disposing);
        }
        #endregion

        /// <summary>
        /// Builds a new collection on each read, so changes made to the returned collection do not
        /// reach _subitems.
        /// </summary>
        public override ObservableCollection<NPSourceItem> SubItems
        {
            get
            {
                ObservableCollection<NPSourceItem> list = new ObservableCollection<NPSourceItem>();
                foreach (NPSourceItem feed in _subitems)
                {
                    list.Add(feed);
                }
                return list;
            }
        }

        /// <summary>
        /// At this level it is created lazily and left empty. ResetCachedObjects only replaces it
        /// and raises Objects.
        /// </summary>
        public override ObservableCollection<NPObjectContainer> Objects
        {
            get
            {
                if (_cachedObjects == null)
                {
                    _cachedObjects = new ObservableCollection<NPObjectContainer>();
                }
                return _cachedObjects;
            }
        }
    }
}
