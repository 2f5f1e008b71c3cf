/*
 * Runs the shared part of a phone sync for managers backed by an MPlatform synchronization
 * service, while the subclass fills in each stage through the abstract hooks. Synchronize calls
 * PreSynchronize, sets the direction, marks the status Synchronizing, then calls
 * StartSynchronization and PostSynchronize. Service events handed to HandleSynchronizationEvent
 * update the run state, report progress and end the run through Finish. AddItems and RemoveItems
 * change a device's sync set by adding or deleting links from its transfer item in the datastore.
 * Status changes and items are reported to SynchronizationEvent listeners, and a one-shot timer
 * raises Timeout when no service event arrives in time.
 */
using System;
using System.Threading;
using Nokia.MPlatform.MDataStore;
using Nokia.MPlatform.MItems;
using Nokia.MPlatform.MSynchronizationService;
using Nokia.NokiaPhotos.ClassLibrary;
using Nokia.NokiaPhotos.DataStoreLib;

namespace Nokia.NokiaPhotos.NPSyncLib
{
    /// <summary>
    /// Common part of the managers driven by an MPlatform synchronization service (2.x and MDS):
    /// the service and its events, the "copy to phone" queue, the sync run template, the run
    /// state and its result, and the watchdog timer.
    /// </summary>
    internal abstract class NPSynchronizationBase
    {
        /// <summary>
        /// The store set by the latest Init call; AddItems and RemoveItems read and write links in
        /// it.
        /// </summary>
        protected IMDataStore _datastore;
        protected IMSynchronization _syncService;

        private ENPSynchronizationStatus _status = ENPSynchronizationStatus.None;
        /// <summary>
        /// Null until PrepareSync runs, so every reader here checks for null or falls back to empty
        /// values.
        /// </summary>
        private NPSyncParams _syncParams;
        /// <summary>
        /// A one-shot watchdog, restarted on each service event and disposed by StopTimer.
        /// </summary>
        private Timer _timer;

        public event NPSynchronizationDelegate SynchronizationEvent;

        /// <summary>Creates the service and subscribes the manager's handler to its events.</summary>
        protected abstract IMSynchronization CreateSyncService();

        /// <summary>
        /// May be called more than once; the service is created on the first call only.
        /// </summary>
        public virtual void Init(IMDataStore datastore)
        {
            _datastore = datastore;
            // The service is created only on the first call, but it is re-initialised with the
            // given store on every call.
            if (_syncService == null)
            {
                _syncService = CreateSyncService();
            }
            _syncService.Init(datastore as MDataStore, Type.Missing);
        }

        public virtual void Synchronize(INPSyncDevice device, ENPSynchronizationDirection direction, IMEnum syncSet)
        {
            IMEnum seeds = PreSynchronize(device, syncSet);
            // SyncParams is null until PrepareSync has run, so the direction is stored in the run
            // state only when one exists.
            SetSynchronizationDirection(direction);
            if (SyncParams != null)
            {
                SyncParams.currentSyncDirection = direction;
            }
            // The status is set before StartSynchronization, so Finish accepts ending events the
            // service raises while the start is still in progress; Finish ignores any event that
            // arrives while the status is not Synchronizing.
            Status = ENPSynchronizationStatus.Synchronizing;
            StartSynchronization(device, seeds);
            PostSynchronize(device, seeds);
        }

        public void AddItems(INPSyncDevice device, IMEnum items)
        {
            // PreAddItems works on a copy, so any filtering it does leaves the caller's enum as it
            // was.
            IMEnum itemsToAdd = new MEnumClass();
            itemsToAdd.AddAll((MEnum)items);

            if (!PreAddItems(device, itemsToAdd))
            {
                return;
            }

            IMItem transferItem = GetTransferItem(device);
            MEnumClass links = new MEnumClass();

            foreach (IMItem item in itemsToAdd)
            {
                // Each item is joined to the device's transfer item by a "related" link. These
                // links make up the sync set that CheckExistingItems tests with LinkExists.
                links.Add(MDataStoreUtils.CreateLink(transferItem.GUID, item.GUID, "related"), Type.Missing);
            }

            try
            {
                // All links are stored in one Add call, and DeviceContentChanged is raised only
                // after that call returns.
                _datastore.Add(links, 0);
                IMItem eventItem = NPSyncHelper.CreateEventItem("sync_event_parameter_devive", device);
                FireEvent(ENPSynchronizationEventType.DeviceContentChanged, eventItem);
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledExceptionLogOnly(ex);
                // The failure is logged and then rethrown wrapped, so PostAddItems does not run
                // when the links could not be stored.
                throw new Exception("Failed to add links to ToPhoneItem", ex);
            }

            PostAddItems(device, itemsToAdd);
        }

        public virtual void RemoveItems(INPSyncDevice device, IMEnum items)
        {
            if (PreRemoveItems(device, items))
            {
                // Only the links from the device's transfer item to the given items are found and
                // deleted; the items themselves stay in the store.
                string query = MDataStoreUtils.MakeLinksToQuery(GetTransferItem(device).GUID, items);
                IMEnum links = _datastore.Get("Link", query, "");
                _datastore.Delete(links);
                IMItem eventItem = NPSyncHelper.CreateEventItem("sync_event_parameter_devive", device);
                FireEvent(ENPSynchronizationEventType.DeviceContentChanged, eventItem);
            }
            else
            {
                // When PreRemoveItems refuses, nothing is deleted and listeners get
                // ItemsRemove_Cancelled with the items. PostRemoveItems runs in both cases.
                IMItem eventItem = NPSyncHelper.CreateEventItem("sync_event_parameter_devive", device);
                NPSyncHelper.AddProp(eventItem, "sync_event_parameter_items", items);
                FireEvent(ENPSynchronizationEventType.ItemsRemove_Cancelled, eventItem);
            }

            PostRemoveItems(device, items);
        }

        public virtual IMItem GetTransferItem(INPSyncDevice device)
        {
            return _syncService.GetTransferItem(device.SyncTransfer);
        }

        public virtual IMEnum CreateSyncSubSet(INPSyncDevice device, IMEnum seedItems)
        {
            return _syncService.CreateSyncSubset((MItem)GetTransferItem(device), (MEnum)seedItems, Type.Missing);
        }

        protected ENPSynchronizationStatus Status
        {
            get { return _status; }
            // Every assignment raises StatusChanged, even when the value does not change.
            set
            {
                _status = value;
                FireEvent(ENPSynchronizationEventType.StatusChanged, NPSyncHelper.CreateEventItem(NPSyncConstants.NP_SYNCH_EVENT_PARAM_STATUS, value));
            }
        }

        protected bool IsSynchronizing
        {
            get { return _status == ENPSynchronizationStatus.Synchronizing; }
        }

        protected NPSyncParams SyncParams
        {
            get { return _syncParams; }
        }

        protected object FireEvent(ENPSynchronizationEventType type, IMItem parameter)
        {
            // The handler is copied to a local first, so a listener that unsubscribes between the
            // null check and the call cannot cause a null call.
            NPSynchronizationDelegate handler = SynchronizationEvent;
            if (handler != null)
            {
                return handler(type, parameter);
            }
            // With no listener, the result is true.
            return true;
        }

        protected IMItem GetSyncResult()
        {
            // Before any run, a fresh NPSyncParams is used, so the result has this status and
            // empty item lists.
            NPSyncParams p = _syncParams ?? new NPSyncParams();
            NPSynchronizationResult result = new NPSynchronizationResult();
            result.status = _status;
            result.AddedToPC = p.AddedToPC;
            result.AddedToMC = p.AddedToMC;
            result.UpdatedToPC = p.UpdatedToPC;
            result.UpdatedToMC = p.UpdatedToMC;
            result.DeletedFromPC = p.DeletedFromPC;
            result.DeletedFromMC = p.DeletedFromMC;
            result.FailedToPC = p.FailedToPC;
            result.FailedToMC = p.FailedToMC;
            result.IgnoredFromPC = p.IgnoredFromPC;
            result.IgnoredFromMC = p.IgnoredFromMC;
            return NPSyncHelper.CreateEventItem(NPSyncConstants.NP_SYNCH_EVENT_PARAM_SYNCRESULT, result);
        }

        /// <summary>
        /// Starts a new run for the device. The seeds are an enum of items, or the device's
        /// transfer item, which is then the only seed.
        /// </summary>
        protected IMEnum PrepareSync(INPSyncDevice device, object seedsOrTransferItem)
        {
            _syncParams = new NPSyncParams();
            _syncParams.syncDev = device;
            // A seed that is neither an enum nor an item gives null seeds. A lone transfer item is
            // wrapped in a new one-item enum.
            IMEnum seeds = seedsOrTransferItem as IMEnum;
            if (seeds == null && seedsOrTransferItem is IMItem)
            {
                seeds = new MEnumClass();
                seeds.Add(seedsOrTransferItem);
            }
            return seeds;
        }

        protected void ResetTimer()
        {
            StopTimer();
            // The period is Infinite, so the timer fires at most once, NP_CLIENT_TIMEOUT after the
            // last reset.
            _timer = new Timer(OnTimeout, null, NPSyncConstants.NP_CLIENT_TIMEOUT, Timeout.Infinite);
        }

        protected void StopTimer()
        {
            Timer timer = _timer;
            // The field is cleared before Dispose is called, so a later call finds null and does
            // not dispose the same timer again.
            _timer = null;
            if (timer != null)
            {
                timer.Dispose();
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread. It only reports Timeout with the current device and does
        /// not end the run or change the status.
        /// </summary>
        private void OnTimeout(object state)
        {
            FireEvent(ENPSynchronizationEventType.Timeout, NPSyncHelper.CreateEventItem(NPSyncConstants.NP_SYNCH_EVENT_PARAM_DEVICE, _syncParams == null ? null : _syncParams.syncDev));
        }

        protected void ItemReceived(IMItem evt)
        {
            IMItem item = evt.Properties[MSyncConstants.SYNC_EVENT_PROPERTY_ITEM, MSyncConstants.SYNC_EVENT_NS] as IMItem;
            if (item != null && _syncParams != null)
            {
                _syncParams.CurrentItem = item;
                // Received items are counted as added to the PC and sent items as added to the
                // phone. Both become the current item that progress events report.
                _syncParams.AddedToPC.Add(item, Type.Missing);
                FireItemEvent(item, EMClientSyncDirection.EMClientSyncDirection_MCToPC);
            }
        }

        protected void ItemSent(IMItem evt)
        {
            IMItem item = evt.Properties[MSyncConstants.SYNC_EVENT_PROPERTY_ITEM, MSyncConstants.SYNC_EVENT_NS] as IMItem;
            if (item != null && _syncParams != null)
            {
                _syncParams.CurrentItem = item;
                _syncParams.AddedToMC.Add(item, Type.Missing);
                FireItemEvent(item, EMClientSyncDirection.EMClientSyncDirection_PCToMC);
            }
        }

        private void FireItemEvent(IMItem item, EMClientSyncDirection direction)
        {
            IMItem eventItem = NPSyncHelper.CreateEventItem(NPSyncConstants.NP_SYNCH_EVENT_PARAM_ITEM, item);
            NPSyncHelper.AddProp(eventItem, NPSyncConstants.NP_SYNCH_EVENT_PARAM_ITEMEVENTTYPE, (int)ENPSynchronizationItemEventType.ItemAdded);
            NPSyncHelper.AddProp(eventItem, NPSyncConstants.NP_SYNCH_EVENT_EMCLIENTSYNCDIRECTION, (int)direction);
            FireEvent(ENPSynchronizationEventType.ItemEvent, eventItem);
        }

        /// <summary>
        /// Turns a sync service event into the run's status, progress and item bookkeeping.
        /// </summary>
        protected void HandleSynchronizationEvent(EMSyncEventType type, IMItem evt)
        {
            // Every event restarts the watchdog, so Timeout fires only after a full
            // NP_CLIENT_TIMEOUT with no events. For the four ending events, Finish then stops the
            // timer while a run is still active.
            ResetTimer();
            switch (type)
            {
                case EMSyncEventType.EMSyncEventType_Completed:
                    Finish(ENPSynchronizationStatus.Completed);
                    break;
                case EMSyncEventType.EMSyncEventType_Aborted:
                    Finish(ENPSynchronizationStatus.AbortedByDevice);
                    break;
                case EMSyncEventType.EMSyncEventType_Error:
                    Finish(ENPSynchronizationStatus.Error);
                    break;
                case EMSyncEventType.EMSyncEventType_ConnectionBusy:
                    Finish(ENPSynchronizationStatus.DeviceIsBusy);
                    break;
                case EMSyncEventType.EMSyncEventType_Progress:
                    // A missing count reads as 0. For example, done 3 and total 12 give (int)(300
                    // / 12) = 25 percent, and a total of 0 gives 0 instead of a division by zero.
                    double done = Convert.ToDouble(evt.Properties[MSyncConstants.SYNC_EVENT_PROPERTY_DONE, MSyncConstants.SYNC_EVENT_NS] ?? 0);
                    double total = Convert.ToDouble(evt.Properties[MSyncConstants.SYNC_EVENT_PROPERTY_TOTAL, MSyncConstants.SYNC_EVENT_NS] ?? 0);
                    int percent = total > 0 ? (int)(done * 100 / total) : 0;
                    FireEvent(ENPSynchronizationEventType.SynchronizationProgress,
                              NPSyncHelper.CreateProgressParam(_syncParams == null ? null : _syncParams.syncDev,
                                                               _syncParams == null ? ENPSynchronizationDirection.None : _syncParams.currentSyncDirection,
                                                               _syncParams == null ? null : _syncParams.CurrentItem, percent, done, total));
                    break;
                // Events named PC concern items coming to the PC (MCToPC). Events named Transfer
                // concern items going to the phone (PCToMC).
                case EMSyncEventType.EMSyncEventType_ItemAddedPC:
                    ItemAdded(evt, EMClientSyncDirection.EMClientSyncDirection_MCToPC);
                    break;
                case EMSyncEventType.EMSyncEventType_ItemUpdatedPC:
                    ItemUpdated(evt, EMClientSyncDirection.EMClientSyncDirection_MCToPC);
                    break;
                case EMSyncEventType.EMSyncEventType_ItemDeletedPC:
                    ItemDeleted(evt, EMClientSyncDirection.EMClientSyncDirection_MCToPC);
                    break;
                case EMSyncEventType.EMSyncEventType_ItemIgnoredPC:
                    ItemIgnored(evt, EMClientSyncDirection.EMClientSyncDirection_MCToPC);
                    break;
                case EMSyncEventType.EMSyncEventType_ItemErrorPC:
                    ItemError(evt, EMClientSyncDirection.EMClientSyncDirection_MCToPC);
                    break;
                case EMSyncEventType.EMSyncEventType_ItemAddedTransfer:
                    ItemAdded(evt, EMClientSyncDirection.EMClientSyncDirection_PCToMC);
                    break;
                case EMSyncEventType.EMSyncEventType_ItemUpdatedTransfer:
                    ItemUpdated(evt, EMClientSyncDirection.EMClientSyncDirection_PCToMC);
                    break;
                case EMSyncEventType.EMSyncEventType_ItemDeletedTransfer:
                    ItemDeleted(evt, EMClientSyncDirection.EMClientSyncDirection_PCToMC);
                    break;
                case EMSyncEventType.EMSyncEventType_ItemIgnoredTransfer:
                    ItemIgnored(evt, EMClientSyncDirection.EMClientSyncDirection_PCToMC);
                    break;
                case EMSyncEventType.EMSyncEventType_ItemErrorTransfer:
                    ItemError(evt, EMClientSyncDirection.EMClientSyncDirection_PCToMC);
                    break;
                case EMSyncEventType.EMSyncEventType_UserInteractionNeeded:
                    FireEvent(ENPSynchronizationEventType.UserInteractionNeeded, NPSyncHelper.CreateEventItem(NPSyncConstants.NP_SYNCH_EVENT_PARAM_DEVICE, _syncParams == null ? null : _syncParams.syncDev));
                    break;
            }
        }

        /// <summary>
        /// Ends the run once: events that arrive after it was ended (for example after a cancel)
        /// change nothing.
        /// </summary>
        private void Finish(ENPSynchronizationStatus status)
        {
            // After the first ending event, the status is no longer Synchronizing, so an Error
            // that follows a Completed cannot overwrite it.
            if (!IsSynchronizing)
            {
                return;
            }
            StopTimer();
            // The status changes, and StatusChanged is raised, before the subclass's
            // FinishSynchronization runs.
            Status = status;
            FinishSynchronization();
        }

        protected abstract bool PreAddItems(INPSyncDevice device, IMEnum items);
        protected abstract bool PostAddItems(INPSyncDevice device, IMEnum items);
        protected abstract bool PreRemoveItems(INPSyncDevice device, IMEnum items);
        protected abstract bool PostRemoveItems(INPSyncDevice device, IMEnum items);
        protected abstract IMEnum PreSynchronize(INPSyncDevice device, IMEnum syncSet);
        protected abstract IMEnum PostSynchronize(INPSyncDevice device, IMEnum syncSet);
        protected abstract void SetSynchronizationDirection(ENPSynchronizationDirection direction);
        protected abstract void StartSynchronization(INPSyncDevice device, IMEnum seeds);
        protected abstract void FinishSynchronization();
        protected abstract bool ItemAdded(IMItem eventItem, EMClientSyncDirection direction);
        protected abstract bool ItemDeleted(IMItem eventItem, EMClientSyncDirection direction);
        protected abstract bool ItemError(IMItem eventItem, EMClientSyncDirection direction);
        protected abstract bool ItemUpdated(IMItem eventItem, EMClientSyncDirection direction);
        protected abstract bool ItemIgnored(IMItem eventItem, EMClientSyncDirection direction);
    }
}
