/*
 * Copies image and video files from a file-storage device into the local data store, one
 * background operation at a time. Synchronize lets SynchronizationEvent handlers veto the start,
 * takes the single AsyncOperation slot under _asyncOperLocker and starts SynchronizeImpl through a
 * delegate's BeginInvoke. OnFileTRSynchCompleted later frees the slot and reports the result. Each
 * step method takes the previous step's items as a SyncStepHandler and is run through DoStep. Each
 * step calls ChangeState at its start and FinishStep at its end, so overall progress climbs
 * through fixed percentage bands: enumerate 0–5, resolve 5–10, fetch 10–40, add 40–90, remove
 * 90–95, latest 95–100. Cancellation is a shared flag set by CancelSync or by a transfer Aborted
 * event, and DoStep checks it around every step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Nokia.MPlatform.MItems;
using Nokia.MPlatform.MSynchronizationService;
using System.ComponentModel;
using Nokia.MPlatform.MTransfer;
using Nokia.MPlatform.MDataStore;
using Nokia.MPlatform.MRemoteDataStore;
using System.IO;
using Nokia.NokiaPhotos.ClassLibrary;
using Nokia.NokiaPhotos.DataStoreLib;
using System.Threading;

namespace Nokia.NokiaPhotos.NPSyncLib
{
    partial class NPSimpleFileTRSynchronization : INPSynchronizationManager, IDisposable
    {
        #region Private consts
        
        /// <summary>
        /// Property key under which each item added to the data store keeps its path on the device,
        /// so RemoveFiles can later build delete requests for those paths.
        /// </summary>
        private const string MC_ITEM_URI = "uri_on_mc";

        /// <summary>
        /// Raw scale of the progress value sent with each progress event; a percentage p becomes p
        /// / 100 * PROGRESSTOTAL, so 40% is 40000.
        /// </summary>
        private const double PROGRESSTOTAL = 100000; // scaling factor for sync-progress indicator

        /// <summary>
        /// Cumulative end percentages of each step's band; each band starts where the previous
        /// constant ends, and PROGRESS_ADDLATEST (100) doubles as the percentage divisor in the
        /// progress math.
        /// </summary>
        private const double PROGRESS_ENUM = 5;      // scaling factor for sync-progress indicator
        private const double PROGRESS_RESOLVE = 10;  // scaling factor for sync-progress indicator
        private const double PROGRESS_FETCH = 40;    // scaling factor for sync-progress indicator
        private const double PROGRESS_ADDTODB = 90;  // scaling factor for sync-progress indicator
        private const double PROGRESS_REMOVE = 95;   // scaling factor for sync-progress indicator
        private const double PROGRESS_ADDLATEST = 100;// scaling factor for sync-progress indicator

        #endregion


        #region Private members

        private IMDataStore _ds;
        private INPStorage _storage;

        /// <summary>
        /// Percentage at which the current step's band starts; FinishStep moves it to the end of
        /// the step just completed.
        /// </summary>
        private double _previousStepProgress = 0;

        /// <summary>
        /// Current step, read by GetCurrentStepsMaxProgress and TRReportProgress to choose the band
        /// that progress is mapped into.
        /// </summary>
        private ENPFileTRSyncState _syncState = ENPFileTRSyncState.None;

        private int _totalItems = 0;
        private int _doneItems = 0;

        /// <summary>
        /// Non-null while a synchronization is running; Synchronize refuses to start another until
        /// OnFileTRSynchCompleted sets it back to null.
        /// </summary>
        private AsyncOperation _asyncOperation;
        /// <summary>
        /// Guards _asyncOperation, _syncState and the cancel flag; CancelSync sets TaskCancelled
        /// while already holding it, which works because Monitor locks are reentrant.
        /// </summary>
        private readonly object _asyncOperLocker = new object();

        private bool _cancelled = false;

        #endregion


        #region NPFileTRSyncCompletedEventArgs
        /// <summary>
        /// Completion payload that carries the fetched items and the device; both getters call
        /// RaiseExceptionIfNecessary, which throws if Error is set or Cancelled is true, so read
        /// them only after a successful run.
        /// </summary>
        private class NPFileTRSyncCompletedEventArgs : AsyncCompletedEventArgs
        {
            private IMEnum _fetchedFiles;
            private INPStorage _device;

            public NPFileTRSyncCompletedEventArgs(IMEnum fetchedFiles, INPStorage device, Exception e, bool canceled, Object state) : base(e, canceled, state) {
                _fetchedFiles = fetchedFiles;
                _device = device;
            }

            public IMEnum FetchedFiles
            {
                get
                {
                    RaiseExceptionIfNecessary();
                    return _fetchedFiles;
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

        #endregion


        #region ENPFileTRSyncState

        /// <summary>
        /// Steps of one synchronization, in the order of their progress bands; None is the state
        /// after ClearInternalState and gets no band in TRReportProgress.
        /// </summary>
        private enum ENPFileTRSyncState
        {
            None,
            Enumerating,
            ResolveConflicts,
            Fetching,
            AddingToDS,
            Removing,
            AddingToLatest,
        }

        #endregion


        #region NPFileTRSynchronizationHandler

        private delegate void NPFileTRSynchronizationHandler(INPSyncDevice device, ENPSynchronizationDirection direction);

        #endregion


        #region NPFileTRSynchronizationCompleted

        private delegate void NPFileTRSyncCompletedEventHandler(object sender, NPFileTRSyncCompletedEventArgs e);

        private event NPFileTRSynchronizationHandler SynchronizationCompleted;

        /// <summary>
        /// Wraps OnFileTRSynchCompleted; it is built in Init, so Init must run before any
        /// synchronization can complete.
        /// </summary>
        private SendOrPostCallback _onFileTRSynchronizationCompletedDelegate;

        #endregion

        #region SyncStepHandler

        /// <summary>
        /// Signature shared by all step methods: each receives the items produced by the previous
        /// step and returns the items for the next one.
        /// </summary>
        private delegate IMEnum SyncStepHandler(INPSyncDevice device, IMEnum items);
        
        #endregion


        #region INPSynchronizationActiveObject Members

        /// <summary>
        /// Must be called before Synchronize; it sets the data store that AddItemsToDS and
        /// AddItemsToLatestAlbum write to.
        /// </summary>
        public void Init(IMDataStore datastore)
        {
            _ds = datastore;
            _onFileTRSynchronizationCompletedDelegate = new SendOrPostCallback(OnFileTRSynchCompleted);
        }

        public void AddItems(INPSyncDevice device, IMEnum items)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public void RemoveItems(INPSyncDevice device, IMEnum items)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Starts a synchronization only if the Starting event is not vetoed; the "as bool? !=
        /// false" test lets a true, null or non-bool handler result continue, and only an explicit
        /// false stops it.
        /// </summary>
        public void Synchronize(INPSyncDevice device, ENPSynchronizationDirection direction, IMEnum syncSet)
        {
            IMItem item = NPSyncHelper.CreateEventItem("sync_event_parameter_devive", device);
            if (FireEvent(ENPSynchronizationEventType.SynchronizationStarting, item) as bool? != false)
            {
                lock (_asyncOperLocker)
                {
                    // Only one operation may be pending; a second call while one runs throws
                    // instead of queuing.
                    if (_asyncOperation != null)
                    {
                        throw new ArgumentException("Only one asynchronous operations at the time is accepted.");
                    }
                    // Sets the device before the state reset and slot creation, all inside the
                    // lock, so a concurrent CancelSync aborts the right transfer.
                    _storage = device as INPStorage;
                    ClearInternalState();
                    // AsyncOperationManager captures the caller's SynchronizationContext, so
                    // completion can be reported back on the caller's thread.
                    _asyncOperation = AsyncOperationManager.CreateOperation(Guid.NewGuid().ToString());
                }

                NPFileTRSynchronizationHandler SynchronizedImplHandler = new NPFileTRSynchronizationHandler(SynchronizeImpl);
                // SynchronizeImpl runs on a thread-pool thread, and this method returns at once;
                // the outcome arrives later through the SynchronizationFinished event.
                SynchronizedImplHandler.BeginInvoke(device, direction, null, null);
            }
        }

        public bool IsDeviceSynchronizing(INPSyncDevice device)
        {
            // True only while an operation is pending and the given device has the same serial
            // number as the device being synchronized.
            return _asyncOperation != null && device.SerialNumber == (_storage  as INPDevice).SerialNumber;
        }

        /// <summary>
        /// Sets the cancel flag and aborts any running transfer on the device; the running step
        /// ends early, and DoStep then refuses further steps.
        /// </summary>
        public void CancelSync()
        {
            try
            {
                lock(_asyncOperLocker)
                {
                    TaskCancelled = true;
                    if (_storage != null)
                    {
                        _storage.StorageTransfer.Abort(Type.Missing);
                    }
                }
            }
            catch (Exception e)
            {
                // Abort failures are logged with the device name when one is known and are not
                // rethrown, so cancellation never throws to the caller.
                string message;

                if (_storage != null)
                {
                    message = string.Format("Device ({0}) cancellation failed.", _storage.Name);
                }
                else
                {
                    message = "Device cancellation failed.";
                }
                Exception ex = new Exception(message, e);
                NPExceptionHelper.ProcessUnhandledExceptionLogOnly(ex);
            }
        }

        public IMItem GetTransferItem(INPSyncDevice device)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Runs only the enumeration step, so it also changes the sync state and fires a progress
        /// event through FinishStep.
        /// </summary>
        public IMEnum CreateSyncSubSet(INPSyncDevice device, IMEnum seedItems)
        {
            return EnumFiles(device, seedItems);
        }

        public event NPSynchronizationDelegate SynchronizationEvent;

        #endregion


        #region Private methods

        /// <summary>
        /// Builds the MIME-type filter for the device enumeration from the enabled kinds: image
        /// types, video types, both or none, giving an empty list when neither flag is set.
        /// </summary>
        private IMEnum GetFilterEnum(INPSyncDevice device)
        {
            IMEnum tempCombinedFilterEnum = new MEnumClass();

            if ((device.DeviceSettings.CopyItemTypesFromMC & UserSettingsMC.ENPItemTypeFlags.Images) == UserSettingsMC.ENPItemTypeFlags.Images)
            {
                List<string> mimeTypes = NPCTHelper.Instance.GetMimeTypesBySchemaType("Image");
                foreach (string mimeType in mimeTypes)
                {
                    tempCombinedFilterEnum.Add(mimeType, Type.Missing);
                }
            }

            if ((device.DeviceSettings.CopyItemTypesFromMC & UserSettingsMC.ENPItemTypeFlags.Videos) == UserSettingsMC.ENPItemTypeFlags.Videos)
            {
                List<string> mimeTypes = NPCTHelper.Instance.GetMimeTypesBySchemaType("Video");
                foreach (string mimeType in mimeTypes)
                {
                    tempCombinedFilterEnum.Add(mimeType, Type.Missing);
                }
            }
            
            return tempCombinedFilterEnum;
        }

        //Called when the background thread has finished
        private void OnFileTRSynchCompleted(object operState)
        {
            // Releases the operation slot and clears the cancel flag before firing Finished, so a
            // handler of that event can start a new Synchronize.
            NPFileTRSyncCompletedEventArgs e = operState as NPFileTRSyncCompletedEventArgs;

            lock(_asyncOperLocker)
            {
                _asyncOperation = null;
                TaskCancelled = false;
            }

            FireEvent(ENPSynchronizationEventType.SynchronizationFinished, GetSyncResult(e));
        }

        /// <summary>
        /// Treats a file as a duplicate when any data store item has the same size and a URI ending
        /// in a path separator followed by the same name; for example, a 1234-byte a.jpg matches
        /// any stored item of size 1234 whose URI ends in \a.jpg.
        /// </summary>
        private bool FileAllreadyInDataStore(string fileName, long fileSize)
        {
            try
            {
                string filter = "Item.Size = " + fileSize + " AND Item.URI LIKE \"%" + Path.DirectorySeparatorChar + fileName + "\"";
                string dsFilter = MDataStoreUtils.ConvertBackSlashes(filter);
                MEnum items = MDataStoreUtils.DataStore.Get("File.HashMD5", dsFilter, "");
                // Any failure of the query counts as not found, so the file is kept and copied.
                return (items.Count != 0);
            }
            catch (Exception) { return false; }
        }

        /// <summary>
        /// Resets progress, counters, step state and the cancel flag so that a new run starts from
        /// 0% and is not left cancelled by an earlier run.
        /// </summary>
        private void ClearInternalState()
        {
            _previousStepProgress = 0;
            _totalItems = 0;
            _doneItems = 0;
            _syncState = ENPFileTRSyncState.None;
            TaskCancelled = false;
        }

        /// <summary>
        /// Passes the same variable as input and output, so the step's result replaces input and
        /// can feed the next DoStep call directly.
        /// </summary>
        private bool DoStep(SyncStepHandler syncStep, INPSyncDevice device, ref IMEnum input, ref Exception ex)
        {
            return DoStep(syncStep, device, ref input, ref input, ref ex);
        }

        /// <summary>
        /// Runs one step unless cancellation was already requested; returns true only if the step
        /// finished without throwing and no cancellation arrived during it, and stores any
        /// exception in ex rather than throwing.
        /// </summary>
        private bool DoStep(SyncStepHandler SyncStep, INPSyncDevice device, ref IMEnum input, ref IMEnum output, ref Exception ex)
        {
            if (!TaskCancelled && SyncStep != null)
            {
                try
                {
                    output = SyncStep.Invoke(device, input);
                    return !TaskCancelled;
                }
                catch (Exception e)
                {
                    ex = e;
                }
            }
            return false;
        }

        /// <summary>
        /// Switches to a new step and resets the item counters; state changes under the lock, and
        /// the counters use Interlocked writes.
        /// </summary>
        private void ChangeState(ENPFileTRSyncState eNPFileTRSyncState, int total)
        {
            lock (_asyncOperLocker)
            {
                _syncState = eNPFileTRSyncState; // Becomes the current state!
            }

            Interlocked.Exchange(ref _totalItems, total);
            Interlocked.Exchange(ref _doneItems, 0);
        }

        /// <summary>
        /// Reports the step as fully done (100 of 100 maps to the band's end), then moves the band
        /// start there so the next step's progress continues from this point.
        /// </summary>
        private void FinishStep(INPSyncDevice device)
        {
            ReportCurrentStepProgress(PROGRESS_ADDLATEST, PROGRESS_ADDLATEST, device);
            _previousStepProgress = GetCurrentStepsMaxProgress();
        }

        /// <summary>
        /// Returns the end percentage of the current step's band; None and any other value map to
        /// 100.
        /// </summary>
        private double GetCurrentStepsMaxProgress()
        {
            switch (_syncState)
            {
                case ENPFileTRSyncState.Enumerating: 
                    return PROGRESS_ENUM;
                case ENPFileTRSyncState.ResolveConflicts: 
                    return PROGRESS_RESOLVE;
                case ENPFileTRSyncState.Fetching: 
                    return PROGRESS_FETCH;
                case ENPFileTRSyncState.AddingToDS: 
                    return PROGRESS_ADDTODB;
                case ENPFileTRSyncState.Removing: 
                    return PROGRESS_REMOVE;
                case ENPFileTRSyncState.AddingToLatest: 
                    return PROGRESS_ADDLATEST;
                default: 
                    return PROGRESS_ADDLATEST;
            }
        }

        /// <summary>
        /// Strips the transfer-namespace properties (delete flags, remote IDs and links, storage
        /// paths, thumbnail flag) from a fetched item before it is added to the data store; each
        /// key is removed only if present.
        /// </summary>
        private void RemoveTransferProperties(IMItem item)
        {
            if (item.Properties.KeyExists("Delete", "http://www.nokia.com/Me2e/ns/transfer#item"))
            {
                item.Properties.Remove("Delete", "http://www.nokia.com/Me2e/ns/transfer#item");
            }

            if (item.Properties.KeyExists("DeleteMode", "http://www.nokia.com/Me2e/ns/transfer#item"))
            {
                item.Properties.Remove("DeleteMode", "http://www.nokia.com/Me2e/ns/transfer#item");
            }

            if (item.Properties.KeyExists("EnumOperand", "http://www.nokia.com/Me2e/ns/transfer#item"))
            {
                item.Properties.Remove("EnumOperand", "http://www.nokia.com/Me2e/ns/transfer#item");
            }

            if (item.Properties.KeyExists("RemoteID", "http://www.nokia.com/Me2e/ns/transfer#item"))
            {
                item.Properties.Remove("RemoteID", "http://www.nokia.com/Me2e/ns/transfer#item");
            }
            
            if (item.Properties.KeyExists("RemoteLinkFromID", "http://www.nokia.com/Me2e/ns/transfer#item"))
            {
                item.Properties.Remove("RemoteLinkFromID", "http://www.nokia.com/Me2e/ns/transfer#item");
            }

            if (item.Properties.KeyExists("RemoteLinkID", "http://www.nokia.com/Me2e/ns/transfer#item"))
            {
                item.Properties.Remove("RemoteLinkID", "http://www.nokia.com/Me2e/ns/transfer#item");
            }

            if (item.Properties.KeyExists("RemoteLinkToID", "http://www.nokia.com/Me2e/ns/transfer#item"))
            {
                item.Properties.Remove("RemoteLinkToID", "http://www.nokia.com/Me2e/ns/transfer#item");
            }

            if (item.Properties.KeyExists("StorageFolderPath", "http://www.nokia.com/Me2e/ns/transfer#item"))
            {
                item.Properties.Remove("StorageFolderPath", "http://www.nokia.com/Me2e/ns/transfer#item");
            }

            if (item.Properties.KeyExists("StoragePath", "http://www.nokia.com/Me2e/ns/transfer#item"))
            {
                item.Properties.Remove("StoragePath", "http://www.nokia.com/Me2e/ns/transfer#item");
            }

            if (item.Properties.KeyExists("ThumbnailOnly", "http://www.nokia.com/Me2e/ns/transfer#item"))
            {
                item.Properties.Remove("ThumbnailOnly", "http://www.nokia.com/Me2e/ns/transfer#item");
            }
        }

        #region Sync steps

        /// <summary>
        /// Lists the device's files, including subfolders, filtered by the enabled MIME types, and
        /// then keeps only items whose schema type is Image or Video for an enabled kind; it
        /// returns an empty list when neither kind is enabled.
        /// </summary>
        private IMEnum EnumFiles(INPSyncDevice device, IMEnum items)
        {
            MEnumClass filteredEnum = new MEnumClass();

            INPFileStorage fileStorageDevice = device as INPFileStorage;
            // Total 0 because the item count is unknown before enumeration; progress during
            // enumeration comes from transfer events instead.
            ChangeState(ENPFileTRSyncState.Enumerating, 0);
            MEnum enumItems = fileStorageDevice.StorageTransfer.Enum((int)EMStorageTransferEnumFlags.MStorageTransferEnumFlags_IncludeSubFolders, GetFilterEnum(device));

            bool filterVideo = (device.DeviceSettings.CopyItemTypesFromMC & UserSettingsMC.ENPItemTypeFlags.Videos) == UserSettingsMC.ENPItemTypeFlags.Videos;
            bool filterImage = (device.DeviceSettings.CopyItemTypesFromMC & UserSettingsMC.ENPItemTypeFlags.Images) == UserSettingsMC.ENPItemTypeFlags.Images;

            foreach (IMItem item in enumItems)
            {
                // pass only images and videos
                if (filterImage && NPCTHelper.Instance.IsItemOfSchemaType(item, "Image"))
                {
                    filteredEnum.Add(item);
                }
                else if(filterVideo && NPCTHelper.Instance.IsItemOfSchemaType(item, "Video"))
                {
                    filteredEnum.Add(item);
                }
            }

            FinishStep(device);

            return filteredEnum;
        }

        /// <summary>
        /// Adds each fetched item to the data store with the Move flag and records its device path
        /// on the stored item; an item that fails is logged and skipped, and the rest still go in.
        /// </summary>
        private IMEnum AddItemsToDS(INPSyncDevice device, IMEnum items)
        {
            IMEnum enumOfAddedItems = new MEnumClass();

            try
            {
                ChangeState(ENPFileTRSyncState.AddingToDS, items.Count);

                int iCurrentItem = 0;
                foreach (IMItem item in items)
                {
                    try
                    {
                        // Read before RemoveTransferProperties, which deletes this property.
                        string storagePath = (string)item.Properties["StoragePath", "http://www.nokia.com/Me2e/ns/transfer#item"];
                        RemoveTransferProperties(item);

                        IMItem itemWithRightMimeType = (IMItem)_ds.Add(item, EMDataStoreAddFlags.MDataStoreAddFlags_Move);
                        // Stored on the item the data store returns, which is what RemoveFiles
                        // later reads the device path from.
                        itemWithRightMimeType.Properties[MC_ITEM_URI, "http://www.nokia.com/nokiaphotos/ns/nokiaphotos#nostore"] = storagePath;
                        enumOfAddedItems.Add(itemWithRightMimeType);
                    }
                    catch (Exception ex)
                    {
                        NPExceptionHelper.ProcessUnhandledExceptionLogOnly(ex);
                    }
                    finally
                    {
                        // Reports 0..n-1 of n, so the band end is reached only by FinishStep; with
                        // 4 items in the 40–90 band the events read 40, 52, 65 and 77 percent.
                        ReportCurrentStepProgress(iCurrentItem++, items.Count, device);
                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            FinishStep(device);

            return enumOfAddedItems;
        }

        /// <summary>
        /// Copies the listed files from the device in one transfer call; progress inside the call
        /// comes from transfer events, which TRReportProgress maps to the 10–40 band.
        /// </summary>
        private IMEnum FetchFiles(INPSyncDevice device, IMEnum items)
        {
            ChangeState(ENPFileTRSyncState.Fetching, items.Count);

            IMEnum enumOfFilesFetched = _storage.StorageTransfer.Fetch((MEnum)items, Type.Missing);

            FinishStep(device);

            return enumOfFilesFetched;
        }

        /// <summary>
        /// Keeps only items with no same-named, same-sized item already in the data store,
        /// reporting progress per item in the fixed 5–10 band.
        /// </summary>
        private IMEnum ResolveConflicts(INPSyncDevice device, IMEnum items)
        {
            ChangeState(ENPFileTRSyncState.ResolveConflicts, items.Count);

            IMEnum enumOfResolvedItems = new MEnumClass();

            int iCurrentItem = 1;
            foreach (IMItem item in items)
            {
                // Only the file name part of the device path is used for the duplicate test.
                FileInfo tempFileInfo = new FileInfo((string) item.Properties["StoragePath", "http://www.nokia.com/Me2e/ns/transfer#item"]);
                Int64 fileSize = Convert.ToInt64 ( item.Properties["Size", "http://sw.nokia.com/MdE"] );

                // Right now we only can detect identical files (same name, same size)
                if (!FileAllreadyInDataStore(tempFileInfo.Name, fileSize))
                {
                    enumOfResolvedItems.Add(item);    
                }
                // Counts from 1, so the last item reports 1 of 1 and reaches the band end (10%)
                // before FinishStep.
                ReportProgress(iCurrentItem++, items.Count, PROGRESS_ENUM, PROGRESS_RESOLVE, device);
            }

            FinishStep(device);

            return enumOfResolvedItems;
        }


        /// <summary>
        /// For each added item of a kind the device settings mark for removal, builds a new item
        /// that carries only the device path and deletes those files from the device in one call;
        /// it returns the delete requests, not the data store items.
        /// </summary>
        private IMEnum RemoveFiles(INPSyncDevice device, IMEnum items)
        {
            ChangeState(ENPFileTRSyncState.Removing, items.Count); 

            bool filterVideo = (device.DeviceSettings.RemoveItemTypesFromMC & UserSettingsMC.ENPItemTypeFlags.Videos) == UserSettingsMC.ENPItemTypeFlags.Videos;
            bool filterImage = (device.DeviceSettings.RemoveItemTypesFromMC & UserSettingsMC.ENPItemTypeFlags.Images) == UserSettingsMC.ENPItemTypeFlags.Images;

            IMEnum enumOfItemsToBeDeletedFromDevice = new MEnumClass();
            IMItem tempForDeletionItem;

            foreach (IMItem item in items)
            {
                // pass only images and videos
                if (filterImage && NPCTHelper.Instance.IsItemOfSchemaType(item, "Image"))
                {
                    tempForDeletionItem = new MItemClass();
                    tempForDeletionItem.Properties["StoragePath", "http://www.nokia.com/Me2e/ns/transfer#item"] = (string)item.Properties[MC_ITEM_URI, "http://www.nokia.com/nokiaphotos/ns/nokiaphotos#nostore"];
                    enumOfItemsToBeDeletedFromDevice.Add(tempForDeletionItem);
                }
                else if (filterVideo && NPCTHelper.Instance.IsItemOfSchemaType(item, "Video"))
                {
                    tempForDeletionItem = new MItemClass();
                    tempForDeletionItem.Properties["StoragePath", "http://www.nokia.com/Me2e/ns/transfer#item"] = (string)item.Properties[MC_ITEM_URI, "http://www.nokia.com/nokiaphotos/ns/nokiaphotos#nostore"];
                    enumOfItemsToBeDeletedFromDevice.Add(tempForDeletionItem);
                }
            }

            // Skips the device delete and the refresh when nothing qualifies.
            if(enumOfItemsToBeDeletedFromDevice.Count > 0)
            {
                // delete the files.
                _storage.StorageTransfer.Delete((MEnum)enumOfItemsToBeDeletedFromDevice, Type.Missing);

                // refresh the remote datastore, only after deleting
                try
                {
                    // Refreshes a remote data store view of the device after the delete; any
                    // failure here is swallowed, so the step still finishes.
                    MRemoteDataStore rds = null;
                    using (new NPPerformanceTimer("Simple FileTransfer sync: initialize rds."))
                    {
                        rds = new MRemoteDataStoreClass();
                        rds.Init(_storage.StorageTransfer, MDataStoreUtils.DataStore, Type.Missing);
                    }

                    if (rds != null)
                    {
                        rds.Refresh(Type.Missing);
                    }
                }
                catch (Exception)
                {

                }
            }

            FinishStep(device);

            return enumOfItemsToBeDeletedFromDevice;
        }

        /// <summary>
        /// Replaces the latest images and videos set with this run's items, only when there are
        /// any; it returns the items unchanged so the chain continues.
        /// </summary>
        private IMEnum AddItemsToLatestAlbum(INPSyncDevice device, IMEnum items)
        {
            ChangeState(ENPFileTRSyncState.AddingToLatest, 0);

            if (items.Count > 0)
            {
                MDataStoreUtils.ReplaceLatestImagesAndVideos(items, _ds);
            }

            FinishStep(device);

            return items;
        }

        #endregion

        /// <summary>
        /// Returns the handler's result, which for several subscribers is the last handler's value;
        /// with no subscribers it returns true, so Synchronize's veto check passes.
        /// </summary>
        private object FireEvent(ENPSynchronizationEventType type, IMItem parameter)
        {
            if (SynchronizationEvent != null)
            {
                return SynchronizationEvent.Invoke(type, parameter);
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Normalizes done unit to range 0..PROGRESSTOTAL
        /// <param name="done">current working unit</param>
        /// <param name="total">the total amount units</param>
        /// <param name="startPercent">the starting percentage for units</param>
        /// <param name="endPercent">the ending percentage for units</param>
        /// <returns>Normalized value in 0..PROGRESSTOTAL range</returns>
        /// </summary>
        private double NormalizeProgressBetween(double done, double total, double startPercent, double endPercent)
        {
            // A finished step jumps straight to its band end; this also covers done = total = 0,
            // which would otherwise divide zero by zero.
            if (done == total)
            {
                return endPercent / PROGRESS_ADDLATEST * PROGRESSTOTAL;
            }
            // Worked example: done 2, total 4, band 10–40 gives d = 0.5, a span of 30000 and a
            // start of 10000, so the result is 25000 (25%).
            double d = done / total;
            double normalize = (endPercent - startPercent) / PROGRESS_ADDLATEST;
            // A band whose end is not above its start gives the start value whatever done is.
            if (normalize > 0)
            {
                normalize *= PROGRESSTOTAL;
                double startValue = startPercent / PROGRESS_ADDLATEST * PROGRESSTOTAL;
                return startValue + normalize * d;
            }
            else
            {
                return startPercent / PROGRESS_ADDLATEST * PROGRESSTOTAL;
            }
        }

        /// <summary>
        /// Ignores done values above total; otherwise it fires a progress event with whole percent
        /// (truncated) plus the raw value on the PROGRESSTOTAL scale.
        /// </summary>
        private void ReportProgress(double done, double total, double from, double to, INPSyncDevice device)
        {
            if (done <= total)
            {
                double doneNormalizedCalculated = NormalizeProgressBetween(done, total, from, to);
                int percentDoneValue = (int)((doneNormalizedCalculated / PROGRESSTOTAL) * PROGRESS_ADDLATEST);
                
                FireEvent(ENPSynchronizationEventType.SynchronizationProgress,
                          NPSyncHelper.CreateProgressParam(device, ENPSynchronizationDirection.ToPC, null, percentDoneValue, doneNormalizedCalculated, PROGRESSTOTAL));
            }
        }

        /// <summary>
        /// Maps progress into the band from the previous step's end to the current step's end.
        /// </summary>
        private void ReportCurrentStepProgress(double done, double total, INPSyncDevice device)
        {
            double simpleSyncMaxProgress = GetCurrentStepsMaxProgress();
            ReportProgress(done, total, _previousStepProgress, simpleSyncMaxProgress, device);
        }

        /// <summary>
        /// Builds the result item from the completion arguments: every list starts empty, status is
        /// Error, then Cancelled, then Completed in that order of precedence, and fetched files are
        /// read only on completion because FetchedFiles throws otherwise.
        /// </summary>
        private IMItem GetSyncResult(NPFileTRSyncCompletedEventArgs e)
        {
            NPSynchronizationResult completeResults = new NPSynchronizationResult();

            completeResults.AddedToMC = new MEnumClass();
            completeResults.AddedToPC = new MEnumClass();
            completeResults.DeletedFromMC = new MEnumClass();
            completeResults.DeletedFromPC = new MEnumClass();
            completeResults.FailedToMC = new MEnumClass();
            completeResults.FailedToPC = new MEnumClass();
            completeResults.IgnoredFromMC = new MEnumClass();
            completeResults.IgnoredFromPC = new MEnumClass();
            completeResults.UpdatedToMC = new MEnumClass();
            completeResults.UpdatedToPC = new MEnumClass();

            if (e.Error != null)
            {
                completeResults.status = ENPSynchronizationStatus.Error;
            }
            else if (e.Cancelled)
            {
                completeResults.status = ENPSynchronizationStatus.AbortedByPC;
            }
            else
            {
                completeResults.status = ENPSynchronizationStatus.Completed;
            }

            if (completeResults.status == ENPSynchronizationStatus.Completed)
            {
                completeResults.AddedToPC = e.FetchedFiles;
            }

            IMItem parameter = NPSyncHelper.CreateEventItem("sync_event_parameter_syncresult", completeResults);
            return parameter;
        }

        #region TransferEvents

        /// <summary>
        /// Sends transfer events to handlers by type; an Aborted event sets the cancel flag, so
        /// DoStep stops the chain once the current step returns.
        /// </summary>
        private void proxy_OnEvent(Object eventObject)
        {
            IMItem eventItem = eventObject as IMItem;

            if (eventItem != null)
            {
                switch ((EMTransferEventType)eventItem.Properties["EventType", "http://www.nokia.com/Me2e/ns/transfer#event"])
                {
                    case EMTransferEventType.EMTransferEventType_Aborted:
                        TaskCancelled = true;
                        break;
                    case EMTransferEventType.EMTransferEventType_Error:
                        TRItemError(eventItem);
                        break;
                    case EMTransferEventType.EMTransferEventType_ItemDeleted:
                        TRItemDeleted(eventItem);
                        break;
                    case EMTransferEventType.EMTransferEventType_ItemReceived:
                        TRItemReceived(eventItem);
                        break;
                    case EMTransferEventType.EMTransferEventType_Progress:
                        TRReportProgress(eventItem);
                        break;
                    case EMTransferEventType.EMTransferEventType_UserInteractionNeeded:
                        TRUserInteractionNeeded();
                        break;
                }
            }
        }

        #region Event handling

        /// <summary>
        /// Asks listeners for user input on behalf of the current device.
        /// </summary>
        private void TRUserInteractionNeeded()
        {
            FireEvent(ENPSynchronizationEventType.UserInteractionNeeded, NPSyncHelper.CreateEventItem("sync_event_parameter_devive", _storage));
        }

        private void TRItemReceived(IMItem eventItem)
        {
        }

        private void TRItemDeleted(IMItem eventItem)
        {
        }

        private void TRItemError(IMItem eventItem)
        {
        }

        /// <summary>
        /// Maps a transfer's done/total counts into the fixed band of the current step; for
        /// example, Fetching with 3 of 6 done gives 10 + 30 × 0.5 = 25%, and None reports nothing.
        /// </summary>
        private void TRReportProgress(IMItem eventItem)
        {
            long done = Convert.ToInt64(eventItem.Properties["Done", "http://www.nokia.com/Me2e/ns/transfer#event"]);
            long total = Convert.ToInt64(eventItem.Properties["Total", "http://www.nokia.com/Me2e/ns/transfer#event"]);

            switch (_syncState)
            {
                case ENPFileTRSyncState.Enumerating: 
                    ReportProgress(done, total, 0, PROGRESS_ENUM, _storage as INPSyncDevice); 
                    break;
                case ENPFileTRSyncState.ResolveConflicts: 
                    ReportProgress(done, total, PROGRESS_ENUM, PROGRESS_RESOLVE, _storage as INPSyncDevice); 
                    break;
                case ENPFileTRSyncState.Fetching: 
                    ReportProgress(done, total, PROGRESS_RESOLVE, PROGRESS_FETCH, _storage as INPSyncDevice); 
                    break;
                case ENPFileTRSyncState.AddingToDS: 
                    ReportProgress(done, total, PROGRESS_FETCH, PROGRESS_ADDTODB, _storage as INPSyncDevice); 
                    break;
                case ENPFileTRSyncState.Removing: 
                    ReportProgress(done, total, PROGRESS_ADDTODB, PROGRESS_REMOVE, _storage as INPSyncDevice); 
                    break;
                case ENPFileTRSyncState.AddingToLatest: 
                    ReportProgress(done, total, PROGRESS_REMOVE, PROGRESS_ADDLATEST, _storage as INPSyncDevice); 
                    break;
                case ENPFileTRSyncState.None: 
                    break;
            }
        }

        #endregion

        #endregion

        /// <summary>
        /// The setter takes _asyncOperLocker; the getter reads the field directly.
        /// </summary>
        private bool TaskCancelled
        {
            get
            {
                return _cancelled;
            }
            set
            {
                lock (_asyncOperLocker)
                {
                    _cancelled = value;
                }
            }
        }

        /// <summary>
        /// Disposing cancels any running synchronization, and any error is only logged.
        /// </summary>
        public void Dispose()
        {
            try
            {
                CancelSync();
            }
            catch (Exception e)
            {
                NPExceptionHelper.ProcessUnhandledExceptionLogOnly(e);
            }
        }

        #endregion
    }}
