// Stand-in for the native MPlatform thumbnail server (behind MThumbnailServiceClass of 014): makes
// JPEG thumbnails of the image files of data store items (System.Drawing) and keeps them in its own
// data store, <main store folder>\Thumbnails, as "Thumbnail" items (ItemGUID, Data, Width, Height,
// Size, Format, Source, LastModifiedDate, Draft). A stored thumbnail is reused while it is newer
// than the file. Items without a readable image file get none. Items added to or changed in the
// main store get their thumbnail at once; deleted ones lose theirs.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using Nokia.MPlatform.MDataStore;
using Nokia.MPlatform.MItems;

namespace MThumbnailEngine
{
    public sealed class ThumbnailEngine
    {
        public const string ThumbnailNs = "http://www.nokia.com/Me2e/ns/thumbnail";
        public const string EventNs = "http://www.nokia.com/Me2e/ns/thumbnail#event";
        private const string MdeNs = "http://sw.nokia.com/MdE";
        private const int SizeMask = 7, Synchronous = 8, StoreToDB = 0x10;
        private const int EventGenerated = 1, EventUpdated = 3;
        private const string StoreEventNs = "http://www.nokia.com/Me2e/ns/datastore#event";
        private const int StoreItemAdded = 2, StoreItemUpdated = 4, StoreItemDeleted = 6;

        private static readonly Dictionary<string, ThumbnailEngine> s_engines = new Dictionary<string, ThumbnailEngine>(StringComparer.OrdinalIgnoreCase);

        private readonly MDataStoreClass _store = new MDataStoreClass();
        private readonly MDataStoreClass _main = new MDataStoreClass();
        private readonly object _lock = new object();

        /// <summary>
        /// Raised with an event item (Type, Thumbnail in the event namespace) for each thumbnail stored.
        /// </summary>
        public event Action<IMItem> ThumbnailEvent;

        private ThumbnailEngine(string dataStorePath)
        {
            _store.Init(Path.Combine(dataStorePath, "Thumbnails"));
            _main.Init(dataStorePath);
            _main.OnEvent += OnStoreEvent;
        }

        private void OnStoreEvent(object storeEvent)
        {
            IMItem e = (IMItem)storeEvent;
            int type = Convert.ToInt32(e.Properties["DataStoreEventType", StoreEventNs]);
            IMItem item = e.Properties["Item", StoreEventNs] as IMItem;
            if (item == null || item.SchemaType == "Link")
            {
                return;
            }
            if (type == StoreItemDeleted)
            {
                lock (_lock)
                {
                    MEnum thumbs = _store.Get("Thumbnail", "Thumbnail.ItemGUID = \"" + item.GUID + "\"", "");
                    if (thumbs != null && thumbs.Count > 0)
                    {
                        _store.Delete(thumbs);
                    }
                }
            }
            else if (type == StoreItemAdded || type == StoreItemUpdated)
            {
                MEnum stored = _main.Get("Item", "Item.GUID = \"" + item.GUID + "\"", "");
                if (stored != null && stored.Count > 0 && ((IMItem)stored[0]).Properties.KeyExists("URI", MdeNs))
                {
                    GetThumbnails(stored[0], 2 | StoreToDB, false);
                }
            }
        }

        public static ThumbnailEngine Open(string dataStorePath)
        {
            lock (s_engines)
            {
                ThumbnailEngine engine;
                if (!s_engines.TryGetValue(dataStorePath, out engine))
                {
                    engine = new ThumbnailEngine(dataStorePath);
                    s_engines.Add(dataStorePath, engine);
                }
                return engine;
            }
        }

        public MDataStore ThumbnailStore
        {
            get { return _store; }
        }

        /// <summary>
        /// Long side in pixels of each size (EMThumbnailSize_Small/Medium/Large = 1/2/3).
        /// </summary>
        public static int PixelSize(int size)
        {
            return size == 1 ? 64 : size == 3 ? 320 : 160;
        }

        /// <summary>
        /// One thumbnail per item (an IMItem or an enumeration of them) that has one or can get one,
        /// in the size of flags; new ones are stored unless only Synchronous is asked. With
        /// metaDataOnly, only stored thumbnails are given, without their Data.
        /// </summary>
        public MEnum GetThumbnails(object itemOrEnum, int flags, bool metaDataOnly)
        {
            int size = flags & SizeMask;
            if (size == 0)
            {
                size = 2;
            }
            bool store = (flags & StoreToDB) != 0 || (flags & Synchronous) == 0;
            MEnumClass result = new MEnumClass();
            foreach (IMItem item in Items(itemOrEnum))
            {
                IMItem thumb;
                lock (_lock)
                {
                    thumb = Find(item.GUID, size);
                    string file = item.Properties.KeyExists("URI", MdeNs) ? item.Properties["URI", MdeNs] as string : StoredFile(item.GUID);
                    bool fresh = thumb != null && (file == null || !File.Exists(file)
                        || Convert.ToDateTime(thumb.Properties["LastModifiedDate", ThumbnailNs]) >= File.GetLastWriteTime(file));
                    if (!fresh && !metaDataOnly)
                    {
                        IMItem made = Make(item.GUID, file, size);
                        if (made != null)
                        {
                            if (store)
                            {
                                if (thumb != null)
                                {
                                    made.GUID = thumb.GUID;
                                    _store.Update(made);
                                }
                                else
                                {
                                    made = (IMItem)_store.Add(made);
                                }
                                Raise(thumb != null ? EventUpdated : EventGenerated, made);
                            }
                            thumb = made;
                        }
                    }
                }
                if (thumb != null)
                {
                    if (metaDataOnly)
                    {
                        thumb = thumb.Clone();
                        thumb.Properties.Remove("Data", ThumbnailNs);
                    }
                    result.Add(thumb, thumb.GUID);
                }
            }
            return result;
        }

        private static IEnumerable<IMItem> Items(object itemOrEnum)
        {
            IMItem single = itemOrEnum as IMItem;
            if (single != null)
            {
                return new IMItem[] { single };
            }
            List<IMItem> items = new List<IMItem>();
            IMEnum en = itemOrEnum as IMEnum;
            if (en != null)
            {
                foreach (object o in en)
                {
                    if (o is IMItem)
                    {
                        items.Add((IMItem)o);
                    }
                }
            }
            return items;
        }

        /// <summary>
        /// The file of the item as the main store has it (callers may pass an item with few properties).
        /// </summary>
        private string StoredFile(string itemGuid)
        {
            MEnum stored = _main.Get("Item", "Item.GUID = \"" + itemGuid + "\"", "");
            return stored != null && stored.Count > 0 ? ((IMItem)stored[0]).Properties["URI", MdeNs] as string : null;
        }

        private IMItem Find(string itemGuid, int size)
        {
            MEnum found = _store.Get("Thumbnail", "Thumbnail.ItemGUID = \"" + itemGuid + "\" AND Thumbnail.Size = " + size, "");
            return found != null && found.Count > 0 ? (IMItem)found[0] : null;
        }

        /// <summary>
        /// A JPEG of the picture in file scaled to the size (never enlarged), or null when the file is
        /// missing or is not a picture.
        /// </summary>
        private static IMItem Make(string itemGuid, string file, int size)
        {
            if (string.IsNullOrEmpty(file) || !File.Exists(file))
            {
                return null;
            }
            byte[] data;
            int width, height;
            try
            {
                using (MemoryStream input = new MemoryStream(File.ReadAllBytes(file)))
                using (Image image = Image.FromStream(input))
                {
                    double scale = Math.Min(1.0, (double)PixelSize(size) / Math.Max(image.Width, image.Height));
                    width = Math.Max(1, (int)Math.Round(image.Width * scale));
                    height = Math.Max(1, (int)Math.Round(image.Height * scale));
                    using (Bitmap thumb = new Bitmap(width, height))
                    using (MemoryStream output = new MemoryStream())
                    {
                        using (Graphics g = Graphics.FromImage(thumb))
                        {
                            g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                            g.DrawImage(image, 0, 0, width, height);
                        }
                        thumb.Save(output, ImageFormat.Jpeg);
                        data = output.ToArray();
                    }
                }
            }
            catch (ArgumentException)
            {
                return null;
            }
            catch (OutOfMemoryException)
            {
                // what System.Drawing throws for a file that is not a picture
                return null;
            }
            MItemClass item = new MItemClass();
            item.SchemaType = "Thumbnail";
            item.Properties["ItemGUID", ThumbnailNs] = itemGuid;
            item.Properties["Data", ThumbnailNs] = data;
            item.Properties["Width", ThumbnailNs] = width;
            item.Properties["Height", ThumbnailNs] = height;
            item.Properties["Size", ThumbnailNs] = size;
            item.Properties["Format", ThumbnailNs] = "image/jpeg";
            item.Properties["Source", ThumbnailNs] = "MPlatform";
            item.Properties["LastModifiedDate", ThumbnailNs] = DateTime.Now;
            item.Properties["Draft", ThumbnailNs] = false;
            return item;
        }

        private void Raise(int type, IMItem thumb)
        {
            Action<IMItem> handler = ThumbnailEvent;
            if (handler != null)
            {
                MItemClass e = new MItemClass();
                e.Properties["Type", EventNs] = type;
                e.Properties["Thumbnail", EventNs] = thumb;
                handler(e);
            }
        }
    }
}
