/*
 * Runs the first-run import of an old library against a small SQLite database written by
 * WriteOldStore, then checks what reaches the photo store. The constructor points
 * MDataStoreUtils.DataStoreInfo at store and keyword folders under a temporary folder for each
 * test, and installs a resource manager that answers every string id. The store that
 * MDataStoreUtils.DataStore opens therefore lives in that folder. RunImport initialises a
 * converter with that store and calls Work on the test thread. Dispose closes every store engine
 * and clears the SQLite connection pools, so the database files are released before the folder is
 * deleted. The Collection attribute keeps these tests from running at the same time as the others
 * that set this shared MDataStoreUtils state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using LBDomainObjectsLib;
using MDataStoreEngine;
using Mono.Data.Sqlite;
using Nokia.LifeblogLegacyLib;
using Nokia.MPlatform.MItems;
using Nokia.NokiaPhotos.DataStoreLib;
using NPCOMUtilityObjectsLib;
using Xunit;

namespace NokiaPhotos.Tests.Sync
{
    /// <summary>
    /// The first-run import of an old (legacy-store) library into the photo store, through
    /// LifeblogDBConverter as the program's import dialog runs it, over a small database written
    /// here in the tables the stand-in mapper reads.
    /// </summary>
    [Collection("MDataStoreUtils")]
    public class OldStoreImportTests : IDisposable
    {
        /// <summary>
        /// Namespace of the Title and other item properties read back from imported items.
        /// </summary>
        private const string MdE = "http://sw.nokia.com/MdE";
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "lb-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Shared through MDataStoreUtils.DataStoreInfo, so the static store helpers the tests call
        /// open the store under _dir.
        /// </summary>
        private readonly INPConnectionInfo _info;

        public OldStoreImportTests()
        {
            _info = new NPConnectionInfoClass();
            _info.ApplicationName = "Photos";
            _info.MDataStorePath = Path.Combine(_dir, "Store");
            _info.MSearchDataStorePath = Path.Combine(_dir, "Keywords");
            MDataStoreUtils.DataStoreInfo = _info;
            // The UI language the installer records.
            InstallSettings.Import();
            // The UI strings live in the WPF program; the import only needs some text for each.
            Nokia.NokiaPhotos.NPResources.NPResourceUtilities.ResourceMgr = new Strings();
        }

        /// <summary>
        /// The progress id gets a text with {0} and {1} placeholders, so formatting two values into
        /// it works. Every other id comes back as its own name.
        /// </summary>
        private class Strings : System.Resources.ResourceManager
        {
            public override string GetString(string name, System.Globalization.CultureInfo culture)
            {
                return name == "IDS_OLDDB_CONVERSION_PROGRESS" ? "{0} of {1}" : name;
            }
        }

        public void Dispose()
        {
            DataStoreEngine.CloseAll();
            SqliteConnection.ClearAllPools();
            Directory.Delete(_dir, true);
        }

        /// <summary>
        /// Writes the tables the converter reads and two objects. Object 1 points at beach.jpg,
        /// which is written to disk, and object 2 at gone.3gp, which never is. Object 1 also gets
        /// the keyword Holiday and an LBView row with view type 2. The database folder comes from
        /// the given path, so this method can write both the DataBase_2 layout and the DataBase
        /// layout.
        /// </summary>
        private void WriteOldStore(string databaseFile)
        {
            string lb = Path.Combine(_dir, "Lifeblog");
            Directory.CreateDirectory(Path.Combine(lb, "DataStore"));
            File.WriteAllText(Path.Combine(lb, "DataStore", "beach.jpg"), "jpeg");
            Directory.CreateDirectory(Path.GetDirectoryName(databaseFile));
            using (SqliteConnection db = new SqliteConnection("Data Source=" + databaseFile + ";Version=3"))
            {
                db.Open();
                string[] sql =
                {
                    "CREATE TABLE LBObject (LBObjectID INTEGER, LBObjectGUID TEXT, ObjectMimeType TEXT, FullPath TEXT, Name TEXT, ObjectTime TEXT, LastModifiedTime TEXT, Size INTEGER, IsFavorite INTEGER)",
                    "CREATE TABLE LBObjectKeyword (LBObjectID INTEGER, Keyword TEXT, KeywordType INTEGER)",
                    "CREATE TABLE LBView (LBObjectID INTEGER, ViewType INTEGER)",
                };
                foreach (string s in sql)
                    new SqliteCommand(s, db).ExecuteNonQuery();
                AddObject(db, 1, "0A6B2C3D-0000-4000-8000-000000000001", "image/jpeg", Path.Combine(lb, "DataStore", "beach.jpg"), "beach.jpg", "2006-05-01T10:00:00");
                AddObject(db, 2, "0A6B2C3D-0000-4000-8000-000000000002", "video/3gpp", Path.Combine(lb, "DataStore", "gone.3gp"), "gone.3gp", "2006-05-02T10:00:00");
                SqliteCommand kw = new SqliteCommand("INSERT INTO LBObjectKeyword VALUES (1, 'Holiday', 0)", db);
                kw.ExecuteNonQuery();
                new SqliteCommand("INSERT INTO LBView VALUES (1, 2)", db).ExecuteNonQuery();
            }
        }

        private static void AddObject(SqliteConnection db, int id, string guid, string mime, string path, string name, string time)
        {
            // One time value fills both ObjectTime and LastModifiedTime; Size is 4 and IsFavorite
            // is 0. Values go in as parameters, so paths with backslashes need no escaping in the
            // SQL text.
            SqliteCommand cmd = new SqliteCommand("INSERT INTO LBObject VALUES (@id, @guid, @mime, @path, @name, @time, @time, 4, 0)", db);
            cmd.Parameters.AddWithValue("@id", id);
            cmd.Parameters.AddWithValue("@guid", guid);
            cmd.Parameters.AddWithValue("@mime", mime);
            cmd.Parameters.AddWithValue("@path", path);
            cmd.Parameters.AddWithValue("@name", name);
            cmd.Parameters.AddWithValue("@time", time);
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Init receives null as its first argument, then the connection info, the store and the
        /// keyword store from MDataStoreUtils. Work runs synchronously with a new worker that
        /// reports progress and supports cancelling. Its return value is passed back unchanged for
        /// the test to inspect.
        /// </summary>
        private static object RunImport(LifeblogDBConverter converter)
        {
            converter.Init(null, MDataStoreUtils.DataStoreInfo, MDataStoreUtils.DataStore, MDataStoreUtils.KeywordDataStore);
            BackgroundWorker worker = new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
            return converter.Work(25, worker, new DoWorkEventArgs(25));
        }

        [Fact]
        public void OldStoreImport_AddsTheItemsWithTagsAndFavourites_AndReportsMissingFiles()
        {
            WriteOldStore(Path.Combine(_dir, "Lifeblog", "DataBase_2", "NokiaLifeblogDataBase.db3"));
            List<string> converted = new List<string>();
            LifeblogDBConverter converter = new LifeblogDBConverter(Path.Combine(_dir, "Lifeblog"));
            converter.ItemConverted += item => converted.Add((string)item.Properties["Title", MdE]);

            // Work returns an object array; the second element lists the source objects that were
            // not converted.
            object[] result = Assert.IsType<object[]>(RunImport(converter));

            List<ILBObject> notConverted = (List<ILBObject>)result[1];
            // Only object 2 is listed, because its file is missing. It is still stored as an item,
            // with FileMissing set to true.
            Assert.Equal(new[] { 2 }, notConverted.Select(o => o.LBObjectID));
            // The source GUIDs are written without braces, yet the item is found by the braced
            // form.
            IMItem beach = MDataStoreUtils.DataStore.Get("Item", "Item.GUID = \"{0A6B2C3D-0000-4000-8000-000000000001}\"", "").Cast<IMItem>().Single();
            Assert.Equal("beach.jpg", beach.Properties["Title", MdE]);
            Assert.Equal(true, MDataStoreUtils.DataStore.Get("Item", "Item.GUID = \"{0A6B2C3D-0000-4000-8000-000000000002}\"", "").Cast<IMItem>().Single().Properties["FileMissing", "http://www.nokia.com/Me2e/ns/datastore"]);
            Assert.Contains("beach.jpg", converted);
            IMItem tag = MDataStoreUtils.DataStore.Get("Tag", "", "").Cast<IMItem>().Single(t => (string)t.Properties["Title", MdE] == "Holiday");
            // The test accepts a link between the tag and the item in either direction.
            Assert.True(MDataStoreUtils.LinkExists(tag.GUID, beach.GUID, MDataStoreUtils.DataStore) || MDataStoreUtils.LinkExists(beach.GUID, tag.GUID, MDataStoreUtils.DataStore));
            // Object 1 is the only object with an LBView row, and the test expects a link from
            // this fixed GUID to its item.
            Assert.True(MDataStoreUtils.LinkExists("{11414624-bea4-48a8-b77a-a804b18736f3}", beach.GUID, MDataStoreUtils.DataStore));
        }

        [Fact]
        public void OldStoreImport_RunAgain_LinksANewItemToThePlaceStoredBefore()
        {
            string lb = Path.Combine(_dir, "Lifeblog"), database = Path.Combine(lb, "DataBase_2", "NokiaLifeblogDataBase.db3");
            WriteOldStore(database);
            // Adds a PlaceID column and one LBPlace row and gives object 1 place 1, so the first
            // import stores a location context for it.
            string[] sql =
            {
                "ALTER TABLE LBObject ADD COLUMN PlaceID INTEGER",
                "UPDATE LBObject SET PlaceID = 1 WHERE LBObjectID = 1",
                "CREATE TABLE LBPlace (PlaceID INTEGER, CellID INTEGER, LAC INTEGER, MCC INTEGER, MNC INTEGER, CellName TEXT, Country TEXT)",
                "INSERT INTO LBPlace VALUES (1, 42, 7, 244, 5, 'Centre', '')",
            };
            using (SqliteConnection db = new SqliteConnection("Data Source=" + database + ";Version=3"))
            {
                db.Open();
                foreach (string s in sql)
                    new SqliteCommand(s, db).ExecuteNonQuery();
            }
            RunImport(new LifeblogDBConverter(lb));

            // A picture taken later at the same cell.
            File.WriteAllText(Path.Combine(lb, "DataStore", "pier.jpg"), "jpeg");
            using (SqliteConnection db = new SqliteConnection("Data Source=" + database + ";Version=3"))
            {
                db.Open();
                // Object 3 reuses PlaceID 1. The second run must link it to the location context
                // stored by the first run, and Single below throws if a second context was added.
                SqliteCommand cmd = new SqliteCommand("INSERT INTO LBObject (LBObjectID, LBObjectGUID, ObjectMimeType, FullPath, Name, ObjectTime, LastModifiedTime, PlaceID) VALUES (3, '0A6B2C3D-0000-4000-8000-000000000003', 'image/jpeg', @path, 'pier.jpg', '2006-05-03T10:00:00', '2006-05-03T10:00:00', 1)", db);
                cmd.Parameters.AddWithValue("@path", Path.Combine(lb, "DataStore", "pier.jpg"));
                cmd.ExecuteNonQuery();
            }
            RunImport(new LifeblogDBConverter(lb));

            IMItem place = MDataStoreUtils.DataStore.Get("LocationContext", "", "").Cast<IMItem>().Single();
            Assert.True(MDataStoreUtils.LinkExists(place.GUID, "{0A6B2C3D-0000-4000-8000-000000000003}", MDataStoreUtils.DataStore) || MDataStoreUtils.LinkExists("{0A6B2C3D-0000-4000-8000-000000000003}", place.GUID, MDataStoreUtils.DataStore));
        }

        [Fact]
        public void OldStoreImport_Of1x_ReadsTheDatabaseInTheDataBaseFolder()
        {
            // Here the database sits in the DataBase folder with a .db extension rather than in
            // DataBase_2 with .db3, and LifeblogOldDBConverter reads the same tables.
            WriteOldStore(Path.Combine(_dir, "Lifeblog", "DataBase", "NokiaLifeblogDataBase.db"));

            object[] result = Assert.IsType<object[]>(RunImport(new LifeblogOldDBConverter(Path.Combine(_dir, "Lifeblog"))));

            // One object is not converted, namely object 2 whose file is missing.
            Assert.Single((List<ILBObject>)result[1]);
            Assert.Single(MDataStoreUtils.DataStore.Get("Item", "Item.GUID = \"{0A6B2C3D-0000-4000-8000-000000000001}\"", "").Cast<IMItem>());
        }
    }
}
