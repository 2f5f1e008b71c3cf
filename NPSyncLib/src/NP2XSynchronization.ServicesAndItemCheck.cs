/*
 * Supplies the 2.x sync service, screens items before they are queued for a phone, and manages the
 * transcode event subscription. CheckExistingItems filters the caller's enum in place and reports
 * the dropped items through FireEvent. The two transcode methods pair up around listening to the
 * transcode service. Dispose cancels the run, unsubscribes from the transcode service and stops
 * the watchdog timer.
 */
using System;
using Nokia.MPlatform.MItems;
using Nokia.MPlatform.MSynchronizationService;
using Nokia.MPlatform.MTranscodeServer;
using Nokia.NokiaPhotos.ClassLibrary;
using Nokia.NokiaPhotos.DataStoreLib;

namespace Nokia.NokiaPhotos.NPSyncLib
{
    internal partial class NP2XSynchronization
    {
        /// <summary>
        /// The 2.x sync service, with syncService_OnEvent listening to it.
        /// </summary>
        protected override IMSynchronization CreateSyncService()
        {
            M2XService service = new M2XServiceClass();
            // The handler is attached before the service is returned, so it is already in place
            // when the base Init calls Init on the service.
            service.OnEvent += new Nokia.MPlatform.MSynchronizationService.IMEventListener_OnEventEventHandler(syncService_OnEvent);
            return service;
        }

        /// <summary>
        /// Drops the items that cannot be queued: those already linked to the device's transfer
        /// item and those whose file is missing. The dropped items, each with its reason, are
        /// reported with ItemsAdd_ItemsIgnored. Returns whether any item is left.
        /// </summary>
        private bool CheckExistingItems(INPSyncDevice device, IMEnum items)
        {
            IMEnum ignored = new MEnumClass();
            IMEnum kept = new MEnumClass();
            IMItem transferItem = GetTransferItem(device);

            foreach (IMItem item in items)
            {
                // The reason unknown means the item is kept; any other value marks it as dropped.
                ENPSynchronizationItemIgnoreReasons reason = ENPSynchronizationItemIgnoreReasons.unknown;
                string uri = MDataStoreUtils.GetStringProperty(item, "URI", NPConstants.NPSYNC_SCHEMA_LOCAL);
                // The link check comes first, so an item that is both linked and missing is
                // reported as item_already_in_syncset. Without a transfer item, no link check is
                // made.
                if (transferItem != null && MDataStoreUtils.LinkExists(transferItem.GUID, item.GUID, _datastore))
                {
                    reason = ENPSynchronizationItemIgnoreReasons.item_already_in_syncset;
                }
                else if (uri != null && !System.IO.File.Exists(uri))
                {
                    reason = ENPSynchronizationItemIgnoreReasons.file_missing;
                }

                if (reason == ENPSynchronizationItemIgnoreReasons.unknown)
                {
                    kept.Add(item, Type.Missing);
                }
                else
                {
                    // The reason is stored on the item itself, so listeners can tell why each
                    // dropped item was left out.
                    item.Properties[NPSyncConstants.NP_SYNCH_EVENT_PARAM_IGNOREREASON, NPSyncConstants.NP_SYNCH_EVENT_NS] = (int)reason;
                    ignored.Add(item, Type.Missing);
                }
            }

            // The caller's enum is rewritten only when something was dropped. For example, with 5
            // items of which 2 have missing files, the event carries those 2, items is left with
            // 3, and the method returns true.
            if (ignored.Count > 0)
            {
                IMItem eventItem = NPSyncHelper.CreateEventItem(NPSyncConstants.NP_SYNCH_EVENT_PARAM_DEVICE, device);
                NPSyncHelper.AddProp(eventItem, NPSyncConstants.NP_SYNCH_EVENT_PARAM_ITEMS, ignored);
                FireEvent(ENPSynchronizationEventType.ItemsAdd_ItemsIgnored, eventItem);
                items.Clear();
                items.AddAll((MEnum)kept);
            }
            // Returns false when every item was dropped or the input was empty.
            return items.Count > 0;
        }

        private void StartTranscodeEventListening()
        {
            if (_transcodeService == null)
            {
                _transcodeService = new MTranscodeServiceClass();
            }
            // Removing before adding means repeated calls leave a single subscription rather than
            // stacking handlers.
            _transcodeService.OnEvent -= new Nokia.MPlatform.MTranscodeServer.IMEventListener_OnEventEventHandler(transcodeService_OnEvent);
            _transcodeService.OnEvent += new Nokia.MPlatform.MTranscodeServer.IMEventListener_OnEventEventHandler(transcodeService_OnEvent);
        }

        private void StopTranscodeEventListening()
        {
            if (_transcodeService != null)
            {
                _transcodeService.OnEvent -= new Nokia.MPlatform.MTranscodeServer.IMEventListener_OnEventEventHandler(transcodeService_OnEvent);
            }
        }

        public void Dispose()
        {
            // An exception in one step skips the steps after it; it is logged and not passed to
            // the caller.
            try
            {
                CancelSync();
                StopTranscodeEventListening();
                StopTimer();
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledExceptionLogOnly(ex);
            }
        }
    }
}
