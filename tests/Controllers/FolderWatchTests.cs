/*
 * Tests NPFolderWatchController over a data store in a temporary folder of its own, watching a
 * Pictures folder that contains a Trip subfolder. The constructor calls RemoveAllFolders after
 * Init, and Dispose calls it again, because the folder list is kept in settings that a later
 * controller reads back, as the first test shows; without this, a folder left by an earlier test
 * would still be watched. Imports happen in the background, so tests poll StoredCount through
 * WaitFor, or sleep for a fixed time before checking that nothing arrived.
 */
using System;
using System.IO;
using System.Threading;
using Nokia.MPlatform.MDataStore;
using Nokia.NokiaPhotos.Controllers;
using Xunit;

namespace NokiaPhotos.Tests.Controllers
{
    /// <summary>
    /// Watched folders (NPFolderWatchController over the data store): folders kept in the user's
    /// settings, new files in them imported where they lie.
    /// </summary>
    public class FolderWatchTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "watch-" + Guid.NewGuid().ToString("N"));
        private readonly string _watched;
        private readonly IMDataStore _store = new MDataStoreClass();
        private readonly NPFolderWatchController _watch = new NPFolderWatchController();

        public FolderWatchTests()
        {
            _watched = Path.Combine(_dir, "Pictures");
            Directory.CreateDirectory(Path.Combine(_watched, "Trip"));
            _store.Init(Path.Combine(_dir, "store"));
            _watch.Init(_store);
            _watch.RemoveAllFolders();
        }

        public void Dispose()
        {
            _watch.RemoveAllFolders();
            _watch.Dispose();
            _store.UnInit();
            Directory.Delete(_dir, true);
        }

        /// <summary>
        /// Counts the store items recorded for that file path; 0 means the file was not imported.
        /// </summary>
        private int StoredCount(string file)
        {
            return _store.Tools.FindFileItems(file, 0).Count;
        }

        /// <summary>
        /// Polls up to 100 times with 100 ms between tries, about 10 seconds; the final check after
        /// the loop returns false on timeout and still catches a condition that became true during
        /// the last sleep.
        /// </summary>
        private static bool WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++)
                Thread.Sleep(100);
            return condition();
        }

        [Fact]
        public void PictureDroppedIntoWatchedFolder_IsImported()
        {
            _watch.AddFolder(_watched);
            string picture = Path.Combine(Path.Combine(_watched, "Trip"), "beach.jpg");
            string other = Path.Combine(_watched, "readme.xyz");
            File.WriteAllBytes(other, new byte[] { 1 });
            // Four bytes: JPEG start and end markers, enough for a file of a known picture kind.
            File.WriteAllBytes(picture, new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 });

            // The picture sits in the Trip subfolder, so the watch covers subfolders of the added
            // folder.
            Assert.True(WaitFor(() => StoredCount(picture) == 1));
            // the file stays where it was dropped; files of unknown kinds are left out
            Assert.True(File.Exists(picture));
            Assert.Equal(0, StoredCount(other));

            // the folder list is kept in the settings: a controller started later watches it too
            NPFolderWatchController later = new NPFolderWatchController();
            later.Init(_store);
            try
            {
                // Single asserts that exactly one folder was kept and returns it; its Path equals
                // the folder as added.
                Assert.Equal(_watched, Assert.Single(later.Folders).Path);
                // A trailing separator still names the root folder.
                Assert.Equal(NPWatchFolderType.RootFolder, later.GetWatchType(_watched + Path.DirectorySeparatorChar));
                Assert.Equal(NPWatchFolderType.SubFolder, later.GetWatchType(Path.Combine(_watched, "Trip")));
                // The name shares the watched folder's text as a prefix but is another folder, so
                // the result must be None.
                Assert.Equal(NPWatchFolderType.None, later.GetWatchType(_watched + "2"));
            }
            finally
            {
                later.Dispose();
            }
        }

        [Fact]
        public void WithNoFolderWatched_DroppedPictureStaysOut()
        {
            string picture = Path.Combine(_watched, "beach.jpg");
            File.WriteAllBytes(picture, new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 });
            // Absence can only be shown by waiting; 1.5 seconds gives a watcher time to act.
            Thread.Sleep(1500);

            Assert.Empty(_watch.Folders);
            Assert.Equal(NPWatchFolderType.None, _watch.GetWatchType(_watched));
            Assert.Equal(0, StoredCount(picture));
        }

        [Fact]
        public void RemovedFolder_IsNoLongerWatched()
        {
            _watch.AddFolder(_watched);
            // Removed straight after adding, before any file appears.
            _watch.RemoveFolder(_watched);
            string picture = Path.Combine(_watched, "late.jpg");
            File.WriteAllBytes(picture, new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 });
            Thread.Sleep(1500);

            Assert.Equal(0, StoredCount(picture));
            Assert.Equal(NPWatchFolderType.None, _watch.GetWatchType(_watched));
        }
    }
}
