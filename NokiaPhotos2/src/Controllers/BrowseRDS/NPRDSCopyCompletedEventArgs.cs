/*
 * Reports the end of an asynchronous copy to or from a storage device. It adds the copy direction
 * and the device to the error, cancel flag and user state that AsyncCompletedEventArgs already
 * holds.
 */
using System;
using System.ComponentModel;
using Nokia.NokiaPhotos.NPSyncLib;


namespace Nokia.NokiaPhotos.Controllers.BrowseRDS
{
    public class NPRDSCopyCompletedEventArgs : AsyncCompletedEventArgs
    {
        private ENPRDSOperationType _direction;
        private INPStorage _device;


        public NPRDSCopyCompletedEventArgs(ENPRDSOperationType direction, INPStorage device, Exception e, bool canceled, object state)
            : base(e, canceled, state)
        {
            this._direction = direction;
            this._device = device;
        }

        public ENPRDSOperationType Direction
        {
            get
            {
                // RaiseExceptionIfNecessary throws when the copy failed or was cancelled, so
                // Direction and Device can be read only after a successful copy.
                RaiseExceptionIfNecessary();
                return _direction;
            }
        }

        public INPStorage Device
        {
            get
            {
                RaiseExceptionIfNecessary();
                return _device;
            }
        }

    }
}
