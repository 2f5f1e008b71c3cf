/*
 * Drives a device synchronization and the transcoding step that may come before items are added to
 * a device. Adding goes through PreAddItems into PrepareTranscoding. There the sync service flags
 * items, each flagged item gets a target format, and a second PrepareForSynchronize call submits
 * transcode jobs whose IDs are tracked in _trParams. Transcode service events then arrive through
 * transcodeService_OnEvent and advance that batch under _transcodeLocker, until it ends with
 * TranscodingFinished or TranscodingAborted and listening stops a second later. A sync run goes
 * PreSynchronize, then StartSynchronization, which returns at once; per-item events are sorted
 * into SyncParams lists, and FinishSynchronization stores album and orientation fixes before
 * firing its events.
 */
#pragma warning disable 1591   // XML comment warnings

using System;
using System.Collections.Generic;
using System.Threading;

using Nokia.MPlatform.MDataStore;
using Nokia.MPlatform.MItems;
using Nokia.MPlatform.MSynchronizationService;
using Nokia.MPlatform.MTranscoder;
using Nokia.MPlatform.MTranscodeServer;

using Nokia.NokiaPhotos.ClassLibrary;
using Nokia.NokiaPhotos.DataStoreLib;
using Nokia.NokiaPhotos.NPResources;

namespace Nokia.NokiaPhotos.NPSyncLib
{
    internal partial class NP2XSynchronization : NPSynchronizationBase, INPSynchronizationManager, IDisposable
    {
        /// <summary>
        /// State of the current transcoding batch. ClearTranscodeParams replaces it with a fresh
        /// instance rather than emptying it, so each batch starts with empty ID lists, a zero count
        /// and the cancelled flag off.
        /// </summary>
        private NPTranscodingParams _trParams = new NPTranscodingParams();

        /// <summary>
        /// Guards the job-ID lists in _trParams, which PrepareTranscoding and CancelTranscoding
        /// touch on the calling side and the transcode event handler touches as events arrive.
        /// </summary>
        private readonly object _transcodeLocker = new object();
        /// <summary>
        /// Set just before jobs are submitted. ClearTranscodeParams, a failing submit and
        /// CancelTranscoding reset it. While it is true, PreAddItems refuses new items and
        /// CancelSync (when no sync runs) cancels the batch.
        /// </summary>
        private bool _isTranscoding;
        /// <summary>
        /// Only null-checked in this class: when null, MustTranscode answers false and
        /// CancelTranscoding does nothing at all.
        /// </summary>
        private MTranscodeService _transcodeService;

        #region synchronization

        /// <summary>
        /// Gate run before items are added to a device. It refuses while this device is
        /// synchronizing, while any transcoding batch runs, or when CheckExistingItems fails; it
        /// then asks listeners for settings and lets PrepareTranscoding flag the items. A non-empty
        /// result replaces the contents of the caller's items in place. A null or empty result
        /// leaves items untouched, but the method still returns true.
        /// </summary>
        protected override bool PreAddItems(INPSyncDevice device, IMEnum items)
        {
            bool canAdd = !IsDeviceSynchronizing(device) && !IsTranscoding;
            canAdd = canAdd && CheckExistingItems(device, items);

            if (canAdd)
            {
                // The event item carries both the device and the batch, so settings handlers know
                // what is being added and where.
                IMItem eventItem = NPSyncHelper.CreateEventItem("sync_event_parameter_devive", device);
                NPSyncHelper.AddProp(eventItem, "sync_event_parameter_items", items);
                // Event handlers can veto the add by returning false; any other answer lets it go
                // on.
                canAdd = FireEvent(ENPSynchronizationEventType.ItemsAdd_UserSettingsNeeded, eventItem) as bool? != false;

                if (canAdd)
                {
                    // Can throw ApplicationException when submitting transcode jobs fails; it is
                    // not caught here and leaves PreAddItems.
                    IMEnum preparedItems = PrepareTranscoding(device, items);

                    if (preparedItems != null && preparedItems.Count > 0)
                    {
                        // Cleared and refilled rather than reassigned, because only the contents
                        // of the caller's enumeration can be changed through this parameter.
                        items.Clear();
                        items.AddAll((MEnum)preparedItems);
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// No post-add work is done; the add always stands.
        /// </summary>
        protected override bool PostAddItems(INPSyncDevice device, IMEnum items)
        {
            return true;
        }

        /// <summary>
        /// Removal needs no preparation or follow-up here; both hooks always agree.
        /// </summary>
        protected override bool PreRemoveItems(INPSyncDevice device, IMEnum items)
        {
            return true;
        }

        protected override bool PostRemoveItems(INPSyncDevice device, IMEnum items)
        {
            return true;
        }

        /// <summary>
        /// Resets progress to zero and status to None before a run. With no explicit set, it uses
        /// the device's transfer item from GetTransferItem. An exception there is only logged and
        /// leaves syncItems null, which is still passed on to PrepareSync. ResetTimer is called
        /// only after preparation is done.
        /// </summary>
        protected override IMEnum PreSynchronize(INPSyncDevice device, IMEnum syncSet)
        {
            FireEvent(ENPSynchronizationEventType.SynchronizationProgress,
                      NPSyncHelper.CreateProgressParam(device, ENPSynchronizationDirection.None, null, 0, 0d, 0d));
            Status = ENPSynchronizationStatus.None;
            // Typed as object so that either the given enumeration or the transfer item can be
            // handed to PrepareSync.
            object syncItems = syncSet;

            try
            {
                if (syncSet == null)
                {
                    syncItems = GetTransferItem(device);
                }
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledExceptionLogOnly(ex);
            }

            IMEnum preparedItems = PrepareSync(device, syncItems);
            ResetTimer();
            return preparedItems;
        }

        /// <summary>
        /// Receiving is turned on only when the direction flags include ToPC. For example,
        /// ToPC|ToDevice sets AllowReceive true and ToDevice alone sets it false. Only AllowReceive
        /// is set here; a failure is only logged.
        /// </summary>
        protected override void SetSynchronizationDirection(ENPSynchronizationDirection direction)
        {
            try
            {
                _syncService.AllowReceive = (direction & ENPSynchronizationDirection.ToPC) == ENPSynchronizationDirection.ToPC;
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledExceptionLogOnly(ex);
            }
        }

        /// <summary>
        /// Starts the run asynchronously, so this returns before any item moves; item events come
        /// in later through syncService_OnEvent. If the call throws, the run is closed here: the
        /// timer stops, status becomes Error, and SynchronizationFinished fires with the current
        /// result.
        /// </summary>
        protected override void StartSynchronization(INPSyncDevice device, IMEnum seeds)
        {
            try
            {
                NPLoggingHelper.WriteLogEntry(NPLoggingHelper.ENPLoggingLevel.Debug, "Lifeblog Synchronization started");
                _syncService.Synchronize(device.SyncTransfer, (MEnum)seeds, EMSynchronizeFlags.EMSynchronizeFlags_Asyncronous);
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledExceptionLogOnly(ex);
                StopTimer();
                Status = ENPSynchronizationStatus.Error;
                FireEvent(ENPSynchronizationEventType.SynchronizationFinished, GetSyncResult());
            }
        }

        /// <summary>
        /// Received items get their album links and orientation fixes stored before listeners hear
        /// DeviceContentChanged and SynchronizationFinished, so they see the updated data.
        /// CancelSync also calls this directly after aborting. DeviceContentChanged is skipped when
        /// SyncParams is null.
        /// </summary>
        protected override void FinishSynchronization()
        {
            NPLoggingHelper.WriteLogEntry(NPLoggingHelper.ENPLoggingLevel.Debug, "Lifeblog Synchronization finished");
            ProcessReceivedItems();

            if (SyncParams != null)
            {
                FireEvent(ENPSynchronizationEventType.DeviceContentChanged,
                          NPSyncHelper.CreateEventItem("sync_event_parameter_devive", SyncParams.syncDev));
            }

            FireEvent(ENPSynchronizationEventType.SynchronizationFinished, GetSyncResult());
        }

        /// <summary>
        /// Returns true only for the in and out directions; ItemReceived and ItemSent do the
        /// bookkeeping for each side.
        /// </summary>
        protected override bool ItemAdded(IMItem eventItem, EMClientSyncDirection direction)
        {
            switch (direction)
            {
                case EMClientSyncDirection.MClientSyncIn:
                    ItemReceived(eventItem);
                    return true;
                case EMClientSyncDirection.MClientSyncOut:
                    ItemSent(eventItem);
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Records a deleted item only when the event carries a supported visual item: In goes to
        /// DeletedFromPC and Out to DeletedFromMC. Other items, or any other direction, return
        /// false. With SyncParams null the event still returns true, but nothing is recorded.
        /// </summary>
        protected override bool ItemDeleted(IMItem eventItem, EMClientSyncDirection direction)
        {
            IMItem item = null;

            if (eventItem.Properties.KeyExists("Item", NPSyncConstants.NP_SYNCEVENT_NAMESPACE))
            {
                item = (IMItem)eventItem.Properties["Item", NPSyncConstants.NP_SYNCEVENT_NAMESPACE];
            }

            if (item != null && NPCTHelper.Instance.IsSupportedVisualType(item))
            {
                switch (direction)
                {
                    case EMClientSyncDirection.MClientSyncIn:
                        if (SyncParams != null)
                        {
                            SyncParams.DeletedFromPC.Add(item, Type.Missing);
                        }
                        return true;
                    case EMClientSyncDirection.MClientSyncOut:
                        if (SyncParams != null)
                        {
                            SyncParams.DeletedFromMC.Add(item, Type.Missing);
                        }
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same pattern as ItemDeleted for failures: In goes to FailedToPC and Out to FailedToMC,
        /// and unsupported items or other directions return false.
        /// </summary>
        protected override bool ItemError(IMItem eventItem, EMClientSyncDirection direction)
        {
            IMItem item = null;

            if (eventItem.Properties.KeyExists("Item", NPSyncConstants.NP_SYNCEVENT_NAMESPACE))
            {
                item = (IMItem)eventItem.Properties["Item", NPSyncConstants.NP_SYNCEVENT_NAMESPACE];
            }

            if (item != null && NPCTHelper.Instance.IsSupportedVisualType(item))
            {
                switch (direction)
                {
                    case EMClientSyncDirection.MClientSyncIn:
                        if (SyncParams != null)
                        {
                            SyncParams.FailedToPC.Add(item, Type.Missing);
                        }
                        return true;
                    case EMClientSyncDirection.MClientSyncOut:
                        if (SyncParams != null)
                        {
                            SyncParams.FailedToMC.Add(item, Type.Missing);
                        }
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Besides recording the update (In to UpdatedToPC, Out to UpdatedToMC), it sets
        /// CurrentItem and currentSyncDirection. Those show which item and direction the run is
        /// working on; In maps to ToPC and Out to ToDevice.
        /// </summary>
        protected override bool ItemUpdated(IMItem eventItem, EMClientSyncDirection direction)
        {
            IMItem item = null;

            if (eventItem.Properties.KeyExists("Item", NPSyncConstants.NP_SYNCEVENT_NAMESPACE))
            {
                item = (IMItem)eventItem.Properties["Item", NPSyncConstants.NP_SYNCEVENT_NAMESPACE];
            }

            if (item != null && NPCTHelper.Instance.IsSupportedVisualType(item))
            {
                switch (direction)
                {
                    case EMClientSyncDirection.MClientSyncIn:
                        if (SyncParams != null)
                        {
                            SyncParams.CurrentItem = item;
                            SyncParams.currentSyncDirection = ENPSynchronizationDirection.ToPC;
                            SyncParams.UpdatedToPC.Add(item, Type.Missing);
                        }
                        return true;
                    case EMClientSyncDirection.MClientSyncOut:
                        if (SyncParams != null)
                        {
                            SyncParams.CurrentItem = item;
                            SyncParams.currentSyncDirection = ENPSynchronizationDirection.ToDevice;
                            SyncParams.UpdatedToMC.Add(item, Type.Missing);
                        }
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same pattern for skipped items: In goes to IgnoredFromPC and Out to IgnoredFromMC.
        /// </summary>
        protected override bool ItemIgnored(IMItem eventItem, EMClientSyncDirection direction)
        {
            IMItem item = null;

            if (eventItem.Properties.KeyExists("Item", NPSyncConstants.NP_SYNCEVENT_NAMESPACE))
            {
                item = (IMItem)eventItem.Properties["Item", NPSyncConstants.NP_SYNCEVENT_NAMESPACE];
            }

            if (item != null && NPCTHelper.Instance.IsSupportedVisualType(item))
            {
                switch (direction)
                {
                    case EMClientSyncDirection.MClientSyncIn:
                        if (SyncParams != null)
                        {
                            SyncParams.IgnoredFromPC.Add(item, Type.Missing);
                        }
                        return true;
                    case EMClientSyncDirection.MClientSyncOut:
                        if (SyncParams != null)
                        {
                            SyncParams.IgnoredFromMC.Add(item, Type.Missing);
                        }
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// No post-processing; the set is passed through unchanged.
        /// </summary>
        protected override IMEnum PostSynchronize(INPSyncDevice device, IMEnum syncSet)
        {
            return syncSet;
        }

        /// <summary>
        /// True only when a run is active and SyncParams belongs to this very device object.
        /// Interfaces can't overload ==, so this is a reference comparison; a different object for
        /// the same phone counts as not synchronizing.
        /// </summary>
        public bool IsDeviceSynchronizing(INPSyncDevice device)
        {
            bool deviceSynchronizing = false;

            if (SyncParams != null)
            {
                deviceSynchronizing = IsSynchronizing && SyncParams.syncDev == device;
            }
            return deviceSynchronizing;
        }

        /// <summary>
        /// A running sync takes priority: it is aborted (a failure is only logged), marked
        /// AbortedByPC and finished at once, and any transcoding batch is left alone. Only when no
        /// sync runs is an active transcoding batch cancelled.
        /// </summary>
        public void CancelSync()
        {
            if (IsSynchronizing)
            {
                try
                {
                    _syncService.Abort();
                }
                catch (Exception ex)
                {
                    NPExceptionHelper.ProcessUnhandledExceptionLogOnly(ex);
                }

                Status = ENPSynchronizationStatus.AbortedByPC;
                FinishSynchronization();
                return;
            }

            if (IsTranscoding)
            {
                CancelTranscoding();
            }
        }

        /// <summary>
        /// Album handling runs over added and updated items together. Rotation and orientation are
        /// then reconciled for each list separately, collecting only items whose properties were
        /// rewritten. Those are merged into the data store in one Update call; without SyncParams
        /// nothing happens.
        /// </summary>
        private void ProcessReceivedItems()
        {
            IMEnum updatedItems = new MEnumClass();

            if (SyncParams != null)
            {
                IMEnum receivedItems = new MEnumClass();
                receivedItems.AddAll((MEnum)SyncParams.AddedToPC);
                receivedItems.AddAll((MEnum)SyncParams.UpdatedToPC);
                SetItemsAlbums(receivedItems);
                SetRotateFlags(SyncParams.AddedToPC, updatedItems);
                SetRotateFlags(SyncParams.UpdatedToPC, updatedItems);
            }

            if (updatedItems.Count > 0)
            {
                _datastore.Update(updatedItems, EMDataStoreUpdateFlags.MDataStoreUpdateMerge);
            }
        }

        /// <summary>
        /// Each item is handled in two ways. Supported Image or Video items are collected to
        /// replace the latest images and videos in the data store. For each supported visual item,
        /// its Favorite flag is mirrored onto a link to the fixed album GUID: flag true with no
        /// link queues a new link, and flag absent or false with a link deletes it. Deletions
        /// happen right away per item, while new links are added in one batch at the end. A null
        /// items does nothing.
        /// </summary>
        private void SetItemsAlbums(IMEnum items)
        {
            MEnumClass albumLinks = new MEnumClass();
            IMEnum visualItems = new MEnumClass();

            if (items != null)
            {
                foreach (IMItem item in items)
                {
                    MDataStoreUtils.GetStringPropertyWithCheck(item, "ItemType", "http://sw.nokia.com/MdE");

                    if (NPCTHelper.Instance.IsItemOfSchemaType(item, "Image") ||
                        NPCTHelper.Instance.IsItemOfSchemaType(item, "Video"))
                    {
                        if (NPCTHelper.Instance.IsSupportedVisualType(item))
                        {
                            visualItems.Add(item, Type.Missing);
                        }
                    }

                    if (NPCTHelper.Instance.IsSupportedVisualType(item))
                    {
                        // Looked up for every supported item before the flag is read, because both
                        // branches below depend on whether the link already exists.
                        bool inFavorites = MDataStoreUtils.LinkExists("{11414624-bea4-48a8-b77a-a804b18736f3}", item.GUID, _datastore);

                        if (item.Properties.KeyExists("Favorite", "http://www.nokia.com/nokiaphotos/ns/nokiaphotos") &&
                            (bool)item.Properties["Favorite", "http://www.nokia.com/nokiaphotos/ns/nokiaphotos"])
                        {
                            if (!inFavorites)
                            {
                                albumLinks.Add(MDataStoreUtils.AddItemToAlbum(item.GUID, "{11414624-bea4-48a8-b77a-a804b18736f3}"), Type.Missing);
                            }
                        }
                        else if (inFavorites)
                        {
                            IMEnum links = MDataStoreUtils.GetLinks("{11414624-bea4-48a8-b77a-a804b18736f3}", item.GUID, _datastore);
                            MDataStoreUtils.DataStore.Delete(links);
                        }
                    }
                }

                if (visualItems.Count > 0)
                {
                    MDataStoreUtils.ReplaceLatestImagesAndVideos(visualItems, _datastore);
                }

                if (albumLinks.Count > 0)
                {
                    MDataStoreUtils.DataStore.Add(albumLinks, 0);
                }
            }
        }

        /// <summary>
        /// Keeps rotation steps and orientation consistent by writing one from the other. Positive
        /// steps with no orientation, or with Normal, write orientation from the steps; otherwise
        /// any orientation present is written back as steps. Example: steps 1 and no orientation
        /// sets orientation from one step, while steps 0 and orientation present rewrites steps
        /// from the orientation. Items with neither value are skipped. Any item with an orientation
        /// is appended to updated, even when the steps it gets equal the old ones.
        /// </summary>
        private void SetRotateFlags(IMEnum items, IMEnum updated)
        {
            foreach (IMItem item in items)
            {
                int? rotationSteps = MDataStoreUtils.GetIntPropertyWithCheck(item, "AntiClockwiseRotationSteps", "http://www.nokia.com/nokiaphotos/ns/nokiaphotos");
                int? orientation = MDataStoreUtils.GetIntPropertyWithCheck(item, "Orientation", "http://sw.nokia.com/MdE");

                // Comparisons on the nullable steps are false when it has no value, so an item
                // without steps goes to the else branch.
                if (rotationSteps > 0 && (!orientation.HasValue || orientation == (int)ENPExifTiffOrientation.Normal))
                {
                    item.Properties["Orientation", "http://sw.nokia.com/MdE"] =
                        NPImageUtilities.ConvertCCWStepsToExifTiffOrientation(rotationSteps.Value);
                    updated.Add(item, Type.Missing);
                }
                else if (orientation.HasValue)
                {
                    item.Properties["AntiClockwiseRotationSteps", "http://www.nokia.com/nokiaphotos/ns/nokiaphotos"] =
                        NPImageUtilities.ConvertExifTiffOrientationToCCWSteps((ENPExifTiffOrientation)orientation.Value);
                    updated.Add(item, Type.Missing);
                }
            }
        }

        #endregion

        #region transcoding

        /// <summary>
        /// State of one transcoding batch: the items the user added and their device, the job IDs
        /// submitted (ItemsToBeTranscoded), and the jobs this batch has counted as done
        /// (TranscodedItems). It also keeps every completion ID the service reported, from any
        /// batch (TranscodeCompletedIDs), how many items got a target format, and whether the batch
        /// was cancelled.
        /// </summary>
        private class NPTranscodingParams
        {
            private IMEnum _originalItems = new MEnumClass();
            private List<int> _itemsToBeTranscoded = new List<int>();
            private List<int> _transcodedItems = new List<int>();
            private List<int> _transcodeCompletedIDs = new List<int>();
            private int _trancodeItemCount;
            private bool _trCancelled;
            private INPSyncDevice _dev;

            public IMEnum OriginalItems
            {
                get { return _originalItems; }
                set { _originalItems = value; }
            }

            public List<int> ItemsToBeTranscoded
            {
                get { return _itemsToBeTranscoded; }
                set { _itemsToBeTranscoded = value; }
            }

            public List<int> TranscodedItems
            {
                get { return _transcodedItems; }
                set { _transcodedItems = value; }
            }

            public int TranscodeItemCount
            {
                get { return _trancodeItemCount; }
                set { _trancodeItemCount = value; }
            }

            public List<int> TranscodeCompletedIDs
            {
                get { return _transcodeCompletedIDs; }
                set { _transcodeCompletedIDs = value; }
            }

            public bool TranscodingCancelled
            {
                get { return _trCancelled; }
                set { _trCancelled = value; }
            }

            public INPSyncDevice Device
            {
                get { return _dev; }
                set { _dev = value; }
            }
        }

        protected bool IsTranscoding
        {
            get { return _isTranscoding; }
            set { _isTranscoding = value; }
        }

        /// <summary>
        /// Decides whether the batch needs transcoding and, if so, submits it. Transcoding is
        /// considered when either quality setting isn't Original or any item is forced by its
        /// format. The first PrepareForSynchronize call returns the items the service flags: null
        /// fires TranscodingError, and empty means nothing to do. SetTranscodingProperties then
        /// picks target formats, and a second call with the same flagged items submits the jobs,
        /// whose IDs are collected for progress. Returns the flagged items, or null when
        /// transcoding wasn't considered or the first call failed.
        /// </summary>
        private IMEnum PrepareTranscoding(INPSyncDevice dev, IMEnum items)
        {
            IMEnum transFlaggedItems = null;
            ClearTranscodeParams();
            _trParams.OriginalItems = items;
            _trParams.Device = dev;
            // Listening starts before any job is submitted, so events from jobs that finish
            // quickly can already reach the handler and be recorded.
            StartTranscodeEventListening();
            bool forceTranscoding = false;

            // One forcing item is enough for the whole batch, so the loop stops at the first.
            foreach (IMItem item in items)
            {
                if (MustTranscode(dev.ProductCode, item))
                {
                    forceTranscoding = true;
                    break;
                }
            }

            if (dev.DeviceSettings.TransCodeQuality != UserSettingsMC.ENPQuality.Original ||
                dev.DeviceSettings.ImageResizeQuality != UserSettingsMC.ENPQuality.Original || forceTranscoding)
            {
                try
                {
                    // A failure is only logged and leaves transFlaggedItems null, which the next
                    // check reports as a transcoding error.
                    transFlaggedItems = _syncService.PrepareForSynchronize(dev.SyncTransfer, (MEnum)items);
                }
                catch (Exception ex)
                {
                    NPExceptionHelper.ProcessUnhandledExceptionLogOnly(ex);
                }

                if (transFlaggedItems == null)
                {
                    StopTimer();
                    FireEvent(ENPSynchronizationEventType.TranscodingError, null);
                    return transFlaggedItems;
                }
                
                // No items need to be transcoded.
                if (transFlaggedItems.Count <= 0)
                {
                    StopTimer();
                    return transFlaggedItems;
                }

                // Check if items need Transcoding.
                bool itemsNeedTranscoding = SetTranscodingProperties(transFlaggedItems, dev, forceTranscoding);
                if (itemsNeedTranscoding)
                {
                    IMEnum transcodedItems = null;

                    try
                    {
                        // Set before the submit call, so PreAddItems and CancelSync already see
                        // the batch as running while the call is in progress.
                        IsTranscoding = true;
                        transcodedItems = _syncService.PrepareForSynchronize(dev.SyncTransfer, (MEnum)transFlaggedItems);
                    }
                    catch (Exception ex)
                    {
                        IsTranscoding = false;
                        NPExceptionHelper.ProcessUnhandledExceptionLogOnly(ex);
                        // After logging, the failure surfaces as an ApplicationException with a
                        // localized UI message instead of the service's own exception.
                        throw new ApplicationException(NPResourceUtilities.GetUIString("IDS_AN_ERROR_OCCURRED"));
                    }

                    foreach (IMItem item in transcodedItems)
                    {
                        // Only items that got a target format and were given a job ID by the
                        // service are tracked as jobs of this batch.
                        if (item.Properties.KeyExists("TranscodeToFormat",
                                                      NPConstants.ItemProperty.NP_TRANSCODE_NAMESPACE) &&
                            item.Properties.KeyExists("TranscodingJobID",
                                                      NPConstants.ItemProperty.TRANSCODING_NAMESPACE))
                        {
                            // Locked because completion events may already have come in. A job
                            // whose ID is in TranscodeCompletedIDs finished before this loop
                            // reached it, so it isn't added to the list of jobs to wait for.
                            lock (_transcodeLocker)
                            {
                                int itemID = MDataStoreUtils.GetIntProperty(item, "TranscodingJobID",
                                                                            NPConstants.ItemProperty.
                                                                                TRANSCODING_NAMESPACE);

                                if (!_trParams.TranscodeCompletedIDs.Contains(itemID))
                                {
                                    _trParams.ItemsToBeTranscoded.Add(itemID);
                                }
                            }
                        }
                    }

                    // If jobs came back but none remain to wait for, no later completion event
                    // passes IsOwnTranscodingEvent, so the batch has to be finished here.
                    if (transcodedItems.Count > 0 && _trParams.ItemsToBeTranscoded.Count <= 0)
                    {
                        ClearTranscodeParams();
                        FireEvent(ENPSynchronizationEventType.TranscodingFinished, new MItemClass());
                        StopTranscodeEventListening();
                    }
                }
            }
            return transFlaggedItems;
        }

        /// <summary>
        /// Asks the transcode service whether the file at the item's URI must be transcoded for
        /// this product code. The returned output formats are ignored and only the out flag is
        /// used. No service, no URI, or any exception all answer false.
        /// </summary>
        public bool MustTranscode(string productCode, IMItem item)
        {
            bool mustTranscode = false;

            try
            {
                if (_transcodeService != null)
                {
                    string uri = MDataStoreUtils.GetStringProperty(item, "URI", "http://sw.nokia.com/MdE");

                    if (uri != null)
                    {
                        _transcodeService.GetOutputFormatsForFile(productCode, uri, out mustTranscode);
                    }
                }
            }
            catch (Exception)
            {
                mustTranscode = false;
            }
            return mustTranscode;
        }

        /// <summary>
        /// Also clears IsTranscoding, so a reset always ends the running state together with the
        /// batch data.
        /// </summary>
        private void ClearTranscodeParams()
        {
            IsTranscoding = false;
            _trParams = new NPTranscodingParams();
        }

        /// <summary>
        /// Gives each flagged item a TranscodeToFormat and returns true if at least one was marked.
        /// Items the service says must be transcoded follow its suggested formats. Otherwise images
        /// are resized by ImageResizeQuality and videos follow the video setting, each only when
        /// its setting isn't Original. The |= keeps earlier true results, and every item is still
        /// visited.
        /// </summary>
        private bool SetTranscodingProperties(IMEnum items, INPSyncDevice dev, bool forceTranscoding)
        {
            bool itemsNeedTranscoding = false;

            foreach (IMItem item in items)
            {
                if (item.Properties.KeyExists("MustBeTranscoded", NPConstants.ItemProperty.NP_TRANSCODE_NAMESPACE) &&
                    (bool)item.Properties["MustBeTranscoded", NPConstants.ItemProperty.NP_TRANSCODE_NAMESPACE])
                {
                    itemsNeedTranscoding |= SetServiceSuggestionForImagesAndVideos(item, dev, forceTranscoding);
                }
                else if (dev.DeviceSettings.ImageResizeQuality != UserSettingsMC.ENPQuality.Original &&
                         NPCTHelper.Instance.IsItemOfSchemaType(item, "Image"))
                {
                    itemsNeedTranscoding |= SetUserOverrideForImage(item, dev);
                }
                else if (dev.DeviceSettings.TransCodeQuality != UserSettingsMC.ENPQuality.Original &&
                         NPCTHelper.Instance.IsItemOfSchemaType(item, "Video"))
                {
                    itemsNeedTranscoding |= SetUserOverrideForVideo(item, dev);
                }
            }
            return itemsNeedTranscoding;
        }
        
        /// <summary>
        /// Walks the service's PossibleTargetFormats in order and takes the first that matches the
        /// user's quality: video formats against TransCodeQuality, image formats against
        /// ImageResizeQuality. Example: formats [VideoMax, HW] with Medium video quality picks
        /// VideoMax on the first step. With no match and forceTranscoding set, the first offered
        /// format decides the kind and the best format of that kind is used: any video format maps
        /// to HW and any image format to LandscapeHD. Each marked item adds one to
        /// TranscodeItemCount.
        /// </summary>
        private bool SetServiceSuggestionForImagesAndVideos(IMItem item, INPSyncDevice dev, bool forceTranscoding)
        {
            // Converted to int so the settings can be compared with the integer format cases in
            // the loop below.
            int videoQuality = Convert.ToInt32(dev.DeviceSettings.TransCodeQuality);
            int imageQuality = Convert.ToInt32(dev.DeviceSettings.ImageResizeQuality);
            bool markItemForTranscode = false;
            var possibleTranscodeFormats =
                (int[]) item.Properties["PossibleTargetFormats", NPConstants.ItemProperty.NP_TRANSCODE_NAMESPACE];

            foreach (int transcodeFormat in possibleTranscodeFormats)
            {
                switch (transcodeFormat)
                {
                    case (int) EMTranscodeOutFormat.NPTranscodeOutHW:
                        if (videoQuality == (int) UserSettingsMC.ENPQuality.Best)
                        {
                            markItemForTranscode = true;
                        }
                        break;
                    case (int) EMTranscodeOutFormat.NPTranscodeOutVideoMax:
                        if (videoQuality == (int) UserSettingsMC.ENPQuality.Medium)
                        {
                            markItemForTranscode = true;
                        }
                        break;
                    case (int) EMTranscodeOutFormat.NPTranscodeOutVideoMin:
                        if (videoQuality == (int) UserSettingsMC.ENPQuality.Low)
                        {
                            markItemForTranscode = true;
                        }
                        break;
                    case (int)EMTranscodeOutFormat.NPTranscodeOutLandscapeHD:
                        if (imageQuality == (int)UserSettingsMC.ENPQuality.Best)
                        {
                            markItemForTranscode = true;
                        }
                        break;
                    case (int)EMTranscodeOutFormat.NPTranscodeOutImageMax:
                        if (imageQuality == (int)UserSettingsMC.ENPQuality.Medium)
                        {
                            markItemForTranscode = true;
                        }
                        break;
                    case (int)EMTranscodeOutFormat.NPTranscodeOutImageMin:
                        if (imageQuality == (int)UserSettingsMC.ENPQuality.Low)
                        {
                            markItemForTranscode = true;
                        }
                        break;
                }

                if (markItemForTranscode)
                {
                    _trParams.TranscodeItemCount++;
                    item.Properties["TranscodeToFormat", NPConstants.ItemProperty.NP_TRANSCODE_NAMESPACE] = transcodeFormat;
                    return true;
                }
            }

            if (forceTranscoding && possibleTranscodeFormats != null && possibleTranscodeFormats.Length > 0)
            {
                _trParams.TranscodeItemCount++;

                switch (possibleTranscodeFormats[0])
                {
                    case (int)EMTranscodeOutFormat.NPTranscodeOutVideoMax:
                    case (int)EMTranscodeOutFormat.NPTranscodeOutVideoMin:
                    case (int)EMTranscodeOutFormat.NPTranscodeOutHW:
                        item.Properties["TranscodeToFormat", NPConstants.ItemProperty.NP_TRANSCODE_NAMESPACE] = (int)EMTranscodeOutFormat.NPTranscodeOutHW;
                        return true;
                    case (int)EMTranscodeOutFormat.NPTranscodeOutImageMax:
                    case (int)EMTranscodeOutFormat.NPTranscodeOutLandscapeHD:
                    case (int)EMTranscodeOutFormat.NPTranscodeOutImageMin:
                        item.Properties["TranscodeToFormat", NPConstants.ItemProperty.NP_TRANSCODE_NAMESPACE] = (int)EMTranscodeOutFormat.NPTranscodeOutLandscapeHD;
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Maps resize quality Best, Medium and Low to LandscapeHD, ImageMax and ImageMin. Any
        /// other value, such as Original, leaves the item unmarked and returns false.
        /// </summary>
        private bool SetUserOverrideForImage(IMItem item, INPSyncDevice dev)
        {
            bool markItemForTranscode = false;
            EMTranscodeOutFormat transcodeFormat = EMTranscodeOutFormat.NPTranscodeOutLandscapeHD;

            switch (dev.DeviceSettings.ImageResizeQuality)
            {
                case UserSettingsMC.ENPQuality.Best:
                    transcodeFormat = EMTranscodeOutFormat.NPTranscodeOutLandscapeHD;
                    markItemForTranscode = true;
                    break;
                case UserSettingsMC.ENPQuality.Medium:
                    transcodeFormat = EMTranscodeOutFormat.NPTranscodeOutImageMax;
                    markItemForTranscode = true;
                    break;
                case UserSettingsMC.ENPQuality.Low:
                    transcodeFormat = EMTranscodeOutFormat.NPTranscodeOutImageMin;
                    markItemForTranscode = true;
                    break;
            }

            if (markItemForTranscode)
            {
                _trParams.TranscodeItemCount++;
                item.Properties["TranscodeToFormat", NPConstants.ItemProperty.NP_TRANSCODE_NAMESPACE] = (int) transcodeFormat;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same mapping for video, keyed on the device's VideoQuality: Best to HW, Medium to
        /// VideoMax, Low to VideoMin; any other value marks nothing.
        /// </summary>
        private bool SetUserOverrideForVideo(IMItem item, INPSyncDevice dev)
        {
            bool markItemForTranscode = false;
            EMTranscodeOutFormat transcodeFormat = EMTranscodeOutFormat.NPTranscodeOutHW;

            switch (dev.DeviceSettings.VideoQuality)
            {
                case UserSettingsMC.ENPQuality.Best:
                    transcodeFormat = EMTranscodeOutFormat.NPTranscodeOutHW;
                    markItemForTranscode = true;
                    break;
                case UserSettingsMC.ENPQuality.Medium:
                    transcodeFormat = EMTranscodeOutFormat.NPTranscodeOutVideoMax;
                    markItemForTranscode = true;
                    break;
                case UserSettingsMC.ENPQuality.Low:
                    transcodeFormat = EMTranscodeOutFormat.NPTranscodeOutVideoMin;
                    markItemForTranscode = true;
                    break;
            }

            if (markItemForTranscode)
            {
                _trParams.TranscodeItemCount++;
                item.Properties["TranscodeToFormat", NPConstants.ItemProperty.NP_TRANSCODE_NAMESPACE] = (int)transcodeFormat;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Every completion, warning or error event is recorded in TranscodeCompletedIDs, even for
        /// jobs of other batches, so PrepareTranscoding can skip jobs that ended before their IDs
        /// were collected. Only events for this batch's own jobs go on to advance its progress.
        /// </summary>
        private void HandleTrancodeCompleteEvent(IMItem eventItem)
        {
            int transcodedItemID;

            lock (_transcodeLocker)
            {
                transcodedItemID = MDataStoreUtils.GetIntProperty(eventItem, "ItemID", NPConstants.ItemProperty.NP_TRANSCODE_NAMESPACE);
                _trParams.TranscodeCompletedIDs.Add(transcodedItemID);
            }

            if (IsOwnTranscodingEvent(eventItem))
            {
                TranscodingCompleted(eventItem);
            }
        }

        /// <summary>
        /// Builds a progress event for the whole batch: finished jobs plus the fraction of the
        /// current one, divided by the number of submitted jobs. Example: 2 of 4 jobs done and the
        /// current one at Done 30 of Total 60 gives 100*(2+0.5)/4 = 62.5, sent as 62. Missing or
        /// unparsable Done and Total count as zero, and a Total of zero leaves the current fraction
        /// at zero.
        /// </summary>
        private IMItem TranscodingProgress(IMItem eventItem)
        {
            double progress = 0;
            double total = 0;
            double done = 0;
            IMItem item = null;

            if (eventItem.Properties.KeyExists("Total", NPConstants.ItemProperty.NP_TRANSCODE_NAMESPACE) &&
                eventItem.Properties.KeyExists("Done", NPConstants.ItemProperty.NP_TRANSCODE_NAMESPACE))
            {
                string tmp = eventItem.Properties["Total", NPConstants.ItemProperty.NP_TRANSCODE_NAMESPACE].ToString();
                double.TryParse(tmp, out total);

                tmp = eventItem.Properties["Done", NPConstants.ItemProperty.NP_TRANSCODE_NAMESPACE].ToString();
                double.TryParse(tmp, out done);

                if (total > 0)
                {
                    progress = done / total;
                }
            }

            progress = 100 * ((_trParams.TranscodedItems.Count + progress) / _trParams.ItemsToBeTranscoded.Count);
            // The raw Done and Total values go along with the percentage, together with the source
            // item if the event carries one.
            IMItem progressEventItem = NPSyncHelper.CreateEventItem(NPSyncConstants.NP_SYNCEVENT_PARAM_DONE, done);
            NPSyncHelper.AddProp(progressEventItem, NPSyncConstants.NP_SYNCEVENT_PARAM_PROGRESSPERCENT, (int)progress);
            NPSyncHelper.AddProp(progressEventItem, NPSyncConstants.NP_SYNCEVENT_PARAM_TOTAL, total);

            if (eventItem.Properties.KeyExists("SourceItem", NPConstants.ItemProperty.NP_TRANSCODE_NAMESPACE))
            {
                item = (IMItem)eventItem.Properties["SourceItem", NPConstants.ItemProperty.NP_TRANSCODE_NAMESPACE];
            }

            NPSyncHelper.AddProp(progressEventItem, NPSyncConstants.NP_SYNCEVENT_PARAM_ITEM, item);
            NPLoggingHelper.WriteLogEntry(NPLoggingHelper.ENPLoggingLevel.Info, "NPSynchronizationBase.TranscodingProgress({0})", progress);
            return progressEventItem;
        }

        /// <summary>
        /// Counts a job only once, even if several events name it, and fires a progress event the
        /// first time. When the counted jobs reach the submitted count, the batch ends with
        /// TranscodingAborted if it was cancelled, otherwise TranscodingFinished. State is cleared
        /// before the event fires, so IsTranscoding is already false for handlers. Listening stops
        /// one second later on a timer callback rather than here.
        /// </summary>
        private void TranscodingCompleted(IMItem eventItem)
        {
            if (eventItem.Properties.KeyExists("ItemID", NPConstants.ItemProperty.NP_TRANSCODE_NAMESPACE))
            {
                int itemID = MDataStoreUtils.GetIntProperty(eventItem, "ItemID", NPConstants.ItemProperty.NP_TRANSCODE_NAMESPACE);
                
                if (!_trParams.TranscodedItems.Contains(itemID))
                {
                    _trParams.TranscodedItems.Add(itemID);
                    FireEvent(ENPSynchronizationEventType.TranscodingProgress, TranscodingProgress(eventItem));
                }
            }

            if(_trParams.ItemsToBeTranscoded.Count <= _trParams.TranscodedItems.Count)
            {
                // Chosen before ClearTranscodeParams, which resets the cancelled flag in the new
                // params object.
                ENPSynchronizationEventType eventType = ENPSynchronizationEventType.TranscodingFinished;

                if (_trParams.TranscodingCancelled)
                {
                    eventType = ENPSynchronizationEventType.TranscodingAborted;
                }

                ClearTranscodeParams();
                FireEvent(eventType, new MItemClass());
                // One-shot timer: it is due after 1000 ms with period Infinite, so the callback
                // runs only once.
                var timer = new Timer(new TimerCallback(stopTranscodeListenin_Elapsed), null, 1000, Timeout.Infinite);
            }
        }

        private void stopTranscodeListenin_Elapsed(object sender)
        {
            StopTranscodeEventListening();
        }

        /// <summary>
        /// True only when the event carries an ItemID that is among this batch's submitted job IDs;
        /// events without ItemID are never treated as this batch's own.
        /// </summary>
        private bool IsOwnTranscodingEvent(IMItem eventItem)
        {
            int itemID;
            bool itemTranscodingBelongToCurrentDevice;

            if (eventItem.Properties.KeyExists("ItemID", NPConstants.ItemProperty.NP_TRANSCODE_NAMESPACE))
            {
                lock(_transcodeLocker)
                {
                    itemID = MDataStoreUtils.GetIntProperty(eventItem, "ItemID", NPConstants.ItemProperty.NP_TRANSCODE_NAMESPACE);
                    itemTranscodingBelongToCurrentDevice = _trParams.ItemsToBeTranscoded.Contains(itemID);
                }
            }
            else
            {
                return false;
            }
            return itemTranscodingBelongToCurrentDevice;
        }

        /// <summary>
        /// For each submitted job, the one running now is aborted and jobs neither counted nor
        /// reported complete are removed from the queue. Every job is then counted as transcoded,
        /// so the next event of this batch that reaches TranscodingCompleted passes the count check
        /// and fires TranscodingAborted. The finally block marks the batch cancelled, clears
        /// IsTranscoding and passes the batch's device and original items to RemoveItems, even if a
        /// service call throws. With no transcode service nothing happens, not even the removal.
        /// </summary>
        private void CancelTranscoding()
        {
            if (_transcodeService != null)
            {
                try
                {
                    lock (_transcodeLocker)
                    {
                        foreach (int itemID in _trParams.ItemsToBeTranscoded)
                        {
                            if (_transcodeService.GetCurrent() == itemID)
                            {
                                _transcodeService.Abort();
                            }
                            else if (!_trParams.TranscodedItems.Contains(itemID) &&
                                     !_trParams.TranscodeCompletedIDs.Contains(itemID))
                            {
                                _transcodeService.Remove(itemID);
                            }
                            _trParams.TranscodedItems.Add(itemID);
                        }
                    }
                }
                finally
                {
                    _trParams.TranscodingCancelled = true;
                    IsTranscoding = false;
                    RemoveItems(_trParams.Device, _trParams.OriginalItems);
                }
            }
        }
        #endregion

        #region Event Handling

        /// <summary>
        /// Events without a Type property are only logged, with an empty type label; typed events
        /// go to HandleSynchronizationEvent first. The whole event item is written to the log only
        /// at Debug level or above.
        /// </summary>
        private void syncService_OnEvent(object piEvent)
        {
            var item = (IMItem) piEvent;
            string type = "";
            
            if (item.Properties.KeyExists("Type", NPSyncConstants.NP_SYNCEVENT_NAMESPACE))
            {
                EMSyncEventType t = (EMSyncEventType) MDataStoreUtils.GetIntProperty(item, "Type", NPSyncConstants.NP_SYNCEVENT_NAMESPACE);
                HandleSynchronizationEvent(t, item);
                type = t.ToString();
            }

            if (NPLoggingHelper.LoggingLevel >= NPLoggingHelper.ENPLoggingLevel.Debug)
            {
                NPLoggingHelper.WriteLogEntry(NPLoggingHelper.ENPLoggingLevel.Debug, "Lifeblog Synch event (" + type + "): \n{0}", item); 
            }
        }

        /// <summary>
        /// Completed, Warning and Error all end a job the same way, so a failed job still counts
        /// toward finishing the batch. Progress is forwarded only for this batch's own jobs.
        /// Started fires TranscodingStarted for own jobs only while TranscodedItems is still empty.
        /// ProcessCompleted and Cancelled are only logged, and events that aren't IMItem are
        /// ignored.
        /// </summary>
        private void transcodeService_OnEvent(object eventObj)
        {
            if (eventObj is IMItem)
            {
                var item = eventObj as IMItem;
                var eventType = (EMTranscodeServiceEvent)MDataStoreUtils.GetIntProperty(item, "Type", NPConstants.ItemProperty.NP_TRANSCODE_NAMESPACE);

                switch (eventType)
                {
                    case EMTranscodeServiceEvent.NPTranscodeCompleted:
                        NPLoggingHelper.WriteLogEntry(NPLoggingHelper.ENPLoggingLevel.Debug, "TranscodeEvent: {0}", EMTranscodeServiceEvent.NPTranscodeCompleted);
                        HandleTrancodeCompleteEvent(item);
                        break;
                    case EMTranscodeServiceEvent.NPTranscodeWarning:
                        NPLoggingHelper.WriteLogEntry(NPLoggingHelper.ENPLoggingLevel.Debug, "TranscodeEvent: {0}", EMTranscodeServiceEvent.NPTranscodeWarning);
                        HandleTrancodeCompleteEvent(item);
                        break;
                    case EMTranscodeServiceEvent.NPTranscodeError:
                        NPLoggingHelper.WriteLogEntry(NPLoggingHelper.ENPLoggingLevel.Debug, "TranscodeEvent: {0}", EMTranscodeServiceEvent.NPTranscodeError);
                        HandleTrancodeCompleteEvent(item);
                        break;
                    case EMTranscodeServiceEvent.NPTranscodeProcessCompleted:
                        NPLoggingHelper.WriteLogEntry(NPLoggingHelper.ENPLoggingLevel.Debug, "TranscodeEvent: {0}", EMTranscodeServiceEvent.NPTranscodeProcessCompleted);
                        break;
                    case EMTranscodeServiceEvent.NPTranscodeCancelled:
                        NPLoggingHelper.WriteLogEntry(NPLoggingHelper.ENPLoggingLevel.Debug, "TranscodeEvent: {0}", EMTranscodeServiceEvent.NPTranscodeCancelled);
                        break;
                    case EMTranscodeServiceEvent.NPTranscodeProgress:
                        NPLoggingHelper.WriteLogEntry(NPLoggingHelper.ENPLoggingLevel.Debug, "TranscodeEvent: {0}", EMTranscodeServiceEvent.NPTranscodeProgress);
                        if (IsOwnTranscodingEvent(item))
                        {
                            FireEvent(ENPSynchronizationEventType.TranscodingProgress, TranscodingProgress(item));
                        }
                        break;
                    case EMTranscodeServiceEvent.NPTranscodeStarted:
                        NPLoggingHelper.WriteLogEntry(NPLoggingHelper.ENPLoggingLevel.Debug, "TranscodeEvent: {0}", EMTranscodeServiceEvent.NPTranscodeStarted);
                        if (IsOwnTranscodingEvent(item) && _trParams.TranscodedItems.Count <= 0)
                        {
                            FireEvent(ENPSynchronizationEventType.TranscodingStarted, new MItemClass());
                        }
                        break;
                }
            }
        }

        #endregion
    }
}
