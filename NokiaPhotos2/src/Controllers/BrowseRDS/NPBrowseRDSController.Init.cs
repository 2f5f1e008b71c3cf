using System;
using Nokia.MPlatform.MDataStore;
using Nokia.MPlatform.MRemoteDataStore;

namespace Nokia.NokiaPhotos.Controllers.BrowseRDS
{
    /// <summary>
    /// Connection to the device's remote data store.
    /// </summary>
    public partial class NPBrowseRDSController
    {
        /// <summary>
        /// Takes the remote data store of the storage device and listens to its events; every
        /// other public member needs this to have run.
        /// </summary>
        public void Init(INPBrowseRDSHelperMethods helper)
        {
            lock (_initLocker)
            {
                if (_initialized)
                {
                    return;
                }
                _config = helper;
                _irds = _storage.DataStore;
                _rds = (MRemoteDataStore)_irds;
                _ds = _rds;
                _rds.OnEvent += rds_OnEvent;
                _initialized = true;
            }
        }

        public void Dispose()
        {
            lock (_initLocker)
            {
                if (_rds != null)
                {
                    _rds.OnEvent -= rds_OnEvent;
                }
                _initialized = false;
            }
        }
    }
}
