using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using DataLibs.Tests;
using LBContentTypeLib;
using Nokia.MPlatform.MDataStore;
using Nokia.MPlatform.MItems;
using Nokia.NokiaPhotos.Controllers;
using Nokia.NokiaPhotos.DataStoreLib;
using Nokia.Photos;
using Xunit;

namespace NokiaPhotos.Tests.Organise
{
    /// <summary>
    /// 027 views and organise jobs, through the libraries beneath their WPF handlers: the
    /// data layer filters the views read and the MDataStoreUtils calls the album and tag
    /// controllers make. Each test gets a fresh store (DataLibsFixture: five images, the album
    /// "Trip" holding images 1 and 3, the tag "Holiday" on images 0 and 4).
    /// </summary>
    public class OrganiseJobsTests : IDisposable
    {
        private readonly DataLibsFixture f = new DataLibsFixture();

        public void Dispose()
        {
            f.Dispose();
        }

        private string AddItem(string itemType, DateTime created)
        {
            IMItem item = new MItemClass();
            item.GUID = MDataStoreUtils.NewGUID();
            item.SchemaType = "Image";
            item.Properties["ItemType", DataLibsFixture.MdE] = itemType;
            item.Properties["CreationDate", DataLibsFixture.MdE] = created;
            f.Store.Add(item, 0);
            return item.GUID;
        }

        private string AddCell(int cellId, int areaCode)
        {
            IMItem cell = new MItemClass();
            cell.GUID = MDataStoreUtils.NewGUID();
            cell.SchemaType = "LocationContext";
            cell.Properties["ItemType", DataLibsFixture.MdE] = "application/vnd.nokia.mde.locationcontext";
            cell.Properties["CellID", DataLibsFixture.MdE] = cellId;
            cell.Properties["LocationAreaCode", DataLibsFixture.MdE] = areaCode;
            f.Store.Add(cell, 0);
            return cell.GUID;
        }

        // ViewItemsFromNetworkAreaCommand -> NPDataLayerController.SetFilter(NetworkArea,
        // selection) -> DataLayer.SameNetworkArea.
        [Fact]
        public void ItemsFromTheSameNetworkAreaAreThoseLinkedToTheSelectedItemsCell()
        {
            string cell = AddCell(1201, 77);
            string sameCellAgain = AddCell(1201, 77);
            string otherCell = AddCell(1202, 77);
            f.Store.Add(MDataStoreUtils.CreateLink(f.Images[0], cell), 0);
            f.Store.Add(MDataStoreUtils.CreateLink(f.Images[2], sameCellAgain), 0);
            f.Store.Add(MDataStoreUtils.CreateLink(f.Images[3], otherCell), 0);

            INPDataLayer dataLayer = f.NewDataLayer();
            dataLayer.SameNetworkArea = new List<string> { f.Images[0] };

            Assert.Equal(new[] { f.Images[0], f.Images[2] }, dataLayer.GetItemGuidsSync(ENPSortTypes.CreationDate));
        }

        // A request whose job throws (a query the store rejects) still ends its worker
        // (NPDataLayerWorker), so the next request, which first waits for it, does not block.
        [Fact]
        public void AWorkerWhoseJobThrowsStillEnds()
        {
            ManualResetEvent ran = new ManualResetEvent(false);
            NPDataLayerWorker worker = new NPDataLayerWorker((NPDataLayer)f.NewDataLayer(), (dl, w, data) =>
            {
                ran.Set();
                throw new COMException("Malformed query");
            }, "failing");
            worker.Start();
            Assert.True(ran.WaitOne(5000));

            Assert.True(Task.Run(() => worker.Cancel(true)).Wait(5000), "the worker never ended");
        }

        // NPDataLayer.NPItemTypesUpdatedImpl restarts the albums and folders workers on each item
        // type change; a second Start waits for the run already going.
        [Fact]
        public void AWorkerStartedTwiceInQuickSuccessionRunsTheSecondJobOnlyAfterTheFirstHasEnded()
        {
            int active = 0, mostActive = 0, runs = 0;
            NPDataLayerWorker worker = new NPDataLayerWorker((NPDataLayer)f.NewDataLayer(), (dl, w, data) =>
            {
                int now = Interlocked.Increment(ref active);
                lock (this)
                {
                    mostActive = Math.Max(mostActive, now);
                }
                Thread.Sleep(300);
                Interlocked.Decrement(ref active);
                Interlocked.Increment(ref runs);
            }, "albums");
            worker.Start(true);
            worker.Start(true);

            Assert.True(SpinWait.SpinUntil(() => Volatile.Read(ref runs) == 2, 5000), "the second job never ran");
            Assert.Equal(1, mostActive);
        }

        // The timeline (PageTimeline.ItemCount) reads GetItemsCountSync right after each
        // GetItems request: first for an album, then with the album filter cleared.
        [Fact]
        public void TheItemCountAfterEachRequestIsThatOfTheCurrentFilter()
        {
            INPDataLayer dataLayer = f.NewDataLayer();
            dataLayer.AlbumGuid = f.AlbumGuid;
            DataLibsFixture.GetItemBatches(dataLayer, dl => dl.GetAllItems(Guid.Empty, DateTime.MinValue, ENPSortTypes.CreationDate, false, true));
            Assert.Equal(2, dataLayer.GetItemsCountSync());

            dataLayer.AlbumGuid = null;
            DataLibsFixture.GetItemBatches(dataLayer, dl => dl.GetAllItems(Guid.Empty, DateTime.MinValue, ENPSortTypes.CreationDate, false, true));
            Assert.Equal(5, dataLayer.GetItemsCountSync());
        }

        // The map shows an item by its coordinates and its location context (NPDataLayer). A
        // rename stores the title alone, and the store's update event carries only the title.
        [Fact]
        public void RenamingAGeotaggedItemKeepsItsLocation()
        {
            const string Geo = "http://www.w3.org/2003/01/geo/wgs84_pos#";
            IMItem coords = new MItemClass();
            coords.GUID = f.Images[2];
            coords.Properties["lat", Geo] = 60.17;
            coords.Properties["long", Geo] = 24.94;
            f.Store.Update(coords, 0);
            string place = AddCell(1201, 77);
            f.Store.Add(MDataStoreUtils.CreateLink(f.Images[2], place), 0);
            INPDataLayer dataLayer = f.NewDataLayer();
            DataLibsFixture.GetItemBatches(dataLayer, dl => dl.GetAllItems(Guid.Empty, DateTime.MinValue, ENPSortTypes.CreationDate, false, true));

            IMItem renamed = new MItemClass();
            renamed.GUID = f.Images[2];
            renamed.Properties["Title", DataLibsFixture.MdE] = "Old harbour";
            f.Store.Update(renamed, 0);
            renamed.SchemaType = "Image";
            dataLayer.OnDatastoreEvent(renamed, EMEventType.EMEventType_ItemUpdated);

            Assert.True(MDataStoreUtils.LinkExists(f.Images[2], place, f.Store));
        }

        // ViewItemsByDescriptionCommand: PageOrganise_R starts the title order at the title of
        // the item to select.
        [Fact]
        public void TheTitleOrderStartsAtTheSelectedItemWhoseTitleHasQuotes()
        {
            IMItem retitled = new MItemClass();
            retitled.GUID = f.Images[2];
            retitled.Properties["Title", DataLibsFixture.MdE] = "Old \"town\"";
            f.Store.Update(retitled, 0);
            INPDataLayer dataLayer = f.NewDataLayer();

            List<List<string>> batches = DataLibsFixture.GetItemBatches(dataLayer, dl =>
                dl.GetAllItems(Guid.Empty, "Old \"town\"", ENPSortTypes.Description, false, true));

            Assert.Equal(new[] { f.Images[2], f.Images[4] }, batches[0]);
        }

        // ViewItemsFromNetworkAreaCommand is enabled (NPMenuController.IsCommandEnabled) only for
        // a selection whose location context has network codes for the filter to match.
        [Fact]
        public void TheNetworkAreaCommandNeedsASelectedItemWithCellInformation()
        {
            IMItem noCodes = new MItemClass();
            noCodes.GUID = MDataStoreUtils.NewGUID();
            noCodes.SchemaType = "LocationContext";
            noCodes.Properties["ItemType", DataLibsFixture.MdE] = "application/vnd.nokia.mde.locationcontext";
            noCodes.Properties["Latitude", DataLibsFixture.MdE] = 60.17;
            f.Store.Add(noCodes, 0);
            f.Store.Add(MDataStoreUtils.CreateLink(f.Images[1], noCodes.GUID), 0);
            f.Store.Add(MDataStoreUtils.CreateLink(f.Images[0], AddCell(1201, 77)), 0);

            Assert.False(NPMenuController.HasNetworkArea(new List<string> { f.Images[1] }, f.Store));
            Assert.False(NPMenuController.HasNetworkArea(new List<string> { f.Images[2] }, f.Store));
            Assert.True(NPMenuController.HasNetworkArea(new List<string> { f.Images[0] }, f.Store));
        }

        // View > Item count (NPItemCountDialog) lists the counts of the content types
        // (NPCTFactoryClass.InformationWithCount) whose DisplayName is the text of a show/hide
        // check box of the main window.
        [Fact]
        public void TheItemCountDialogFindsEveryContentTypeAmongTheShowHideBoxes()
        {
            AddItem("video/mp4", DataLibsFixture.Day1);
            AddItem("video/mp4", DataLibsFixture.Day1);
            AddItem("text/plain", DataLibsFixture.Day1);
            string xaml = File.ReadAllText(Path.Combine(Path.GetDirectoryName(ThisFile()), "../../NokiaPhotos2/src/MainWindow.xaml"));
            List<string> shown = Regex.Matches(xaml, @"<CheckBox x:Name=""cb_\w+"" Content=""([^""]+)""").Cast<Match>().Select(m => m.Groups[1].Value).ToList();

            NPCTFactoryClass factory = new NPCTFactoryClass();
            factory.ConnectionInfo = f.Info;
            factory.DataStore = f.Store;
            Dictionary<string, int> counts = ((IMEnum)factory.InformationWithCount).Cast<ILBContentTypeInfo>().ToDictionary(t => t.DisplayName, t => t.ObjectCount);

            Assert.Equal(shown.OrderBy(n => n), counts.Keys.OrderBy(n => n));
            Assert.Equal(5, counts["Images"]);
            Assert.Equal(2, counts["Videos"]);
            Assert.Equal(1, counts["Text notes"]);
        }

        private static string ThisFile([CallerFilePath] string path = "")
        {
            return path;
        }

        // The show/hide combo -> NPItemTypeFilter.UpdateItemTypeFilter -> DataLayer.ItemTypes.
        [Fact]
        public void ShowingOnlyVideosHidesTheImages()
        {
            string video = AddItem("video/mp4", DataLibsFixture.Day1.AddDays(7));
            INPDataLayer dataLayer = f.NewDataLayer();
            NPItemTypes onlyVideos = new NPItemTypes(false);
            onlyVideos[ENPItemTypes.Video] = true;

            dataLayer.ItemTypes = onlyVideos;

            Assert.Equal(new[] { video }, dataLayer.GetItemGuidsSync(ENPSortTypes.CreationDate));
            Assert.Equal(1, dataLayer.GetItemsCountSync());
        }

        // RemoveFromAlbumCommand -> MDataStoreUtils.GetItemsLinkedToAlbums (only selected
        // items in the album count) -> NPPCAlbumSourceItem.RemoveAlbumItem (GetLinks, Delete).
        [Fact]
        public void RemovingFromAnAlbumTakesOutOnlyTheSelectedItemsItHolds()
        {
            List<string> selection = new List<string> { f.Images[1], f.Images[2] };
            List<string> inAlbum = MDataStoreUtils.GetItemsLinkedToAlbums(new List<string> { f.AlbumGuid }, selection, f.Store);
            Assert.Equal(new[] { f.Images[1] }, inAlbum);

            IMEnum links = new MEnumClass();
            foreach (string guid in inAlbum)
            {
                links.AddAll((MEnum)MDataStoreUtils.GetLinks(f.AlbumGuid, guid, f.Store));
            }
            f.Store.Delete(links);

            Assert.Equal(new[] { f.Images[3] }, MDataStoreUtils.GetLinksFrom(f.AlbumGuid, f.Store));
            INPDataLayer dataLayer = f.NewDataLayer();
            dataLayer.AlbumGuid = f.AlbumGuid;
            Assert.Equal(new[] { f.Images[3] }, dataLayer.GetItemGuidsSync(ENPSortTypes.CreationDate));
        }

        // A new album (NPPCItemSource.AddNewAlbum), a renamed tag
        // (NPTagController.OnRenameTag stores the tag item with its new title) and a removed tag
        // reach the source tree and the tag panel through the data layer events that
        // NPContentController relays from the store.
        [Fact]
        public void NewAlbumRenamedTagAndRemovedTagReachTheTreeAndTagPanelThroughTheDataLayer()
        {
            INPDataLayer dataLayer = f.NewDataLayer();
            List<string> newAlbums = new List<string>();
            List<string> renamedTags = new List<string>();
            List<string> deletedTags = new List<string>();
            dataLayer.OnNewAlbums += (layer, args) => newAlbums.AddRange(args.m_ItemGroups.Values.Select(ig => ig.Name));
            dataLayer.OnUpdatedContentTags += (layer, args) => renamedTags.AddRange(args.m_ItemGroups.Values.Select(ig => ig.Name));
            dataLayer.OnDeletedContentTags += (layer, args) => deletedTags.AddRange(args.m_ItemGroups.Keys);
            dataLayer.GetContentTagsSync();

            IMItem album = MDataStoreUtils.CreateAlbum("Summer");
            f.Store.Add(album, 0);
            dataLayer.OnDatastoreEvent(album, EMEventType.EMEventType_ItemAdded);

            IMItem renamed = new MItemClass();
            renamed.GUID = f.TagGuid;
            renamed.Properties["Title", DataLibsFixture.MdE] = "Vacation";
            f.Store.Update(renamed, 0);
            dataLayer.OnDatastoreEvent(renamed, EMEventType.EMEventType_ItemUpdated);
            IMItem tag = (IMItem)f.Store.Get("Item", "Item.GUID = \"" + f.TagGuid + "\"", "")[0];
            Assert.Equal("application/vnd.nokia.mde.tag", tag.Properties["ItemType", DataLibsFixture.MdE]);

            f.Store.Delete(tag);
            dataLayer.OnDatastoreEvent(tag, EMEventType.EMEventType_ItemDeleted);

            Assert.Equal(new[] { "Summer" }, newAlbums);
            Assert.Equal(new[] { "Vacation" }, renamedTags);
            Assert.Equal(new[] { f.TagGuid.ToLower() }, deletedTags);
        }

        // The data layer's item type filter (NPFilterController.ItemTypes) calls its Updated
        // handler when a type is switched on or off.
        [Fact]
        public void TheItemTypesUpdatedHandlerReadsTheNewValueOfTheSwitchedType()
        {
            NPItemTypes itemTypes = new NPItemTypes(true);
            bool? videosShownInHandler = null;
            itemTypes.Updated = t => videosShownInHandler = t[ENPItemTypes.Video];

            itemTypes[ENPItemTypes.Video] = false;

            Assert.Equal(false, videosShownInHandler);
        }

        // NPTagData.AddItemsFromGUIDs links only untagged items; RemoveTagCommand ->
        // NPTagController.RemoveTag first deletes every link to the tag.
        [Fact]
        public void TaggingLinksEachItemOnceAndARemovedTagLeavesNoLinks()
        {
            foreach (string guid in new[] { f.Images[0], f.Images[2] })
            {
                if (!MDataStoreUtils.LinkExists(guid, f.TagGuid, f.Store))
                {
                    f.Store.Add(MDataStoreUtils.CreateLink(guid, f.TagGuid), 0);
                }
            }
            Assert.Equal(new[] { f.Images[0], f.Images[2], f.Images[4] }, MDataStoreUtils.GetLinksTo(f.TagGuid, f.Store).OrderBy(g => Array.IndexOf(f.Images, g)));

            f.Store.Delete(MDataStoreUtils.GetLinksToEnum(f.TagGuid, f.Store));

            Assert.Empty(MDataStoreUtils.GetLinksTo(f.TagGuid, f.Store));
        }
    }
}
