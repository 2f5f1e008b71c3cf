/*
 * Checks what the data store derives when it is handed files, and that it sees items written by
 * another connection. Picture writes a tiny JPEG and, when asked, splices in a minimal EXIF block
 * carrying a date taken. The import test adds such files as items holding only their URI, reads
 * back type, title, size, dimensions and creation date, and queries them through a data layer
 * filtered by item type. The cross-connection test adds a movie from a second application domain
 * with its own store instance, then queries the fixture's store.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using DataLibs.Tests;
using MDataStoreEngine;
using Nokia.MPlatform.MDataStore;
using Nokia.MPlatform.MItems;
using Nokia.NokiaPhotos.DataStoreLib;
using Nokia.Photos;
using Xunit;

namespace NokiaPhotos.Tests.DataStore
{
    /// <summary>
    /// What the store does with the files added to it (027 NPFileImportController.ImportSingleFile
    /// hands it an item holding only the file's URI) and with another process's changes.
    /// </summary>
    public class StoreFileTests : IDisposable
    {
        private const string MdE = DataLibsFixture.MdE;
        /// <summary>
        /// Created per test instance; it supplies the root folder, the open store, its connection
        /// info, data layers and the GUIDs of images it already holds.
        /// </summary>
        private readonly DataLibsFixture f = new DataLibsFixture();

        public void Dispose()
        {
            f.Dispose();
        }

        /// <summary>A JPEG of 3x2 pixels, with an EXIF date taken when one is given.</summary>
        private string Picture(string name, string dateTaken)
        {
            MemoryStream jpeg = new MemoryStream();
            // GDI+ writes a baseline JPEG of 3 by 2 pixels; the EXIF segment is inserted after its
            // first two bytes, the start-of-image marker, and the rest of the file follows
            // unchanged.
            using (Bitmap b = new Bitmap(3, 2))
                b.Save(jpeg, ImageFormat.Jpeg);
            byte[] j = jpeg.ToArray();
            MemoryStream file = new MemoryStream();
            file.Write(j, 0, 2);
            if (dateTaken != null)
            {
                // APP1 "Exif": IFD0 points to the Exif IFD, which holds DateTimeOriginal (0x9003).
                MemoryStream tiff = new MemoryStream();
                BinaryWriter w = new BinaryWriter(tiff);
                // Little-endian TIFF header whose first IFD starts at offset 8.
                w.Write(Encoding.ASCII.GetBytes("II*\0")); w.Write(8);
                // IFD0 holds one 12-byte entry of type LONG whose value 26 is the Exif IFD's
                // offset: 8 header bytes plus 2 for the entry count, 12 for the entry and 4 for
                // the next-IFD link.
                w.Write((short)1); w.Write(unchecked((short)0x8769)); w.Write((short)4); w.Write(1); w.Write(26); w.Write(0);
                // The Exif IFD holds one ASCII entry of 20 bytes, a 19-character date plus its
                // terminator, stored at 44, which is 26 plus the same 18 bytes of IFD.
                w.Write((short)1); w.Write(unchecked((short)0x9003)); w.Write((short)2); w.Write(20); w.Write(44); w.Write(0);
                w.Write(Encoding.ASCII.GetBytes(dateTaken + "\0"));
                // The segment length counts its own two bytes and the six-byte Exif header as well
                // as the TIFF block: 2 + 6 + 64 = 72 for a 19-character date.
                int length = 2 + 6 + (int)tiff.Length;
                // The length is written high byte first, as JPEG segment lengths are.
                file.Write(new byte[] { 0xFF, 0xE1, (byte)(length >> 8), (byte)length }, 0, 4);
                file.Write(Encoding.ASCII.GetBytes("Exif\0\0"), 0, 6);
                file.Write(tiff.ToArray(), 0, (int)tiff.Length);
            }
            file.Write(j, 2, j.Length - 2);
            string path = Path.Combine(f.Root, name);
            File.WriteAllBytes(path, file.ToArray());
            return path;
        }

        // Jobs: import files and folders, drops, first-run import, folder watch
        // (NPFileImportController.ImportSingleFile -> DataStore.Add), then the views by type.
        [Fact]
        public void ImportedPicturesAndNote_GetWhatTheStoreReadsFromTheFile_AndAreFoundByType()
        {
            string taken = Picture("taken.jpg", "2008:07:15 10:20:30");
            string plain = Picture("plain.jpg", null);
            // Without EXIF the store has to fall back to the file's times; setting both to the
            // same moment makes the expected date hold whichever it reads.
            File.SetLastWriteTime(plain, new DateTime(2007, 3, 4, 5, 6, 7));
            File.SetCreationTime(plain, new DateTime(2007, 3, 4, 5, 6, 7));
            IMItem[] added = new[] { taken, plain }.Select(path =>
            {
                IMItem item = new MItemClass();
                item.GUID = MDataStoreUtils.NewGUID();
                item.Properties["URI", MdE] = path;
                // Each item carries only its URI; the store reads everything else from the file,
                // and the returned item, not the one passed in, holds the derived values.
                return (IMItem)f.Store.Add(item, EMDataStoreAddFlags.EMDataStoreAddFlagsPreserveOriginalLocation);
            }).ToArray();
            IMItem note = new MItemClass();
            note.Properties["ItemType", MdE] = "text/plain";
            note.Properties["Title", MdE] = "shopping";
            // A note has no file, yet the store is expected to give it a DateTime creation date
            // all the same.
            note = (IMItem)f.Store.Add(note, EMDataStoreAddFlags.EMDataStoreAddFlagsPreserveOriginalLocation);

            Assert.Equal(new DateTime(2008, 7, 15, 10, 20, 30), (DateTime)added[0].Properties["CreationDate", MdE]);
            Assert.Equal(new DateTime(2007, 3, 4, 5, 6, 7), (DateTime)added[1].Properties["CreationDate", MdE]);
            // Title is the file name without extension, width and height come back as longs, and
            // Size equals the file's length on disk.
            Assert.Equal(new object[] { "image/jpeg", "Image", "taken", 3L, 2L, (long)new FileInfo(taken).Length },
                new[] { added[0].Properties["ItemType", MdE], added[0].SchemaType, added[0].Properties["Title", MdE],
                        added[0].Properties["Width", MdE], added[0].Properties["Height", MdE], added[0].Properties["Size", MdE] });
            Assert.IsType<DateTime>(note.Properties["CreationDate", MdE]);

            INPDataLayer dataLayer = f.NewDataLayer();
            NPItemTypes images = new NPItemTypes(false);
            images[ENPItemTypes.Image] = true;
            dataLayer.ItemTypes = images;
            // Except drops the fixture's own images and keeps the remaining order, so the 2007
            // picture must come before the 2008 one in the creation-date sort.
            Assert.Equal(new[] { added[1].GUID, added[0].GUID }, dataLayer.GetItemGuidsSync(ENPSortTypes.CreationDate).Except(f.Images));
            NPItemTypes notes = new NPItemTypes(false);
            notes[ENPItemTypes.Note] = true;
            dataLayer.ItemTypes = notes;
            Assert.Equal(new[] { note.GUID }, dataLayer.GetItemGuidsSync(ENPSortTypes.CreationDate));
        }

        // Job: the movie program (026) adds its movie to the store, and the running photo
        // program finds it (-view <guid>); here the other process is another application domain.
        [Fact]
        public void AnItemAddedThroughAnotherConnection_IsFoundByTheRunningStore()
        {
            Assert.Empty(MDataStoreUtils.DataStore.Get("Item", "Item.Title = \"movie\"", ""));
            // The second domain gets the current domain's setup so it loads the same assemblies;
            // the store path reaches it through SetData.
            AppDomain other = AppDomain.CreateDomain("movie", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                other.SetData("store", f.Info.MDataStorePath);
                // DoCallBack runs the static AddMovie in the other domain, so no test instance has
                // to cross the domain boundary; the domain is unloaded even if the callback
                // throws.
                other.DoCallBack(AddMovie);
            }
            finally
            {
                AppDomain.Unload(other);
            }

            IMEnum found = MDataStoreUtils.DataStore.Get("Item", "Item.Title = \"movie\"", "");
            Assert.Equal("video/mp4", ((IMItem)found[0]).Properties["ItemType", MdE]);
        }

        private static void AddMovie()
        {
            MDataStoreClass store = new MDataStoreClass();
            // A separate store instance on the same path acts as the other program's connection.
            store.Init((string)AppDomain.CurrentDomain.GetData("store"), 0, "ElteVia");
            IMItem movie = new MItemClass();
            movie.Properties["Title", MdE] = "movie";
            movie.Properties["ItemType", MdE] = "video/mp4";
            store.Add(movie, 0);
            // Closes this domain's stores so their files are released before the domain is
            // unloaded.
            DataStoreEngine.CloseAll();
        }
    }
}
