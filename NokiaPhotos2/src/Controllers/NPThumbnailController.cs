using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Nokia.MPlatform.MItems;
using Nokia.MPlatform.MThumbnailService;
using Nokia.NokiaPhotos.ClassLibrary;
using Nokia.NokiaPhotos.DataStoreLib;

namespace Nokia.NokiaPhotos.Controllers
{
    /// <summary>
    /// Gives the shown objects their thumbnails from the thumbnail service (014) of the main data
    /// store: a background worker fills the queued objects (requests first, then the objects of the
    /// current view that have none), and the service's events bring the thumbnails of items just
    /// added or changed.
    /// </summary>
    public static class NPThumbnailController
    {
        public delegate void ThumbPopulatedCallback(NPObject obj);

        public delegate void ThumbnailUpdatedDelegate(string guid, BitmapSource bitmap);

        /// <summary>
        /// A thumbnail of an object came or changed (raised on the UI thread).
        /// </summary>
        public static event ThumbnailUpdatedDelegate ThumbnailUpdatedEvent;

        public static MThumbnailService thumbService;

        private const int ThumbnailFlags = (int)EMGetThumbnailsFlags.EMThumbnailSize_Medium | (int)EMGetThumbnailsFlags.EMGetThumbnailsFlags_SynchronousStoreToDB;

        private class Request
        {
            public NPObject Object;
            public ThumbPopulatedCallback Callback;
        }

        private static readonly object _lock = new object();
        private static readonly LinkedList<Request> _queue = new LinkedList<Request>();
        private static readonly Dictionary<string, NPObject> _objects = new Dictionary<string, NPObject>();
        private static readonly Dictionary<string, Request> _toBePopulated = new Dictionary<string, Request>();
        private static readonly AutoResetEvent _wake = new AutoResetEvent(false);
        private static Thread _worker;
        private static bool _enabled = true;

        /// <summary>
        /// Starts the service on the main data store and the worker.
        /// </summary>
        public static void Start()
        {
            if (_worker != null)
            {
                return;
            }
            thumbService = new MThumbnailServiceClass();
            thumbService.Init(MDataStoreUtils.DataStore.Config.DataStorePath);
            thumbService.OnEvent += new IMEventListener_OnEventEventHandler(ThumbService_OnEvent);
            _worker = new Thread(Work);
            _worker.IsBackground = true;
            _worker.Name = "NPThumbnailController";
            _worker.Start();
        }

        /// <summary>
        /// A disabled controller keeps its queue but makes no thumbnails.
        /// </summary>
        public static void Enable(bool enable)
        {
            _enabled = enable;
            _wake.Set();
        }

        public static void AddObject(NPObject obj)
        {
            lock (_lock)
            {
                _objects[obj.GUID] = obj;
                if (obj.Thumbnail == null)
                {
                    _queue.AddLast(new Request { Object = obj });
                }
            }
            _wake.Set();
        }

        public static void RemoveObject(NPObject obj)
        {
            lock (_lock)
            {
                _objects.Remove(obj.GUID);
                RemoveQueued(obj.GUID);
            }
        }

        /// <summary>
        /// The object's item changed: its thumbnail is made again.
        /// </summary>
        public static void UpdateObject(NPObject obj)
        {
            lock (_lock)
            {
                _objects[obj.GUID] = obj;
                RemoveQueued(obj.GUID);
                _queue.AddFirst(new Request { Object = obj });
            }
            _wake.Set();
        }

        /// <summary>
        /// The objects of the view replace the ones before.
        /// </summary>
        public static void SetObjects(Dictionary<string, NPObject> objects)
        {
            lock (_lock)
            {
                Reset();
                foreach (KeyValuePair<string, NPObject> pair in objects)
                {
                    _objects[pair.Key] = pair.Value;
                    if (pair.Value.Thumbnail == null)
                    {
                        _queue.AddLast(new Request { Object = pair.Value });
                    }
                }
            }
            _wake.Set();
        }

        /// <summary>
        /// Forgets the objects of the view and what was queued for them.
        /// </summary>
        public static void Reset()
        {
            lock (_lock)
            {
                _objects.Clear();
                _queue.Clear();
            }
        }

        /// <summary>
        /// Reset, and the pending requests of items being added are dropped as well.
        /// </summary>
        public static void Clear()
        {
            lock (_lock)
            {
                Reset();
                _toBePopulated.Clear();
            }
        }

        public static void PopulateThumbnail(NPObject obj)
        {
            PopulateThumbnail(obj, null);
        }

        /// <summary>
        /// Fills the object's thumbnail before the others; callback then gets the object (its
        /// Thumbnail stays null when the item has none).
        /// </summary>
        public static void PopulateThumbnail(NPObject obj, ThumbPopulatedCallback callback)
        {
            lock (_lock)
            {
                _queue.AddFirst(new Request { Object = obj, Callback = callback });
            }
            _wake.Set();
        }

        public static void PopulateThumbnails(List<NPObject> objects)
        {
            lock (_lock)
            {
                for (int i = objects.Count - 1; i >= 0; i--)
                {
                    _queue.AddFirst(new Request { Object = objects[i] });
                }
            }
            _wake.Set();
        }

        /// <summary>
        /// For an item about to be added to the store: the thumbnail the service makes of it goes to
        /// the object and the callback.
        /// </summary>
        public static void AddThumbToBePopulated(NPObject obj, ThumbPopulatedCallback callback)
        {
            lock (_lock)
            {
                _toBePopulated[obj.GUID] = new Request { Object = obj, Callback = callback };
            }
        }

        public static void RemoveThumbToBePopulated(string guid)
        {
            lock (_lock)
            {
                _toBePopulated.Remove(guid);
            }
        }

        /// <summary>
        /// The thumbnail of the item, made now if needed; null when it has none.
        /// </summary>
        public static BitmapSource GetThumbnailBitmap(string guid)
        {
            IMEnum thumbs = GetThumbnails(new List<string> { guid });
            return thumbs.Count > 0 ? ToBitmap((IMItem)thumbs[0]) : null;
        }

        /// <summary>
        /// The thumbnail items (Data etc.) of the items, in their order.
        /// </summary>
        public static IMEnum GetThumbnails(List<string> guids)
        {
            IMEnum items = MDataStoreUtils.PopulateItems(guids, "Item", MDataStoreUtils.DataStore);
            return thumbService.GetThumbnails(items, ThumbnailFlags);
        }

        private static void RemoveQueued(string guid)
        {
            LinkedListNode<Request> node = _queue.First;
            while (node != null)
            {
                LinkedListNode<Request> next = node.Next;
                if (node.Value.Object.GUID == guid)
                {
                    _queue.Remove(node);
                }
                node = next;
            }
        }

        private static void Work()
        {
            while (true)
            {
                Request request = null;
                lock (_lock)
                {
                    if (_enabled && _queue.Count > 0)
                    {
                        request = _queue.First.Value;
                        _queue.RemoveFirst();
                    }
                }
                if (request == null)
                {
                    _wake.WaitOne();
                    continue;
                }
                try
                {
                    BitmapSource bitmap = null;
                    if (request.Object.Item != null)
                    {
                        IMEnum thumbs = thumbService.GetThumbnails(request.Object.Item, ThumbnailFlags);
                        bitmap = thumbs.Count > 0 ? ToBitmap((IMItem)thumbs[0]) : null;
                    }
                    Deliver(request, bitmap);
                }
                catch (Exception e)
                {
                    NPExceptionHelper.ProcessUnhandledExceptionLogOnly(e);
                }
            }
        }

        /// <summary>
        /// A thumbnail the service made or changed: to the object waiting for it and to the shown one.
        /// </summary>
        private static void ThumbService_OnEvent(object thumbEvent)
        {
            try
            {
                IMItem e = (IMItem)thumbEvent;
                IMItem thumb = e.Properties[MThumbnailServiceConstants.THUMBNAIL_EVENT_PROPERTY_THUMBNAIL, MThumbnailServiceConstants.THUMBNAIL_EVENT_NS] as IMItem;
                if (thumb == null)
                {
                    return;
                }
                string guid = Convert.ToString(thumb.Properties[MThumbnailServiceConstants.THUMBNAIL_PROPERTY_ITEMGUID, MThumbnailServiceConstants.THUMBNAIL_NS]);
                Request request;
                NPObject shown;
                lock (_lock)
                {
                    if (_toBePopulated.TryGetValue(guid, out request))
                    {
                        _toBePopulated.Remove(guid);
                    }
                    else if (_objects.TryGetValue(guid, out shown))
                    {
                        request = new Request { Object = shown };
                    }
                }
                if (request != null)
                {
                    Deliver(request, ToBitmap(thumb));
                }
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledExceptionLogOnly(ex);
            }
        }

        private static void Deliver(Request request, BitmapSource bitmap)
        {
            Action deliver = () =>
            {
                if (bitmap != null)
                {
                    request.Object.Thumbnail = bitmap;
                    ThumbnailUpdatedDelegate handler = ThumbnailUpdatedEvent;
                    if (handler != null)
                    {
                        handler(request.Object.GUID, bitmap);
                    }
                }
                if (request.Callback != null)
                {
                    request.Callback(request.Object);
                }
            };
            Dispatcher dispatcher = NPUIGlobals.UiDispatcher;
            if (dispatcher != null && !dispatcher.CheckAccess())
            {
                dispatcher.BeginInvoke(deliver);
            }
            else
            {
                deliver();
            }
        }

        /// <summary>
        /// The picture in a thumbnail item's Data, frozen for use on any thread.
        /// </summary>
        private static BitmapSource ToBitmap(IMItem thumb)
        {
            byte[] data = thumb.Properties[MThumbnailServiceConstants.THUMBNAIL_PROPERTY_DATA, MThumbnailServiceConstants.THUMBNAIL_NS] as byte[];
            if (data == null || data.Length == 0)
            {
                return null;
            }
            BitmapImage bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.CacheOption = BitmapCacheOption.OnLoad;
            bitmap.StreamSource = new MemoryStream(data);
            bitmap.EndInit();
            bitmap.Freeze();
            return bitmap;
        }
    }
}
