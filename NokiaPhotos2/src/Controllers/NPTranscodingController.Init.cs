using System;
using Nokia.MPlatform.MTranscodeServer;

namespace Nokia.NokiaPhotos.Controllers
{
    /// <summary>
    /// Set-up and tear-down of the transcode service connection.
    /// </summary>
    public partial class NPTranscodingController
    {
        /// <summary>
        /// Connects to the transcode service; its events arrive at _trService_OnEvent.
        /// </summary>
        public void Init()
        {
            if (_trService == null)
            {
                _trService = new MTranscodeServiceClass();
                _trInfo = _trService;
                _trService.OnEvent += _trService_OnEvent;
            }
        }

        public void Dispose()
        {
            if (_trService != null)
            {
                _trService.OnEvent -= _trService_OnEvent;
                _trService = null;
                _trInfo = null;
            }
        }
    }
}
