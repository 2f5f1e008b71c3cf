using System;
using Nokia.NokiaPhotos.Controllers;
using Xunit;

namespace NokiaPhotos.Tests.Web
{
    /// <summary>
    /// A sharing-service account of the photo program (NPOviAccount) lists its channels from the
    /// service address stored with the account, against the local sharing service.
    /// </summary>
    public class SharingServiceTests : IDisposable
    {
        private readonly global::OviShareServer.OviShareServer _server =
            new global::OviShareServer.OviShareServer(NPOviController.OVI_SHARE_API_KEY, NPOviController.OVI_SHARE_SECRET_KEY);

        public SharingServiceTests()
        {
            _server.AddAccount("alice", "pw");
        }

        public void Dispose()
        {
            _server.Dispose();
        }

        [Fact]
        public void AccountListsTheChannelsItCanContributeTo()
        {
            var owner = new global::Nokia.PCFramework.OviShareNet.OviShareNet();
            owner.Initialize(NPOviController.OVI_SHARE_API_KEY, NPOviController.OVI_SHARE_SECRET_KEY, _server.BaseUrl, 10000);
            Assert.True(owner.LogIn("alice", "pw"));
            owner.CreateChannel("holiday", false);
            owner.CreateChannel("family", true);

            NPOviAccount account = new NPOviAccount("alice", "pw", 0) { ServiceUrl = _server.BaseUrl };
            account.LoadChannels();

            Assert.Equal(new[] { "holiday", "family" }, account.GetChannels().ConvertAll(c => c.Name));
        }
    }
}
