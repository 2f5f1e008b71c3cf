/*
 * The data store and the thumbnail service are started on one temp folder, and every service event
 * is collected into _events. Adding an image item whose file exists should, with no explicit
 * request, leave exactly one stored thumbnail and one generated event. A later synchronous request
 * should return that same thumbnail. An item whose file is missing gets nothing stored, nothing
 * returned, and no events.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using MDataStoreEngine;
using Nokia.MPlatform.MDataStore;
using Nokia.MPlatform.MItems;
using Nokia.MPlatform.MThumbnailService;
using Xunit;

namespace NokiaPhotos.Tests.Model
{
    /// <summary>
    /// The thumbnail service (014) as NPThumbnailController starts it on the main data store.
    /// </summary>
    public class ThumbnailTests : IDisposable
    {
        private const string MdE = "http://sw.nokia.com/MdE";
        /// <summary>
        /// A new test-class instance per test means each test gets its own folder.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "thumbs-" + Guid.NewGuid().ToString("N"));
        private readonly MThumbnailService _service = new MThumbnailServiceClass();
        private readonly MDataStoreClass _store = new MDataStoreClass();
        private readonly List<IMItem> _events = new List<IMItem>();

        public ThumbnailTests()
        {
            Directory.CreateDirectory(_dir);
            _store.Init(_dir);
            _service.Init(_dir);
            // The handler is attached after Init, and each event argument is cast to IMItem before
            // it is recorded.
            _service.OnEvent += e => _events.Add((IMItem)e);
        }

        public void Dispose()
        {
            DataStoreEngine.CloseAll();
            Directory.Delete(_dir, true);
        }

        private IMItem AddImage(string file)
        {
            IMItem item = new MItemClass();
            item.SchemaType = "Image";
            item.Properties["ItemType", MdE] = "image/jpeg";
            item.Properties["URI", MdE] = file;
            _store.Add(item);
            return item;
        }

        private MEnum StoredThumbnails(IMItem item)
        {
            // The query runs against the service's own thumbnail store and matches on the owning
            // item's GUID.
            return _service.GetThumbnailDS().Get("Thumbnail", "Thumbnail.ItemGUID = \"" + item.GUID + "\"", "");
        }

        [Fact]
        public void NewItem_GetsAThumbnailOfItsPicture()
        {
            string file = Path.Combine(_dir, "new.jpg");
            using (Bitmap picture = new Bitmap(400, 300))
            {
                // The bitmap is left blank because only its size matters: 400x300 scaled by 0.4
                // gives the expected 160x120, keeping the 4:3 ratio.
                picture.Save(file, ImageFormat.Jpeg);
            }

            IMItem item = AddImage(file);

            // Nothing between AddImage and this query asks for a thumbnail, so the store Add alone
            // is expected to produce it.
            MEnum thumbs = StoredThumbnails(item);
            Assert.Equal(1, thumbs.Count);
            IMItem thumb = (IMItem)thumbs[0];
            byte[] data = (byte[])thumb.Properties[MThumbnailServiceConstants.THUMBNAIL_PROPERTY_DATA, MThumbnailServiceConstants.THUMBNAIL_NS];
            using (Image image = Image.FromStream(new MemoryStream(data)))
            {
                Assert.Equal(new Size(160, 120), image.Size);
            }
            IMItem generated = Assert.Single(_events);
            Assert.Equal(EMThumbnailEventType.EMThumbnailEventType_ThumnbailGenerated,
                generated.Properties[MThumbnailServiceConstants.THUMBNAIL_EVENT_PROPERTY_TYPE, MThumbnailServiceConstants.THUMBNAIL_EVENT_NS]);

            // asked for again, the stored one is given, not a new one
            MEnum again = _service.GetThumbnails(item, (int)EMGetThumbnailsFlags.EMThumbnailSize_Medium | (int)EMGetThumbnailsFlags.EMGetThumbnailsFlags_SynchronousStoreToDB);
            // The GUID matches and the event count stays at one, which shows that the service
            // returned the stored thumbnail and generated no new one.
            Assert.Equal(thumb.GUID, ((IMItem)again[0]).GUID);
            Assert.Single(_events);
        }

        [Fact]
        public void ItemWhoseFileIsMissing_GetsNoThumbnail()
        {
            IMItem item = AddImage(Path.Combine(_dir, "gone.jpg"));

            // The flags are combined with a bitwise OR. A missing file gives an empty result here,
            // nothing in the thumbnail store, and no events.
            MEnum thumbs = _service.GetThumbnails(item, (int)EMGetThumbnailsFlags.EMThumbnailSize_Medium | (int)EMGetThumbnailsFlags.EMGetThumbnailsFlags_SynchronousStoreToDB);

            Assert.Equal(0, thumbs.Count);
            Assert.Equal(0, StoredThumbnails(item).Count);
            Assert.Empty(_events);
        }
    }
}
