/*
 * Runs the photo program's data store end to end through the static MDataStoreUtils facade, on
 * real store files under a new temporary folder. The constructor hands connection info to
 * MDataStoreUtils before any test touches DataStore or KeywordDataStore. Dispose closes every
 * engine store before deleting the folder. Helpers add JPEG image items to the shared main store
 * and turn query results into GUID lists. The tests compare those lists against album links,
 * filtered and ordered queries, event sequences, query escaping and the keyword store's SQLite
 * file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using MDataStoreEngine;
using Nokia.MPlatform.MDataStore;
using Nokia.MPlatform.MItems;
using Nokia.NokiaPhotos.DataStoreLib;
using NPCOMUtilityObjectsLib;
using NPDatabaseLib;
using Xunit;

namespace NokiaPhotos.Tests.DataStore
{
    /// <summary>
    /// The data store as the photo program reaches it: through MDataStoreUtils. One class, as
    /// MDataStoreUtils keeps its stores in static fields.
    /// </summary>
    public class DataStoreTests : IDisposable
    {
        private const string MdE = "http://sw.nokia.com/MdE";
        private const string DsNs = "http://www.nokia.com/Me2e/ns/datastore";
        private const string NpNs = "http://www.nokia.com/nokiaphotos/ns/nokiaphotos";
        private const string EventNs = "http://www.nokia.com/Me2e/ns/datastore#event";
        private const string FavouritesGuid = "{11414624-bea4-48a8-b77a-a804b18736f3}";
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own folder name and
        /// starts on empty stores.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "ds-" + Guid.NewGuid().ToString("N"));

        public DataStoreTests()
        {
            Start();
        }

        public void Dispose()
        {
            // Closes the open stores first, so their files under the folder are released before
            // the recursive delete; the favourites test also pairs CloseAll with Start to simulate
            // a restart.
            DataStoreEngine.CloseAll();
            Directory.Delete(_dir, true);
        }

        /// <summary>What the program does at start (NPUIGlobals): hand the connection info to MDataStoreUtils.</summary>
        private void Start()
        {
            // Both paths lie inside the per-test folder; the keyword test later opens the database
            // file under the Keywords path directly, so that path must stay where the keyword
            // store writes.
            INPConnectionInfo info = new NPConnectionInfoClass();
            info.ApplicationName = "Photos";
            info.MDataStorePath = Path.Combine(_dir, "Main");
            info.MSearchDataStorePath = Path.Combine(_dir, "Keywords");
            // Setting this static points every later MDataStoreUtils call at these paths; calling
            // Start again after CloseAll reopens the same files.
            MDataStoreUtils.DataStoreInfo = info;
        }

        private static IMItem Image(string title, DateTime created, string folder)
        {
            // The item carries the four properties the queries below filter and sort on: title,
            // MIME type, creation date and folder.
            IMItem item = new MItemClass();
            item.SchemaType = "Image";
            item.Properties["Title", MdE] = title;
            item.Properties["ItemType", MdE] = "image/jpeg";
            item.Properties["CreationDate", MdE] = created;
            item.Properties["FolderPath", DsNs] = folder;
            // The store fills in the GUID on Add, which the favourites test checks is non-empty;
            // the same object is returned so callers can link to it.
            MDataStoreUtils.DataStore.Add(item);
            return item;
        }

        private static List<string> Guids(IMEnum items)
        {
            // Keeps the store's enumeration order, so an equality check on the list also checks
            // the query's ORDER BY.
            return items.Cast<IMItem>().Select(i => i.GUID).ToList();
        }

        [Fact]
        public void Favourites_AreFoundThroughTheAlbumLink_AndKeptAcrossARestart()
        {
            // Creates the two system albums; the favourites album is then addressed by the fixed
            // FavouritesGuid.
            MDataStoreUtils.CreateSystemAlbums("Favourites", "Latest");
            IMItem fav = Image("fav", new DateTime(2009, 1, 1), @"C:\Pics");
            IMItem other = Image("other", new DateTime(2009, 1, 2), @"C:\Pics");
            Assert.False(string.IsNullOrEmpty(fav.GUID));
            MDataStoreUtils.DataStore.Add(MDataStoreUtils.AddItemToAlbum(fav.GUID, FavouritesGuid));

            // Both items are passed with false, yet after the restart the linked item reads true
            // and the other false: the expected result follows the album link, not the flag passed
            // here.
            MDataStoreUtils.SetNPItemFavoriteState(new[] { fav.GUID, other.GUID }, false, null, null);

            // Closing every store and calling Start again makes the reads below come from the
            // files on disk rather than from objects held in memory.
            DataStoreEngine.CloseAll();
            Start();
            Assert.Equal(true, MDataStoreUtils.PopulateItem(fav.GUID, "Item*", null).Properties["Favorite", NpNs]);
            Assert.Equal(false, MDataStoreUtils.PopulateItem(other.GUID, "Item*", null).Properties["Favorite", NpNs]);
            // A second start reads the stored album Type back as a number and keeps both albums.
            MDataStoreUtils.CreateSystemAlbums("Favourites", "Latest");
            // Exactly two albums means the second call recognises the stored ones and adds none.
            Assert.Equal(2, MDataStoreUtils.DataStore.Get("Album").Count);
        }

        [Fact]
        public void Queries_FilterByDateTagFolderAndType_WithOrderCountAndDistinct()
        {
            IMDataStore ds = MDataStoreUtils.DataStore;
            // jan and jun differ in date and in the case of their folder spelling, which the path
            // and collation checks below rely on.
            IMItem jan = Image("jan", new DateTime(2009, 1, 1), @"C:\A");
            IMItem jun = Image("jun", new DateTime(2009, 6, 1), @"c:\a");
            IMItem y2010 = Image("2010", new DateTime(2010, 1, 1), @"C:\B");
            IMItem tag = MDataStoreUtils.CreateTag("sea");
            ds.Add(tag);
            ds.Add(MDataStoreUtils.CreateLinks(jan.GUID, new List<string> { tag.GUID }));
            ds.Add(MDataStoreUtils.CreateLinks(y2010.GUID, new List<string> { tag.GUID }));

            // The data layer's forms: OADate bound, tag link clause, newest first.
            string filter = "Item.CreationDate>=39814.5 AND (LINKS TO Item AS tagItem0 WHERE (" + MDataStoreUtils.MakeInQuery("tagItem0", "GUID", new List<string> { tag.GUID.ToUpper() }) + "))";
            // 39814.5 is noon on 1 January 2009 as an OLE Automation date, so jan (39814.0) falls
            // below it; of the two tagged images only y2010 passes both the date and the tag
            // clause. The tag GUID is upper-cased in the IN list and the match is expected to hold
            // anyway.
            Assert.Equal(new List<string> { y2010.GUID }, Guids(ds.Get("Item.GUID", filter, "ORDER BY Item.CreationDate DESC")));
            // All three images match the type; newest first gives y2010, jun, jan, and LIMIT 2
            // cuts off jan.
            Assert.Equal(new List<string> { y2010.GUID, jun.GUID }, Guids(ds.Get("Item.GUID", "Item.ItemType IN (\"image/jpeg\")", "Order By Item.CreationDate Desc LIMIT 2")));

            // An aggregate comes back as a single MEnumProperty whose value is keyed by the
            // aggregate text itself under the MdE namespace; Convert accepts whatever numeric type
            // the store returns.
            MEnumProperty count = (MEnumProperty)ds.Get("COUNT(Item.GUID)", "Item.ItemType = \"image/jpeg\"")[0];
            Assert.Equal(3, Convert.ToInt32(count["COUNT(Item.GUID)", MdE]));
            // C:\A and c:\a count as one path, reported in the spelling of the first image added,
            // so the three images yield two distinct paths.
            Assert.Equal(new List<string> { @"C:\A", @"C:\B" }, MDataStoreUtils.GetListOfDistinctPaths(new List<string> { "image/jpeg" }, ds));
            // The C# literal produces c:\\A in the query text, the query-language form of one
            // backslash; with the case-insensitive collation it matches both C:\A and c:\a.
            Assert.Equal(2, ds.Get("Item.GUID", "File.FolderPath = \"c:\\\\A\" COLLATE LocaleAware_NoCase").Count);
            // No album exists in this test, so a selection spanning Album and Item returns no rows
            // even though items exist.
            Assert.Equal(0, ds.Get("Album.Type, Item.Title").Count);
        }

        [Fact]
        public void Listeners_GetAddUpdateAndDeleteEvents_WithTheItemData()
        {
            IMDataStore ds = MDataStoreUtils.DataStore;
            List<IMItem> events = new List<IMItem>();
            ((MDataStore)ds).OnEvent += e => events.Add((IMItem)e);
            // OnEvent is reached through the concrete MDataStore type. Each event is itself an
            // item whose DataStoreEventType and Item properties, under the event namespace, hold
            // the kind of change and the affected item; these two accessors read them by event
            // index.
            Func<int, EMEventType> type = i => (EMEventType)events[i].Properties["DataStoreEventType", EventNs];
            Func<int, IMItem> item = i => (IMItem)events[i].Properties["Item", EventNs];

            IMItem img = Image("before", new DateTime(2009, 1, 1), @"C:\A");
            // The link into the favourites album raises its own add event, second in the expected
            // list.
            ds.Add(MDataStoreUtils.AddItemToAlbum(img.GUID, FavouritesGuid));
            IMItem stored = MDataStoreUtils.PopulateItem(img.GUID, "Item", ds);
            // Clearing Changed on the freshly read item leaves only the title change made next
            // pending when Update runs, which is why the update event carries Title alone.
            stored.Changed = false;
            MDataStoreUtils.ChangeStringPropertyIfNecessary(stored, "Title", MdE, "after");
            ds.Update(stored, EMDataStoreUpdateFlags.E_MDSDBLIB_UPDATE_NOLASTMODIFIED);
            // Deleting the image raises one removal for the image and another for its album link,
            // and leaves no Link behind.
            ds.Delete(stored);

            Assert.Equal(new List<EMEventType> { EMEventType.MDS_EVENT_ITEM_ADDED, EMEventType.MDS_EVENT_ITEM_ADDED, EMEventType.MDS_EVENT_ITEM_MODIFIED,
                EMEventType.MDS_EVENT_ITEM_REMOVED, EMEventType.MDS_EVENT_ITEM_REMOVED }, Enumerable.Range(0, events.Count).Select(type).ToList());
            // MDS_EVENT_ITEM_MODIFIED and EMEventType_Update both compare equal to the third
            // event's type, so the two names stand for the same value.
            Assert.Equal(EMEventType.EMEventType_Update, type(2));
            Assert.Equal("image/jpeg", item(0).Properties["ItemType", MdE]);
            // The link's FromGUID is the album, so AddItemToAlbum links from the album to the
            // item.
            Assert.Equal(FavouritesGuid, item(1).Properties["FromGUID", MdE]);
            // The update event carries only what changed; the delete removes the item's link too.
            Assert.Equal(new[] { "Title" }, item(2).Properties.Cast<IMProperty>().Select(p => p.Name));
            Assert.Equal(img.GUID, item(3).GUID);
            Assert.Equal("Link", item(4).SchemaType);
            Assert.Equal(0, ds.Get("Link").Count);
        }

        [Fact]
        public void QueryStrings_EscapedValuesMatch_MalformedQueriesThrow()
        {
            IMDataStore ds = MDataStoreUtils.DataStore;
            IMItem img = Image("say \"hi\" \\o/", DateTime.Now, @"C:\A");

            // QueryStringEscape makes the quotes and backslash in the title usable inside a
            // double-quoted query literal, and the escaped form matches the stored title exactly.
            string escaped = ds.Tools.QueryStringEscape("say \"hi\" \\o/");
            Assert.Equal(new List<string> { img.GUID }, Guids(ds.Get("Item", "Item.Title = \"" + escaped + "\"")));
            // The same title unescaped ends the literal early, which the parser rejects with a
            // COMException, as it does an unclosed parenthesis and ORDER without BY below.
            Assert.Throws<COMException>(() => ds.Get("Item", "Item.Title = \"say \"hi\" \\o/\""));
            Assert.Throws<COMException>(() => ds.Get("Item", "(Item.Title = \"x\"", ""));
            Assert.Throws<COMException>(() => ds.Get("Item", "", "ORDER Item.Title"));
        }

        [Fact]
        public void KeywordStore_IsASQLiteFile_ThatTheSearchSqlReads()
        {
            IMItem img = Image("beach", DateTime.Now, @"C:\A");
            // The keyword item gets its own GUID before the add, because the link below needs both
            // ends' GUIDs.
            IMItem keyword = new MItemClass();
            keyword.SchemaType = "SearchKeyword";
            keyword.GUID = MDataStoreUtils.NewGUID();
            keyword.Properties["Keyword", "http://www.nokia.com/nokiaphotos/ns/nokiaphotossearch"] = "beach";
            keyword.Properties["Type", "http://www.nokia.com/nokiaphotos/ns/nokiaphotossearch"] = 3;
            // Keyword and link go to the keyword store in one enumeration, apart from the main
            // store that holds the image.
            IMEnum add = new MEnumClass();
            add.Add(keyword);
            add.Add(MDataStoreUtils.CreateLink(keyword, img, "related"));
            MDataStoreUtils.KeywordDataStore.Add(add);

            NPDBSQLite3 db = new NPDBSQLite3Class();
            // The keyword store is read as a plain SQLite file at DataBase\MDataStore.db3 under
            // the Keywords path, without the store API.
            db.Open(Path.Combine(MDataStoreUtils.DataStoreInfo.MSearchDataStorePath, "DataBase\\MDataStore.db3"));
            // Finds items linked from keywords of type 3 whose text contains eac; "beach" matches,
            // and the link's ToGUID is the image because CreateLink ran from keyword to image.
            string search = "SELECT DISTINCT ToGUID FROM Link WHERE FromGUID IN (SELECT GUID FROM SearchKeyword WHERE SearchKeyword.Type IN (3) AND Keyword LIKE '%eac%')";
            Assert.Equal(new[] { img.GUID }, db.Execute(search).Cast<string>());
            MDataStoreUtils.KeywordDataStore.Delete(keyword);
            // The SQLite connection opened before the delete sees it, and the search comes back
            // empty once the keyword is gone.
            Assert.Empty(db.Execute(search));
            db.Close();
        }
    }
}
