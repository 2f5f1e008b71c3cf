/*
 * Drives the update library against a local update server serving a temporary folder: signature
 * checks, mandatory-update status, package download, queue results and the saved list of ignored
 * updates. Each test writes a list naming one program whose installed version is read from a test
 * registry key, signs it with a certificate file kept beside this source, and serves it with an
 * eight-byte package. CheckForUpdate and CheckAndDownload turn the library's event-driven calls
 * into blocking ones by waiting up to 30 seconds on a ManualResetEvent set from the event handler.
 * Dispose removes the registry key, the served folder and the program's download folder.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Threading;
using Microsoft.Win32;
using Nokia.MILEDEX.UpdateLib;
using UpdateServer;
using Xunit;

namespace NokiaPhotos.Tests.Framework
{
    /// <summary>
    /// The photo program's self-update (027 NPUpdateController) through the update library against
    /// a local update server: a signed list, the mandatory-update status, the package download.
    /// </summary>
    public class WebUpdateTests : IDisposable
    {
        private const string ProgramId = "n-photos";
        private const string ListName = "nokia_photos_update.xml";
        private const string VersionKey = @"Software\NokiaPhotosUpdateTest";
        /// <summary>
        /// Served as the update server's root; a new name per test instance keeps tests from seeing
        /// each other's lists or packages.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "update-server-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Served as setup.msi; its SHA-1 and length are written into the list, so a download
        /// passes only when both match these bytes.
        /// </summary>
        private readonly byte[] _package = new byte[] { 0x4D, 0x53, 0x49, 0x01, 0x02, 0x03, 0x04, 0x05 };

        public WebUpdateTests()
        {
            Directory.CreateDirectory(Path.Combine(_root, "photos"));
            File.WriteAllBytes(Path.Combine(_root, "photos", "setup.msi"), _package);
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(VersionKey))
                key.SetValue("Version", "1.0.0");
            // Removes any list left in the update library's temporary folder, so each check works
            // from the one the server serves.
            File.Delete(Path.Combine(NInstallConfig.UpdateManagerTempDir, ListName));
        }

        public void Dispose()
        {
            Registry.CurrentUser.DeleteSubKeyTree(VersionKey, false);
            Directory.Delete(_root, true);
            if (Directory.Exists(Path.Combine(NInstallConfig.UpdateManagerTempDir, ProgramId)))
                Directory.Delete(Path.Combine(NInstallConfig.UpdateManagerTempDir, ProgramId), true);
        }

        [Fact]
        public void MandatoryUpdateIsFoundAndItsPackageDownloaded()
        {
            var download = CheckAndDownload(Sha1Hex(_package));

            // With the real hash the download finishes and the local file holds exactly the served
            // bytes.
            Assert.Equal(DownloadResult.Finished, download.Item1);
            Assert.Equal(_package, File.ReadAllBytes(download.Item2));
        }

        [Fact]
        public void PackageWithWrongHashIsRejected()
        {
            // The hash of a single byte 1 cannot match the package, so the download must fail its
            // integrity check and leave no file behind.
            var download = CheckAndDownload(Sha1Hex(new byte[] { 1 }));

            Assert.Equal(DownloadResult.FailedIntegrity, download.Item1);
            Assert.False(File.Exists(download.Item2));
        }

        [Fact]
        public void ListChangedAfterSigningIsRejected()
        {
            using (LocalUpdateServer server = new LocalUpdateServer(_root))
            {
                WriteSignedList(Sha1Hex(_package));
                string list = Path.Combine(_root, ListName);
                // Edits one attribute after signing, so the signature no longer covers the content
                // and the check must refuse the list.
                File.WriteAllText(list, File.ReadAllText(list).Replace("mandatory-update-for=\"9.9\"", "mandatory-update-for=\"0.1\""));

                Assert.Equal(UpdateCheckResult.SignatureMismatch, CheckForUpdate(new WebUpdate(), server.BaseUrl + ListName));
            }
        }

        [Fact]
        public void ProgramWithoutSetupButWithDependenciesDoesNotStopTheCheck()
        {
            using (LocalUpdateServer server = new LocalUpdateServer(_root))
            {
                // Appends a second program that has no setup-prog element and only a dependency on
                // the photo program; the check must still finish and report the photo program's
                // update.
                WriteSignedList(Sha1Hex(_package), "<nsi:program id=\"n-bundle\" category=\"apps\">" +
                    "<nsi:dependencies><nsi:depend-on id=\"" + ProgramId + "\"/></nsi:dependencies></nsi:program>");
                WebUpdate update = new WebUpdate();

                Assert.Equal(UpdateCheckResult.Finished, CheckForUpdate(update, server.BaseUrl + ListName));
                update.InstCfg.SetPreferredLanguages(new string[] { "en-GB" });
                Assert.Equal(ProgramUpdateStatus.MandatoryUpdateAvailable, update.GetUpdateStatus(ProgramId).UpdateStatus);
            }
        }

        [Fact]
        public void QueueRunAfterAFailedOneReportsItsOwnResult()
        {
            using (LocalUpdateServer server = new LocalUpdateServer(_root))
            {
                // A hash that cannot match makes the queue's first run fail at download, so
                // AllFinished reports false.
                WriteSignedList(Sha1Hex(new byte[] { 1 }));
                WebUpdate update = new WebUpdate();
                Assert.True(WebUpdate.Succeeded(CheckForUpdate(update, server.BaseUrl + ListName)));
                update.InstCfg.SetPreferredLanguages(new string[] { "en-GB" });
                ArrayList programs = new ArrayList { update.InstCfg.GetProgram(ProgramId) };

                ArrayList results = new ArrayList();
                ManualResetEvent finished = new ManualResetEvent(false);
                WebInstallQueue installer = new WebInstallQueue();
                // The handler collects every AllFinished result in order, so two runs give two
                // entries.
                installer.AllFinished += (succeeded, reboot) => { results.Add(succeeded); finished.Set(); };
                installer.Start(programs, false);
                Assert.True(finished.WaitOne(30000), "no queue result");
                // The latest version is now installed, so the second run has nothing to do.
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(VersionKey))
                    key.SetValue("Version", "2.0.1");
                // The results are read right after this call with no wait, so when there is
                // nothing to install the second run is expected to report before Start returns.
                installer.Start(programs, false);

                Assert.Equal(new ArrayList { false, true }, results);
            }
        }

        [Fact]
        public void SeenListLoadedFromItsOwnFileIsSavedBackToIt()
        {
            string file = Path.Combine(_root, "UpdateIgnore_own.xml");
            IgnoredUpdates list = new IgnoredUpdates(file);
            // The list is created on an explicit file, and loading from that file must make later
            // Save calls write back to it.
            list.AddIgnoredProgram("first", new Version(1, 0));
            list.Save();

            IgnoredUpdates loaded = IgnoredUpdates.Load(file);
            loaded.AddIgnoredProgram("second");
            loaded.Save();

            Assert.True(IgnoredUpdates.Load(file).IsProgramCompletelyIgnored("second"));
        }

        /// <summary>
        /// Runs the check as NPUpdateController does and, on a mandatory update, queues the
        /// program; returns the download result and the local package path.
        /// </summary>
        private Tuple<DownloadResult, string> CheckAndDownload(string packageSha1)
        {
            using (LocalUpdateServer server = new LocalUpdateServer(_root))
            {
                WriteSignedList(packageSha1);
                WebUpdate update = new WebUpdate();
                UpdateCheckResult result = CheckForUpdate(update, server.BaseUrl + ListName);
                Assert.True(WebUpdate.Succeeded(result), result.ToString());

                // The language is set before asking for the status, as every test here that reads
                // a status does.
                update.InstCfg.SetPreferredLanguages(new string[] { "en-GB" });
                Assert.Equal(ProgramUpdateStatus.MandatoryUpdateAvailable, update.GetUpdateStatus(ProgramId).UpdateStatus);

                Tuple<DownloadResult, string> downloaded = null;
                ManualResetEvent done = new ManualResetEvent(false);
                WebInstallQueue installer = new WebInstallQueue();
                // Captures the download result and the local package path, then releases the wait.
                installer.DownloadFinished += (config, downloadResult, file) => { downloaded = Tuple.Create(downloadResult, file); done.Set(); };
                installer.Start(new ArrayList { update.InstCfg.GetProgram(ProgramId) }, false);
                Assert.True(done.WaitOne(30000), "no download result");
                // The installer (msiexec) cannot start here, so the queue never reports that it
                // finished; free it for the next test.
                installer.IsRunning = false;
                // Null only if no result came, which the wait's assertion has already ruled out.
                return downloaded;
            }
        }

        private static UpdateCheckResult CheckForUpdate(WebUpdate update, string listUrl)
        {
            // Stays NetworkError unless the event sets it; the handler is subscribed before the
            // check starts so a fast result is not missed. Each call adds another handler to the
            // same WebUpdate.
            UpdateCheckResult result = UpdateCheckResult.NetworkError;
            ManualResetEvent finished = new ManualResetEvent(false);
            update.UpdateCheckFinished += r => { result = r; finished.Set(); };
            update.StartUpdateCheckScheduledCustom(7, listUrl);
            Assert.True(finished.WaitOne(30000), "no update check result");
            return result;
        }

        private void WriteSignedList(string packageSha1, string otherPrograms = "")
        {
            string unsigned = Path.Combine(_root, "unsigned.xml");
            // The program entry points its version check at the test registry key, offers version
            // 2.0.1, and names the package by its path under the server root with the given
            // checksum and the real package size; otherPrograms goes inside the programs element
            // after it.
            File.WriteAllText(unsigned,
                "<nsi:nsi-setup xmlns:nsi=\"http://vendor.example/nsi/setup#\">" +
                "<nsi:languages><nsi:language lang=\"en-uk\" lang-name=\"English\"/></nsi:languages>" +
                "<nsi:categories><nsi:category id=\"apps\"><nsi:resourceText id=\"name\" lang=\"en-uk\" text=\"Applications\"/></nsi:category></nsi:categories>" +
                "<nsi:programs><nsi:program id=\"" + ProgramId + "\" category=\"apps\" mandatory-update-for=\"9.9\">" +
                "<nsi:version-info version=\"2.0.1\" version-check-reg=\"HKEY_CURRENT_USER\\" + VersionKey + "\\Version\"/>" +
                "<nsi:resources><nsi:resourceText id=\"name\" lang=\"en-uk\" text=\"Photos\"/><nsi:resourceText id=\"desc\" lang=\"en-uk\" text=\"Photos\"/></nsi:resources>" +
                "<nsi:setup-prog lang=\"en-uk\" type=\"msi\" path=\"photos/setup.msi\" sha1checksum=\"" + packageSha1 + "\" filesize=\"" + _package.Length +
                "\" arg=\"/qb\" arg-silent=\"/qn\"/>" +
                "</nsi:program>" + otherPrograms + "</nsi:programs></nsi:nsi-setup>");
            // The list is signed with the key whose certificate the update library embeds.
            NXMLRSig.SignXMLFile(unsigned, Path.Combine(_root, ListName), Path.Combine(Here(), "UpdateListSigner.pfx"), "update-test");
        }

        private static string Sha1Hex(byte[] data)
        {
            // BitConverter writes upper-case hex pairs joined by dashes, such as "0A-FF"; removing
            // the dashes gives "0AFF", the form written into sha1checksum.
            using (SHA1 sha1 = SHA1.Create())
                return BitConverter.ToString(sha1.ComputeHash(data)).Replace("-", "");
        }

        private static string Here([CallerFilePath] string path = "")
        {
            // CallerFilePath fills in this source file's path at compile time, so the signing
            // certificate is looked up beside the source rather than in the build output.
            return Path.GetDirectoryName(path);
        }
    }
}
