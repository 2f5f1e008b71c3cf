/*
 * Source item for one web feed stored as a database item whose URI property gives the feed
 * address. Reading Objects while the collection is empty and no fetch is running starts an
 * asynchronous feed read. When the read completes, PopulateObjects turns each feed entry into an
 * NPObjectItemless and starts an asynchronous thumbnail download for it. Each download's
 * completion handler decodes and scales the image. ResetWebFeed and a URL change empty the
 * collection, so the next Objects read fetches again. Rename and URL changes are written back
 * through the content controller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using Contracts = System.Diagnostics.Contracts;
using Nokia.MPlatform.MItems;
using Nokia.NokiaPhotos.Controllers.DataStoreFilters;
using System.Net;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Interop;


namespace Nokia.NokiaPhotos.Data
{
    /// <summary>
    /// Web feed contains the web feed data; all needed data to show the feed.
    /// SourceItem is only a placeholder to contain parameters for the menus etc.
    /// </summary>
    public class NPWebFeedSourceItem : NPSourceItem
    {
        /// <summary>
        /// Frees the GDI bitmap handle that Bitmap.GetHbitmap creates; the caller owns that handle.
        /// </summary>
        [DllImport("gdi32.dll", EntryPoint = "DeleteObject")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool DeleteObject(IntPtr hObject);

        private IMItem _dbItem;
        private NPWebFeed _feed;
        /// <summary>
        /// Updated on each Objects read and each load.
        /// </summary>
        private DateTime lastUsed;
        /// <summary>
        /// True from LoadWebFeed until the feed-ready handler runs; it stops Objects from starting
        /// a second read while one is pending.
        /// </summary>
        private bool fetching;

        public NPWebFeedSourceItem(string name, NPSourceItem parent, IMItem dbItem, Data.NPWebFeed feed)
        {
            m_bCanAddItems = false;
            m_eType = ENPSourceItemType.WebFeed;
            _parent = parent;
            Name = name;
            _canRename = true;
            _dbItem = dbItem;
            _feed = feed;
            lastUsed = DateTime.Now;
            Location = (string)dbItem.Properties["URI", "http://sw.nokia.com/MdE"];
            // Starts empty, so the first Objects read triggers the load.
            _objects = new ObservableCollection<Data.NPObjectContainer>();

        }


        public void RefreshWebFeed()
        {
            // The reset empties the objects, then the load starts a new read at once instead of
            // waiting for the next Objects access.
            ResetWebFeed();
            LoadWebFeed(_dbItem);
        }

        public DateTime LastTimeUsed
        {
            get
            {
                return lastUsed;
            }
        }

        /// <summary>
        /// Reset feed.
        /// Doesn't delete cache from content controller. 
        /// Next time objects are retrieved, new feed is fetched.
        /// </summary>
        public void ResetWebFeed()
        {
            _feed = null;
            if (_objects != null)
            {
                _objects.Clear();
            }
        }

        private void LoadWebFeed(IMItem feedItem)
        {
            // The reader reports back through FeedReadyEvent; fetching is set after GetFeed
            // returns.
            NPWebFeedReader reader = new NPWebFeedReader((string)feedItem.Properties["URI", "http://sw.nokia.com/MdE"]);
            reader.FeedReadyEvent += new NPWebFeedReader.FeedReadyDelegate(feedReader_FeedReadyEvent);
            reader.GetFeed();
            lastUsed = DateTime.Now;
            fetching = true;
        }

        void feedReader_FeedReadyEvent(FeedReadyEventArgs e)
        {
            _feed = e.Feed;
            PopulateObjects();
            fetching = false;
            // Forces a full collection after each feed is processed.
            GC.Collect();
        }


        /// <summary>
        /// Read feed items into NPObjectItemless objects
        /// and put them to items list.
        /// </summary>

        private void PopulateObjects()
        {
            if (_feed == null)
            {
                return;
            }
            // Uses the overridden InvalidateObjects, which clears _objects before the rebuild.
            InvalidateObjects();
            for (int j = 0; j < _feed.Items.Count; j++)
            {
                Data.NPObjectItemless feedObj = new Data.NPObjectItemless();
                feedObj.Title = _feed.Items[j].Title;

                DateTime dt = new DateTime();
                // The creation date falls back from DateTaken to PubDate to the current time when
                // neither string parses.
                if (DateTime.TryParse(_feed.Items[j].DateTaken, out dt))
                {
                    feedObj.CreationDate = dt;
                }
                else if (DateTime.TryParse(_feed.Items[j].PubDate, out dt))
                {
                    feedObj.CreationDate = dt;
                }
                else
                {
                    feedObj.CreationDate = DateTime.Now;
                }

                BitmapSource img = null;
                feedObj.IsThumbnailLoadingInProgress = true;
                // Each entry starts as loading. A download is started only for a non-empty
                // ContentURL, with the object as user state so the handler can find it. A
                // synchronous failure, such as a bad URI, clears the loading flag and detaches the
                // handler.
                if (_feed.Items[j].ContentURL.Length > 0)
                {
                    WebClient wc = new WebClient();
                    try
                    {
                        wc.DownloadDataCompleted += webClient_DownloadDataCompleted;
                        wc.DownloadDataAsync(new Uri(_feed.Items[j].ContentURL), feedObj);
                    }
                    catch (Exception)
                    {
                        img = null;
                        feedObj.IsThumbnailLoadingInProgress = false;
                        wc.DownloadDataCompleted -= webClient_DownloadDataCompleted;
                    }
                }
                feedObj.Thumbnail = img;
                feedObj.ThumbURL = _feed.Items[j].ThumbnailURL;
                feedObj.ContentURL = _feed.Items[j].ContentURL;
                feedObj.Content = _feed.Items[j].Content;
                feedObj.Link = _feed.Items[j].Link;
                NPObjectContainer newObjectContainer = new NPObjectContainer(feedObj, this);
                _objects.Add(newObjectContainer);
            }
            // Item count and NameWithCount are updated once after all entries are added, and the
            // override cursor is cleared.
            _itemcount = _objects.Count;
            OnPropertyChanged("NameWithCount");
            NPUIGlobals.SelectionChanged();
            System.Windows.Input.Mouse.OverrideCursor = null;
        }

        private void webClient_DownloadDataCompleted(object sender, System.Net.DownloadDataCompletedEventArgs e)
        {
            (sender as WebClient).DownloadDataCompleted -= webClient_DownloadDataCompleted;
            NPObjectItemless noi = null;
            if (e.UserState is NPObjectItemless)
            {
                noi = e.UserState as NPObjectItemless;
            }

            try
            {
                // Cancelled or empty downloads clear the thumbnail. If the download failed,
                // reading e.Result throws, and the catch below does the same clearing.
                if (e.Cancelled || e.Result == null || e.Result.Length == 0)
                {
                    if (noi != null)
                    {
                        noi.Thumbnail = null;
                        noi.IsThumbnailLoadingInProgress = false;
                    }
                    return;
                }

                if (noi != null)
                {
                    Byte[] bytes = e.Result;
                    System.IO.MemoryStream stream = new System.IO.MemoryStream(bytes);

                    Bitmap image = new Bitmap(stream);
                    IntPtr hbitmap = image.GetHbitmap();
                    BitmapSource bmp = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(hbitmap, IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                    // The handle is released right after the BitmapSource is created from it.
                    DeleteObject(hbitmap);
                    image.Dispose();
                    stream.Close();
                    int height = bmp.PixelHeight;
                    int width = bmp.PixelWidth;
                    // An image whose larger side exceeds 300 pixels is scaled to a height of 256
                    // with its width in proportion. Example: 1024x768 gives finalwidth
                    // 1024*256/768 = 341, so both scales are about 0.333.
                    if (Math.Max(height, width) > 300)
                    {
                        TransformedBitmap tb = new TransformedBitmap();
                        tb.BeginInit();
                        tb.Source = bmp;
                        int finalheight = 256;
                        int finalwidth = (width * finalheight) / height;
                        double scalex = (double)finalwidth / (double)width;
                        double scaley = (double)finalheight / (double)height;

                        tb.Transform = new ScaleTransform(scalex, scaley);
                        tb.EndInit();
                        tb.Source = null; tb.Transform = null;
                        bmp = tb;
                    }
                    noi.Thumbnail = bmp;
                    noi.IsThumbnailLoadingInProgress = false;
                }
            }
            catch (Exception)
            {
                if (noi != null)
                {
                    noi.Thumbnail = null;
                    noi.IsThumbnailLoadingInProgress = false;
                }
                return;
            }
        }

        public override void InvalidateObjects()
        {
            _objects.Clear();
        }

        public override ObservableCollection<NPObjectContainer> Objects
        {
            get
            {
                lastUsed = DateTime.Now;
                // An empty collection means there is no feed or it was reset, so a load starts
                // unless one is pending.
                if (_objects.Count == 0)
                {
                    if (!fetching)
                    {
                        LoadWebFeed(_dbItem);
                    }
                }
                return _objects;
            }
        }

        public override bool Rename(string strNewName)
        {
            bool ret = false;
            if (_canRename == false || _dbItem == null)
            {
                return false;
            }
            // Rejected if any WebFeed item already has exactly this title; the comparison is
            // case-sensitive.
            IMEnum items = Nokia.NokiaPhotos.NPUIGlobals.ContentController.GetItems("WebFeed", "", "", ENPViewTypeFilter.None, this.DataStore);
            foreach (IMItem tmpItem in items)
            {
                if ((string)tmpItem.Properties["Title", "http://sw.nokia.com/MdE"] == strNewName)
                {
                    return false;
                }
            }
            _dbItem.Properties["Title", "http://sw.nokia.com/MdE"] = strNewName;
            Nokia.NokiaPhotos.NPUIGlobals.ContentController.UpdateItem(_dbItem, this.DataStore);
            // Name is updated only after the database write, and the parent's cached objects are
            // then reset.
            Name = strNewName;
            (_parent as NPWebFeedItemSource).ResetCachedObjects();
            // Returns true after a successful rename.
            ret = true;
            return ret;
        }

        public override bool AddItemsFromGUIDs(List<string> GUIDs)
        {
            // Reports success without adding anything; a web feed takes no items.
            return true;
        }

        public override IMItem DatabaseItem
        {
            get
            {
                return _dbItem;
            }
        }

        public override bool CanDelete
        {
            get
            {
                return true;
            }
        }

        public string WebFeedURL
        {
            get
            {
                // Returns null when there is no database item.
                if (_dbItem != null)
                {
                    return _dbItem.Properties["URI", "http://sw.nokia.com/MdE"].ToString();
                }
                return null;
            }
            set
            {
                // Writes only when the URI actually changes; the reset then makes the next Objects
                // read fetch from the new address.
                if (_dbItem.Properties["URI", "http://sw.nokia.com/MdE"].ToString() != value)
                {
                    _dbItem.Properties["URI", "http://sw.nokia.com/MdE"] = value;
                    Nokia.NokiaPhotos.NPUIGlobals.ContentController.UpdateItem(_dbItem, this.DataStore);
                    ResetWebFeed();
                }
            }
        }

        public override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_dbItem != null)
                {
                    _dbItem = null;
                }
                if (_feed != null)
                {
                    _feed = null;
                }
            }
            base.Dispose(disposing);
        }
    }
}
