using System.Collections.Generic;
using Nokia.MPlatform.MItems;
using Nokia.NokiaPhotos.DataStoreLib;
using Nokia.NokiaPhotos.NPSyncLib;
using Xunit;

namespace NokiaPhotos.Tests.Sync
{
    /// <summary>
    /// Copy to phone and "Remove from copy to phone" on an older (2.x) phone, as the two command
    /// handlers run them through NPSyncController.
    /// </summary>
    [Collection("MDataStoreUtils")]
    public class CopyToPhoneQueueTests : PhoneTestsBase
    {
        public CopyToPhoneQueueTests() : base("lifeblog,storage")
        {
        }

        [Fact]
        public void RemoveFromCopyToPhone_TakesOnlyThoseItemsOutOfThePhonesQueue()
        {
            INPSyncDevice phone = ConnectPhone();
            phone.DeviceSettings.ImageResizeQuality = UserSettingsMC.ENPQuality.Original;
            // The manager calls and queries of NPSyncController.Add/RemoveItemsFromSyncSet (the
            // controller itself answers the managers' events on the WPF status bar).
            INPSynchronizationManager mgr = NPSyncManagerFactory.SyncMgrFactory.CreateSyncMgr(phone);
            mgr.Init(MDataStoreUtils.DataStore);
            IMItem a = AddPicture("a"), b = AddPicture("b");
            List<string> both = new List<string> { a.GUID, b.GUID }, first = new List<string> { a.GUID };

            mgr.AddItems(phone, MDataStoreUtils.DataStore.Get("Item", "Item.GUID IN " + MDataStoreUtils.GetGuidsForQuery(both), ""));
            mgr.RemoveItems(phone, MDataStoreUtils.DataStore.Get("Item*", "Item.GUID IN " + MDataStoreUtils.GetGuidsForQuery(first), ""));

            string queue = mgr.GetTransferItem(phone).GUID;
            Assert.False(MDataStoreUtils.LinkExists(queue, a.GUID, MDataStoreUtils.DataStore));
            Assert.True(MDataStoreUtils.LinkExists(queue, b.GUID, MDataStoreUtils.DataStore));
        }
    }
}
