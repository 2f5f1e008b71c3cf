/*
 * The first test opens a data store under a temp folder through MDataStoreUtils.DataStoreInfo and
 * adds two items that point at real files. It then fetches both items with a GUID IN query built
 * by GetGuidsForQuery and checks that each one's internal LocalFilePath equals the path it was
 * given. The second test checks that ParseCmdArgs turns a "-view" argument pair into a "view"
 * entry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MDataStoreEngine;
using Nokia.MPlatform.MItems;
using Nokia.NokiaPhotos.DataStoreLib;
using NPCOMUtilityObjectsLib;
using Xunit;

namespace NokiaPhotos.Tests.MovieProgram
{
    /// <summary>
    /// The hand-offs between the photo program and the movie program beneath their WPF windows:
    /// 027 MainWindow.MakeTalmedorOnSelectedItems passes each selected item's local file as a /file:
    /// argument, and 026 MainWindow.LaunchPhotos sends the saved movie back as "-view &lt;guid&gt;".
    /// </summary>
    public class MovieHandOffTests : IDisposable
    {
        private const string MdE = "http://sw.nokia.com/MdE";
        /// <summary>
        /// There is no constructor, so only the test that needs the folder creates it.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "np-movie-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            DataStoreEngine.CloseAll();
            // The second test never creates the folder, which is why the delete is guarded.
            if (Directory.Exists(_dir))
                Directory.Delete(_dir, true);
        }

        [Fact]
        public void TheSelectionQueryHandsBackEachItemsLocalFile()
        {
            Directory.CreateDirectory(_dir);
            INPConnectionInfo info = new NPConnectionInfoClass();
            info.ApplicationName = "Photos";
            info.MDataStorePath = Path.Combine(_dir, "Store");
            // The connection info is set before any DataStore call, so the store opens in the
            // Store subfolder.
            MDataStoreUtils.DataStoreInfo = info;
            List<string> selection = new List<string>();
            Dictionary<string, string> files = new Dictionary<string, string>();
            foreach (string name in new[] { "a.jpg", "b.mp4" })
            {
                string path = Path.Combine(_dir, name);
                // A real file exists at each URI.
                File.WriteAllText(path, "x");
                IMItem item = new MItemClass();
                item.SchemaType = "Image";
                item.Properties["ItemType", MdE] = "image/jpeg";
                item.Properties["URI", MdE] = path;
                MDataStoreUtils.DataStore.Add(item);
                selection.Add(item.GUID);
                // Mapping each GUID to its path lets the check below match every result, whatever
                // order the query returns.
                files[item.GUID] = path;
            }

            IMEnum enumerator = MDataStoreUtils.DataStore.Get("Item*", "Item.GUID IN " + MDataStoreUtils.GetGuidsForQuery(selection), "");

            Assert.Equal(2, enumerator.Count);
            foreach (IMItem mItem in enumerator)
                Assert.Equal(files[mItem.GUID], MDataStoreUtils.GetStringProperty(mItem, "LocalFilePath", "http://www.nokia.com/Me2e/ns/datastore#internal"));
        }

        [Fact]
        public void ThePhotoProgramReadsTheMovieProgramsViewRequest()
        {
            // As App.OnStartupNextInstance (027) parses the command line "-view <guid>".
            string guid = MDataStoreUtils.NewGUID();

            // The leading dash is dropped, so the value is looked up under "view".
            Assert.Equal(guid, Nokia.NokiaPhotos.Utilities.ApplicationUtilities.ParseCmdArgs(new[] { "-view", guid })["view"]);
        }
    }
}
