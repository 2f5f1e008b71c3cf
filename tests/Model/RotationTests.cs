/*
 * Each test gets its own temp folder, which holds both the data store and the path the
 * content-type helper is told about. The test stores an image item, asks ContentTypeFactoryHelper
 * for that item's content type, and checks the result. For a JPEG, the content type is cast to
 * ILBCTRotate and turned, and the file is then read back to check its size and colours. For an
 * unregistered item type, both factory methods return null. The setup runs in a fixed order: make
 * the folder, import install settings, init the helper, then init the store.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using LBContentTypeLib;
using MDataStoreEngine;
using Nokia.MPlatform.MDataStore;
using Nokia.MPlatform.MItems;
using Nokia.NokiaPhotos.ClassLibrary;
using Nokia.NokiaPhotos.Utilities;
using NPCOMUtilityObjectsLib;
using Xunit;

namespace NokiaPhotos.Tests.Model
{
    /// <summary>
    /// Rotation as NPRotationController asks for it: the content type of a stored item from
    /// ContentTypeFactoryHelper, turned through ILBCTRotate. (The controller's own store update
    /// reads NPUIGlobals and the detail page, which are WPF and do not load under Mono.)
    /// </summary>
    public class RotationTests : IDisposable
    {
        private const string MdE = "http://sw.nokia.com/MdE";
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets a fresh, uniquely named
        /// folder.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "rotate-" + Guid.NewGuid().ToString("N"));
        private readonly INPConnectionInfo _info;
        private readonly IMDataStore _store = new MDataStoreClass();

        public RotationTests()
        {
            Directory.CreateDirectory(_dir);
            // the installed content types, as the installer registers them
            InstallSettings.Import();
            // MDataStorePath points at the same folder that _store is initialised on below, so the
            // helper and the store share one location.
            _info = new NPConnectionInfoClass { ApplicationName = "NokiaPhotos", MDataStorePath = _dir, RegistryKey = @"Software\Nokia\NokiaPhotos" };
            NPCTHelper.Init(_info);
            _store.Init(_dir);
        }

        public void Dispose()
        {
            // Closing the engines first releases their files, which lets the recursive delete
            // succeed.
            DataStoreEngine.CloseAll();
            Directory.Delete(_dir, true);
        }

        private IMItem StoredItem(string itemType, string file)
        {
            IMItem item = new MItemClass();
            item.SchemaType = "Image";
            item.Properties["ItemType", MdE] = itemType;
            item.Properties["URI", MdE] = file;
            _store.Add(item);
            // The item returned is the copy fetched back by a GUID query, not the object that was
            // added, so the factory sees what was stored.
            return (IMItem)_store.Get("Item", "Item.GUID = \"" + item.GUID + "\"", "")[0];
        }

        [Fact]
        public void TurningAStoredImageClockwise_TurnsItsFile()
        {
            string file = Path.Combine(_dir, "wide.jpg");
            // The picture is 40x20 with a red left half and a blue right half, so a quarter turn
            // clockwise should give 20x40 with red on top.
            using (Bitmap picture = new Bitmap(40, 20))
            using (Graphics g = Graphics.FromImage(picture))
            {
                g.FillRectangle(Brushes.Red, 0, 0, 20, 20);
                g.FillRectangle(Brushes.Blue, 20, 0, 20, 20);
                picture.Save(file, ImageFormat.Jpeg);
            }
            ContentTypeFactoryHelper factory = new ContentTypeFactoryHelper(false);
            factory.SetConnInfo(_info);

            ILBCTRotate rotate = Assert.IsAssignableFrom<ILBCTRotate>(factory.Create(StoredItem("image/jpeg", file), true));
            Assert.Equal(1, rotate.RotateType());
            // one step clockwise from upright: three counter-clockwise steps
            rotate.Rotate(3);

            // The bytes are read first, so the bitmap is built from memory instead of from the
            // file path.
            using (Bitmap turned = new Bitmap(new MemoryStream(File.ReadAllBytes(file))))
            {
                Assert.Equal(new Size(20, 40), turned.Size);
                // the left (red) half is now on top
                Assert.True(turned.GetPixel(10, 5).R > 200 && turned.GetPixel(10, 5).B < 60);
                Assert.True(turned.GetPixel(10, 35).B > 200 && turned.GetPixel(10, 35).R < 60);
            }
        }

        [Fact]
        public void ItemOfATypeNoContentTypeIsRegisteredFor_HasNoContentType()
        {
            ContentTypeFactoryHelper factory = new ContentTypeFactoryHelper(true);
            factory.SetConnInfo(_info);
            IMItem item = StoredItem("application/x-unknown", Path.Combine(_dir, "x.bin"));

            // Both Create and CreateForCapability are expected to return null for this type.
            Assert.Null(factory.Create(item, true));
            Assert.Null(factory.CreateForCapability(item, true));
        }
    }
}
