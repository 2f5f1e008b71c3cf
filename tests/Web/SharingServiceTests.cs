using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Microsoft.Win32;
using Nokia.NokiaPhotos.Controllers;
using Xunit;

namespace NokiaPhotos.Tests.Web
{
    /// <summary>
    /// The sharing service against the local stand-in, reached through the program's registry setting
    /// OviShareUrlOverride: a new account of the photo program (NPOviAccount) and 021's transfer plug-in, whose
    /// transfers the host example (stubs/MOviShareTransferHost) gets from its GetTransfers.
    /// </summary>
    public class SharingServiceTests : IDisposable
    {
        private const string PhotosKey = @"Software\Nokia\NokiaPhotos";
        private readonly global::OviShareServer.OviShareServer _server =
            new global::OviShareServer.OviShareServer(NPOviController.OVI_SHARE_API_KEY, NPOviController.OVI_SHARE_SECRET_KEY);

        public SharingServiceTests()
        {
            _server.AddAccount("alice", "pw");
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(PhotosKey))
                key.SetValue("OviShareUrlOverride", _server.BaseUrl);
        }

        public void Dispose()
        {
            _server.Dispose();
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(PhotosKey, true))
                key.DeleteValue("OviShareUrlOverride", false);
        }

        /// <summary>
        /// NPOviController.AddAccount and NPOviAccount.AddChannel end by refreshing the organise page
        /// (NPUIGlobals, WPF, which does not load under Mono): this runs their steps before that refresh.
        /// </summary>
        [Fact]
        public void NewAccountLogsInCreatesAndListsChannelsAtTheSetAddress()
        {
            NPOviAccount account = new NPOviAccount("alice", "pw", 0);
            Assert.True(account.LogIn());
            account.LogOut();

            var client = NPOviController.CreateOviShare(account.ServiceUrl);
            client.LogIn("alice", "pw");
            Assert.True(client.CreateChannel("holiday", false));
            client.SignOut();
            account.LoadChannels();

            Assert.Equal(new[] { "holiday" }, account.GetChannels().ConvertAll(c => c.Name));
        }

        /// <summary>
        /// NPOviController keeps its accounts in OviAccounts.xml of the user's local application data; a file written
        /// before, with the password as plain text, still loads, and the file saved then no longer holds it as plain text.
        /// </summary>
        [Fact]
        public void AccountsFileWithAPlainPasswordStillLoadsAndIsSavedWithoutThePlainPassword()
        {
            string file = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Nokia\\NokiaPhotos\\OviAccounts.xml";
            new NPOviController();
            File.WriteAllText(file, "<?xml version=\"1.0\" encoding=\"utf-8\"?><ArrayOfNPOviAccount><NPOviAccount><UserName>alice</UserName>"
                + "<Password>pw</Password><ImageSize>0</ImageSize><ServiceUrl>" + _server.BaseUrl + "</ServiceUrl></NPOviAccount></ArrayOfNPOviAccount>");
            try
            {
                NPOviController controller = new NPOviController();
                Assert.True(controller.Accounts[0].LogIn());
                controller.SaveAccounts();

                Assert.DoesNotContain(">pw<", File.ReadAllText(file));
                Assert.True(new NPOviController().Accounts[0].LogIn());
            }
            finally
            {
                File.Delete(file);
                File.Delete(file + ".bak");
            }
        }

        /// <summary>
        /// The example host gets its transfers from 021's GetTransfers, which logs in at the set address. 021's
        /// Fetch saves the picture it receives re-encoded as JPEG; a picture of flat areas comes out of that
        /// re-encoding unchanged, so the fetched bytes are the sent ones.
        /// </summary>
        [Fact]
        public void TransferHostExampleSendsListsAndFetchesBackAPicture()
        {
            string[] pictures = { Picture(Color.SteelBlue), Picture(Color.IndianRed) };
            var owner = NPOviController.CreateOviShare(_server.BaseUrl);
            owner.LogIn("alice", "pw");
            owner.CreateChannel("holiday", false);
            TextWriter stdout = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                MOviShareTransferHost.Program.Main(new[] { "alice", "pw", "holiday", pictures[0], pictures[1] });
            }
            finally
            {
                Console.SetOut(stdout);
            }

            string[] lines = output.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(2, _server.Media.Count);
            for (int i = 0; i < 2; i++)
            {
                var stored = _server.Media[i];
                Assert.Equal("alice.public_holiday", stored.ChannelName);
                Assert.Equal(File.ReadAllBytes(pictures[i]), stored.Data);
                Assert.Contains("listed image/jpeg " + stored.MediaName + " " + Path.GetFileNameWithoutExtension(pictures[i]), lines);
                File.Delete(pictures[i]);
            }
            Assert.StartsWith("fetched ", lines[lines.Length - 1]);
            Assert.Equal(_server.Media[0].Data, File.ReadAllBytes(lines[lines.Length - 1].Substring(8)));
        }

        [Fact]
        public void TransferHostExampleSendsAPictureWhoseNameHasNoExtension()
        {
            string picture = Picture(Color.SteelBlue);
            string bare = Path.ChangeExtension(picture, null);
            File.Move(picture, bare);
            var owner = NPOviController.CreateOviShare(_server.BaseUrl);
            owner.LogIn("alice", "pw");
            owner.CreateChannel("holiday", false);

            MOviShareTransferHost.Program.Main(new[] { "alice", "pw", "holiday", bare });

            Assert.Equal(File.ReadAllBytes(bare), Assert.Single(_server.Media).Data);
            File.Delete(bare);
        }

        [Fact]
        public void TransferHostExampleWithAWrongPasswordEndsInTheLoginError()
        {
            var e = Assert.Throws<Exception>(() => MOviShareTransferHost.Program.Main(new[] { "alice", "wrong", "holiday" }));
            Assert.Equal("Wrong username or password", e.Message);
        }

        private static string Picture(Color sky)
        {
            string picture = Path.Combine(Path.GetTempPath(), "beach-" + Guid.NewGuid().ToString("N") + ".jpg");
            using (Bitmap bitmap = new Bitmap(64, 48))
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                {
                    g.Clear(sky);
                    g.FillRectangle(Brushes.Khaki, 0, 32, 64, 16);
                }
                bitmap.Save(picture, ImageFormat.Jpeg);
            }
            return picture;
        }
    }
}
