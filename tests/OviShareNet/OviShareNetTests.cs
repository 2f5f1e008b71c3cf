/*
 * Runs the OviShareNet client against a local OviShareServer that each test gets fresh, with the
 * account alice/pw and an empty temporary file for the photo. Connect sets up a client at the
 * server's BaseUrl with the key the server was built with and a chosen secret, so any secret but
 * "secret" makes the server reject request signatures. Each test logs in before any channel or
 * media call, then checks the server's stored media or the client's replies.
 */
using System;
using System.IO;
using Nokia.PCFramework.OviShareNet;
using Xunit;

namespace NokiaPhotos.Tests.OviShareNet
{
    public class OviShareNetTests : IDisposable
    {
        private readonly global::OviShareServer.OviShareServer server = new global::OviShareServer.OviShareServer("KEY", "secret");
        /// <summary>
        /// Path.GetTempFileName creates an empty file here; tests write into it before uploading,
        /// and Dispose deletes it.
        /// </summary>
        private readonly string photo = Path.GetTempFileName();

        public OviShareNetTests()
        {
            server.AddAccount("alice", "pw");
        }

        public void Dispose()
        {
            server.Dispose();
            File.Delete(photo);
        }

        private global::Nokia.PCFramework.OviShareNet.OviShareNet Connect(string secret)
        {
            var share = new global::Nokia.PCFramework.OviShareNet.OviShareNet();
            share.Initialize("KEY", secret, server.BaseUrl, 10000);
            return share;
        }

        [Fact]
        public void UploadsPhotoToOwnChannel()
        {
            byte[] bytes = { 0xFF, 0xD8, 0x00, 0x0D, 0x0A, 0x2D, 0x2D, 0xFF, 0xD9 };
            File.WriteAllBytes(photo, bytes);
            var share = Connect("secret");
            float progress = 0;
            // The handler keeps only the latest percentage, so the final check sees the last
            // progress event raised.
            share.ProgressEvent += (s, e) => progress = e.ProgressPercentage;

            Assert.True(share.LogIn("alice", "pw"));
            share.CreateChannel("holiday", false);
            Channel channel = share.GetContributableChannels().channels[0];
            Assert.Equal("holiday", channel.channelTitle);
            string name = share.UploadMedia(photo, channel.channelName, "Beach", "", null, "", "");

            var stored = Assert.Single(server.Media);
            // The stored channel name joins the owner and the title, as alice.public_holiday for
            // the channel titled holiday.
            Assert.Equal((name, "Beach", "alice.public_holiday"), (stored.MediaName, stored.Title, stored.ChannelName));
            Assert.Equal(bytes, stored.Data);
            Assert.True(progress >= 100);
        }

        [Fact]
        public void FailedLoginKeepsTheSignedInUser()
        {
            var share = Connect("secret");
            Assert.True(share.LogIn("alice", "pw"));
            share.CreateChannel("holiday", false);

            // The failed login throws, yet alice's session must stay, as the following checks of
            // the signed-in user and her channel show.
            Assert.Throws<OviShareNetAPIException>(() => share.LogIn("bob", "wrong"));

            Assert.Equal("alice", share.GetSignedInUserId());
            Assert.Equal("holiday", share.GetContributableChannels().channels[0].channelTitle);
        }

        [Fact]
        public void UsersMediaListAtTheRoundedThumbnailSizeAsksTheServerForTheRoundedThumbnailSize()
        {
            File.WriteAllBytes(photo, new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 });
            var share = Connect("secret");
            Assert.True(share.LogIn("alice", "pw"));
            string name = share.UploadMedia(photo);

            Media media = Assert.Single(share.GetUsersMediaList(MediaSize.RoundedThumbnail).mediaInfo);

            // The expected URL is the server's BaseUrl followed by images/roundedthumbnail/ and
            // the name UploadMedia returned.
            Assert.Equal(server.BaseUrl + "images/roundedthumbnail/" + name, media.imageMediaUrl);
        }

        [Theory]
        [InlineData("secret", "wrong", "Wrong username or password")]
        [InlineData("other", "pw", "The api key or the request signature is not valid")]
        public void ErrorReplyBecomesApiException(string secret, string password, string message)
        {
            var share = Connect(secret);
            // The exception's Message carries the server's error text as the expected message
            // states it.
            var e = Assert.Throws<OviShareNetAPIException>(() => share.LogIn("alice", password));
            Assert.Equal(message, e.Message);
        }
    }
}
