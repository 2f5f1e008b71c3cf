using System;
using System.IO;
using MDataStoreEngine;
using Nokia.MPlatform.MDataStore;
using Nokia.MPlatform.MItems;
using Nokia.NokiaPhotos.DataStoreLib;
using Nokia.NokiaPhotos.NPResources;
using Nokia.NokiaPhotos.Utilities;
using NPCOMUtilityObjectsLib;
using Xunit;

namespace NokiaPhotos.Tests.Photos
{
    /// <summary>
    /// The photo program's start chain beneath NPUIGlobals.Init. NPUIGlobals (027) holds WPF fields
    /// and cannot load under Mono, so this runs the steps under it: the arguments as
    /// SingleInstanceManager.OnStartup parses them, the connection info as GetInitialisedConnInfo
    /// builds it from them, and the store that Init opens through MDataStoreUtils (031).
    /// </summary>
    public class StartChainTests : IDisposable
    {
        private const string NpNs = "http://www.nokia.com/nokiaphotos/ns/nokiaphotos";
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "np-start-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            DataStoreEngine.CloseAll();
            if (Directory.Exists(_dir))
                Directory.Delete(_dir, true);
        }

        [Fact]
        public void TheDataStorePathArgumentPlacesTheStore_ExtendedByThePhotosSchema()
        {
            var args = ApplicationUtilities.ParseCmdArgs(new[] { "/DataStorePath:" + _dir });
            INPConnectionInfo info = new NPConnectionInfoClass();
            info.ApplicationName = NPResourceUtilities.GetUIString("IDS_APPLICATION_NAME");
            info.MDataStorePath = args["DataStorePath"];
            info.MExtensionSchema = NPResourceUtilities.LoadembeddedResourceFile("NPResources.ClientSchema_NokiaPhotos.xml");
            MDataStoreUtils.DataStoreInfo = info;

            // Null when the store's Init or ExtendSchema throws.
            IMDataStore store = MDataStoreUtils.DataStore;

            Assert.False(string.IsNullOrEmpty(info.ApplicationName));
            Assert.NotNull(store);
            Assert.True(MDataStoreUtils.NewDatastoreCreated);
            Assert.True(File.Exists(Path.Combine(_dir, "DataBase\\MDataStore.db3")));

            // Init's last store step: properties in the program's no-store namespace are not saved.
            ((IMDataStoreConfig)store.Config).NoStoreNamespaces = new[] { NpNs + "#nostore" };
            IMItem item = new MItemClass();
            item.SchemaType = "Image";
            item.Properties["Kept", NpNs] = "yes";
            item.Properties["Dropped", NpNs + "#nostore"] = "no";
            store.Add(item);
            IMItem stored = MDataStoreUtils.PopulateItem(item.GUID, "Item*", null);
            Assert.True(stored.Properties.KeyExists("Kept", NpNs));
            Assert.False(stored.Properties.KeyExists("Dropped", NpNs + "#nostore"));
        }
    }
}
