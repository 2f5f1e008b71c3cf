/*
 * Exercises the backup service and NPRestoreController against a real data store kept in a
 * temporary folder of its own for each test. The constructor gives every test a fresh store and
 * drive folder, and Dispose uninitialises the store and deletes the whole folder. Backup
 * subscribes OnEvent before calling Init and Backup, blocks until OnEvent reports completion or no
 * items, and then reads the backup folder from the last backup-path event. Picture writes a tiny
 * file and adds an item that points at it, so a restore can be checked both in the store and on
 * disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using LBBackupServiceLib;
using Nokia.MPlatform.MDataStore;
using Nokia.MPlatform.MItems;
using Nokia.NokiaPhotos;
using Xunit;

namespace NokiaPhotos.Tests.Controllers
{
    /// <summary>
    /// Backup and restore: the backup service as NPBackupController drives it (Init with the
    /// library, then Backup to the drive picked in the dialog, which is WPF), and NPRestoreController
    /// putting the backup folder back into the library.
    /// </summary>
    public class BackupRestoreTests : IDisposable
    {
        /// <summary>
        /// Namespace passed with every property read and write; a property is addressed by its name
        /// together with this namespace.
        /// </summary>
        private const string MdE = "http://sw.nokia.com/MdE";
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own folder; the "N"
        /// format gives 32 hex digits with no dashes.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "backup-" + Guid.NewGuid().ToString("N"));
        private readonly string _drive;
        private readonly IMDataStore _store = new MDataStoreClass();
        private readonly List<ILBBackupEvent> _events = new List<ILBBackupEvent>();
        private readonly ManualResetEvent _finished = new ManualResetEvent(false);

        public BackupRestoreTests()
        {
            // The drive lies inside _dir, so the recursive delete in Dispose also removes whatever
            // the backup wrote there.
            _drive = Path.Combine(_dir, "drive");
            Directory.CreateDirectory(_drive);
            _store.Init(Path.Combine(_dir, "store"));
        }

        public void Dispose()
        {
            _store.UnInit();
            Directory.Delete(_dir, true);
        }

        /// <summary>
        /// Objects that are not ILBBackupEvent are ignored; _events is locked because the wait in
        /// Backup implies events can arrive while the test thread reads them through Last.
        /// </summary>
        private void OnEvent(object piEvent)
        {
            ILBBackupEvent e = piEvent as ILBBackupEvent;
            if (e == null)
                return;
            lock (_events)
                _events.Add(e);
            // Both completion and no-items end the wait; without the no-items case, backing up an
            // empty library would block for the full timeout and fail the assert in Backup.
            if (e.Type == (int)ILBBackupEventTypes.EventTypeOperationCompleted || e.Type == (int)ILBBackupEventTypes.EventTypeNoItems)
                _finished.Set();
        }

        /// <summary>
        /// FindLast returns null when no event of that type arrived, and callers read null as not
        /// reported.
        /// </summary>
        private ILBBackupEvent Last(ILBBackupEventTypes type)
        {
            lock (_events)
                return _events.FindLast(e => e.Type == (int)type);
        }

        private string Backup()
        {
            LBBackupService service = new LBBackupService();
            service.OnEvent += OnEvent;
            service.Init(_store);
            service.Backup(_drive, (int)BackupTypes.FullBackup);
            // WaitOne returns false after 10000 ms, so a silent service fails the test instead of
            // hanging it.
            Assert.True(_finished.WaitOne(10000));
            ILBBackupEvent path = Last(ILBBackupEventTypes.EventTypeBackupPath);
            // Null when no backup-path event was raised, which the empty-library test relies on.
            return path == null ? null : (string)path.Data;
        }

        private IMItem Picture(string name, string title)
        {
            string file = Path.Combine(_dir, name);
            // JPEG start and end markers around the name's length, so files of different lengths
            // differ: "beach.jpg" gives 9 and "hill.jpg" gives 8.
            File.WriteAllBytes(file, new byte[] { 0xFF, 0xD8, (byte)name.Length, 0xFF, 0xD9 });
            IMItem item = new MItemClass();
            item.Properties["URI", MdE] = file;
            item.Properties["ItemType", MdE] = "image/jpeg";
            item.Properties["Title", MdE] = title;
            _store.Add(item);
            return item;
        }

        [Fact]
        public void BackedUpLibrary_IsRestored()
        {
            IMItem beach = Picture("beach.jpg", "Beach");
            IMItem hill = Picture("hill.jpg", "Hill");
            // Read before the file is deleted, so the restored file can be compared with it byte
            // for byte.
            byte[] beachBytes = File.ReadAllBytes((string)beach.Properties["URI", MdE]);

            string folder = Backup();
            // The completed event carries its result in Data; 0 is expected here.
            Assert.Equal(0, Convert.ToInt32(Last(ILBBackupEventTypes.EventTypeOperationCompleted).Data));

            // the library is lost: items and files
            _store.Delete(_store.Get("Item", Type.Missing, Type.Missing));
            // The files go as well as the items, so a passing restore has to bring the file
            // content back and not only the records.
            File.Delete((string)beach.Properties["URI", MdE]);
            File.Delete((string)hill.Properties["URI", MdE]);

            NPRestoreController restore = new NPRestoreController();
            Assert.True(restore.Restore(folder, _store));
            restore.Dispose();

            // The filter compares the GUID as a quoted string; one match proves the item came back
            // under its old GUID.
            IMEnum back = _store.Get("Item", "Item.GUID = \"" + beach.GUID + "\"", Type.Missing);
            Assert.Equal(1, back.Count);
            Assert.Equal("Beach", ((IMItem)back[0]).Properties["Title", MdE]);
            // Exactly two items, so the restore added none twice.
            Assert.Equal(2, _store.GetCount("Item", Type.Missing));
            // Read through the original URI: the file must be back at its old path.
            Assert.Equal(beachBytes, File.ReadAllBytes((string)beach.Properties["URI", MdE]));
        }

        [Fact]
        public void EmptyLibrary_ReportsNoItems_AndRestoringNoBackupFails()
        {
            // With nothing to back up, no backup-path event is raised and Backup returns null.
            Assert.Null(Backup());
            Assert.NotNull(Last(ILBBackupEventTypes.EventTypeNoItems));

            // No backup was written, so the support folder holds nothing to restore and Restore
            // returns false.
            Assert.False(new NPRestoreController().Restore(Path.Combine(_drive, LBBackupService.SupportFolder), _store));
        }
    }
}
