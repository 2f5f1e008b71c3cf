using System;
using Nokia.MPlatform.MItems;
using Nokia.MPlatform.MTransfer;

namespace Nokia.NokiaPhotos.NPSyncLib
{
    partial class NPSimpleFileTRSynchronization
    {
        /// <summary>
        /// The import run, on a worker thread: enumerate the phone's files, drop those already in
        /// the store, fetch the rest, add them to the store, remove them from the phone when the
        /// settings say so, and put them in the latest album. Stops at the first failed or
        /// cancelled step, and reports the result on the thread that started the run.
        /// </summary>
        private void SynchronizeImpl(INPSyncDevice device, ENPSynchronizationDirection direction)
        {
            Exception ex = null;
            IMEnum items = null;
            IMEnum addedItems = new MEnumClass();
            IMEventListener_Event transferEvents = _storage.StorageTransfer as IMEventListener_Event;
            if (transferEvents != null)
            {
                transferEvents.OnEvent += new IMEventListener_OnEventEventHandler(proxy_OnEvent);
            }
            try
            {
                if (DoStep(EnumFiles, device, ref items, ref ex) &&
                    DoStep(ResolveConflicts, device, ref items, ref ex) &&
                    DoStep(FetchFiles, device, ref items, ref ex) &&
                    DoStep(AddItemsToDS, device, ref items, ref ex))
                {
                    addedItems = items;
                    IMEnum removedItems = null;
                    if (device.DeviceSettings.RemoveItemTypesFromMC == 0 ||
                        DoStep(RemoveFiles, device, ref items, ref removedItems, ref ex))
                    {
                        DoStep(AddItemsToLatestAlbum, device, ref addedItems, ref ex);
                    }
                }
            }
            finally
            {
                if (transferEvents != null)
                {
                    transferEvents.OnEvent -= new IMEventListener_OnEventEventHandler(proxy_OnEvent);
                }
            }
            _asyncOperation.PostOperationCompleted(_onFileTRSynchronizationCompletedDelegate,
                new NPFileTRSyncCompletedEventArgs(addedItems, _storage, ex, TaskCancelled, null));
        }
    }
}
