/*
 * Builds a per-test photo store and a phone kept as a folder, then drives phone discovery through
 * NPDeviceManager, imports through the sync manager, browsing of the phone's remote store, and
 * copying to the phone. The subclass picks the phone's TransferTypes, which selects the File, MDS
 * or Lifeblog path. The constructor writes the store info, the installed settings, the phone
 * folder and its phone.xml. ConnectPhone waits for this test's serial to be announced, and Import
 * blocks until the finished event. All three classes share the "MDataStoreUtils" xUnit collection,
 * so their tests do not run in parallel against the static managers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using MDataStoreEngine;
using Nokia.MPlatform.MDataStore;
using Nokia.MPlatform.MItems;
using Nokia.MPlatform.MRemoteDataStore;
using Nokia.MPlatform.MTransfer;
using Nokia.NokiaPhotos.ClassLibrary;
using Nokia.NokiaPhotos.DataStoreLib;
using Nokia.NokiaPhotos.NPSyncLib;
using NPCOMUtilityObjectsLib;
using Xunit;

namespace NokiaPhotos.Tests.Sync
{
    /// <summary>
    /// Phones as the photo program finds them (NPDeviceManager, over the transfer factory and the
    /// phone-folder stand-in) and the plain file import from a phone into the store. One class,
    /// as the device manager, the manager factory and MDataStoreUtils are static.
    /// </summary>
    public abstract class PhoneTestsBase : IDisposable
    {
        /// <summary>
        /// Namespace passed as the second index of Properties for the item fields the tests read
        /// and write: Title, URI, ItemType and CreationDate.
        /// </summary>
        protected const string MdE = "http://sw.nokia.com/MdE";
        /// <summary>
        /// Namespace for the phone's configuration properties, which are serialised into phone.xml
        /// by the constructor.
        /// </summary>
        private const string CfgNs = "http://www.nokia.com/Me2e/ns/transfer#config";
        /// <summary>
        /// xUnit makes a new instance per test, so each test gets its own folder, and the store,
        /// keywords, phones and sync folders all live under it so Dispose can delete it whole.
        /// </summary>
        protected readonly string _dir = Path.Combine(Path.GetTempPath(), "sync-" + Guid.NewGuid().ToString("N"));
        private readonly string _serial;

        protected PhoneTestsBase(string transferTypes)
        {
            // Eight hex characters from a new Guid make the serial unique per test, so
            // ConnectPhone's filter ignores any other phone that is announced.
            _serial = "3544" + Guid.NewGuid().ToString("N").Substring(0, 8);
            INPConnectionInfo info = new NPConnectionInfoClass();
            info.ApplicationName = "Photos";
            info.MDataStorePath = Path.Combine(_dir, "Store");
            info.MSearchDataStorePath = Path.Combine(_dir, "Keywords");
            // This is static state on MDataStoreUtils, shared by every class in the collection,
            // and it is set before NPCTHelper.Init and before any store use in the tests.
            MDataStoreUtils.DataStoreInfo = info;

            // The content types and the phone stand-in's registration, as the installer writes them,
            // with the phones in this test's folder.
            InstallSettings.Import(Path.Combine(_dir, "Phones"));
            NPCTHelper.Init(info);

            // A phone with a memory card holding two pictures, a video and a text file.
            string phone = Path.Combine(_dir, "Phones", "N95");
            // Four files go on card E: two pictures (one in a nested folder), a video and a text
            // file. The import tests expect three items (a, b, clip), so the text file is expected
            // to be left out.
            Directory.CreateDirectory(Path.Combine(phone, "E", "Images", "2009"));
            File.WriteAllText(Path.Combine(phone, "E", "Images", "2009", "a.jpg"), "picture a");
            File.WriteAllText(Path.Combine(phone, "E", "Images", "b.jpg"), "picture bb");
            File.WriteAllText(Path.Combine(phone, "E", "clip.mp4"), "video");
            File.WriteAllText(Path.Combine(phone, "E", "notes.txt"), "text");
            // The configuration is written last. TransferTypes comes from the subclass: "storage",
            // "sync,storage" and "lifeblog,storage" are expected to report File, MDS and Lifeblog
            // respectively.
            IMItem config = new MItemClass();
            config.Properties["SerialNumber", CfgNs] = _serial;
            config.Properties["Model", CfgNs] = "N95";
            config.Properties["ProductCode", CfgNs] = "0536451";
            config.Properties["Name", CfgNs] = "My N95";
            config.Properties["TransferTypes", CfgNs] = transferTypes;
            File.WriteAllText(Path.Combine(phone, "phone.xml"), config.ToString(0));
        }

        /// <summary>
        /// Resolves segments under the phone folder, e.g. PhoneFile("E", "Images", "b.jpg") gives
        /// _dir/Phones/N95/E/Images/b.jpg; the tests use it to check which files remain on the
        /// phone.
        /// </summary>
        protected string PhoneFile(params string[] path)
        {
            return Path.Combine(Path.Combine(_dir, "Phones", "N95"), Path.Combine(path));
        }

        public void Dispose()
        {
            // The phone folder goes first, before the device manager re-runs Init and the stores
            // are closed. The rest of _dir, including the store folders, is deleted only after
            // DataStoreEngine.CloseAll.
            Directory.Delete(Path.Combine(_dir, "Phones"), true);
            NPDeviceManager.Init();
            DataStoreEngine.CloseAll();
            Directory.Delete(_dir, true);
        }

        /// <summary>
        /// The phone as the device manager reports it: at the program's start (Init), or when
        /// plugIn connects it later (the phone stand-in's device event).
        /// </summary>
        protected INPSyncDevice ConnectPhone(Action plugIn = null)
        {
            INPSyncDevice found = null;
            ManualResetEvent seen = new ManualResetEvent(false);
            // The handler keeps only the device whose serial matches this test's phone, stores it
            // in the captured local, then releases the wait.
            DeviceEventDelegate added = d => { if (((INPDevice)d).SerialNumber == _serial) { found = (INPSyncDevice)d; seen.Set(); } };
            // The handler is subscribed before plugIn or Init runs, so an announcement raised
            // during either call is not missed.
            NPDeviceManager.DeviceAddedEvent += added;
            if (plugIn != null)
                plugIn();
            else
                NPDeviceManager.Init();
            // The wait's result is ignored; on a timeout, found stays null and Assert.NotNull
            // fails. The handler is removed first, so a failed test does not leave it attached to
            // the static event.
            seen.WaitOne(10000);
            NPDeviceManager.DeviceAddedEvent -= added;
            Assert.NotNull(found);
            return found;
        }

        /// <summary>Runs the import as NPSyncController does and returns the finished event's result.</summary>
        protected static NPSynchronizationResult Import(INPSyncDevice device, Action<INPSynchronizationManager> onProgress)
        {
            // The manager is chosen from the device itself; the MDS tests use the overload that
            // takes phone.TransferType instead.
            INPSynchronizationManager mgr = NPSyncManagerFactory.SyncMgrFactory.CreateSyncMgr(device);
            mgr.Init(MDataStoreUtils.DataStore);
            NPSynchronizationResult result = null;
            ManualResetEvent done = new ManualResetEvent(false);
            // Progress events call onProgress with the manager, which is how the cancel test calls
            // CancelSync during the run. The finished event hands over the result and releases
            // Import.
            NPSynchronizationDelegate handler = (type, item) =>
            {
                if (type == ENPSynchronizationEventType.SynchronizationProgress && onProgress != null)
                    onProgress(mgr);
                if (type == ENPSynchronizationEventType.SynchronizationFinished)
                {
                    // The run's outcome arrives as a property of the finished event's item, under
                    // the sync schema's internal namespace.
                    result = (NPSynchronizationResult)item.Properties[NPConstants.SYNC_EVENT_PARAMETER_SYNCRESULT, NPConstants.NPSYNC_SCHEMA_INTERNALURI];
                    done.Set();
                }
                return null;
            };
            // Subscribed before Synchronize, so a finished event raised early is still caught.
            mgr.SynchronizationEvent += handler;
            try
            {
                // Every test that runs a sync uses the ToPC direction, including the copy-to-phone
                // tests, which still read AddedToMC from this result.
                mgr.Synchronize(device, ENPSynchronizationDirection.ToPC, null);
                // The managers' Synchronize returns at once; the run goes on in the background.
                Assert.True(done.WaitOne(20000), "the import did not finish");
            }
            finally
            {
                // The handler is removed in finally, so a timed-out run does not keep calling this
                // closure in later tests.
                mgr.SynchronizationEvent -= handler;
            }
            return result;
        }

        /// <summary>The options' sync folders, set on a store as the controllers' ConfigureDSPaths does.</summary>
        protected void ConfigureSyncFolders(IMDataStore ds)
        {
            // The options are saved before ConfigureDSPaths runs. The tests then expect imported
            // files under these folders, e.g. _dir/Pictures/a.jpg and _dir/Videos/clip.mp4.
            NPOptionsController options = new NPOptionsController();
            options.Init();
            options.SyncImageFolder = Path.Combine(_dir, "Pictures");
            options.SyncVideoFolder = Path.Combine(_dir, "Videos");
            options.SaveData();
            Assert.True(NPUtilities.ConfigureDSPaths(ds, new[] { "Image", "Video" }));
        }

        protected IMItem AddPicture(string title)
        {
            // The file's content equals the title, so the copy-to-phone tests can identify the
            // phone copy by reading it, e.g. "x" for x.jpg.
            string file = Path.Combine(_dir, title + ".jpg");
            File.WriteAllText(file, title);
            IMItem picture = new MItemClass();
            picture.SchemaType = "Image";
            picture.Properties["Title", MdE] = title;
            picture.Properties["ItemType", MdE] = "image/jpeg";
            picture.Properties["URI", MdE] = file;
            // The item returned by Add is returned, rather than the one built here; callers use
            // its GUID for queries and links.
            return (IMItem)MDataStoreUtils.DataStore.Add(picture);
        }

        protected static List<string> StoredTitles()
        {
            // Items without a Title are dropped, and the rest are sorted, so tests can compare
            // against a fixed array regardless of the store's order.
            return MDataStoreUtils.DataStore.Get("Item", "", "").Cast<IMItem>()
                .Select(i => i.Properties["Title", MdE] as string).Where(t => t != null).OrderBy(t => t).ToList();
        }
    }

    [Collection("MDataStoreUtils")]
    public class PhoneImportTests : PhoneTestsBase
    {
        /// <summary>
        /// "storage" alone makes the phone report the File transfer type, which the first test
        /// checks.
        /// </summary>
        public PhoneImportTests() : base("storage")
        {
        }

        [Fact]
        public void FileImport_CopiesThePhonesPicturesAndVideosIntoTheStore_Once()
        {
            INPSyncDevice phone = ConnectPhone();
            Assert.Equal(ENPTransferType.File, phone.TransferType);

            NPSynchronizationResult result = Import(phone, null);

            Assert.Equal(ENPSynchronizationStatus.Completed, result.status);
            // Three items are expected from four files: a.jpg from the nested folder, b.jpg and
            // clip.mp4, but not notes.txt.
            Assert.Equal(3, result.AddedToPC.Count);
            Assert.Equal(new[] { "a", "b", "clip" }, StoredTitles());
            IMItem a = result.AddedToPC.Cast<IMItem>().Single(i => (string)i.Properties["Title", MdE] == "a");
            Assert.Equal("picture a", File.ReadAllText((string)a.Properties["URI", MdE]));
            // No removal setting is set, so the import leaves the phone's files in place.
            Assert.True(File.Exists(PhoneFile("E", "Images", "b.jpg")));

            // The same files again (same name and size) are not imported twice.
            NPSynchronizationResult again = Import(phone, null);
            // The second run still completes, adds nothing and leaves the store at three titles.
            Assert.Equal(ENPSynchronizationStatus.Completed, again.status);
            Assert.Equal(0, again.AddedToPC.Count);
            Assert.Equal(3, StoredTitles().Count);
        }

        [Fact]
        public void FileImport_RemovesTheImportedPicturesFromThePhone_WhenTheSettingsSaySo()
        {
            INPSyncDevice phone = ConnectPhone();
            // Only the Images flag is set, so both pictures, including the nested one, should go
            // while clip.mp4 stays.
            phone.DeviceSettings.RemoveItemTypesFromMC = UserSettingsMC.ENPItemTypeFlags.Images;

            NPSynchronizationResult result = Import(phone, null);

            Assert.Equal(ENPSynchronizationStatus.Completed, result.status);
            Assert.False(File.Exists(PhoneFile("E", "Images", "b.jpg")));
            Assert.False(File.Exists(PhoneFile("E", "Images", "2009", "a.jpg")));
            Assert.True(File.Exists(PhoneFile("E", "clip.mp4")));
        }

        [Fact]
        public void FileImport_CancelledAtTheStart_FinishesAsAbortedByPC_AndAddsNothing()
        {
            INPSyncDevice phone = ConnectPhone();

            // CancelSync is called from the first progress event, and calling it again on later
            // events is expected to change nothing.
            NPSynchronizationResult result = Import(phone, mgr => mgr.CancelSync());

            Assert.Equal(ENPSynchronizationStatus.AbortedByPC, result.status);
            Assert.Empty(StoredTitles());
        }

        // Job: phone sync (NPSyncController.Synchronize: ConfigureDSPaths, then the manager adds
        // the fetched files with the move flag).
        [Fact]
        public void FileImport_MovesThePhonesFilesIntoTheSyncFolders()
        {
            INPSyncDevice phone = ConnectPhone();
            // The folders are set on the PC store before the import, so the URIs below point into
            // Pictures and Videos.
            ConfigureSyncFolders(MDataStoreUtils.DataStore);

            Assert.Equal(ENPSynchronizationStatus.Completed, Import(phone, null).status);

            // ToDictionary throws on a repeated title, so this also checks that each file was
            // stored once.
            Dictionary<string, string> uris = MDataStoreUtils.DataStore.Get("Item", "", "").Cast<IMItem>()
                .ToDictionary(i => (string)i.Properties["Title", MdE], i => (string)i.Properties["URI", MdE]);
            Assert.Equal(Path.Combine(_dir, "Pictures", "a.jpg"), uris["a"]);
            Assert.Equal(Path.Combine(_dir, "Videos", "clip.mp4"), uris["clip"]);
            // b's path is not asserted; its content ("picture bb") identifies the right file.
            Assert.Equal("picture bb", File.ReadAllText(uris["b"]));
        }

        // Jobs: browse a phone and refresh it (NPBrowseRDSController.GetItems/RefreshAsync ->
        // Refresh), then CopyToPCCommand -> CopyToPC: GUID-only items -> CreateItemSubset -> DragDropToPC.
        [Fact]
        public void PhoneBrowse_RefreshListsEachFileOnce_NotOneDeletedOnThePhone_AndCopyToPCBringsTheFileWithWhatTheStoreReads()
        {
            IMRemoteDataStore rds = ((INPStorage)ConnectPhone()).DataStore;
            // Refresh runs twice with a deletion in between; the second must drop notes and must
            // not list a, b or clip twice.
            rds.Refresh(0);
            File.Delete(PhoneFile("E", "notes.txt"));
            rds.Refresh(0);
            IMEnum onPhone = ((IMDataStore)rds).Get("Item", "", "");
            Assert.Equal(new[] { "a", "b", "clip" }, onPhone.Cast<IMItem>().Select(i => (string)i.Properties["Title", MdE]).OrderBy(t => t));

            MEnum copy = new MEnumClass();
            // The subset input is a new item carrying only the phone item's GUID, not the full
            // item.
            copy.Add(new MItemClass { GUID = onPhone.Cast<IMItem>().Single(i => (string)i.Properties["Title", MdE] == "a").GUID });
            // CopyToPC sets the PC folders on the phone's store (NPBrowseRDSController.ConfigureDSPaths)
            ConfigureSyncFolders((IMDataStore)rds);
            rds.DragDropToPC(rds.CreateItemSubset(copy, (int)EMRDSItemSubsetType.EREADYRECIEVEITEMS));

            // The PC item is looked up by the phone item's GUID, e.g. the query Item.GUID =
            // "<guid>", so the copy must keep that GUID.
            IMItem onPC = (IMItem)MDataStoreUtils.DataStore.Get("Item", "Item.GUID = \"" + ((IMItem)copy[0]).GUID + "\"", "")[0];
            Assert.Equal(Path.Combine(_dir, "Pictures", "a.jpg"), onPC.Properties["URI", MdE]);
            Assert.Equal("picture a", File.ReadAllText((string)onPC.Properties["URI", MdE]));
            Assert.Equal("image/jpeg", onPC.Properties["ItemType", MdE]);
            // CreationDate must come back as a DateTime, not as text.
            Assert.IsType<DateTime>(onPC.Properties["CreationDate", MdE]);
        }

        // Job: a phone connected or disconnected while the program runs (NPDeviceManager hears
        // the transfer factory's device events).
        [Fact]
        public void APhoneUnpluggedAndPluggedInAgain_IsReportedGoneAndBack()
        {
            ConnectPhone();
            ManualResetEvent removed = new ManualResetEvent(false);
            // Any removal releases the wait; the uid is not checked.
            DeviceRemovedEventDelegate onRemoved = uid => removed.Set();
            NPDeviceManager.DeviceRemovedEvent += onRemoved;
            // Moving the phone folder out of Phones is how the test unplugs it; moving it back
            // inside plugIn replugs it after ConnectPhone has subscribed.
            Directory.Move(Path.Combine(_dir, "Phones", "N95"), Path.Combine(_dir, "N95"));
            Assert.True(removed.WaitOne(10000));
            NPDeviceManager.DeviceRemovedEvent -= onRemoved;

            ConnectPhone(() => Directory.Move(Path.Combine(_dir, "N95"), Path.Combine(_dir, "Phones", "N95")));
        }

        [Fact]
        public void PhoneSettings_AreKeptPerPhone_AndReadBackWhenThePhoneComesAgain()
        {
            INPSyncDevice phone = ConnectPhone();
            Assert.Equal("My N95", phone.DeviceSettings.Name);
            Assert.Equal(new[] { "E" }, phone.DeviceSettings.arMemoryIDs);
            phone.DeviceSettings.ImageResizeQuality = UserSettingsMC.ENPQuality.Medium;
            phone.DeviceSettings.CopyItemTypesFromMC = UserSettingsMC.ENPItemTypeFlags.Videos;
            ((INPStorage)phone).PreferredDrive = "E";
            // The settings are saved before the unplug; otherwise the reconnected device has
            // nothing to read back.
            phone.SaveDeviceSettings();

            Directory.Move(Path.Combine(_dir, "Phones", "N95"), Path.Combine(_dir, "N95"));
            // Init runs while the phone folder is absent, so the phone is then found again through
            // the plug-in event rather than at Init.
            NPDeviceManager.Init();
            INPSyncDevice again = ConnectPhone(() => Directory.Move(Path.Combine(_dir, "N95"), Path.Combine(_dir, "Phones", "N95")));

            // The device is a new object after reconnecting, so the equal values below must come
            // from the saved settings. Model comes from phone.xml.
            Assert.NotSame(phone, again);
            Assert.Equal(UserSettingsMC.ENPQuality.Medium, again.DeviceSettings.ImageResizeQuality);
            Assert.Equal(UserSettingsMC.ENPItemTypeFlags.Videos, again.DeviceSettings.CopyItemTypesFromMC);
            Assert.Equal("E", ((INPStorage)again).PreferredDrive);
            Assert.Equal("N95", again.DeviceSettings.Model);
        }
    }

    /// <summary>The same phone seen through its MPlatform sync transfer (an MDS device).</summary>
    [Collection("MDataStoreUtils")]
    public class PhoneSyncTests : PhoneTestsBase
    {
        /// <summary>
        /// Listing "sync" first makes the phone report MDS, which the test below checks.
        /// </summary>
        public PhoneSyncTests() : base("sync,storage")
        {
        }

        // Job: phone sync of an MDS phone (NPSyncController.Synchronize: ConfigureDSPaths, then
        // the sync service keeps what it receives in the sync folders).
        [Fact]
        public void MdsSync_ReceivesThePhonesFilesIntoTheSyncFolders_AndDeletesThePicturesOnThePhone_WhenTheSettingsSaySo()
        {
            INPSyncDevice phone = ConnectPhone();
            Assert.Equal(ENPTransferType.MDS, phone.TransferType);
            phone.DeviceSettings.RemoveItemTypesFromMC = UserSettingsMC.ENPItemTypeFlags.Images;
            ConfigureSyncFolders(MDataStoreUtils.DataStore);

            NPSynchronizationResult result = Import(phone, null);

            Assert.Equal(ENPSynchronizationStatus.Completed, result.status);
            // AddedToPC comes from the run's result here, not from StoredTitles, and it still
            // excludes notes.
            Assert.Equal(new[] { "a", "b", "clip" }, result.AddedToPC.Cast<IMItem>().Select(i => (string)i.Properties["Title", MdE]).OrderBy(t => t));
            Assert.Equal("picture a", File.ReadAllText(Path.Combine(_dir, "Pictures", "a.jpg")));
            Assert.False(File.Exists(PhoneFile("E", "Images", "b.jpg")));
            Assert.True(File.Exists(PhoneFile("E", "clip.mp4")));
        }

        // Job: Copy to phone and Remove from copy to phone on an MDS phone (NPSyncController.
        // AddItemsToSyncSet / RemoveItemsFromSyncSet -> the manager's AddItems / RemoveItems), then a sync.
        [Fact]
        public void MdsCopyToPhone_TheNextSyncSendsTheMarkedPictures_AndNotOneUnmarkedBeforeIt()
        {
            INPSyncDevice phone = ConnectPhone();
            INPSynchronizationManager mgr = NPSyncManagerFactory.SyncMgrFactory.CreateSyncMgr(phone.TransferType);
            mgr.Init(MDataStoreUtils.DataStore);
            // The three new items' contents are "x", "y" and "z", which the checks below read back
            // from the phone.
            List<string> marked = new List<string> { AddPicture("x").GUID, AddPicture("y").GUID, AddPicture("z").GUID };
            mgr.AddItems(phone, MDataStoreUtils.DataStore.Get("Item", "Item.GUID IN " + MDataStoreUtils.GetGuidsForQuery(marked), ""));
            // GetRange(2, 1) takes only the third GUID, z, so two of the three marked pictures are
            // left for the sync.
            mgr.RemoveItems(phone, MDataStoreUtils.DataStore.Get("Item*", "Item.GUID IN " + MDataStoreUtils.GetGuidsForQuery(marked.GetRange(2, 1)), ""));

            // x and y are sent, so AddedToMC holds exactly two items.
            Assert.Equal(2, Import(phone, null).AddedToMC.Count);
            Assert.Equal("x", File.ReadAllText(PhoneFile("E", "x.jpg")));
            Assert.Equal("y", File.ReadAllText(PhoneFile("E", "y.jpg")));
            Assert.False(File.Exists(PhoneFile("E", "z.jpg")));
            // The sent pictures are the PC items' own files on the phone: the next sync brings nothing back.
            Assert.Equal(0, Import(phone, null).AddedToPC.Count);
        }

        [Fact]
        public void MdsCopyToPhone_AMarkedPictureWhoseFileIsGone_FailsAlone_AndTheOtherIsSent()
        {
            INPSyncDevice phone = ConnectPhone();
            INPSynchronizationManager mgr = NPSyncManagerFactory.SyncMgrFactory.CreateSyncMgr(phone.TransferType);
            mgr.Init(MDataStoreUtils.DataStore);
            // Both pictures are marked first, then one file is deleted, so the failure happens
            // during the sync rather than at marking.
            IMItem gone = AddPicture("x"), kept = AddPicture("y");
            mgr.AddItems(phone, MDataStoreUtils.DataStore.Get("Item", "Item.GUID IN " + MDataStoreUtils.GetGuidsForQuery(new List<string> { gone.GUID, kept.GUID }), ""));
            File.Delete((string)gone.Properties["URI", MdE]);

            NPSynchronizationResult result = Import(phone, null);

            Assert.Equal(ENPSynchronizationStatus.Completed, result.status);
            // Single requires exactly one sent item and one failed item, checked by GUID.
            Assert.Equal(kept.GUID, result.AddedToMC.Cast<IMItem>().Single().GUID);
            Assert.Equal(gone.GUID, result.FailedToMC.Cast<IMItem>().Single().GUID);
            Assert.Equal("y", File.ReadAllText(PhoneFile("E", "y.jpg")));
        }

        // Jobs: copy to phone in the phone view (NPBrowseRDSController.CopyToMC: CreateItemSubset ->
        // DragDropToTransfer), refresh the phone view, then a sync.
        [Fact]
        public void PhoneViewCopyToPhone_EachSentPictureIsListedOnce_DroppedWhenDeletedOnThePhone_AndNotSyncedBack()
        {
            INPSyncDevice phone = ConnectPhone();
            IMRemoteDataStore rds = ((INPStorage)phone).DataStore;
            IMItem x = AddPicture("x"), y = AddPicture("y");
            MEnum sent = MDataStoreUtils.DataStore.Get("Item", "Item.GUID IN " + MDataStoreUtils.GetGuidsForQuery(new List<string> { x.GUID, y.GUID }), "");
            // EREADYSENDITEMS picks the items ready to send, and DragDropToTransfer copies them; x
            // must then exist on card E.
            rds.DragDropToTransfer(rds.CreateItemSubset(sent, (int)EMRDSItemSubsetType.EREADYSENDITEMS));
            Assert.Equal("x", File.ReadAllText(PhoneFile("E", "x.jpg")));

            File.Delete(PhoneFile("E", "y.jpg"));
            rds.Refresh(0);
            // After y's file is deleted and the store refreshed, the list holds the phone's own
            // four files plus x, each once.
            Assert.Equal(new[] { "a", "b", "clip", "notes", "x" }, ((IMDataStore)rds).Get("Item", "", "").Cast<IMItem>().Select(i => (string)i.Properties["Title", MdE]).OrderBy(t => t));
            // The picture deleted on the phone can be copied again.
            Assert.Equal(y.GUID, rds.CreateItemSubset(sent, (int)EMRDSItemSubsetType.EREADYSENDITEMS).Cast<IMItem>().Single().GUID);

            // The sync brings back only a, b and clip: neither x, sent from the PC, nor notes.
            NPSynchronizationResult result = Import(phone, null);
            Assert.Equal(new[] { "a", "b", "clip" }, result.AddedToPC.Cast<IMItem>().Select(i => (string)i.Properties["Title", MdE]).OrderBy(t => t));
        }
    }

    /// <summary>The same phone as an older (2.x) sync phone: the "copy to phone" queue.</summary>
    [Collection("MDataStoreUtils")]
    public class PhoneCopyToPhoneTests : PhoneTestsBase
    {
        /// <summary>
        /// Listing "lifeblog" first makes the phone report Lifeblog, which the helper checks.
        /// </summary>
        public PhoneCopyToPhoneTests() : base("lifeblog,storage")
        {
        }

        [Fact]
        public void CopyToPhone_QueuesThePicture_AndTheNextSyncSendsIt()
        {
            // Original quality: no transcoding is expected before the picture is queued.
            CopyToPhone(UserSettingsMC.ENPQuality.Original);
        }

        [Fact]
        public void CopyToPhone_WithAResizeSetting_HasThePictureTranscodedFirst()
        {
            // Medium quality: the picture must be transcoded before it is queued.
            CopyToPhone(UserSettingsMC.ENPQuality.Medium);
        }

        private void CopyToPhone(UserSettingsMC.ENPQuality resize)
        {
            INPSyncDevice phone = ConnectPhone();
            phone.DeviceSettings.ImageResizeQuality = resize;
            Assert.Equal(ENPTransferType.Lifeblog, phone.TransferType);
            string file = Path.Combine(_dir, "party.jpg");
            File.WriteAllText(file, "party");
            IMItem picture = new MItemClass();
            picture.SchemaType = "Image";
            picture.Properties["Title", MdE] = "party";
            picture.Properties["ItemType", MdE] = "image/jpeg";
            picture.Properties["URI", MdE] = file;
            // picture now holds the stored item, whose GUID the link check uses.
            picture = (IMItem)MDataStoreUtils.DataStore.Add(picture);
            INPSynchronizationManager mgr = NPSyncManagerFactory.SyncMgrFactory.CreateSyncMgr(phone);
            mgr.Init(MDataStoreUtils.DataStore);
            IMEnum items = new MEnumClass();
            items.Add(picture);

            // The program's handlers answer null to the settings question.
            System.Threading.ManualResetEvent transcoded = new System.Threading.ManualResetEvent(false);
            // The handler answers null to every event and only records TranscodingFinished.
            NPSynchronizationDelegate answerNull = (type, item) =>
            {
                if (type == ENPSynchronizationEventType.TranscodingFinished)
                    transcoded.Set();
                return null;
            };
            mgr.SynchronizationEvent += answerNull;
            mgr.AddItems(phone, items);
            // With Original, a zero timeout only samples the event, which must still be unset.
            // With Medium, the test waits up to 20000 ms and expects it to be set.
            Assert.Equal(resize != UserSettingsMC.ENPQuality.Original, transcoded.WaitOne(resize == UserSettingsMC.ENPQuality.Original ? 0 : 20000));
            mgr.SynchronizationEvent -= answerNull;
            // AddItems must link the phone's transfer item to the picture in the PC store; this is
            // the queued state the next sync sends.
            Assert.True(MDataStoreUtils.LinkExists(mgr.GetTransferItem(phone).GUID, picture.GUID, MDataStoreUtils.DataStore));

            NPSynchronizationResult result = Import(phone, null);

            Assert.Equal(ENPSynchronizationStatus.Completed, result.status);
            Assert.Equal("party", File.ReadAllText(PhoneFile("E", "party.jpg")));
            // One picture was queued, so exactly one item is sent to the phone.
            Assert.Equal(1, result.AddedToMC.Count);
        }
    }
}
