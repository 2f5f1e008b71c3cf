/*
 * Exercises the data layer, the keyword index and search, and the options controller.
 * DataLibsFixture builds one store pair shared by every class in the DataLibs collection: five
 * images dated Day1 plus 0 to 4 days, an album holding images 3 and 1, an empty album, and a tag
 * linked to images 4 and 0, with every image indexed for keyword search. Tests query this fixture;
 * the index test deletes the item it adds. GetItemBatches turns the data layer's event-driven
 * GetItems calls into lists of GUID batches by collecting OnNewItems until BatchCompleted is
 * raised.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Nokia.MPlatform.MDataStore;
using Nokia.MPlatform.MItems;
using Nokia.NokiaPhotos.ClassLibrary;
using Nokia.NokiaPhotos.DataStoreLib;
using Nokia.NokiaPhotos.NPSearchLib;
using Nokia.Photos;
using NPCOMUtilityObjectsLib;
using Xunit;

namespace DataLibs.Tests
{
    /// <summary>
    /// One store pair opened as 027 NPUIGlobals opens it (MDataStoreUtils.DataStoreInfo, then
    /// DataStore and KeywordDataStore), with the content types registered in HKLM, five images on
    /// five days, an album holding two of them and a tag on two others.
    /// </summary>
    public sealed class DataLibsFixture : IDisposable
    {
        public const string MdE = "http://sw.nokia.com/MdE";
        /// <summary>
        /// Image i has CreationDate Day1 plus i days; every image gets the same import date, Day1
        /// plus 10 days.
        /// </summary>
        public static readonly DateTime Day1 = new DateTime(2009, 5, 1, 12, 0, 0);

        public readonly string Root = Path.Combine(Path.GetTempPath(), "datalibs-" + Guid.NewGuid().ToString("N"));
        public readonly INPConnectionInfo Info;
        public readonly IMDataStore Store;
        public readonly IMDataStore KeywordStore;
        /// <summary>
        /// Index i holds image i, so the array is in creation-date order.
        /// </summary>
        public readonly string[] Images = new string[5];
        public readonly string AlbumGuid;
        public readonly string EmptyAlbumGuid;
        public readonly string TagGuid;

        public DataLibsFixture()
        {
            NokiaPhotos.Tests.InstallSettings.Import();

            Info = new NPConnectionInfoClass
            {
                ApplicationName = "NokiaPhotos",
                MDataStorePath = Path.Combine(Root, "DataStore"),
                MSearchDataStorePath = Path.Combine(Root, "Keywords"),
                RegistryKey = @"Software\Nokia\NokiaPhotos",
            };
            Directory.CreateDirectory(Info.MDataStorePath);
            Directory.CreateDirectory(Info.MSearchDataStorePath);
            // Info is assigned before DataStore and KeywordDataStore are read.
            MDataStoreUtils.DataStoreInfo = Info;
            Store = MDataStoreUtils.DataStore;
            KeywordStore = MDataStoreUtils.KeywordDataStore;
            NPCTHelper.Init(Info);

            // The titles are the words keyword tests search for: "Beach" is only in image 0 and
            // "Sunset" only in image 4.
            string[] titles = { "Beach party", "Harbour", "Old town", "Market", "Sunset" };
            for (int i = 0; i < 5; i++)
            {
                IMItem image = new MItemClass();
                image.GUID = MDataStoreUtils.NewGUID();
                image.SchemaType = "Image";
                image.Properties["Title", MdE] = titles[i];
                image.Properties["ItemType", MdE] = "image/jpeg";
                image.Properties["URI", MdE] = "/photos/img" + i + ".jpg";
                image.Properties["CreationDate", MdE] = Day1.AddDays(i);
                image.Properties["ImportDate", "http://www.nokia.com/Me2e/ns/datastore"] = Day1.AddDays(10);
                Store.Add(image, 0);
                Images[i] = image.GUID;
            }

            AlbumGuid = MDataStoreUtils.NewGUID();
            Store.Add(MDataStoreUtils.CreateAlbum("Trip", AlbumGuid), 0);
            // Added as image 3 then image 1; the album test expects 1 then 3, so results follow
            // date order and not the order of adding.
            Store.Add(MDataStoreUtils.AddItemToAlbum(Images[3], AlbumGuid), 0);
            Store.Add(MDataStoreUtils.AddItemToAlbum(Images[1], AlbumGuid), 0);
            EmptyAlbumGuid = MDataStoreUtils.NewGUID();
            Store.Add(MDataStoreUtils.CreateAlbum("Empty", EmptyAlbumGuid), 0);

            IMItem tag = MDataStoreUtils.CreateTag("Holiday");
            Store.Add(tag, 0);
            TagGuid = tag.GUID;
            // links run item -> tag (027 NPTagData)
            Store.Add(MDataStoreUtils.CreateLink(Images[4], TagGuid), 0);
            // Links are added for image 4 and then image 0; the tag test expects 0 then 4, in date
            // order.
            Store.Add(MDataStoreUtils.CreateLink(Images[0], TagGuid), 0);

            // as 027 NPSearchController indexes the items
            INPKeywordManager manager = NPKeywordMgrFactory.CreateKeywordManager(Store, KeywordStore, Info);
            foreach (string guid in Images)
            {
                // Each image is read back from the store by GUID and handed to the index, so the
                // index sees the item as stored.
                manager.ItemAdded((IMItem)Store.Get("Item", "Item.GUID = \"" + guid + "\"", "")[0]);
            }
        }

        /// <summary>
        /// A data layer as 027 NPUIGlobals.DataLayer creates it.
        /// </summary>
        public INPDataLayer NewDataLayer()
        {
            // Built with the current thread's culture and initialised with the fixture's Info.
            INPDataLayer dataLayer = new NPDataLayer(MDataStoreUtils.DataStore, MDataStoreUtils.KeywordDataStore, Thread.CurrentThread.CurrentCulture);
            dataLayer.Init(Info);
            return dataLayer;
        }

        /// <summary>
        /// Runs GetItems and collects the GUIDs of each OnNewItems batch until BatchCompleted.
        /// </summary>
        public static List<List<string>> GetItemBatches(INPDataLayer dataLayer, Func<INPDataLayer, Guid> getItems)
        {
            // Batches are locked because the completion wait implies events arrive on another
            // thread.
            List<List<string>> batches = new List<List<string>>();
            ManualResetEvent completed = new ManualResetEvent(false);
            dataLayer.OnNewItems += (layer, args) =>
            {
                lock (batches)
                {
                    // Each batch keeps its items' GUIDs in the order the event delivered them.
                    batches.Add(args.m_Items.Cast<IMItem>().Select(item => item.GUID).ToList());
                }
            };
            dataLayer.OnInfo += (guid, info) =>
            {
                if (info == ENPDataLayerInfo.BatchCompleted)
                {
                    completed.Set();
                }
            };
            getItems(dataLayer);
            // Waits up to 20 seconds; the message names the failure if BatchCompleted never comes.
            Assert.True(completed.WaitOne(20000), "GetItems did not complete");
            lock (batches)
            {
                // Empty batches are dropped, so batches[0] is the first batch that holds items and
                // a query with no matches yields an empty list.
                return batches.Where(b => b.Count > 0).ToList();
            }
        }

        public void Dispose()
        {
            try
            {
                // Errors while deleting are swallowed, so a file still held open cannot fail the
                // run.
                Directory.Delete(Root, true);
            }
            catch (Exception)
            {
            }
        }
    }

    /// <summary>
    /// xUnit creates one DataLibsFixture for all classes marked with this collection name and runs
    /// those classes one after another.
    /// </summary>
    [CollectionDefinition("DataLibs")]
    public class DataLibsCollection : ICollectionFixture<DataLibsFixture>
    {
    }

    [Collection("DataLibs")]
    public class DataLayerTests
    {
        private readonly DataLibsFixture f;

        public DataLayerTests(DataLibsFixture fixture)
        {
            f = fixture;
        }

        [Fact]
        public void TimelineFromADateGivesLaterItemsAscendingThenEarlierItemsDescending()
        {
            INPDataLayer dataLayer = f.NewDataLayer();
            List<List<string>> batches = DataLibsFixture.GetItemBatches(dataLayer, dl =>
                dl.GetItems(ENPGetItemsType.ENPGetItemsType_Initial, 100, Guid.Empty, DataLibsFixture.Day1.AddDays(2), ENPSortTypes.ENPSortTypes_CreationDate, true));

            Assert.Equal(new[] { f.Images[2], f.Images[3], f.Images[4] }, batches[0]);
            Assert.Equal(new[] { f.Images[1], f.Images[0] }, batches[1]);
        }

        [Fact]
        public void AlbumFilterGivesTheAlbumItemsInDateOrder()
        {
            INPDataLayer dataLayer = f.NewDataLayer();
            dataLayer.AlbumGuid = f.AlbumGuid;

            // Images 1 then 3 by creation date, although 3 was added to the album first.
            Assert.Equal(new[] { f.Images[1], f.Images[3] }, dataLayer.GetItemGuidsSync(ENPSortTypes.CreationDate));
            Assert.Equal(2, dataLayer.GetItemsCountSync());
        }

        [Fact]
        public void TagFilterGivesTheTaggedItemsAndTakesANewlyTaggedItemLive()
        {
            INPDataLayer dataLayer = f.NewDataLayer();
            dataLayer.GetContentTagsSync();
            // An outer list of inner lists; here one group with the single fixture tag.
            dataLayer.TagGuids = new List<List<string>> { new List<string> { f.TagGuid } };

            List<List<string>> batches = DataLibsFixture.GetItemBatches(dataLayer, dl =>
                dl.GetAllItems(Guid.Empty, DateTime.MinValue, ENPSortTypes.CreationDate, false, true));
            // The batches are flattened, so the check holds however the items are split into
            // batches.
            Assert.Equal(new[] { f.Images[0], f.Images[4] }, batches.SelectMany(b => b));

            // 027 NPContentController relays the store's add event of a new item -> tag link.
            List<string> added = new List<string>();
            dataLayer.OnNewItems += (layer, args) => added.AddRange(args.m_Items.Cast<IMItem>().Select(item => item.GUID));
            IMItem link = MDataStoreUtils.CreateLink(f.Images[2], f.TagGuid);
            link.GUID = MDataStoreUtils.NewGUID();
            // The link is never added to the store; the event alone makes the layer report image 2
            // under the active tag filter.
            dataLayer.OnDatastoreEvent(link, EMEventType.MDS_EVENT_ITEM_ADDED);

            Assert.Equal(new[] { f.Images[2] }, added);
        }

        [Fact]
        public void AFilterThatMatchesNothingGivesNoItemsAndACountOfZero()
        {
            INPDataLayer dataLayer = f.NewDataLayer();
            // No item has this word: the count is 0, the GUID list is empty, and GetItemBatches
            // returns an empty list, though BatchCompleted must still be raised or its wait fails.
            dataLayer.Keywords = "nosuchword";

            Assert.Equal(0, dataLayer.GetItemsCountSync());
            Assert.Empty(dataLayer.GetItemGuidsSync(ENPSortTypes.CreationDate));
            Assert.Empty(DataLibsFixture.GetItemBatches(dataLayer, dl =>
                dl.GetAllItems(Guid.Empty, DateTime.MinValue, ENPSortTypes.CreationDate, false, true)));
        }
    }

    [Collection("DataLibs")]
    public class KeywordSearchTests
    {
        private readonly DataLibsFixture f;

        public KeywordSearchTests(DataLibsFixture fixture)
        {
            f = fixture;
        }

        [Fact]
        public void IndexedItemsAreFoundByWordAndTagAndSuggestedByPrefix()
        {
            INPKeywordSearch search = NPKeywordMgrFactory.CreateNPKeywordSuggestions(f.Store, f.KeywordStore, f.Info);

            // Lowercase "beach" finds the title "Beach party", so matching ignores case.
            Assert.Equal(new[] { f.Images[0] }, search.Search("beach"));
            // The tag's name is indexed for both tagged images; the order of results is not fixed,
            // so both sides are sorted.
            Assert.Equal(new[] { f.Images[0], f.Images[4] }.OrderBy(g => g), search.Search("holiday").OrderBy(g => g));
            // Two words narrow the result to items matching both: only image 4 has the tag and the
            // title Sunset.
            Assert.Equal(new[] { f.Images[4] }, search.Search("holiday sunset"));

            List<string> suggestions = null;
            ManualResetEvent completed = new ManualResetEvent(false);
            object state = new object();
            search.GetSuggestionListCompleted += (sender, e) =>
            {
                // UserState is compared so that only the completion of this call is taken.
                if (e.UserState == state)
                {
                    suggestions = e.Result;
                    completed.Set();
                }
            };
            search.GetSuggestionListAsync("ho", 20, state);
            Assert.True(completed.WaitOne(20000));
            Assert.Contains("holiday", suggestions);
            // Every suggestion, not only "holiday", must start with the prefix, ignoring case.
            Assert.All(suggestions, s => Assert.StartsWith("ho", s, StringComparison.OrdinalIgnoreCase));
        }
    }

    [Collection("DataLibs")]
    public class KeywordIndexTests
    {
        private readonly DataLibsFixture f;

        public KeywordIndexTests(DataLibsFixture fixture)
        {
            f = fixture;
        }

        [Fact]
        public void ARenamedItemIsFoundByItsNewTitleOnlyAndADeletedItemNoMore()
        {
            INPKeywordManager manager = NPKeywordMgrFactory.CreateKeywordManager(f.Store, f.KeywordStore, f.Info);
            // The manager object is also the search, so searches see its updates directly.
            INPKeywordSearch search = (INPKeywordSearch)manager;
            IMItem item = new MItemClass();
            item.GUID = MDataStoreUtils.NewGUID();
            item.SchemaType = "Image";
            item.Properties["Title", DataLibsFixture.MdE] = "Lighthouse";
            item.Properties["ItemType", DataLibsFixture.MdE] = "image/jpeg";
            item.Properties["CreationDate", DataLibsFixture.MdE] = new DateTime(2001, 1, 1);
            f.Store.Add(item, 0);
            manager.ItemAdded(item);

            item.Properties["Title", DataLibsFixture.MdE] = "Windmill";
            manager.ItemUpdated(item);
            // After the update the old title no longer finds the item.
            Assert.Empty(search.Search("lighthouse"));
            Assert.Equal(new[] { item.GUID }, search.Search("windmill"));

            f.Store.Delete(item);
            // Removed from both the store and the index, so the shared fixture is left as it was.
            manager.ItemDeleted(item);
            Assert.Empty(search.Search("windmill"));
        }
    }

    [Collection("DataLibs")]
    public class KeywordDateSearchTests
    {
        private readonly DataLibsFixture f;

        public KeywordDateSearchTests(DataLibsFixture fixture)
        {
            f = fixture;
        }

        [Theory]
        [InlineData("en-GB", 1)]   // 2 May 2009
        [InlineData("en-US", -1)]  // 5 February 2009: no item
        public void ANumericDateIsReadInTheCultureDateOrder(string culture, int expectedImage)
        {
            CultureInfo old = Thread.CurrentThread.CurrentCulture;
            NPKeywordManager manager;
            try
            {
                // Only the construction runs under the test culture; Search later runs under the
                // old culture yet results differ, so the date order is fixed when the manager is
                // created.
                Thread.CurrentThread.CurrentCulture = new CultureInfo(culture);
                manager = new NPKeywordManager();
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = old;
            }
            manager.Init(f.Store, f.KeywordStore, f.Info);

            // "2 5 2009" read day first gives Day1 plus 1 day, image 1; read month first it gives
            // a day with no image.
            List<string> found = manager.Search("2 5 2009");
            // A negative expectedImage means an empty result.
            Assert.Equal(expectedImage < 0 ? new string[0] : new[] { f.Images[expectedImage] }, found);
        }
    }

    public class OptionsControllerTests
    {
        [Fact]
        public void OptionsRoundTripThroughTheRegistry()
        {
            // Works on the real registry settings, so the original values are saved first.
            NPOptionsController options = new NPOptionsController();
            options.Init();
            bool oldDelete = options.DeleteAlsoFromDisk;
            NPOptionsController.ENPCoordinateFormat oldFormat = options.CoordinateFormat;
            try
            {
                options.CoordinateFormat = NPOptionsController.ENPCoordinateFormat.DegMinSec;
                // the setter saves the whole option set
                options.DeleteAlsoFromDisk = !oldDelete;

                // A fresh controller reads the settings back, which shows they were written.
                NPOptionsController reread = new NPOptionsController();
                reread.Init();
                Assert.Equal(!oldDelete, reread.DeleteAlsoFromDisk);
                Assert.Equal(NPOptionsController.ENPCoordinateFormat.DegMinSec, reread.CoordinateFormat);
            }
            finally
            {
                // The finally block restores the saved values even when an assert fails.
                options.CoordinateFormat = oldFormat;
                options.DeleteAlsoFromDisk = oldDelete;
            }
        }
    }
}
