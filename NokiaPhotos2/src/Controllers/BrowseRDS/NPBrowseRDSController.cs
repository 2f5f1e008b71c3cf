/*
 * Browses the remote data store of one storage device and runs initialization, item listing,
 * copying to and from the device, and deletion, each either synchronously or on a thread-pool
 * delegate whose completion is posted back through an AsyncOperation. The async entry points share
 * one slot, _asyncOperation, guarded by _asyncOperLocker, so only one of them can be pending at a
 * time; the matching On...Completed callback clears it again. The synchronous methods throw until
 * initialization has set the controller up, switch OperationType to drive status-bar text, and
 * marshal all status-bar, dialog and view work to the dispatcher captured in the constructor. Copy
 * operations gather failed, missing, ignored and transcoding-problem items into fresh parameter
 * objects, partly from rds_OnEvent while a transfer runs, and CreateAndShowReport turns them into
 * one summary dialog. rds_OnEvent also turns data store events into progress updates and item or
 * update events raised on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Windows;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using Nokia.NokiaPhotos.ClassLibrary;
using Nokia.NokiaPhotos.Dialogs;
using Nokia.NokiaPhotos.Controls;
using Nokia.NokiaPhotos.NPResources;
using Nokia.NokiaPhotos.Utilities;
using Nokia.MPlatform.MDataStore;
using Nokia.MPlatform.MItems;
using Nokia.MPlatform.MRemoteDataStore;
using Nokia.NokiaPhotos.Controllers.DataStoreFilters;
using Nokia.NokiaPhotos.Controllers;
using Nokia.NokiaPhotos.DataStoreLib;
using Nokia.NokiaPhotos.NPSyncLib;
using NPCOMUtilityObjectsLib;
using static Nokia.NokiaPhotos.NPSyncLib.UserSettingsMC;
using Nokia.PCFramework.UI.Windows;
using Nokia.MPlatform.MThumbnailService;
using System.Windows.Threading;


namespace Nokia.NokiaPhotos.Controllers.BrowseRDS
{
    public partial class NPBrowseRDSController:IDisposable
    {
        #region Fields

        /// <summary>
        /// Query for ordinary albums used by GetAlbums: the parenthesised group excludes the
        /// favourites, lucky and captured-video album types, and the isnull branch covers items
        /// that have no album type, with the ItemType test placed next to that branch in the
        /// string.
        /// </summary>
        private static readonly string ALBUM_QUERY = " (( Album.Type != " + Convert.ToInt32(EMAlbumType.EFavourites) + " AND Album.Type != " + Convert.ToInt32(EMAlbumType.ELucky) + " AND Album.Type != " + Convert.ToInt32(EMAlbumType.ECapturedVideos) + " ) OR Album.Type isnull AND Item.ItemType = \"" + MDSConstants.M_ALBUM_MIMETYPE + "\")";
        /// <summary>
        /// Query for the lucky-type albums returned by GetUserPredefinedAlbums; it also excludes
        /// the single item whose GUID equals the picture-message constant.
        /// </summary>
        private static readonly string USERPREDEF_QUERY = " ( Album.Type = " + Convert.ToInt32(EMAlbumType.ELucky) + " AND Item.ItemType = \"" + MDSConstants.M_ALBUM_MIMETYPE + "\" AND Item.GUID != \"" + MDataStoreConstants.C_PICTURE_MESSAGE_GUID + "\" )";
        /// <summary>
        /// Query for the favourites album, read lazily by FavoriteAlbum and cached in _favAlbum.
        /// </summary>
        private static readonly string FAVORITE_QUERY = " ( Album.Type = " + Convert.ToInt32(EMAlbumType.EFavourites) + " AND Item.ItemType = \"" + MDSConstants.M_ALBUM_MIMETYPE + "\")";
        /// <summary>
        /// Query for the captured-videos album, read lazily by CapturedAlbum and cached in
        /// _capturedAlbum.
        /// </summary>
        private static readonly string CAPTURED_QUERY = " ( Album.Type = " + Convert.ToInt32(EMAlbumType.ECapturedVideos) + " AND Item.ItemType = \"" + MDSConstants.M_ALBUM_MIMETYPE + "\")";

        private NPCOMUtilityObjectsLib.INPConnectionInfo _ci;
        /// <summary>
        /// Remote store used for queries, deletes, link lookups and Cancel; it must be set before
        /// any member that calls CheckInitialization can succeed.
        /// </summary>
        private Nokia.MPlatform.MRemoteDataStore.MRemoteDataStore _rds;
        /// <summary>
        /// Interface view of the remote store used for Refresh, CreateItemSubset and the two
        /// drag-drop transfers.
        /// </summary>
        private Nokia.MPlatform.MRemoteDataStore.IMRemoteDataStore _irds;
        /// <summary>
        /// Local data store whose image and video paths ConfigureDSPaths checks before a copy to
        /// the PC.
        /// </summary>
        private IMDataStore _ds;
        private INPStorage _storage;

        /// <summary>
        /// Cached favourites album; null until first read, and reset by RemoteDSItemAdded when a
        /// favourites album appears so the next read queries again.
        /// </summary>
        private IMItem _favAlbum;
        private IMItem _capturedAlbum;
        /// <summary>
        /// Dispatcher of the thread that built the controller; every status-bar, dialog, view and
        /// item-event call is marshalled to it.
        /// </summary>
        private System.Windows.Threading.Dispatcher _uiDispatcher;
        /// <summary>
        /// Backing field of OperationType; it starts as RefreshRDS, so progress events are already
        /// shown before any operation has been started explicitly.
        /// </summary>
        private ENPRDSOperationType _progressDirection = ENPRDSOperationType.RefreshRDS;
        private ENPRDSGetOperationType _getOperation;
        /// <summary>
        /// Non-null exactly while an async operation is pending; IsBusy reports this, and each
        /// *Async method refuses to start while it is set.
        /// </summary>
        private AsyncOperation _asyncOperation = null;
        /// <summary>
        /// Cancellation flag read by the worker stages and the *Impl methods; written only through
        /// TaskCancelled.
        /// </summary>
        private bool _cancelled = false;
        /// <summary>
        /// Lock object for _asyncOperation and _cancelled; also taken by TaskCancelled's setter,
        /// which is called while the lock is held, and that works because Monitor locks are
        /// reentrant.
        /// </summary>
        private object _asyncOperLocker = new Object();
        /// <summary>
        /// Read by CheckInitialization under _initLocker; while false, every member that calls
        /// CheckInitialization throws.
        /// </summary>
        private bool _initialized = false;
        private object _initLocker = new Object();
        /// <summary>
        /// Optional helper supplied at initialization that prepares transfers, transcodes, strips
        /// unsupported items and marks favourites; most uses check it for null first.
        /// </summary>
        private INPBrowseRDSHelperMethods _config;
        #endregion

        #region Events
        /// <summary>
        /// Raised by OnCopyCompleted for both copy directions; the args carry CopyToRDS or
        /// CopyFromRDS so handlers can tell them apart.
        /// </summary>
        public event NPRDSCopyCompletedEventHandler CopyOperationCompleted;
        public event NPRDSGetItemsCompletedEventHandler GetItemsCompleted;
        public event NPRDSDeleteItemsCompletedEventHandler DeleteItemsCompleted;
        /// <summary>
        /// Raised by OnInitializationCompleted; an exception thrown by Init arrives as the args'
        /// Error instead of being thrown.
        /// </summary>
        public event AsyncCompletedEventHandler InitializationCompleted;
        /// <summary>
        /// The three item events are raised on the UI dispatcher at Background priority from
        /// rds_OnEvent, after the controller's own handler has run.
        /// </summary>
        public event ItemAddedDelegate ItemAdded;
        public event ItemDeletedDelegete ItemDeleted;
        public event ItemUpdatedDelegate ItemUpdated;
        /// <summary>
        /// The MCUpdate events are raised on the UI dispatcher when the remote store reports that
        /// an operation started, completed or failed.
        /// </summary>
        public event MCUpdateFinishedDelegate MCUpdateFinished;
        public event MCUpdateStartedDelegate MCUpdateStarted;
        public event MCUpdateErrorDelegate MCUpdateError;
        #endregion
        #region constructors

        /// <summary>
        /// a default constructor
        /// </summary>
        /// <param name="MDSDevice">the storage device to browse</param>
        /// <param name="ci">connection info</param>
        public NPBrowseRDSController(INPStorage MDSDevice, NPCOMUtilityObjectsLib.INPConnectionInfo ci)
        {
            // The controller must be constructed on the UI thread, because every later marshalled
            // call goes to this dispatcher.
            _uiDispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
            _ci = ci;
            _storage = MDSDevice;
            // Completion callbacks are created here, before any async method can post them.
            InitializeDelegates();
        }

        #endregion

        #region public methods

        /// <summary>
        /// Runs Init on a thread-pool thread and later raises InitializationCompleted; unlike the
        /// other async entry points it does not call CheckInitialization first.
        /// </summary>
        public void InitAsync(INPBrowseRDSHelperMethods configure)
        {
            // The null check and the claim of the slot happen under one lock, so two concurrent
            // callers cannot both see the slot as free.
            lock (_asyncOperLocker)
            {
                if (_asyncOperation != null)
                {
                    // Thrown when any async operation is pending, including one of a different
                    // kind, such as a copy running while initialization is requested.
                    throw new ArgumentException("Only one asynchronous operations at the time is accepted.");
                }

                // Clears a cancellation left over from an earlier operation before the new one can
                // read the flag.
                TaskCancelled = false;
                // CreateOperation captures the caller's SynchronizationContext, so
                // PostOperationCompleted later runs the completion callback there; the new GUID
                // string becomes UserSuppliedState and is passed back in the completion args.
                _asyncOperation = AsyncOperationManager.CreateOperation(Guid.NewGuid().ToString());
            }

            InitializationEventHadler d = new InitializationEventHadler(InitAsyncImpl);
            // Delegate BeginInvoke runs InitAsyncImpl on the thread pool without EndInvoke;
            // InitAsyncImpl catches Init's exceptions itself and posts them as the result.
            d.BeginInvoke(configure, null, null);
        }

        /// <summary>
        /// Returns the ordinary albums sorted by title ascending, straight from the remote store;
        /// it throws if the controller is not initialized.
        /// </summary>
        public IMEnum GetAlbums()
        {
            CheckInitialization();
            
            return _rds.Get(ContentType.ITEM, ALBUM_QUERY, GetAlbumOrderBy());


        }

        /// <summary>
        /// Returns the lucky-type albums, sorted by title ascending like GetAlbums.
        /// </summary>
        public IMEnum GetUserPredefinedAlbums()
        {
            CheckInitialization();
            
            return _rds.Get(ContentType.ITEM, USERPREDEF_QUERY, GetAlbumOrderBy());          
        }

        /// <summary>
        /// Starts a refresh without claiming the async slot, so it is not tracked by IsBusy; the
        /// RefreshRDS operation type makes rds_OnEvent show progress and lets CancelAsync cancel
        /// it, and the store's operation-completed event resets the type to None.
        /// </summary>
        public void RefreshAsync()
        {
            CheckInitialization();
            OperationType = ENPRDSOperationType.RefreshRDS;
            _irds.Refresh(0);
            // A null event item gives 0 percent and shows the refresh text in the status bar.
            ReportProgressInfo(null);
        }

        /// <summary>
        /// Same slot protocol as InitAsync; GetItemsAsyncImpl refreshes the remote store before
        /// listing, which the synchronous GetItems does not do.
        /// </summary>
        public void GetItemsAsync(string OrderBy)
        {
            CheckInitialization();
            lock (_asyncOperLocker)
            {
                if (_asyncOperation != null)
                {
                    throw new ArgumentException("Only one asynchronous operations at the time is accepted.");
                }

                TaskCancelled = false;
                _asyncOperation = AsyncOperationManager.CreateOperation(Guid.NewGuid().ToString());
            }

            MDSGetItemsEventHandler d = new MDSGetItemsEventHandler(GetItemsAsyncImpl);
            d.BeginInvoke(OrderBy, null, null);
        }

        /// <summary>
        /// Lists items synchronously without a refresh; GetOperationType is GetItems only while the
        /// call runs and is reset to None in finally, even when the listing throws.
        /// </summary>
        public ObservableCollection<NPObject> GetItems(string OrderBy)
        {
            CheckInitialization();
            try
            {
                TaskCancelled = false;
                GetOperationType = ENPRDSGetOperationType.GetItems;

                // Empty filter, the caller's sort order and the Organize view filter, read through
                // the shared content controller against the remote store.
                ObservableCollection<NPObject> result = NPUIGlobals.ContentController.GetNPObjects(ContentType.ITEM, "", OrderBy, ENPViewTypeFilter.Organize, _rds);

                return result;
            }
            finally
            {
                GetOperationType = ENPRDSGetOperationType.None;
            }           
        }

        /// <summary>
        /// Counts items with the same filter as GetItems; GetOperationType is GetCount only for the
        /// duration of the call.
        /// </summary>
        public int GetItemCount()
        {
            CheckInitialization();
            try
            {
                TaskCancelled = false;
                GetOperationType = ENPRDSGetOperationType.GetCount;

                int itemCount = NPUIGlobals.ContentController.GetItemCount(ContentType.ITEM, "", "", ENPViewTypeFilter.Organize, _rds);

                return itemCount;
            }
            finally
            {
                GetOperationType = ENPRDSGetOperationType.None;
            }           
        }

        /// <summary>
        /// Async wrapper for CopyToMC: claims the slot under the lock, then runs CopyToMCAsyncImpl
        /// on the thread pool.
        /// </summary>
        public void CopyToMCAsync(List<string> guids)
        {
            CheckInitialization();
            lock (_asyncOperLocker)
            {
                if (_asyncOperation != null)
                {
                    throw new ArgumentException("Only one asynchronous operations at the time is accepted.");
                }

                TaskCancelled = false;
                _asyncOperation = AsyncOperationManager.CreateOperation(Guid.NewGuid().ToString());
            }

            MDSOperationEventHandler d = new MDSOperationEventHandler(CopyToMCAsyncImpl);
            d.BeginInvoke(guids, null, null);
        }

        /// <summary>
        /// Copies items selected on the PC side to the device in stages: resolve GUIDs, keep the
        /// items the store will send, drop missing files, add favourite links, transcode, strip
        /// unsupported items, transfer. The cancellation flag is checked between stages, and
        /// finally always shows either the cancelled note or the report, releases the transcoder
        /// and closes the status bar.
        /// </summary>
        public bool CopyToMC(List<string> guids)
        {
            CheckInitialization();
            try
            {
                // The copy starts in the PrepareCopyToRDS state so the status bar shows the
                // preparing text; fresh parameter objects make the report cover only this copy.
                InitializeCopyOperation(ENPRDSOperationType.PrepareCopyToRDS);

                if (_config != null)
                {
                    _config.PrepareTransfer();
                }

                // Builds a GUID IN filter from the caller's list; the items are read from the
                // current view's data store, not from the remote store.
                string query = ContentType.ITEM + ".GUID IN " + MDataStoreUtils.GetGuidsForQuery(guids);


                MEnum items = (MEnum)NPUIGlobals.ContentController.GetItems(ContentType.ITEM, query, "", ENPViewTypeFilter.None, NPUIGlobals.CurrentView.GetDS());

                if (TaskCancelled)
                {
                    Cancel();
                    return false;
                }

                // Narrows the set to the remote store's ready-to-send subset before any local file
                // checks.
                items = _irds.CreateItemSubset(items, (int)EMRDSItemSubsetType.EREADYSENDITEMS);

                if (TaskCancelled)
                {
                    Cancel();
                    return false;
                }

                // Items whose file is gone from disk are moved into _copyParams.FileMissing so the
                // report can name them, and are not transferred.
                items = RemoveMissingFiles(items);

                if (TaskCancelled)
                {
                    Cancel();
                    return false;
                }

                // Favourite items without an existing link to the device's favourites album get a
                // new link item appended to the same set, so the link goes with the transfer.
                AppendFavoriteLinks(items);

                if (TaskCancelled)
                {
                    return false;
                }

                // Transcoder events are subscribed before transcoding starts, so per-item failures
                // and aborts land in _transcodeParams.
                InitializeTranscodeCtrl();
                // Transcoding runs when the device settings ask for a non-original image or video
                // quality, or when the helper reports unsupported items.
                if (IsTranscodingEnabled() || (_config!=null && _config.HasUnsupportedItems(items)))
                {
                    _transcodeParams.TranscodedItems = _config.TranscodeItems(items);                   
                }

                if (TaskCancelled)
                {
                    return false;
                }

                // Switching to CopyToRDS changes the status text from preparing to copying.
                OperationType = ENPRDSOperationType.CopyToRDS;
                ReportProgressInfo(null);


                if (_config != null)
                {
                    // The helper removes unsupported items from the set, and the ones it returns
                    // are kept for the unsupported section of the report.
                    _transcodeParams.UnsupportedItems.AddAll((MEnum)_config.ChekcAndRemoveUnsupportedItems(items));
                }

                // With nothing left, no transfer is started and the method still returns true.
                if (items != null && items.Count > 0)
                {
                    try
                    {
                        _irds.DragDropToTransfer(items);
                    }
                    catch (Exception exp)
                    {
                        // A transfer failure is logged and shown with a message matched to known
                        // store error codes; false is returned and finally still runs.
                        HandleCopyExceptions(exp, NPResourceUtilities.GetUIString("IDS_MDS_DRAGANDDROP_TOMC_PROBLEMS"));
                        return false;
                    }
                }

                return true;
            }
            finally
            {
                // finally runs on every return path and on exceptions; a cancelled run shows the
                // cancelled note instead of the report.
                if (TaskCancelled)
                {
                    Cancel();
                }
                else
                {
                    CreateAndShowReport(ENPRDSOperationType.CopyToRDS);
                }
                DeInitializeTranscodeCtrl();
                CloseStatusBar();
                OperationType = ENPRDSOperationType.None;
            }
        }

        /// <summary>
        /// Async wrapper for CopyToPC using the same single-slot protocol.
        /// </summary>
        public void CopyToPCAsync(List<string> guids)
        {
            CheckInitialization();
            lock (_asyncOperLocker)
            {
                if (_asyncOperation != null)
                {
                    throw new ArgumentException("Only one asynchronous operations at the time is accepted.");
                }

                TaskCancelled = false;
                _asyncOperation = AsyncOperationManager.CreateOperation(Guid.NewGuid().ToString());
            }

            MDSOperationEventHandler d = new MDSOperationEventHandler(CopyToPCAsyncImpl);
            d.BeginInvoke(guids, null, null);
        }

        /// <summary>
        /// Copies device items to the PC: checks the local media folders, builds GUID-only stub
        /// items, keeps the remote store's ready-to-receive subset, transfers, marks favourites,
        /// and refreshes the PC source's latest items; finally shows the cancelled note or the
        /// report.
        /// </summary>
        public bool CopyToPC(List<string> guids)
        {
            CheckInitialization();
            try
            {
                // Unlike CopyToMC there is no preparing phase; the status bar starts directly in
                // the CopyFromRDS state.
                InitializeCopyOperation(ENPRDSOperationType.CopyFromRDS);


                // Continues only when the image and video paths are configured, or when the user
                // answers Yes to the configuration prompt.
                if (!ConfigureDSPaths())
                {
                    return false;
                }


                if (TaskCancelled) { Cancel(); return false; }

                // Only the GUID is set on each stub item; CreateItemSubset works from these stubs.
                MEnum copyItems = new MEnumClass();
                foreach (string guid in guids)
                {
                    MItem item = new MItemClass();
                    item.GUID = guid;
                    copyItems.Add(item);
                }

                if (TaskCancelled) { Cancel(); return false; }
                // The receive subset may hold fewer items than the caller's list; later steps use
                // this subset, except favourite marking.
                MEnum items = _irds.CreateItemSubset(copyItems, (int)EMRDSItemSubsetType.EREADYRECIEVEITEMS);

                if (TaskCancelled) { Cancel(); return false; }

                try
                {
                    _irds.DragDropToPC(items);
                }
                catch (Exception exp)
                {
                    HandleCopyExceptions(exp, NPResourceUtilities.GetUIString("IDS_MDS_DRAGANDDROP_TOPC_PROBLEMS"));
                    return false;
                }

                // Favourite marking is given the original stubs for every requested GUID, with the
                // device favourites album GUID, only when both the helper and that album exist.
                if (_config != null && FavoriteAlbum != null)
                {
                    _config.MakeItemsFavoriteIfNecessary(copyItems, FavoriteAlbum.GUID);
                }

                // The GUIDs of the received subset replace the contents of the PC source's
                // latest-items entry, read against the local data store.
                List<string> pcGuids = new List<string>();
                foreach (MItem i in items)
                {
                    pcGuids.Add(i.GUID);
                }
                NPUIGlobals.Sources.PCSource.LatestItemsSourceItem.ReplaceContents(pcGuids, MDataStoreUtils.DataStore);

                // Marshalled to the UI thread, so the view selects the latest album after this
                // method has returned.
                SelectLatestAlbum();

                return true;
            }
            finally
            {
                if (TaskCancelled)
                {
                    Cancel();
                }
                else
                {
                    CreateAndShowReport(ENPRDSOperationType.CopyFromRDS);
                }
                CloseStatusBar();
                OperationType = ENPRDSOperationType.None;
            }
        }

        /// <summary>
        /// Async wrapper for RemoveItemsFromMC; completion is reported through
        /// OnDeleteItemsCompleted.
        /// </summary>
        public void RemoveItemsFromMCAsync(List<string> selectedItems)
        {
            CheckInitialization();
            lock (_asyncOperLocker)
            {
                if (_asyncOperation != null)
                {
                    throw new ArgumentException("Only one asynchronous operations at the time is accepted.");
                }

                TaskCancelled = false;
                _asyncOperation = AsyncOperationManager.CreateOperation(Guid.NewGuid().ToString());
            }

            MDSOperationEventHandler d = new MDSOperationEventHandler(RemoveItemsFromMCAsyncImpl);
            d.BeginInvoke(selectedItems, null, null);
        }

        /// <summary>
        /// Deletes the given items from the remote store through the content controller;
        /// OperationType is Deleting during the call and None afterwards.
        /// </summary>
        public void RemoveItemsFromMC(List<string> selectedItems)
        {
            CheckInitialization();
            try
            {
                TaskCancelled = false;
                OperationType = ENPRDSOperationType.Deleting;

                NPUIGlobals.ContentController.RemoveItems(selectedItems, _rds, false, true);
            }
            finally
            {
                CloseStatusBar();
                OperationType = ENPRDSOperationType.None;
            }
        }

        /// <summary>
        /// Removes items from one album only: it deletes the link items that point from the album
        /// to each selected item, and leaves the items themselves in the store.
        /// </summary>
        public void RemoveItemsFromMCAlbum(List<string> selectedItems, string fromAlbum)
        {
            CheckInitialization();
            try
            {
                TaskCancelled = false;
                OperationType = ENPRDSOperationType.Deleting;

                // For example, album GUID "A" with items x and y gives Link.FromGUID = "A" AND
                // Link.ToGUID IN followed by the list GetGuidsForQuery builds from x and y.
                string query = "Link.FromGUID = \"" + fromAlbum + "\" AND Link.ToGUID IN " + MDataStoreUtils.GetGuidsForQuery(selectedItems);

                var mEnumBase = _rds.Get(ContentType.LINK, query);
                _rds.Delete(mEnumBase);
            }
            finally
            {
                CloseStatusBar();
                OperationType = ENPRDSOperationType.None;
            }
        }

        /// <summary>
        /// Requests cancellation: it sets the flag, stops the remote store only while an async
        /// operation is pending or a refresh runs, and cancels an active transcode. A synchronous
        /// copy called directly has no pending slot, so it stops only at the next flag check
        /// between stages.
        /// </summary>
        public void CancelAsync()
        {
            CheckInitialization();
            try
            {
                lock (_asyncOperLocker)
                {
                    TaskCancelled = true;
                    // The store-level Cancel is skipped when nothing remote is running, for
                    // example after a synchronous listing.
                    if (IsBusy || OperationType == ENPRDSOperationType.RefreshRDS)
                    {
                        _rds.Cancel();
                        OperationType = ENPRDSOperationType.None;
                    }
                }

                // Transcoding runs outside the remote store, so it has to be cancelled separately.
                if (_config != null && _config.Transcoder.IsTranscoding)
                {
                    _config.Transcoder.Cancel();
                }

            }
            catch (Exception exp)
            {
                // Failures are logged rather than thrown, with the device name added when the
                // storage has one; the status bar is closed in either case.
                string msg;
                if (_storage.Name != null)
                {
                    msg = string.Format("Device ({0}) cancellation failed.", _storage.Name);
                }
                else
                {
                    msg = "Device cancellation failed.";
                }
                Exception e = new Exception(msg, exp);
                NPExceptionHelper.ProcessUnhandledExceptionLogOnly(e);
            }
            finally
            {
                CloseStatusBar();
            }
        }

        #endregion

        #region public properties

        /// <summary>
        /// property to get Favortie album
        /// </summary>
        public IMItem FavoriteAlbum
        {
            // Lazily looks up the favourites album and caches the first match; while none exists,
            // every read queries the store again because the cache stays null.
            get
            {
                if (_favAlbum == null)
                {
                    CheckInitialization();
                    IMEnum items = _rds.Get(ContentType.ITEM, FAVORITE_QUERY);
                    if (items != null && items.Count > 0)
                    {
                        _favAlbum = (IMItem)items[0];
                    }
                }
                return _favAlbum;
            }
        }

        /// <summary>
        /// property to get Captured album
        /// </summary>
        public IMItem CapturedAlbum
        {
            // Same lazy caching as FavoriteAlbum, but it queries with ContentType.ITEM + "*" as
            // the content type.
            get
            {
                if (_capturedAlbum == null)
                {
                    CheckInitialization();
                    IMEnum items = _rds.Get(ContentType.ITEM + "*", CAPTURED_QUERY);
                    if (items != null && items.Count > 0)
                    {
                        _capturedAlbum = (IMItem)items[0];
                    }
                }
                return _capturedAlbum;
            }
        }

        public Nokia.MPlatform.MRemoteDataStore.MRemoteDataStore DataStore
        {
            // Gives access to the remote store only after initialization.
            get
            {
                CheckInitialization();
                return _rds;
            }
        }
        /// <summary>
        /// RDS operations type
        /// </summary>
        public ENPRDSOperationType OperationType
        {
            // A plain field with no lock; it selects the status text in ReportProgressInfo and
            // decides whether progress events and CancelAsync reach the remote store.
            get { return _progressDirection; }
            set { _progressDirection = value; }
        }

        /// <summary>
        /// RDS get operation type
        /// </summary>
        public ENPRDSGetOperationType GetOperationType
        {
            // Set only while GetItems or GetItemCount runs, and None otherwise.
            get { return _getOperation; }
            set { _getOperation = value; }
        }
        

        /// <summary>
        /// Gets a value indicating whether this instance is busy.
        /// </summary>
        /// <value><c>true</c> if this instance is busy; otherwise, <c>false</c>.</value>
        public bool IsBusy
        {
            get
            {
                // True from the moment an *Async method claims the slot until its completion
                // callback runs on the posting context.
                return (_asyncOperation != null);
            }
        }

        /// <summary>
        /// property to get the browsed storage
        /// </summary>
        public INPStorage Storage
        {
            get { return _storage; }
        }

        #endregion

        #region private properties

        /// <summary>
        /// Gets or sets a value indicating whether [task cancelled].
        /// </summary>
        /// <value><c>true</c> if [task cancelled]; otherwise, <c>false</c>.</value>
        private bool TaskCancelled
        {
            // The getter reads the field directly; the setter takes _asyncOperLocker, so a cancel
            // from another thread is published under the same lock that guards the async slot.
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
        #endregion
        #region main impl functions

        /// <summary>
        /// Creates the four SendOrPostCallback instances that the *Impl methods pass to
        /// PostOperationCompleted.
        /// </summary>
        private void InitializeDelegates()
        {
            _onInitializeCompeledDelegate = new SendOrPostCallback(OnInitializationCompleted);
            _onCopyCompletedDelegate = new SendOrPostCallback(OnCopyCompleted);
            _onGetItemsCompletedDelegate = new SendOrPostCallback(OnGetItemsCompleted);
            _onDeleteItemsCompletedDelegate = new SendOrPostCallback(OnDeleteItemsCompleted);
        }

        /// <summary>
        /// Prepares the helper's transcoder and subscribes this controller's handlers; with no
        /// helper nothing happens.
        /// </summary>
        private void InitializeTranscodeCtrl()
        {
            if (_config != null)
            {
                INPTrancodeController controller = _config.Transcoder;
                controller.Init();

                controller.ProgressChanged += _trContoller_ProgressChanged;
                controller.TranscodingStarted += _trContoller_TranscodingStarted;
                controller.TranscodingAborted += _trContoller_TranscodingAborted;
                controller.TranscodingEnded += _trContoller_TranscodingEnded;
                controller.TranscodingError += _trContoller_TranscodingError;
            }
        }

        /// <summary>
        /// Unsubscribes the handlers and disposes the transcoder; any exception is swallowed so
        /// this cleanup in CopyToMC's finally cannot replace that method's result or exception.
        /// </summary>
        private void DeInitializeTranscodeCtrl()
        {
            try
            {
                if (_config != null)
                {
                    INPTrancodeController controller = _config.Transcoder;

                    controller.ProgressChanged -= _trContoller_ProgressChanged;
                    controller.TranscodingStarted -= _trContoller_TranscodingStarted;
                    controller.TranscodingAborted -= _trContoller_TranscodingAborted;
                    controller.TranscodingEnded -= _trContoller_TranscodingEnded;
                    controller.TranscodingError -= _trContoller_TranscodingError;

                    controller.Dispose();
                    controller = null;
                }
            }
            catch (Exception)
            {
            }
        }



        /// <summary>
        /// Order matters: cancellation is cleared and the type set before ReportProgressInfo reads
        /// OperationType for the status text. The new parameter objects must exist before the
        /// transfer starts, because rds_OnEvent adds ignored and failed items to _copyParams.
        /// </summary>
        private void InitializeCopyOperation(ENPRDSOperationType eNPRDSOperationType)
        {
            TaskCancelled = false;
            OperationType = eNPRDSOperationType;
            ReportProgressInfo(null);
            _transcodeParams = new NPTranscodeOperationParameters();
            _copyParams = new NPCopyOperationParameters();
        }
        #endregion

        #region Callbacks

        /// <summary>
        /// This method raises the CopyOperationCompleted event
        /// </summary>
        /// <param name="operationState">The operation state.</param>
        private void OnCopyCompleted(Object operationState)
        {
            // Runs on the context captured by the AsyncOperation; the slot is cleared before the
            // event is raised, so a handler can start the next async operation immediately.
            NPRDSCopyCompletedEventArgs e = operationState as NPRDSCopyCompletedEventArgs;
            lock (_asyncOperLocker)
            {
                _asyncOperation = null;
                TaskCancelled = false;
            }

            if (CopyOperationCompleted != null)
            {
                CopyOperationCompleted(this, e);
            }
        }

        /// <summary>
        /// This method raises the GetItemsCompleted event
        /// </summary>
        /// <param name="operationState">The operation state.</param>
        private void OnGetItemsCompleted(Object operationState)
        {
            // Same order as OnCopyCompleted: free the slot and reset cancellation, then raise
            // GetItemsCompleted.
            NPRDSGetItemsCompletedEventArgs e = operationState as NPRDSGetItemsCompletedEventArgs;
            lock (_asyncOperLocker)
            {
                _asyncOperation = null;
                TaskCancelled = false;
            }

            if (GetItemsCompleted != null)
            {
                GetItemsCompleted(this, e);
            }
        }

        /// <summary>
        /// This method raises the DeleteItemsCompleted event
        /// </summary>
        /// <param name="operationState">The operation state.</param>
        private void OnDeleteItemsCompleted(Object operationState)
        {
            // Delete completion uses plain AsyncCompletedEventArgs, with no result payload.
            AsyncCompletedEventArgs e = operationState as AsyncCompletedEventArgs;
            lock (_asyncOperLocker)
            {
                _asyncOperation = null;
                TaskCancelled = false;
            }

            if (DeleteItemsCompleted != null)
            {
                DeleteItemsCompleted(this, e);
            }
        }

        /// <summary>
        /// This method raises the InitializationCompleted event
        /// </summary>
        /// <param name="operationState">The operation state.</param>
        private void OnInitializationCompleted(Object operationState)
        {
            // Frees the slot after initialization; CheckInitialization alone decides whether the
            // other members may now run.
            AsyncCompletedEventArgs e = operationState as AsyncCompletedEventArgs;
            lock (_asyncOperLocker)
            {
                _asyncOperation = null;
                TaskCancelled = false;
            }

            if (InitializationCompleted != null)
            {
                InitializationCompleted(this, e);
            }
        }
        #endregion

        /// <summary>
        /// Worker body for GetItemsAsync. A cancel made before it starts skips both the refresh and
        /// the listing, and the result is posted with null items.
        /// </summary>
        private void GetItemsAsyncImpl(string OrderBy)
        {
            System.Exception lastError = null;
            ObservableCollection<NPObject> items = null;

            if (!TaskCancelled)
            {
                try
                {
                    _irds.Refresh(0);

                    items = NPUIGlobals.ContentController.GetNPObjects(ContentType.ITEM, "", OrderBy, ENPViewTypeFilter.Organize, _rds);
                }
                catch (Exception exp)
                {
                    lastError = exp;
                }
            }

            // TaskCancelled is read when the result is posted, so a cancel that arrives during the
            // work is reported even if the listing finished. PostOperationCompleted ends the
            // AsyncOperation, and the callback then clears the slot.
            lock (_asyncOperLocker)
            {
                _asyncOperation.PostOperationCompleted(
                    _onGetItemsCompletedDelegate,
                    new NPRDSGetItemsCompletedEventArgs(items, _storage, lastError, TaskCancelled, _asyncOperation.UserSuppliedState));
            }
        }

        /// <summary>
        /// Worker body for CopyToMCAsync. The boolean result of CopyToMC is not passed on; only an
        /// exception becomes the completion's Error.
        /// </summary>
        private void CopyToMCAsyncImpl(List<string> guids)
        {
            System.Exception lastError = null;

            if (!TaskCancelled)
            {
                try
                {
                    CopyToMC(guids);
                }
                catch (Exception exp)
                {
                    lastError = exp;
                }
            }

            lock (_asyncOperLocker)
            {
                _asyncOperation.PostOperationCompleted(
                    _onCopyCompletedDelegate,
                    new NPRDSCopyCompletedEventArgs(ENPRDSOperationType.CopyToRDS, _storage, lastError, TaskCancelled, _asyncOperation.UserSuppliedState));
            }
        }

        /// <summary>
        /// Worker body for CopyToPCAsync; its args carry CopyFromRDS so handlers of the shared
        /// event can tell the direction.
        /// </summary>
        private void CopyToPCAsyncImpl(List<string> guids)
        {
            System.Exception lastError = null;

            if (!TaskCancelled)
            {
                try
                {
                    CopyToPC(guids);
                }
                catch (Exception exp)
                {
                    lastError = exp;
                }
            }

            lock (_asyncOperLocker)
            {
                _asyncOperation.PostOperationCompleted(
                    _onCopyCompletedDelegate,
                    new NPRDSCopyCompletedEventArgs(ENPRDSOperationType.CopyFromRDS, _storage, lastError, TaskCancelled, _asyncOperation.UserSuppliedState));
            }
        }

        /// <summary>
        /// Worker body for RemoveItemsFromMCAsync; posts plain completion args with any exception
        /// and the cancellation state.
        /// </summary>
        private void RemoveItemsFromMCAsyncImpl(List<string> guids)
        {
            

            System.Exception lastError = null;
            if (!TaskCancelled)
            {
                try
                {
                    RemoveItemsFromMC(guids);
                }
                catch (Exception exp)
                {
                    lastError = exp;
                }
            }

            lock (_asyncOperLocker)
            {
                _asyncOperation.PostOperationCompleted(
                    _onDeleteItemsCompletedDelegate,
                    new AsyncCompletedEventArgs(lastError, TaskCancelled, _asyncOperation.UserSuppliedState));
            }
        }

        /// <summary>
        /// Worker body for InitAsync; an exception thrown by Init is caught and delivered as the
        /// Error of InitializationCompleted.
        /// </summary>
        private void InitAsyncImpl(INPBrowseRDSHelperMethods configure)
        {
            System.Exception lastError = null;
            if (!TaskCancelled)
            {
                try
                {
                    Init(configure);
                }
                catch (Exception exp)
                {
                    lastError = exp;
                }
            }

            lock (_asyncOperLocker)
            {
                _asyncOperation.PostOperationCompleted(
                    _onInitializeCompeledDelegate,
                    new AsyncCompletedEventArgs(lastError, TaskCancelled, _asyncOperation.UserSuppliedState));
            }
        }

        /// <summary>
        /// Sort clause shared by both album queries.
        /// </summary>
        private string GetAlbumOrderBy()
        {
            return "Order By Item.Title Asc";
        }

        /// <summary>
        /// Updates the shared status bar for the current OperationType, re-posting itself to the UI
        /// thread when called from elsewhere. Types without their own text keep the status text
        /// already shown.
        /// </summary>
        private void ReportProgressInfo(IMItem eventItem)
        {
            if (!_uiDispatcher.CheckAccess())
            {
                _uiDispatcher.BeginInvoke(DispatcherPriority.Normal, new ProgressDelegate(ReportProgressInfo), eventItem);
                return;
            }

            try
            {
                NPStatusControl.ENPStatusControlType type = NPStatusControl.ENPStatusControlType.Progress;
                string status = "";

                switch (OperationType)
                {
                    case ENPRDSOperationType.CopyFromRDS:
                        status = NPResourceUtilities.GetUIString("IDS_MCTOPC_DRAGANDDROP_PROGRESS");
                        break;

                    case ENPRDSOperationType.CopyToRDS:
                        status = NPResourceUtilities.GetUIString("IDS_PCTOMC_DRAGANDDROP_PROGRESS");
                        break;
                    case ENPRDSOperationType.RefreshRDS:
                        status = NPResourceUtilities.GetUIString("IDS_REFRESH_MDS_VIEW");
                        break;
                    case ENPRDSOperationType.PrepareCopyToRDS:
                    case ENPRDSOperationType.PrepareCopyFromRDS:
                        status = NPResourceUtilities.GetUIString("IDS_MDS_DRAGANDDROP_PREPARING_COPY");
                        break;

                    default:
                        status = NPUIGlobals.StatusControl.Status;
                        break;
                }

                int percent = 0;
                // The percent comes from the event's Done and Total counters; for example Done 3
                // and Total 12 gives (int)(100.0 * 0.25) = 25. With no event item it stays 0.
                if (eventItem != null)
                {
                    int done = MDataStoreUtils.GetIntProperty(eventItem, "Done", MDataStoreConstants.C_RDS_EVENT_NAMESPACE_URI);
                    int total = MDataStoreUtils.GetIntProperty(eventItem, "Total", MDataStoreConstants.C_RDS_EVENT_NAMESPACE_URI);

                    percent = (int)((100.0) * ((double)done / (double)total));
                }

                IMItem CurrentItem = null;
                NPUIGlobals.StatusControl.Status = status;
                NPUIGlobals.StatusControl.Type = type;
                NPUIGlobals.StatusControl.Visibility = System.Windows.Visibility.Visible;
                NPUIGlobals.StatusControl.ProgressPercent = percent;
                if (CurrentItem != null)
                {
                    NPUIGlobals.StatusControl.CurrentItem = CurrentItem;
                }
                // Marks this controller as the owner of the status bar.
                NPUIGlobals.StatusControl.Owner = this;

            }
            catch (Exception exp)
            {
                // Errors in progress reporting are only logged, so a display problem cannot break
                // a transfer.
                NPExceptionHelper.ProcessUnhandledExceptionLogOnly(new Exception("Error in Synchronization progress reporting.", exp));
            }
        }

        /// <summary>
        /// Off the UI thread this only queues the hide and returns at once, so the bar disappears
        /// after the caller has moved on.
        /// </summary>
        private void CloseStatusBar()
        {
            if (!_uiDispatcher.CheckAccess())
            {
                _uiDispatcher.BeginInvoke(DispatcherPriority.Normal, new NoParamDelegate(CloseStatusBar));
                return;

            }
            NPUIGlobals.StatusControl.Visibility = System.Windows.Visibility.Collapsed;
            NPUIGlobals.StatusControl.Clear();
        }

        /// <summary>
        /// Asks the current view to select its latest album, marshalled to the UI thread.
        /// </summary>
        private void SelectLatestAlbum()
        {
            if (!_uiDispatcher.CheckAccess())
            {
                _uiDispatcher.BeginInvoke(DispatcherPriority.Normal, new NoParamDelegate(SelectLatestAlbum));
                return;

            }
            NPUIGlobals.CurrentView.SelectLatestAlbum();

        }

        /// <summary>
        /// Adds a favourites-album link for each favourite item that lacks one and returns how many
        /// links were added. items.Count is read on every pass, so appended link items are visited
        /// too; for example two items with one new favourite end with three entries and a return
        /// value of 1.
        /// </summary>
        private int AppendFavoriteLinks(IMEnum items)
        {
            int FavLinkCount = 0;
            for (int i = 0; i < items.Count; i++)
            {
                IMItem item = (IMItem)items[i];
                if (item != null)
                {
                    if (item.Properties.KeyExists(NPDataConstants.C_PROPERTY_FAVORITE, MDataStoreConstants.C_NOKIA_PHOTOS_NAMESPACE_URI))
                    {
                        // The favourite property is read from the photos namespace and converted
                        // with Convert.ToBoolean.
                        bool favorite = Convert.ToBoolean(item.Properties[NPDataConstants.C_PROPERTY_FAVORITE, MDataStoreConstants.C_NOKIA_PHOTOS_NAMESPACE_URI]);
                        // Reading FavoriteAlbum may query the store; with no favourites album on
                        // the device, no links are added.
                        if (favorite && FavoriteAlbum != null)
                        {
                            // The check against the remote store keeps an item from getting a
                            // second link to the same album.
                            if (!MDataStoreUtils.LinkExists(FavoriteAlbum.GUID, item.GUID, _rds))
                            {
                                IMItem mItem = MDataStoreUtils.AddItemToAlbum(item.GUID, FavoriteAlbum.GUID);
                                // The link item returned by AddItemToAlbum gets a new GUID before
                                // it joins the transfer set.
                                mItem.GUID = MDataStoreUtils.NewGUID();
                                items.Add(mItem);
                                FavLinkCount++;
                            }
                        }
                    }
                }
            }
            return FavLinkCount;
        }




        /// <summary>
        /// Shows the cancelled information note on the main window.
        /// </summary>
        private void Cancel()
        {
            NPUIGlobals.MainWindow.ShowInformationNote( NPResourceUtilities.GetUIString("IDS_MDS_DRAGANDDROP_CANCELLED"));
        }

        delegate void NPBrowseMCReportDelegate(ENPRDSOperationType type);

        /// <summary>
        /// Builds one text report from the current parameter objects and shows it in a modal
        /// summary dialog on the UI thread; nothing is shown when every list is empty.
        /// </summary>
        private void CreateAndShowReport(ENPRDSOperationType type)
        {
            if (!_uiDispatcher.CheckAccess())
            {
                _uiDispatcher.BeginInvoke(DispatcherPriority.Normal, new NPBrowseMCReportDelegate(CreateAndShowReport), type);
                return;
            }

            string report = "";

            // Sections are added in a fixed order: transcoding failed, aborted and unsupported,
            // then copy failed, missing files and ignored items.
            if (_transcodeParams.FailedItems.Count > 0)
            {
                report += ApplicationUtilities.GetFileReport(_transcodeParams.FailedItems, NPResourceUtilities.GetUIString("IDS_MDS_TRANSCODING_ERROR"));
            }

            if (_transcodeParams.AbortedItems.Count > 0)
            {
                if (report.Length > 0)
                {
                    report += "\n";
                }
                report += ApplicationUtilities.GetFileReport(_transcodeParams.AbortedItems, NPResourceUtilities.GetUIString("IDS_MDS_TRANSCODING_ABORTED"));
            }

            if (_transcodeParams.UnsupportedItems.Count > 0)
            {
                if (report.Length > 0)
                {
                    report += "\n";
                }
                report += ApplicationUtilities.GetFileReport(_transcodeParams.UnsupportedItems, NPResourceUtilities.GetUIString("IDS_MDS_DRAGANDDROP_UNSUPPORTED"));
            }

            // The title of the failed section depends on the direction; any other type leaves the
            // title empty.
            if (_copyParams.FailedItems.Count > 0)
            {
                string title = "";
                switch (type)
                {
                    case ENPRDSOperationType.CopyFromRDS:
                        title = NPResourceUtilities.GetUIString("IDS_RDSDND_MSG_ITEMS_FAILED_MC");
                        break;
                    case ENPRDSOperationType.CopyToRDS:
                        title = NPResourceUtilities.GetUIString("IDS_RDSDND_MSG_ITEMS_FAILED_PC");
                        break;
                }
                report += ApplicationUtilities.GetFileReport(_copyParams.FailedItems, title);
            }

            if (_copyParams.FileMissing.Count > 0)
            {
                foreach (IMItem item in _copyParams.FileMissing)
                {
                    string uri = MDataStoreUtils.GetStringProperty(item, MDataStoreConstants.C_PROPERTY_URI, MDataStoreConstants.C_MOBILE_DEVICE_NAMESPACE_URI);
                    if (uri != null)
                    {
                        FileInfo file = new FileInfo(uri);
                        if (report.Length > 0)
                        {
                            report += "\n";
                        }
                        report += NPResourceUtilities.GetUIString("IDS_CT_ERROR_FILE_NOT_FOUND");
                        report = report.Replace("<file>", file.Name);
                        report = report.Replace("<folder>", file.DirectoryName);
                    }
                }
            }

            // The title of the ignored section also depends on the direction; the ignored items
            // come from conflict-solved and ignored events in rds_OnEvent.
            if (_copyParams.Ignoredtems.Count > 0)
            {
                string title = "";
                switch (type)
                {
                    case ENPRDSOperationType.CopyFromRDS:
                        title = NPResourceUtilities.GetUIString("IDS_RDSDND_MSG_ITEMS_IGNORED_PC");
                        break;
                    case ENPRDSOperationType.CopyToRDS:
                        title = NPResourceUtilities.GetUIString("IDS_RDSDND_MSG_ITEMS_IGNORED_MC");
                        break;
                }
                report += ApplicationUtilities.GetFileReport(_copyParams.Ignoredtems, title);
            }

            // The heading is chosen by direction, and the prepare types share the heading of their
            // copy direction.
            if (report.Length > 0)
            {
                switch (type)
                {
                    case ENPRDSOperationType.CopyToRDS:
                    case ENPRDSOperationType.PrepareCopyToRDS:
                        report = NPResourceUtilities.GetUIString("IDS_MDS_DRAGANDDROP_TOMC_PROBLEMS") + "\n" + report;
                        break;
                    case ENPRDSOperationType.CopyFromRDS:
                    case ENPRDSOperationType.PrepareCopyFromRDS:
                        report = NPResourceUtilities.GetUIString("IDS_MDS_DRAGANDDROP_TOPC_PROBLEMS") + "\n" + report;
                        break;
                }

                NPImportSummaryDialog dlg = new NPImportSummaryDialog();
                dlg.PopulateItemsFromString(report);

                dlg.Title = NPResourceUtilities.GetUIString("IDS_MDS_DRAGANDDROP_ERROR_TITLE");
                dlg.ShowDialog();
                
            }
        }

        #region RDS events

        /// <summary>
        /// Reacts only to non-link, non-visual items: an added album of the favourites or
        /// captured-videos type clears the matching cache, so the next read of the property finds
        /// the new album.
        /// </summary>
        private void RemoteDSItemAdded(IMItem item)
        {
            if (!NPCTHelper.IsLink(item) && !NPCTHelper.Instance.IsSupportedVisualType(item))
            {
                string itemType = MDataStoreUtils.GetStringProperty(item, MDataStoreConstants.C_PROPERTY_ITEMTYPE, MDataStoreConstants.C_MOBILE_DEVICE_NAMESPACE_URI);
                if (itemType != null && itemType == MDSConstants.M_ALBUM_MIMETYPE && item.Properties.KeyExists(NPDataConstants.C_PROPERTY_ALBUM_TYPE, MDataStoreConstants.C_MOBILE_DEVICE_NAMESPACE_URI))
                {
                    EMAlbumType type = (EMAlbumType)MDataStoreUtils.GetIntProperty(item, NPDataConstants.C_PROPERTY_ALBUM_TYPE, MDataStoreConstants.C_MOBILE_DEVICE_NAMESPACE_URI);
                    switch (type)
                    {
                        case EMAlbumType.ECapturedVideos:
                            _capturedAlbum = null;
                            break;
                        case EMAlbumType.EFavourites:
                            _favAlbum = null;
                            break;
                    }
                }
            }
        }

        private void RemoteDSItemUpdated(IMItem item)
        {
        }

        private void RemoteDSItemDeleted(IMItem item)
        {
        }

        /// <summary>
        /// Shows a message that the user must act on the device; called on the UI thread from
        /// rds_OnEvent.
        /// </summary>
        private void ShowUserActionNeeded()
        {
            string msg = NPResourceUtilities.GetUIString("IDS_SYNCHRONIZE_USER_INTERACTION_NEEDED");
            NMessageBox.Show(NPUIGlobals.MainWindow, msg);
        }

        #endregion
       
        /// <summary>
        /// Throws a plain Exception until _initialized is true. The lock makes the check see a
        /// value written on the initialization thread.
        /// </summary>
        private void CheckInitialization()
        {
            lock ( _initLocker)
            {
                if (!_initialized)
                {
                    throw new Exception("BrowseMCController is not initialized.");
                }
            }
        }

        /// <summary>
        /// Returns a new set without the items whose file is gone and records those items in
        /// _copyParams.FileMissing; the input set is not changed.
        /// </summary>
        private MEnum RemoveMissingFiles(MEnum items)
        {
            MEnum result = new MEnumClass();
            foreach (IMItem item in items)
            {
                bool isMissed = false;
                // An item is checked only when it has both a URI and a file-missing key; only the
                // key's presence is tested, not its value, and the disk check decides. An item
                // without those keys is always kept.
                if (item.Properties.KeyExists(MDataStoreConstants.C_PROPERTY_URI, MDataStoreConstants.C_MOBILE_DEVICE_NAMESPACE_URI)
                    && item.Properties.KeyExists(MDataStoreConstants.C_PROPERTY_FILE_MISSING, MDataStoreConstants.C_DATASTORE_NAMESPACE_URI))
                {
                    string uri = MDataStoreUtils.GetStringProperty(item, MDataStoreConstants.C_PROPERTY_URI, MDataStoreConstants.C_MOBILE_DEVICE_NAMESPACE_URI);

                    if (uri != null && uri.Length > 0)
                    {
                        isMissed = !File.Exists(uri);
                    }
                }
                if (isMissed)
                {
                    _copyParams.FileMissing.Add(item);
                }
                else
                {
                    result.Add(item);
                }
            }

            return result;
        }

        /// <summary>
        /// Only sync devices can ask for transcoding: true when either the video quality or the
        /// image resize quality is not Original; every other storage gives false.
        /// </summary>
        private bool IsTranscodingEnabled()
        {
            if (_storage is INPSyncDevice)
            {
                INPSyncDevice dev = _storage as INPSyncDevice;
                return (dev.DeviceSettings.VideoQuality != ENPQuality.Original || dev.DeviceSettings.ImageResizeQuality != ENPQuality.Original); ;
            }
            return false;
        }

        /// <summary>
        /// Logs the failure and shows a message built from msgTemplate. Store error codes read from
        /// the exception's error XML can replace the plain template with a more specific text.
        /// </summary>
        private void HandleCopyExceptions(Exception exp, string msgTemplate)
        {
            MPlatformException mpExp = new MPlatformException(exp);

            string title = NPResourceUtilities.GetUIString("IDS_MDS_DRAGANDDROP_ERROR_TITLE");
            string msg = msgTemplate;
            // The placeholder is appended after msg has copied the template, so the default
            // message has no {0}, and the matched cases below format into the extended template.
            msgTemplate += "\n {0}";
            if (mpExp != null)
            {
                // The CONAPI code is read as uint and the store error code as ulong; if both
                // match, the second block's message wins because it runs later.
                if (mpExp.GetIntValue("/error/errorentry/CONAPI_errorcode") != null)
                {
                    uint errorNumber = (uint)mpExp.GetIntValue("/error/errorentry/CONAPI_errorcode");
                    switch (errorNumber)
                    {
                        case 2150629377: //CAPTAIN_E_NOT_ENOUGH_MEMORY
                            {
                                msg = string.Format(msgTemplate, NPResourceUtilities.GetUIString("IDS_SYNC_ERR_OUT_OF_MEMORY"));

                                break;
                            }
                    }

                }
            }

            if (mpExp != null)
            {
                if (mpExp.GetIntValue("/error/errorentry/errorcode") != null)
                {
                    ulong errorNumber = (ulong)mpExp.GetIntValue("/error/errorentry/errorcode");

                    switch (errorNumber)
                    {
                        case 0xFFFFFFFF80070070://CAPTAIN_E_DEVICE_NOT_ENOUGH_DISK
                            {
                                // The drive comes from the destination file or, failing that, the
                                // directory, reduced to its root; for example D:\Photos\x.jpg
                                // gives D:\, and with neither value the drive is an empty string.
                                string drive = mpExp.GetStringValue("/error/errorentry/DstFile");

                                if (drive == null || drive.Length <= 0)
                                {
                                    drive = mpExp.GetStringValue("/error/errorentry/Directory");
                                }
                                if (drive != null && drive.Length > 0)
                                {
                                    drive = Path.GetPathRoot(drive);
                                }
                                else
                                {
                                    drive = "";
                                }
                                // The not-enough-space text is formatted with the drive first and
                                // then placed into the template.
                                msg = NPResourceUtilities.GetUIString("IDS_GENERIC_MSG_NOT_ENOUGH_SPACE_ON_DISK");
                                msg = string.Format(msg, drive);

                                msg = string.Format(msgTemplate, msg);
                                break;
                            }
                    }

                }
            }

            NPExceptionHelper.ProcessUnhandledExceptionLogOnly(exp);

            // BeginInvoke queues the box on the UI thread and returns at once, so the copy method
            // returns false without waiting for the user; errors while showing the box are logged.
            _uiDispatcher.BeginInvoke(DispatcherPriority.Normal, new NoParamDelegate(delegate  {
                try
                {
                    NPMessageBox.Show(NPUIGlobals.MainWindow, msg, title, ENPMessageBoxIcon.IconAlert);
                }
                catch (Exception exp2)
                {
                    NPExceptionHelper.ProcessUnhandledExceptionLogOnly(exp2);
                }
            }));
        }

        /// <summary>
        /// Checks that the local data store has image and video folders. If it does not, the user
        /// is asked whether to continue, with the message naming the My Pictures folder and the
        /// videos path.
        /// </summary>
        private bool ConfigureDSPaths()
        {
            if (!NPUtilities.ConfigureDSPaths(_ds, new string[] { "Image", "Video" }))
            {
                string msg = NPResourceUtilities.GetUIString("IDS_SYNC_CONFIGURATION_ERROR");
                string title = NPResourceUtilities.GetUIString("IDS_SYNC_CONFIGURATION_ERROR_TITLE");

                msg = string.Format(msg, Environment.GetFolderPath(Environment.SpecialFolder.MyPictures),
                    NPUtilities.GetMyVideosPath());

                bool res = false;                
                // Invoke blocks the worker thread until the user answers: Yes returns true and the
                // copy continues, while No, or an exception while showing the box, returns false.
                _uiDispatcher.Invoke(DispatcherPriority.Normal, new NoParamDelegate(delegate  {
                    try
                    {
                        res = (NPMessageBox.Show(NPUIGlobals.MainWindow, msg, title, MessageBoxButton.YesNo, ENPMessageBoxIcon.IconExclamation) == MessageBoxResult.Yes);
                    }
                    catch (Exception exp)
                    {

                        NPExceptionHelper.ProcessUnhandledExceptionLogOnly(exp);
                    }
                }));

                return res;
            }
            return true;
        }

        #region event handling

        /// <summary>
        /// Handles one store event object that may carry a data store event type, a remote store
        /// event type, or both; the two blocks run independently. Item, status-bar and user-facing
        /// work is queued to the UI dispatcher at Background priority.
        /// </summary>
        private void rds_OnEvent(object piEvent)
        {
            IMItem eventObj = (IMItem)piEvent;

            if (eventObj.Properties.KeyExists(MDataStoreConstants.C_PROPERTY_DATASTORE_EVENT_TYPE, MDataStoreConstants.C_EVENT_NAMESPACE_URI))
            {
                EMEventType type = (EMEventType)Convert.ToInt32(eventObj.Properties[MDataStoreConstants.C_PROPERTY_DATASTORE_EVENT_TYPE, MDataStoreConstants.C_EVENT_NAMESPACE_URI]);

                // Notifier events are not logged; every other data store event type is.
                if (type != EMEventType.EEventNotifierEvent)
                {
                    NPLoggingHelper.WriteLogEntry(NPLoggingHelper.ENPLoggingLevel.Log, "RemoteDataStore event(" + type.ToString() + "): {0}", eventObj);
                }

                MItem item = null;
                // The affected item is read from the event when present and is captured by the
                // queued delegates below.
                if (eventObj.Properties.KeyExists(MDataStoreConstants.C_PROPERTY_ITEM, MDataStoreConstants.C_EVENT_NAMESPACE_URI))
                {
                    item = (MItem)eventObj.Properties[MDataStoreConstants.C_PROPERTY_ITEM, MDataStoreConstants.C_EVENT_NAMESPACE_URI];
                }

                switch (type)
                {
                    case EMEventType.EEventItemAdded:
                        {
                            _uiDispatcher.BeginInvoke(DispatcherPriority.Background, new NoParamDelegate(delegate
                            {
                                try
                                {
                                    RemoteDSItemAdded(item);
                                    if (ItemAdded != null)
                                    {
                                        ItemAdded(item);
                                    }
                                }
                                catch (Exception exp)
                                {
                                    NPExceptionHelper.ProcessUnhandledExceptionLogOnly(exp);
                                }
                            }));
                            break;
                        }
                    case EMEventType.EEventItemUpdated:
                        {
                            _uiDispatcher.BeginInvoke(DispatcherPriority.Background, new NoParamDelegate(delegate
                            {
                                try
                                {
                                    RemoteDSItemUpdated(item);

                                    if (ItemUpdated != null)
                                    {
                                        ItemUpdated(item);
                                    }
                                }
                                catch (Exception exp)
                                {
                                    NPExceptionHelper.ProcessUnhandledExceptionLogOnly(exp);
                                }
                            }));
                            break;
                        }
                    case EMEventType.EEventItemDeleted:
                        {
                            _uiDispatcher.BeginInvoke(DispatcherPriority.Background, new NoParamDelegate(delegate
                            {
                                try
                                {
                                    RemoteDSItemDeleted(item);

                                    if (ItemDeleted != null)
                                    {
                                        ItemDeleted(item);
                                    }
                                }
                                catch (Exception exp)
                                {
                                    NPExceptionHelper.ProcessUnhandledExceptionLogOnly(exp);
                                }
                            }));
                            break;
                        }
                }
            }

            if (eventObj.Properties.KeyExists(MDataStoreConstants.C_PROPERTY_RDS_EVENT_TYPE, MDataStoreConstants.C_RDS_EVENT_NAMESPACE_URI))
            {
                EMRemoteDataStoreEventType eventType = (EMRemoteDataStoreEventType)Convert.ToInt32(eventObj.Properties[MDataStoreConstants.C_PROPERTY_RDS_EVENT_TYPE, MDataStoreConstants.C_RDS_EVENT_NAMESPACE_URI]);

                // Progress events are not logged; other remote store events are.
                if (eventType != EMRemoteDataStoreEventType.ERemoteDataStoreProgressChanged)
                {
                    NPLoggingHelper.WriteLogEntry(NPLoggingHelper.ENPLoggingLevel.Log, "RemoteDataStore event(" + eventType.ToString() + "): {0}", eventObj);
                }

                MItem item = null;

                switch (eventType)
                {
                    case EMRemoteDataStoreEventType.ERemoteDataStoreProgressChanged:
                        {
                            // Progress is shown only while an async operation is pending or a
                            // refresh runs, so a stray progress event does not bring up the bar.
                            if (IsBusy || OperationType == ENPRDSOperationType.RefreshRDS)
                            {
                                _uiDispatcher.BeginInvoke(DispatcherPriority.Background, new NoParamDelegate(delegate
                                {
                                    try
                                    {
                                        ReportProgressInfo(eventObj);
                                    }
                                    catch (Exception exp)
                                    {
                                        NPExceptionHelper.ProcessUnhandledExceptionLogOnly(exp);
                                    }
                                }));
                            }
                            break;
                        }
                    case EMRemoteDataStoreEventType.ERemoteDataStoreError:
                        {
                            _uiDispatcher.BeginInvoke(DispatcherPriority.Background, new NoParamDelegate(delegate
                            {
                                try
                                {
                                    CloseStatusBar();
                                    if (MCUpdateError != null)
                                    {
                                        MCUpdateError();
                                    }
                                }
                                catch (Exception exp)
                                {
                                    NPExceptionHelper.ProcessUnhandledExceptionLogOnly(exp);
                                }
                            }));
                            break;
                        }
                    // Completion closes the bar and resets OperationType to None, which ends a
                    // refresh started by RefreshAsync.
                    case EMRemoteDataStoreEventType.ERemoteDataStoreOperationCompleted:
                        {
                            _uiDispatcher.BeginInvoke(DispatcherPriority.Background, new NoParamDelegate(delegate
                            {
                                try
                                {
                                    CloseStatusBar();
                                    OperationType = ENPRDSOperationType.None;
                                    if (MCUpdateFinished != null)
                                    {
                                        MCUpdateFinished();
                                    }
                                }
                                catch (Exception exp)
                                {
                                    NPExceptionHelper.ProcessUnhandledExceptionLogOnly(exp);
                                }
                            }));
                            break;
                        }
                    case EMRemoteDataStoreEventType.ERemoteDataStoreOperationStarted:
                        {
                            _uiDispatcher.BeginInvoke(DispatcherPriority.Background, new NoParamDelegate(delegate
                            {
                                try
                                {

                                    if (MCUpdateStarted != null)
                                    {
                                        MCUpdateStarted();
                                    }
                                }
                                catch (Exception exp)
                                {
                                    NPExceptionHelper.ProcessUnhandledExceptionLogOnly(exp);
                                }
                            }));
                            break;
                        }
                    case EMRemoteDataStoreEventType.ERemoteDataStoreUserActionNeeded:
                        {
                            _uiDispatcher.BeginInvoke(DispatcherPriority.Background, new NoParamDelegate(delegate
                            {
                                try
                                {

                                    ShowUserActionNeeded();
                                }
                                catch (Exception exp)
                                {
                                    NPExceptionHelper.ProcessUnhandledExceptionLogOnly(exp);
                                }
                            }));
                            break;
                        }
                    // Not-copied and failed-and-skipped items are classified at once on the event
                    // thread into _copyParams, ready for the report when the copy finishes.
                    case EMRemoteDataStoreEventType.ERemoteDataStoreItemNotCopied:
                    case EMRemoteDataStoreEventType.ERemoteDataStoreItemFailedAndSkipped:
                        {
                            if (eventObj.Properties.KeyExists(MDataStoreConstants.C_PROPERTY_RDS_ITEM, MDataStoreConstants.C_RDS_EVENT_NAMESPACE_URI))
                            {
                                item = (MItem)eventObj.Properties[MDataStoreConstants.C_PROPERTY_RDS_ITEM, MDataStoreConstants.C_RDS_EVENT_NAMESPACE_URI];
                            }
                            HandleItemError(item);
                        }
                        break;
                    // Conflict-solved and ignored items go to the ignored list; an event without
                    // an item adds nothing.
                    case EMRemoteDataStoreEventType.ERemoteDataStoreItemConflictSolved:
                    case EMRemoteDataStoreEventType.ERemoteDataStoreItemIgnored:
                        {
                            if (eventObj.Properties.KeyExists(MDataStoreConstants.C_PROPERTY_RDS_ITEM, MDataStoreConstants.C_RDS_EVENT_NAMESPACE_URI))
                            {
                                item = (MItem)eventObj.Properties[MDataStoreConstants.C_PROPERTY_RDS_ITEM, MDataStoreConstants.C_RDS_EVENT_NAMESPACE_URI];
                            }
                            if (item != null)
                            {
                                _copyParams.Ignoredtems.Add(item);
                            }
                        }
                        break;
                }
            }

        }

        /// <summary>
        /// Sorts a failed item into missing or failed. It is missing when its file-missing flag is
        /// true, or when its non-empty URI points to no file on disk; otherwise it is failed. For
        /// example, an item with no URI key counts as failed, and a null item is ignored.
        /// </summary>
        private void HandleItemError(IMItem item)
        {
            if (item != null)
            {
                if (item.Properties.KeyExists(MDataStoreConstants.C_PROPERTY_FILE_MISSING, MDataStoreConstants.C_DATASTORE_NAMESPACE_URI)
                    && Convert.ToBoolean(item.Properties[MDataStoreConstants.C_PROPERTY_FILE_MISSING, MDataStoreConstants.C_DATASTORE_NAMESPACE_URI]))
                {
                    _copyParams.FileMissing.Add(item);
                }
                else
                {
                    if (item.Properties.KeyExists(MDataStoreConstants.C_PROPERTY_URI, MDataStoreConstants.C_MOBILE_DEVICE_NAMESPACE_URI))
                    {
                        string uri = MDataStoreUtils.GetStringProperty(item, MDataStoreConstants.C_PROPERTY_URI, MDataStoreConstants.C_MOBILE_DEVICE_NAMESPACE_URI);

                        if (uri != null && uri.Length > 0)
                        {
                            bool exists = File.Exists(uri);

                            if (!exists)
                            {
                                _copyParams.FileMissing.Add(item); 
                            }
                            else
                            {
                                _copyParams.FailedItems.Add(item);
                            }
                        }
                        else
                        {
                            _copyParams.FailedItems.Add(item);
                        }
                    }
                    else
                    {
                        _copyParams.FailedItems.Add(item);
                    }
                }                
            }
        }

        /// <summary>
        /// Failed transcodes are keyed by GUID, so repeated errors for one item appear once in the
        /// report.
        /// </summary>
        void _trContoller_TranscodingError(IMItem item)
        {
            if (!_transcodeParams.FailedItems.KeyExists(item.GUID))
            {
                _transcodeParams.FailedItems.Add(item, item.GUID);
            }
        }

        /// <summary>
        /// Hides the status bar when transcoding ends, after moving to the UI thread if needed.
        /// </summary>
        void _trContoller_TranscodingEnded()
        {
            if (!_uiDispatcher.CheckAccess())
            {
                _uiDispatcher.BeginInvoke(DispatcherPriority.Normal, new NoParamDelegete(_trContoller_TranscodingEnded));
                return;
            }
            CloseStatusBar();
        }

        /// <summary>
        /// Aborted transcodes are recorded once per GUID, like failed ones.
        /// </summary>
        void _trContoller_TranscodingAborted(IMItem item)
        {
            if (!_transcodeParams.AbortedItems.KeyExists(item.GUID))
            {
                _transcodeParams.AbortedItems.Add(item, item.GUID);
            }
        }

        /// <summary>
        /// Starts the transcoding progress display at 0 percent on the UI thread.
        /// </summary>
        void _trContoller_TranscodingStarted()
        {
            if (!_uiDispatcher.CheckAccess())
            {
                _uiDispatcher.BeginInvoke(DispatcherPriority.Normal, new NoParamDelegete(_trContoller_TranscodingStarted));
                return;
            }
            ShowTranscodingProgress(0);
        }

        /// <summary>
        /// Re-posts itself with the same sender and args when called off the UI thread, then shows
        /// the reported percentage.
        /// </summary>
        void _trContoller_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (!_uiDispatcher.CheckAccess())
            {
                _uiDispatcher.BeginInvoke(DispatcherPriority.Normal, new ProgressChangedEventHandler(_trContoller_ProgressChanged), sender, e);
                return;
            }
            ShowTranscodingProgress(e.ProgressPercentage);
        }

        /// <summary>
        /// Writes the transcoding status into the shared status bar; callers must already be on the
        /// UI thread.
        /// </summary>
        private void ShowTranscodingProgress(int percent)
        {
            NPUIGlobals.StatusControl.Status = NPResourceUtilities.GetUIString("IDS_TRANSCODING_PROGRESS");
            NPUIGlobals.StatusControl.Type = NPStatusControl.ENPStatusControlType.Progress;
            NPUIGlobals.StatusControl.Visibility = System.Windows.Visibility.Visible;
            NPUIGlobals.StatusControl.ProgressPercent = percent;
            NPUIGlobals.StatusControl.Owner = this;
        }

        private delegate void GuidListDelegate(List<string> guids);

        #endregion

        #region private helper classes

        /// <summary>
        /// Per-copy collections of transcoding results, replaced by InitializeCopyOperation; failed
        /// and aborted items are keyed by GUID, and CreateAndShowReport reads the failed, aborted
        /// and unsupported lists.
        /// </summary>
        class NPTranscodeOperationParameters
        {
            private IMEnum _unsupportedItems;
            private IMEnum _abortedItems;
            private IMEnum _failedItems;
            private IMEnum _TranscodedItems;

            /// <summary>
            /// All collections start empty, so the report's Count checks never meet a null list.
            /// </summary>
            public NPTranscodeOperationParameters()
            {
                _abortedItems = new MEnumClass();
                _failedItems = new MEnumClass();
                _TranscodedItems = new MEnumClass();
                _unsupportedItems = new MEnumClass();
            }

            public IMEnum UnsupportedItems
            {
                get { return _unsupportedItems; }
                set { _unsupportedItems = value; }
            }

            public IMEnum AbortedItems
            {
                get { return _abortedItems; }
                set { _abortedItems = value; }
            }

            public IMEnum FailedItems
            {
                get { return _failedItems; }
                set { _failedItems = value; }
            }

            public IMEnum TranscodedItems
            {
                get { return _TranscodedItems; }
                set { _TranscodedItems = value; }
            }
        }

        /// <summary>
        /// Per-copy transfer results, replaced by InitializeCopyOperation; CreateAndShowReport
        /// reads FailedItems, FileMissing and Ignoredtems.
        /// </summary>
        class NPCopyOperationParameters
        {
            private IMEnum _unsupportedItems;
            private IMEnum _abortedItems;
            private IMEnum _failedItems;
            private IMEnum _ignoredItems;
            private IMEnum _fileMissing;

            public NPCopyOperationParameters()
            {
                _abortedItems = new MEnumClass();
                _failedItems = new MEnumClass();
                _unsupportedItems = new MEnumClass();
                _fileMissing = new MEnumClass();
                _ignoredItems = new MEnumClass();
            }

            public IMEnum UnsupportedItems
            {
                get { return _unsupportedItems; }
                set { _unsupportedItems = value; }
            }

            public IMEnum AbortedItems
            {
                get { return _abortedItems; }
                set { _abortedItems = value; }
            }

            public IMEnum FailedItems
            {
                get { return _failedItems; }
                set { _failedItems = value; }
            }

            public IMEnum Ignoredtems
            {
                get { return _ignoredItems; }
                set { _ignoredItems = value; }
            }

            public IMEnum FileMissing
            {
                get { return _fileMissing; }
                set { _fileMissing = value; }
            }
        }

        /// <summary>
        /// Both are null until the first copy starts, and are replaced at the start of each copy by
        /// InitializeCopyOperation.
        /// </summary>
        private NPTranscodeOperationParameters _transcodeParams;
        private NPCopyOperationParameters _copyParams;
        /// <summary>
        /// Parameterless delegate used to marshal methods and anonymous blocks to the UI
        /// dispatcher.
        /// </summary>
        private delegate void NoParamDelegate();
        private delegate void ProgressDelegate(IMItem eventItem);
        #endregion

        #region delegates
        /// <summary>
        /// Represents the method that will handle the Initialization event
        /// </summary>
        private delegate void InitializationEventHadler(INPBrowseRDSHelperMethods conf);

        /// <summary>
        /// Represents the method that will handle the MDS Get Items event
        /// </summary>
        private delegate void MDSGetItemsEventHandler(string OrderBy);

        /// <summary>
        /// Represents the method that will handle an MDS operation on a list of items
        /// </summary>
        private delegate void MDSOperationEventHandler(List<string> guids);

        #region postevents

        /// <summary>
        /// Set once by InitializeDelegates and passed to PostOperationCompleted by the matching
        /// *Impl method.
        /// </summary>
        SendOrPostCallback _onCopyCompletedDelegate;
        SendOrPostCallback _onGetItemsCompletedDelegate;
        SendOrPostCallback _onDeleteItemsCompletedDelegate;
        SendOrPostCallback _onInitializeCompeledDelegate;

        /// <summary>
        /// Signatures of the item events forwarded from rds_OnEvent.
        /// </summary>
        public delegate void ItemAddedDelegate(IMItem item);
        public delegate void ItemUpdatedDelegate(IMItem item);
        public delegate void ItemDeletedDelegete(IMItem item);

        /// <summary>
        /// Signatures of the update events raised when the remote store reports that an operation
        /// started, finished or failed.
        /// </summary>
        public delegate void MCUpdateStartedDelegate();
        public delegate void MCUpdateFinishedDelegate();
        public delegate void MCUpdateErrorDelegate();
        #endregion
        #endregion
    }
}
