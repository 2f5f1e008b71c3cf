/*
 * Serves an application's view of a metadata datastore: sorted, filtered pages of items, plus
 * dictionaries of albums, folders, location tags and content tags with their item counts. Init
 * must run first, because it builds the filter controller that nearly every query and filter
 * setter reads. Item requests run on one worker per request; each worker reads sorted batches
 * outward from a hint, raises new-item events, then fills the shared item cache and stores the
 * hints later Before/After requests resume from. The group dictionaries are built by four
 * long-lived workers that load names first and then rerun for counts. Datastore add, delete and
 * update events are turned into group-count changes, item events and location-context writes;
 * count changes are gathered per link type and sent by a one-second timer.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Timers;
using Nokia.MPlatform.MDataStore;
using Nokia.MPlatform.MItems;
using NPCOMUtilityObjectsLib;
using Nokia.NokiaPhotos.DataStoreLib;
using Nokia.NokiaPhotos.NPSearchLib;
using Nokia.NokiaPhotos.ClassLibrary;

namespace Nokia.Photos
{
    /// <summary>
    /// Almost all behaviour is reached through explicit INPDataLayer members, so callers must hold
    /// the interface to query, filter or subscribe. The class itself exposes only the constructor,
    /// the four group dictionaries, UiCulture and the EUpdateGeoLocation enum.
    /// </summary>
    public class NPDataLayer : INPDataLayer
    {
        #region Members
        /// <summary>
        /// Set by CancelAll and never reset. OnDatastoreEvent checks it to return quietly when an
        /// InvalidComObjectException arrives after shutdown has begun, instead of logging it.
        /// </summary>
        private bool m_bCancelling = false;

        /// <summary>
        /// Album and tag dictionaries are keyed by group GUID. The folder dictionary is keyed by
        /// folder path ending in a backslash, the form CreateFolderItemGroup produces. Workers
        /// clear and rebuild these dictionaries; datastore event handlers add, remove and recount
        /// entries in place.
        /// </summary>
        private NPItemGroupDict m_ItemGroupsAlbums = new NPItemGroupDict();
        private NPItemGroupDict m_ItemGroupsFolders = new NPItemGroupDict();
        private NPItemGroupDict m_ItemGroupsLocationTags = new NPItemGroupDict();
        private NPItemGroupDict m_ItemGroupsContentTags = new NPItemGroupDict();

        /// <summary>
        /// The first pass of a GetItems run asks for the small size in each direction and every
        /// later pass for the large one. The large size also caps how many cached items go into one
        /// new-items event when the cache is replayed.
        /// </summary>
        private const int m_nBatchSizeSmall = 200;
        private const int m_nBatchSizeLarge = 750;

        /// <summary>
        /// Both datastores are used only through the NPDataStoreUtils helper that DSUtils builds on
        /// first use.
        /// </summary>
        private IMDataStore m_Datastore = null;
        private IMDataStore m_KeywordDatastore = null;
        /// <summary>
        /// Set by Init. DSUtils copies it into its helper only once, when the helper is first
        /// built, and Init reads DSUtils right after setting this field.
        /// </summary>
        private INPConnectionInfo m_spConnInfo;

        /// <summary>
        /// Lock taken around item-cache reads and writes, because worker threads and datastore
        /// event handlers both use the cache.
        /// </summary>
        private object m_ItemCacheLock = new object();
        private NPItemCache m_ItemCache = new NPItemCache();

        /// <summary>
        /// Holds the latest GetItems request GUID for each ENPQueryType slot. The slot is chosen by
        /// NPItemCache.GetIndex from the geo mode of the request, and GetGuid reads the slots to
        /// tag events with the right request. The initializer gives exactly three slots, one per
        /// value below _COUNT.
        /// </summary>
        private Guid[] m_GetGuids = new Guid[(int)ENPQueryType._COUNT] {Guid.Empty, Guid.Empty, Guid.Empty};

        private object m_GetItemsRunningLock = new object();
        /// <summary>
        /// Running GetItems requests keyed by request GUID, each holding its worker. An entry is
        /// removed when its worker finishes, when it is cancelled, or when a new request reuses the
        /// same GUID. Guarded by m_GetItemsRunningLock.
        /// </summary>
        private Dictionary<Guid, NPGetItemsData> m_GetItemsRunning = new Dictionary<Guid, NPGetItemsData>();

        /// <summary>
        /// Set by GetItemsInBatches whenever a batch query runs, and cleared by every filter
        /// setter. HandleAddEvent forwards newly added plain items only while it is true, so no
        /// item events go out before the first query under the current filters.
        /// </summary>
        private bool m_bGetItemsCalled = false;


        /// <summary>
        /// Created by Init. It builds the query filter strings and holds the album, folder, tag,
        /// keyword, network-area and item-type settings.
        /// </summary>
        private NPFilterController m_FilterController = null;
        /// <summary>
        /// Snapshot of the filter controller, taken when HaveFiltersChanged is called with
        /// bSaveState. Null counts as changed, which is why FlushFilter clears it to stop a cached
        /// result from being replayed.
        /// </summary>
        private NPFilterSettings m_LastFilterSettings = null;
        private object m_LockLastFilterSettings = new Object();
        /// <summary>
        /// GUIDs set through LatestImagesAndVideos. When a link from the fixed album GUID to one of
        /// them arrives, HandleAddEvent removes that GUID, adds one to that album's count and skips
        /// all other link handling for the event.
        /// </summary>
        private List<string> m_LatestImagesAndVideos = new List<string>();
        private object m_LockLatestImagesAndVideos = new Object();

        /// <summary>
        /// Picks the pending-update set in m_UpdateList and the updated-groups event that
        /// UpdateCountTimer_Elapsed raises for that set.
        /// </summary>
        private enum ELinkType
        {
            Album,
            Folder,
            ContentTag,
            LocationTag
        }
        /// <summary>
        /// Guards m_UpdateList and the timer start inside AdjustCount, so count changes cannot
        /// interleave with a flush.
        /// </summary>
        private object m_UpdateListLock = new Object();
        /// <summary>
        /// Groups whose counts changed since the last timer flush, one dictionary per link type.
        /// Each entry is the same NPItemGroup object held in the live dictionaries, so the counts
        /// adjusted here are the counts callers see.
        /// </summary>
        private Dictionary<ELinkType, NPItemGroupDict> m_UpdateList = new Dictionary<ELinkType,NPItemGroupDict>();

        /// <summary>
        /// Guards the two resume hints below; they are written by a finishing GetItems worker and
        /// read by a starting one.
        /// </summary>
        private object m_lockHints = new Object();
        /// <summary>
        /// Sort-key values reached by the last completed GetItems run, one for each direction.
        /// Before and After requests continue from these values instead of from the caller's hint.
        /// </summary>
        private object m_objBeforeHint = null;
        private object m_objAfterHint = null;

        /// <summary>
        /// GUIDs of links, location contexts and coordinate updates that this class wrote to the
        /// datastore itself. When the datastore echoes such a write back as an event, the handler
        /// finds the GUID, removes it and ignores that one event.
        /// </summary>
        private List<string> m_GeneratedLinks = new List<string>();
        private List<string> m_GeneratedLocationContexts = new List<string>();
        private List<string> m_UpdatedItems = new List<string>();
        /// <summary>
        /// Lock for album counts and the album dictionary during event handling; the album worker
        /// holds it for its whole run.
        /// </summary>
        private object m_LockAlbum = new Object();

        /// <summary>
        /// Coordinates of location-context items seen in add events, keyed by their GUID. When a
        /// link to one of them arrives, its coordinates are copied onto the link's source item.
        /// EndBatchOperation clears it.
        /// </summary>
        private Dictionary<string, NPGeoCoords> m_LocationContexts = new Dictionary<string, NPGeoCoords>();
        /// <summary>
        /// During a batch operation, the coordinates still waiting for a location context, keyed by
        /// item GUID; a later value for the same item replaces the earlier one.
        /// </summary>
        private Dictionary<string, NPGeoCoords> m_PendingLocationContexts = new Dictionary<string, NPGeoCoords>();
        /// <summary>
        /// Set between StartBatchOperation and EndBatchOperation. While it is set,
        /// AddLocationContext queues contexts instead of writing them at once.
        /// </summary>
        private bool m_bBatchOperation = false;

        /// <summary>
        /// One long-lived worker per group kind, each bound in the constructor to its static worker
        /// method. Start with no data gives the method a null argument, meaning a full load;
        /// Start(true) asks for a count-only update.
        /// </summary>
        private NPDataLayerWorker m_WorkerFolders;
        private NPDataLayerWorker m_WorkerAlbums;
        private NPDataLayerWorker m_WorkerLocationTags;
        private NPDataLayerWorker m_WorkerContentTags;

        /// <summary>
        /// Cleared when UpdateLocationContexts starts and set by CancelUpdateLocationContexts. The
        /// loop checks it after each coordinate item.
        /// </summary>
        private bool m_bCancelUpdateLocationContexts = false;


        // Events

        private event NPItemGroupsHandler OnNewAlbumsInternal;
        /// <summary>
        /// The private events behind the explicit interface events. Workers and datastore handlers
        /// raise them; some raise sites check for a handler first and others invoke the event
        /// directly.
        /// </summary>
        private event NPItemGroupsHandler OnUpdatedAlbumsInternal;
        private event NPItemGroupsHandler OnDeletedAlbumsInternal;

        private event NPItemGroupsHandler OnNewFoldersInternal;
        private event NPItemGroupsHandler OnUpdatedFoldersInternal;

        private event NPItemGroupsHandler OnNewLocationTagsInternal;
        private event NPItemGroupsHandler OnUpdatedLocationTagsInternal;
        private event NPItemGroupsHandler OnDeletedLocationTagsInternal;

        private event NPItemGroupsHandler OnNewContentTagsInternal;
        private event NPItemGroupsHandler OnUpdatedContentTagsInternal;
        private event NPItemGroupsHandler OnDeletedContentTagsInternal;


        /// <summary>
        /// Item events carry NPNewItemEventArgs with the items and a request GUID, so a listener
        /// can tell which GetItems request they belong to. A null GUID marks items that are not
        /// tied to a request.
        /// </summary>
        private event NPItemsHandler _OnNewItemsInternal;
        private event NPItemsHandler _OnUpdatedItemsInternal;
        private event NPItemsHandler _OnDeletedItemsInternal;



        /// <summary>
        /// Static, so it is shared by every instance. WorkerThreadGetItems raises it after each
        /// GetItems worker returns, including a worker that stopped early after being cancelled.
        /// </summary>
        private static event GetItemsCompleteDelegate _OnGetItemsCompleteEventInternal;

        /// <summary>
        /// Info events report request milestones such as ReachedStart, ReachedEnd and
        /// BatchCompleted; progress events report a fraction between 0 and 1.
        /// </summary>
        private event NPInfoHandler OnInfoInternal;
        private event NPProgressHandler OnProgressInternal;

        #endregion Members

        #region CTorDTor

        /// <summary>
        /// Stores the datastores and culture and creates the four group workers, without touching
        /// the datastore. Init still has to run before queries, because the filter controller does
        /// not exist yet.
        /// </summary>
        public NPDataLayer(IMDataStore datastore, IMDataStore keywordDatastore, CultureInfo uiCulture)
        {
            m_Datastore = datastore;
            m_KeywordDatastore = keywordDatastore;
            m_UiCulture = uiCulture;

            m_WorkerAlbums = new NPDataLayerWorker(this, WorkerThreadGetAlbums, "NPDataLater::GetAlbums");
            m_WorkerContentTags = new NPDataLayerWorker(this, WorkerThreadGetContentTags, "NPDataLater::GetContentTags");
            m_WorkerFolders = new NPDataLayerWorker(this, WorkerThreadGetFolders, "NPDataLater::GetFolders");            
            m_WorkerLocationTags = new NPDataLayerWorker(this, WorkerThreadGetLocationTags, "NPDataLater::GetLocationTags");
        }

        /// <summary>
        /// The finalizer calls CancelAll, which waits for every GetItems worker and group worker to
        /// stop.
        /// </summary>
        ~NPDataLayer()
        {
            ((INPDataLayer)this).CancelAll();
        }

        #endregion CTorDTor

        #region Utilities
        /// <summary>
        /// Returns the live dictionary itself, so readers see the changes that workers and event
        /// handlers make later.
        /// </summary>
        public NPItemGroupDict ItemGroupsAlbums
        {
            get
            {
                return m_ItemGroupsAlbums;
            }
        }

        CultureInfo m_UiCulture;
        public CultureInfo UiCulture
        {
            get
            {
                return m_UiCulture;
            }
        }

        public NPItemGroupDict ItemGroupsFolders
        {
            get
            {
                return m_ItemGroupsFolders;
            }
        }
        public NPItemGroupDict ItemGroupsLocationTags
        {
            get
            {
                return m_ItemGroupsLocationTags;
            }
        }
        public NPItemGroupDict ItemGroupsContentTags
        {
            get
            {
                return m_ItemGroupsContentTags;
            }
        }

        /// <summary>
        /// Init attaches this to the item-type selection's Updated callback. It reruns the album
        /// and folder workers as count-only updates, but only for a worker that has already started
        /// once; the tag workers are not rerun.
        /// </summary>
        void NPItemTypesUpdatedImpl(NPItemTypes npItemTypes)          
        {            
            if (m_WorkerAlbums.HasStarted)
            {
                m_WorkerAlbums.Start(true);
            }
            if (m_WorkerFolders.HasStarted)
            {
                m_WorkerFolders.Start(true);
            }            
        }

        /// <summary>
        /// Created on first use from both datastores and the connection info. Init is the first
        /// reader, right after it sets m_spConnInfo.
        /// </summary>
        private NPDataStoreUtils m_DSUtils;
        NPDataStoreUtils DSUtils
        {
            get
            {
                if (m_DSUtils == null)
                {
                    m_DSUtils = new NPDataStoreUtils(m_Datastore, m_KeywordDatastore, m_spConnInfo);
                }
                return m_DSUtils;
            }
        }
        #endregion Utilities

        #region Item Count Events
        /// <summary>
        /// True when the latest GetItems request had no geo split, that is, bGeoOnly was null. In
        /// that mode GetGuid tags every event with the AllItems GUID, and cache calls receive true
        /// for their single-query argument.
        /// </summary>
        bool m_bRunningSingleQuery = false;

        /// <summary>
        /// The item count cached by GetItemsCountSync. Null means it must be recomputed; every
        /// filter setter and the ItemTypes setter set it back to null.
        /// </summary>
        private int? m_nItemsCount = null;

        /// <summary>
        /// Returns the GUIDs of every item that matches the current filters, sorted ascending by
        /// the field for eSortType. It returns an empty list without querying when the filter
        /// controller reports that nothing can match.
        /// </summary>
        List<string> INPDataLayer.GetItemGuidsSync(ENPSortTypes eSortType)
        {
            List<string> itemGuids = new List<string>();
            string strFilter = null;
            bool? bItemTypeFilterRequired = null;
            if (!m_FilterController.GetFilter(ref strFilter, null, ref bItemTypeFilterRequired)) strFilter = null; // false: nothing can match
            if (strFilter != null)
            {
                // A sort type without a hint field gets a null field name from GetHintFieldname,
                // which leaves the ORDER BY with no field.
                string strOrder = "Order By " + GetHintFieldname(eSortType) + " Asc";
                MEnum items = m_DSUtils.DatastoreGet(NPDataStoreUtils.MakeFieldname("Item", "GUID"), strFilter, strOrder);
                foreach (MItem item in items)
                {
                    itemGuids.Add(item.GUID);
                }
            }
            return itemGuids;
        }

        int INPDataLayer.GetItemsCountSync()
        {
            // The count is cached until a filter setter forgets it.
            if (HaveFiltersChanged(false) || !m_nItemsCount.HasValue)
            {
                // The query returns a single row whose column is named by the aggregate
                // expression, so the same string is used below as the key to read the count back.
                string strCountFunction = "COUNT(" + NPDataStoreUtils.MakeFieldname("Item", "GUID") + ")";
                string strFilter = null;
                bool? bItemTypeFilterRequired = null;
                if (!m_FilterController.GetFilter(ref strFilter, null, ref bItemTypeFilterRequired)) strFilter = null; // false: nothing can match
                if (strFilter == null)
                {
                    m_nItemsCount = 0;
                }
                else
                {
                    // HaveFiltersChanged(false) only compares and never stores a snapshot. Until a
                    // GetItems run stores one, every call reports a change and the count is
                    // queried again each time.
                    MEnum items = m_DSUtils.DatastoreGet(strCountFunction, strFilter);
                    MEnumProperty countItem = items[0] as MEnumProperty;
                    m_nItemsCount = System.Convert.ToInt32(countItem[strCountFunction, MetadataStandards.me2eSchema]);
                }
            }
            return m_nItemsCount.Value;
        }

        /// <summary>
        /// Same counting query, but it asks the filter controller for non-geo items only (bGeoOnly
        /// false). The result is not cached, so each call runs the query.
        /// </summary>
        int INPDataLayer.GetNonGeoItemsCountSync()
        {
            string strCountFunction = "COUNT(" + NPDataStoreUtils.MakeFieldname("Item", "GUID") + ")";
            string strFilter = null;
            bool? bItemTypeFilterRequired = null;
            bool? bGeoOnly = false;
            if (!m_FilterController.GetFilter(ref strFilter, bGeoOnly, ref bItemTypeFilterRequired)) strFilter = null; // false: nothing can match
            if (strFilter == null)
            {
                return 0;
            }
            MEnum items = m_DSUtils.DatastoreGet(strCountFunction, strFilter);
            MEnumProperty countItem = items[0] as MEnumProperty;
            return System.Convert.ToInt32(countItem[strCountFunction, MetadataStandards.me2eSchema]);
        }

        #endregion Item Count Events

        #region  Start and End Batch Operations

        /// <summary>
        /// Only sets the flag; location contexts requested after this are queued until
        /// EndBatchOperation.
        /// </summary>
        void INPDataLayer.StartBatchOperation()
        {
            try 
            {
                m_bBatchOperation = true;
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledException(ex);
            }
        }

        /// <summary>
        /// Creates the queued location contexts, then clears both coordinate dictionaries and the
        /// batch flag.
        /// </summary>
        void INPDataLayer.EndBatchOperation()
        {
            try
            {
                // Each item is checked again before a context is created, because a context may
                // have been linked to it while the batch ran; items that already have one are
                // skipped.
                foreach (string strItemGuid in m_PendingLocationContexts.Keys)
                {
                    if (GetLocationContext(strItemGuid) == null)
                    {
                        AddLocationContextImpl(strItemGuid, m_PendingLocationContexts[strItemGuid]);
                    }
                }
                // m_LocationContexts is cleared as well, so coordinates seen during the batch are
                // no longer copied onto items linked to them afterwards.
                m_PendingLocationContexts.Clear();
                m_LocationContexts.Clear();
                m_bBatchOperation = false;
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledException(ex);
            }
        }

        #endregion Start and End Batch Operations

        #region Update Location Contexts

        /// <summary>
        /// Makes each GeoCoordinates item in the store match a linked location context. A missing
        /// context is created; an existing one is rewritten when latitude, longitude or altitude
        /// differ. Two nulls compare equal, so a value missing on both sides causes no rewrite.
        /// </summary>
        void INPDataLayer.UpdateLocationContexts()
        {
            try
            {
                // Reset first, so a cancel left over from an earlier run does not stop this run.
                m_bCancelUpdateLocationContexts = false;

                MEnum geoCoordinates = DSUtils.DatastoreGet("GeoCoordinates");
                if (geoCoordinates != null)
                {
                    int nCount = 0;
                    // Progress goes out after each item. For 4 items it reports 0.25, 0.5, 0.75
                    // and 1.0. Because cancellation is checked after the progress event, the item
                    // being handled is always finished first.
                    foreach (MItem geoCoordinate in geoCoordinates)
                    {
                        MItem locationContext = GetLocationContext(geoCoordinate.GUID);
                        NPGeoCoords geoCoord = new NPGeoCoords(geoCoordinate);
                        if (locationContext == null)
                        {
                            AddLocationContextImpl(geoCoordinate.GUID, geoCoord);
                        }
                        else
                        {
                            NPGeoCoords locCoord = new NPGeoCoords(locationContext);
                            // Any one differing component triggers a full rewrite of all three
                            // values from the GeoCoordinates item.
                            if (locCoord.m_fAlt != geoCoord.m_fAlt ||
                                locCoord.m_fLat != geoCoord.m_fLat ||
                                locCoord.m_fLong != geoCoord.m_fLong)
                            {
                                UpdateLocationContext(geoCoordinate, locationContext);
                            }
                        }
                        nCount++;
                        FireProgressInternal(nCount, geoCoordinates.Count);

                        if (m_bCancelUpdateLocationContexts)
                        {
                            return;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledException(ex);
            }
        }

        /// <summary>
        /// Only sets the flag; the running loop stops after the item it is handling.
        /// </summary>
        void INPDataLayer.CancelUpdateLocationContexts()
        {
            try
            {
                m_bCancelUpdateLocationContexts = true;
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledException(ex);
            }
        }

        #endregion Update Location Contexts
        
        #region Flush Filter
        /// <summary>
        /// With the snapshot gone, the next GetItems run treats the filters as changed and queries
        /// again instead of replaying the cache, and GetItemsCountSync counts again.
        /// </summary>
        void INPDataLayer.FlushFilter()
        {
            lock (m_LockLastFilterSettings)
            {
                m_LastFilterSettings = null;
            }
        }
        #endregion Flush Filter

        #region COM Object Initialization
        /// <summary>
        /// Must run before any query or filter setter. It stores the connection info, builds the
        /// filter controller from DSUtils, and attaches the item-type change callback.
        /// </summary>
        void INPDataLayer.Init(Object spConnInfo)
        {
            try
            {
                // An object that is not an INPConnectionInfo throws here; the handler below
                // processes the exception and leaves the filter controller unset.
                m_spConnInfo = (INPConnectionInfo)spConnInfo;

                m_FilterController = new NPFilterController(this, DSUtils, m_spConnInfo);
                m_FilterController.ItemTypes.Updated = new NPItemTypesUpdated(NPItemTypesUpdatedImpl);
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledException(ex);
            }
        }
        #endregion COM Object Initialization

        #region Get Items
        /// <summary>
        /// These overloads only choose defaults for GetItemsImpl: ascending order unless given, and
        /// a null geo mode (one combined query) unless bGeoOnly is passed.
        /// </summary>
        Guid INPDataLayer.GetItems(ENPGetItemsType eType, int nCount, Guid guidPreviousGet, object objHint, ENPSortTypes eSortType, bool bTimeline)
        {
            return GetItemsImpl(eType, nCount, guidPreviousGet, objHint, eSortType, true, null, bTimeline);
        }

        Guid INPDataLayer.GetItems(ENPGetItemsType eType, int nCount, Guid guidPreviousGet, object objHint, ENPSortTypes eSortType, bool bTimeline, bool bAscending)
        {
            return GetItemsImpl(eType, nCount, guidPreviousGet, objHint, eSortType, bAscending, null, bTimeline);
        }

        Guid INPDataLayer.GetItems(ENPGetItemsType eType, int nCount, Guid guidPreviousGet, object objHint, ENPSortTypes eSortType, bool bTimeline, bool bAscending, bool bGeoOnly)
        {
            return GetItemsImpl(eType, nCount, guidPreviousGet, objHint, eSortType, bAscending, bGeoOnly, bTimeline);
        }

        /// <summary>
        /// GetAllItems asks for int.MaxValue items, so the worker's count check never stops the
        /// loop and it runs until both directions run out of rows.
        /// </summary>
        Guid INPDataLayer.GetAllItems(Guid guidPreviousGet, object objHint, ENPSortTypes eSortType, bool bTimeline)
        {
            return GetItemsImpl(ENPGetItemsType.All, int.MaxValue, guidPreviousGet, objHint, eSortType, true, null, bTimeline);
        }

        Guid INPDataLayer.GetAllItems(Guid guidPreviousGet, object objHint, ENPSortTypes eSortType, bool bTimeline, bool bAscending)
        {
            return GetItemsImpl(ENPGetItemsType.All, int.MaxValue, guidPreviousGet, objHint, eSortType, bAscending, null, bTimeline);
        }

        Guid INPDataLayer.GetAllItems(Guid guidPreviousGet, object objHint, ENPSortTypes eSortType, bool bTimeline, bool bAscending, bool bGeoOnly)
        {
            return GetItemsImpl(ENPGetItemsType.All, int.MaxValue, guidPreviousGet, objHint, eSortType, bAscending, bGeoOnly, bTimeline);
        }

        /// <summary>
        /// Registers a GetItems request and starts its worker, returning the request GUID that tags
        /// its events; on an exception it returns Guid.Empty. All of this happens under
        /// m_GetItemsRunningLock, so the guid choice, the replacement of a running request and the
        /// recorded GUIDs stay consistent.
        /// </summary>
        Guid GetItemsImpl(ENPGetItemsType eType, int nCount, Guid guidPreviousGet, object objHint, ENPSortTypes eSortType, bool bAscending, bool? bGeoOnly, bool bTimeline)
        {
            try
            {
                Guid guidGetItems;
                lock (m_GetItemsRunningLock)
                {
                    guidGetItems = Guid.Empty;
                    // Fresh requests get a new GUID. Before and After continue an earlier request
                    // under that request's GUID. Any other request type leaves the GUID empty.
                    switch (eType)
                    {
                        case ENPGetItemsType.All:
                        case ENPGetItemsType.Initial:
                        case ENPGetItemsType.ENPGetItemsType_Next:
                            guidGetItems = Guid.NewGuid();
                            break;

                        case ENPGetItemsType.Before:
                        case ENPGetItemsType.After:
                            guidGetItems = guidPreviousGet;
                            // The worker first calls CancelGetItems(m_guidPreviousGet). Clearing
                            // the value here stops a continued request, which reuses that GUID,
                            // from cancelling and removing its own entry.
                            guidPreviousGet = Guid.Empty;
                            break;
                    }

                    // A request already running under the same GUID is told to cancel without
                    // waiting, and is replaced by the new one.
                    if (m_GetItemsRunning.ContainsKey(guidGetItems))
                    {
                        m_GetItemsRunning[guidGetItems].m_WorkerThread.Cancel(false);
                        m_GetItemsRunning.Remove(guidGetItems);
                    }

                    NPGetItemsData getItemsData = new NPGetItemsData(eType, nCount, guidPreviousGet, objHint, eSortType, bAscending, bGeoOnly, guidGetItems, bTimeline);
                    m_GetItemsRunning.Add(guidGetItems, getItemsData);

                    // Each request gets its own worker; its name carries the request GUID.
                    getItemsData.m_WorkerThread = new NPDataLayerWorker(this, WorkerThreadGetItems, "NPDataLater::GetItems " + guidGetItems.ToString());
                    getItemsData.m_WorkerThread.Start(getItemsData);
                    // A null geo mode switches the whole class into single-query mode, which
                    // changes how later events and cache calls are routed.
                    if (!bGeoOnly.HasValue)
                    {
                        m_bRunningSingleQuery = true;
                    }
                    else
                    {
                        m_bRunningSingleQuery = false;
                    }
                    // Records the GUID in the slot for this geo mode, where GetGuid and
                    // HandleUpdateEvent find it.
                    m_GetGuids[NPItemCache.GetIndex(bGeoOnly)] = guidGetItems;
                }
                return guidGetItems;
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledException(ex);
                return Guid.Empty;
            }
        }

        /// <summary>
        /// Cancels every running request without waiting; exceptions are only logged.
        /// </summary>
        void INPDataLayer.CancelGetItems()
        {
            try
            {
                CancelGetItemsImpl(false);
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledExceptionLogOnly(ex);
            }
        }

        /// <summary>
        /// Cancels every registered worker and empties the map. A worker that finishes afterwards
        /// calls Remove for its own GUID, which finds nothing and changes nothing.
        /// </summary>
        void CancelGetItemsImpl(bool bWait)
        {
            lock (m_GetItemsRunningLock)
            {
                foreach (NPGetItemsData getItemsData in m_GetItemsRunning.Values)
                {
                    getItemsData.m_WorkerThread.Cancel(bWait);
                }
                m_GetItemsRunning.Clear();
            }
        }

        /// <summary>
        /// Shutdown path, also reached from the finalizer. It marks the instance as cancelling,
        /// then cancels GetItems workers and all four group workers, waiting for each to stop.
        /// </summary>
        void INPDataLayer.CancelAll()
        {
            try
            {
                m_bCancelling = true;
                CancelGetItemsImpl(true);
                m_WorkerAlbums.Cancel(true);
                m_WorkerContentTags.Cancel(true);
                m_WorkerFolders.Cancel(true);
                m_WorkerLocationTags.Cancel(true);
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledExceptionLogOnly(ex);
            }
        }

        /// <summary>
        /// Used by a GetItems worker to stop the request it continues. An empty GUID, which every
        /// fresh request passes, does nothing.
        /// </summary>
        void CancelGetItems(Guid guid)
        {
            lock (m_GetItemsRunningLock)
            {
                if (guid != Guid.Empty)
                {
                    NPGetItemsData getItemsData = null;
                    if (m_GetItemsRunning.ContainsKey(guid))
                    {
                        getItemsData = m_GetItemsRunning[guid];
                    }
                    if (getItemsData != null)
                    {
                        // Only a worker that is still running gets its cancel flag set; the entry
                        // is removed whether or not it was running.
                        if (m_GetItemsRunning[guid].m_WorkerThread.IsRunning)
                        {
                            m_GetItemsRunning[guid].m_WorkerThread.IsCancelled = true;
                        }
                        m_GetItemsRunning.Remove(guid);
                    }
                }
            }
        }      
        
        #endregion Get Items

        #region FileView Support
        /// <summary>
        /// Returns the folder group for a path and creates it with a zero count if needed. Returns
        /// null if an exception is processed.
        /// </summary>
        NPItemGroup INPDataLayer.AddFolder(string strFolderPath)
        {
            try
            {
                // Keys carry a trailing backslash, the form CreateFolderItemGroup stores, so
                // "C:\Photos" and "C:\Photos\" reach the same group.
                if (!(strFolderPath.EndsWith("\\")))
                {
                    strFolderPath = strFolderPath + "\\";
                }
                if (!m_ItemGroupsFolders.ContainsKey(strFolderPath))
                {
                    m_ItemGroupsFolders.Add(CreateFolderItemGroup(strFolderPath, 0));
                }
                return m_ItemGroupsFolders[strFolderPath];
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledException(ex);
                return null;
            }
        }

        /// <summary>
        /// Removes a folder group after the same trailing-backslash normalising. It has no
        /// exception handler, so an exception here reaches the caller.
        /// </summary>
        void INPDataLayer.RemoveFolder(string strFolderPath)
        {
            if (!(strFolderPath.EndsWith("\\")))
            {
                strFolderPath = strFolderPath + "\\";
            }
            if (m_ItemGroupsFolders.ContainsKey(strFolderPath))
            {
                m_ItemGroupsFolders.Remove(strFolderPath);
            }
        }
        #endregion FileView Support

        #region Albums Functions

        /// <summary>
        /// Starts the folder worker with no data, which the worker reads as a full load followed,
        /// when needed, by a count update.
        /// </summary>
        void INPDataLayer.GetFolders()
        {
            try
            {
                m_WorkerFolders.Start();
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledException(ex);
            }
        }

        /// <summary>
        /// Same as GetAlbums(false): the worker only refreshes counts once the album list has been
        /// loaded.
        /// </summary>
        void INPDataLayer.GetAlbums()
        {
            ((INPDataLayer)this).GetAlbums(false);
        }

        /// <summary>
        /// Starts the album worker. Forcing clears the list-loaded flag, so the worker reloads
        /// album names before it recounts.
        /// </summary>
        void INPDataLayer.GetAlbums(bool bForce)
        {
            try
            {
                if (bForce)
                {
                    m_bGetAlbumsListRun = false;
                }
                m_WorkerAlbums.Start();
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledException(ex);
            }
        }

        /// <summary>
        /// Gets a full list of albums. This enumerates through all of them and populates the album list
        /// without counts. Should not be used for frequently updated lists but rather for 
        /// prematerializing the list of albums.
        /// </summary>
        void INPDataLayer.GetAlbumsSync()
        {
            // Loads album names and subtypes on the caller's thread, without counts and without
            // taking m_LockAlbum, then raises the new-albums event.
            try
            {
                GetAlbumsListImpl(m_ItemGroupsAlbums);
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledException(ex);
            }
        }
        #endregion Albums Functions

        #region Tags
        /// <summary>
        /// Starts the location-tag worker with no data: a full load, then a count update.
        /// </summary>
        void INPDataLayer.GetLocationTags()
        {
            try
            {
                m_WorkerLocationTags.Start();
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledException(ex);
            }
        }

        /// <summary>
        /// Gets a full list of location tags.
        /// </summary>
        void INPDataLayer.GetLocationTagsSync()
        {
            // Runs the full load and count update on the caller's thread. The worker argument is
            // null, so the load loop never checks for cancellation.
            try
            {
                WorkerThreadGetLocationTagsImpl(null, false);
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledException(ex);
            }
        }

        /// <summary>
        /// Starts the content-tag worker with no data: a full load, then a count update.
        /// </summary>
        void INPDataLayer.GetContentTags()
        {
            try
            {
                m_WorkerContentTags.Start();
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledException(ex);
            }
        }

        /// <summary>
        /// Runs the content-tag load and count update on the caller's thread, with no worker to
        /// check for cancellation.
        /// </summary>
        void INPDataLayer.GetContentTagsSync()
        {
            try
            {
                WorkerThreadGetContentTagsImpl(null, false);
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledException(ex);
            }
        }      

        #endregion Tags       

        #region Item Types
        /// <summary>
        /// The item-type selection held by the filter controller. Its Updated callback, set in
        /// Init, restarts the album and folder workers that have already run.
        /// </summary>
        NPItemTypes INPDataLayer.ItemTypes
        {
            get
            {
                try
                {
                    return m_FilterController.ItemTypes;
                }
                catch (Exception ex)
                {
                    NPExceptionHelper.ProcessUnhandledException(ex);
                    return null;
                }
            }
            set
            {
                try
                {
                    // The cached count is dropped before the new selection is stored, so the next
                    // GetItemsCountSync queries again.
                    m_nItemsCount = null;
                    m_FilterController.ItemTypes = value;
                }
                catch (Exception ex)
                {
                    NPExceptionHelper.ProcessUnhandledException(ex);
                }
            }
        }

        /// <summary>
        /// Read-only view of the item-type filter string built by the filter controller.
        /// </summary>
        string INPDataLayer.ItemTypeFilter
        {
            get
            {
                return m_FilterController.GetItemTypeFilter();
            }
        }

        #endregion Item Types

        #region Events
        /// <summary>
        /// Every explicit interface event below only forwards add and remove to its private backing
        /// event.
        /// </summary>
        event NPItemsHandler INPDataLayer.OnNewItems
        {
            add
            {
                _OnNewItemsInternal += value;
            }
            remove
            {
                _OnNewItemsInternal -= value;
            }
        }

        event NPItemsHandler INPDataLayer.OnUpdatedItems
        {
            add
            {
                _OnUpdatedItemsInternal += value;
            }
            remove
            {
                _OnUpdatedItemsInternal -= value;
            }
        }

        event NPItemsHandler INPDataLayer.OnDeletedItems
        {
            add
            {
                _OnDeletedItemsInternal += value;
            }
            remove
            {
                _OnDeletedItemsInternal -= value;
            }
        }

        /// <summary>
        /// Forwards to the static backing event, so a handler added through any instance is called
        /// when a GetItems worker of any instance finishes.
        /// </summary>
        event GetItemsCompleteDelegate INPDataLayer.GetItemsCompleteEvent
        {
            add
            {
                _OnGetItemsCompleteEventInternal += value;
            }
            remove
            {
                _OnGetItemsCompleteEventInternal -= value;
            }
        }

        /// <summary>
        /// Picks the request GUID for an event. In single-query mode it always returns the AllItems
        /// GUID, whatever query type is asked for.
        /// </summary>
        private Guid GetGuid(ENPQueryType eQueryType)
        {
            if (m_bRunningSingleQuery)
            {
                return m_GetGuids[(int)ENPQueryType.AllItems]; //Take the general get items guid
            }
            else
            {
                return m_GetGuids[(int)eQueryType];
            }
        }

        private void FireOnNewItems(MEnum items, ENPQueryType eQueryType)
        {
            FireOnNewItems(items, GetGuid(eQueryType));
        }

        private void FireOnNewItems(IMItem item, ENPQueryType eQueryType)
        {
            FireOnNewItems(item, GetGuid(eQueryType));
        }

        /// <summary>
        /// The GUID overloads raise the event directly. A null GUID marks items that do not belong
        /// to a request, such as new files forwarded by HandleAddEvent.
        /// </summary>
        private void FireOnNewItems(MEnum items, Guid? guid)
        {
            _OnNewItemsInternal(this, new NPNewItemEventArgs(items, guid));
        }

        private void FireOnNewItems(IMItem item, Guid? guid)
        {
            _OnNewItemsInternal(this, new NPNewItemEventArgs(item, guid));
        }

        private void FireOnUpdatedItems(MEnum items, ENPQueryType eQueryType)
        {
            FireOnUpdatedItems(items, GetGuid(eQueryType));
        }

        private void FireOnUpdatedItems(IMItem item, ENPQueryType eQueryType)
        {
           FireOnUpdatedItems(item, GetGuid(eQueryType));
        }

        
        private void FireOnUpdatedItems(MEnum items, Guid? guid)
        {
            _OnUpdatedItemsInternal(this, new NPNewItemEventArgs(items, guid));
        }

        private void FireOnUpdatedItems(IMItem item, Guid? guid)
        {
            _OnUpdatedItemsInternal(this, new NPNewItemEventArgs(item, guid));
        }

        private void FireOnDeletedItems(MEnum items, ENPQueryType eQueryType)
        {
            FireOnDeletedItems(items, GetGuid(eQueryType));
        }

        private void FireOnDeletedItems(IMItem item, ENPQueryType eQueryType)
        {
            FireOnDeletedItems(item, GetGuid(eQueryType));
        }

        private void FireOnDeletedItems(MEnum items, Guid? guid)
        {
            _OnDeletedItemsInternal(this, new NPNewItemEventArgs(items, guid));
        }

        private void FireOnDeletedItems(IMItem item, Guid? guid)
        {
            _OnDeletedItemsInternal(this, new NPNewItemEventArgs(item, guid));
        }

    
        event NPItemGroupsHandler INPDataLayer.OnNewAlbums
        {
            add
            {
                OnNewAlbumsInternal += value;
            }
            remove
            {
                OnNewAlbumsInternal -= value;
            }
        }

        event NPItemGroupsHandler INPDataLayer.OnUpdatedAlbums
        {
            add
            {
                OnUpdatedAlbumsInternal += value;
            }
            remove
            {
                OnUpdatedAlbumsInternal -= value;
            }
        }

        event NPItemGroupsHandler INPDataLayer.OnDeletedAlbums
        {
            add
            {
                OnDeletedAlbumsInternal += value;
            }
            remove
            {
                OnDeletedAlbumsInternal -= value;
            }
        }

        /// <summary>
        /// Raises the updated-albums event for one album, and only when a handler is attached.
        /// </summary>
        private void FireUpdateAlbums(NPItemGroup ig)
        {            
            if (OnUpdatedAlbumsInternal != null)
            {                
                OnUpdatedAlbumsInternal(this, new NPNewItemGroupEventArgs(ig));
            }
        }

        event NPItemGroupsHandler INPDataLayer.OnNewFolders
        {
            add
            {
                OnNewFoldersInternal += value;
            }
            remove
            {
                OnNewFoldersInternal -= value;
            }
        }

        event NPItemGroupsHandler INPDataLayer.OnUpdatedFolders
        {
            add
            {
                OnUpdatedFoldersInternal += value;
            }
            remove
            {
                OnUpdatedFoldersInternal -= value;
            }
        }

        event NPItemGroupsHandler INPDataLayer.OnNewLocationTags
        {
            add
            {
                OnNewLocationTagsInternal += value;
            }
            remove
            {
                OnNewLocationTagsInternal -= value;
            }
        }

        event NPItemGroupsHandler INPDataLayer.OnUpdatedLocationTags
        {
            add
            {
                OnUpdatedLocationTagsInternal += value;
            }
            remove
            {
                OnUpdatedLocationTagsInternal -= value;
            }
        }

        private void FireUpdateLocationTags(NPItemGroup ig)
        {            
            if (OnUpdatedLocationTagsInternal != null)
            {                
                OnUpdatedLocationTagsInternal(this, new NPNewItemGroupEventArgs(ig));
            }
        }

        event NPItemGroupsHandler INPDataLayer.OnNewContentTags
        {
            add
            {
                OnNewContentTagsInternal += value;
            }
            remove
            {
                OnNewContentTagsInternal -= value;
            }
        }

        event NPItemGroupsHandler INPDataLayer.OnUpdatedContentTags
        {
            add
            {
                OnUpdatedContentTagsInternal += value;
            }
            remove
            {
                OnUpdatedContentTagsInternal -= value;
            }
        }

        event NPItemGroupsHandler INPDataLayer.OnDeletedLocationTags
        {
            add
            {
                OnDeletedLocationTagsInternal += value;
            }
            remove
            {
                OnDeletedLocationTagsInternal -= value;
            }
        }

        event NPItemGroupsHandler INPDataLayer.OnDeletedContentTags
        {
            add
            {
                OnDeletedContentTagsInternal += value;
            }
            remove
            {
                OnDeletedContentTagsInternal -= value;
            }
        }

        private void FireUpdateContentTags(NPItemGroup ig)
        {
            if (OnUpdatedContentTagsInternal != null)
            {
                OnUpdatedContentTagsInternal(this, new NPNewItemGroupEventArgs(ig));
            }
        }

        /// <summary>
        /// Info events carry a request GUID and a milestone.
        /// </summary>
        event NPInfoHandler INPDataLayer.OnInfo
        {
            add
            {
                OnInfoInternal += value;
            }
            remove
            {
                OnInfoInternal -= value;
            }
        }

        /// <summary>
        /// Does nothing when no handler is attached.
        /// </summary>
        private void FireInfoInternal(Guid guidGetItems, ENPDataLayerInfo eInfo)
        {
            if (OnInfoInternal != null)
            {                
                OnInfoInternal(guidGetItems, eInfo);
            }
        }

        event NPProgressHandler INPDataLayer.OnProgress
        {
            add
            {
                OnProgressInternal += value;
            }
            remove
            {
                OnProgressInternal -= value;
            }
        }

        /// <summary>
        /// The overloads without a GUID all report progress under Guid.Empty.
        /// </summary>
        private void FireProgressInternal(int nCount, int nTotal)
        {
            FireProgressInternal(Guid.Empty, nCount, nTotal);
        }

        private void FireProgressInternal(double fProgress)
        {
            FireProgressInternal(Guid.Empty, fProgress);
        }

        /// <summary>
        /// Turns a count into a fraction: 3 of 12 gives 0.25. The division is done in double, so a
        /// total of 0 does not throw; it gives NaN or infinity.
        /// </summary>
        private void FireProgressInternal(Guid guidGetItems, int nCount, int nTotal)
        {
            FireProgressInternal(Guid.Empty, System.Convert.ToDouble(nCount) / System.Convert.ToDouble(nTotal));
        }

        private void FireProgressInternal(Guid guidGetItems, double fProgress)
        {
            if (OnProgressInternal != null)
            {                
                OnProgressInternal(guidGetItems, fProgress);
            }
        }

        /// <summary>
        /// Tells whether the filter controller differs from the stored snapshot, and with
        /// bSaveState stores a new snapshot after comparing. A missing snapshot counts as changed.
        /// Called twice with true and no filter change in between, it returns false the second
        /// time.
        /// </summary>
        private bool HaveFiltersChanged(bool bSaveState)
        {
            bool bChanged = false;
            lock (m_LockLastFilterSettings)
            {
                if (m_LastFilterSettings == null)
                {
                    bChanged = true;
                }
                else
                {
                    // The comparison is done by NPFilterSettings.Equals against the live
                    // controller, under the lock so FlushFilter cannot clear the snapshot
                    // mid-check.
                    bChanged = !m_LastFilterSettings.Equals(m_FilterController);
                }
                if (bSaveState)
                {
                    m_LastFilterSettings = new NPFilterSettings(m_FilterController);
                }
            }

            return bChanged;
        }



        #endregion Events


        #region Filters
        /// <summary>
        /// Accepts either one album GUID string or a List&lt;string&gt;. Any other value, or null,
        /// sets a null album list. Like every filter setter, it clears the item-called flag and the
        /// cached count first.
        /// </summary>
        object INPDataLayer.AlbumGuid
        {
            set
            {
                try
                {
                    m_bGetItemsCalled = false;
                    m_nItemsCount = null;
                    List<string> albumGuids = null;
                    // A single string is wrapped into a one-element list, so the filter controller
                    // always receives a list.
                    if (value is string)
                    {
                        albumGuids = new List<string>();
                        albumGuids.Add(value as string);
                    }
                    else
                    {
                        albumGuids = value as List<string>;
                    }
                    m_FilterController.AlbumGuids = albumGuids;
                }
                catch (Exception ex)
                {
                    NPExceptionHelper.ProcessUnhandledException(ex);
                }
            }
        }

        /// <summary>
        /// Sets the folder filter. HandleFolderUpdate compares this value case-insensitively with
        /// event folder paths.
        /// </summary>
        string INPDataLayer.Folder
        {
            set
            {
                try
                {
                    m_bGetItemsCalled = false;
                    m_nItemsCount = null;
                    m_FilterController.Folder = value;
                }
                catch (Exception ex)
                {
                    NPExceptionHelper.ProcessUnhandledException(ex);
                }
            }
        }

        /// <summary>
        /// Keyword filter; the getter returns null if an exception is processed.
        /// </summary>
        string INPDataLayer.Keywords
        {
            get
            {
                try
                {
                    return m_FilterController.Keywords;
                }
                catch (Exception ex)
                {
                    NPExceptionHelper.ProcessUnhandledException(ex);
                    return null;
                }
            }
            set
            {
                try
                {
                    m_bGetItemsCalled = false;
                    m_nItemsCount = null;
                    m_FilterController.Keywords = value;
                }
                catch (Exception ex)
                {
                    NPExceptionHelper.ProcessUnhandledException(ex);
                }
            }
        }

        /// <summary>
        /// Tag filter as a list of GUID lists. HandleAddEvent and HandleDeleteEvent test link
        /// targets against its combined filter value.
        /// </summary>
        List<List<string>> INPDataLayer.TagGuids
        {
            set
            {
                try
                {
                    m_bGetItemsCalled = false;
                    m_nItemsCount = null;
                    m_FilterController.TagGuids = value;                    
                }
                catch (Exception ex)
                {
                    NPExceptionHelper.ProcessUnhandledException(ex);
                }
            }
        }

        /// <summary>
        /// Network-area filter; while it is active, HandleAddEvent forwards no plain new items.
        /// </summary>
        List<string> INPDataLayer.SameNetworkArea
        {
            set
            {
                try
                {
                    m_bGetItemsCalled = false;
                    m_nItemsCount = null;
                    m_FilterController.SameNetworkArea = value;
                }
                catch (Exception ex)
                {
                    NPExceptionHelper.ProcessUnhandledException(ex);
                }
            }
        }
        
        /// <summary>
        /// Replaces the whole list under its lock. HandleAddEvent later takes each GUID out of the
        /// list once, when its link from the fixed album arrives.
        /// </summary>
        IEnumerable<string> INPDataLayer.LatestImagesAndVideos
        {
            set
            {
                lock (m_LockLatestImagesAndVideos) 
                {
                    m_LatestImagesAndVideos.Clear();
                    m_LatestImagesAndVideos.AddRange(value);
                }
            }
        }
        #endregion Filters

        #region Update Count
        /// <summary>
        /// Created lazily by the property below.
        /// </summary>
        System.Timers.Timer m_UpdateCountTimer;
        /// <summary>
        /// A one-shot 1000 ms timer, started by AdjustCount only when it is not already running.
        /// All count changes within that second are therefore sent together in one updated event
        /// per link type.
        /// </summary>
        System.Timers.Timer UpdateCountTimer
        {
            get
            {
                if (m_UpdateCountTimer == null)
                {
                    // AutoReset is false, so the timer fires once per Start; Elapsed runs on a
                    // thread-pool thread.
                    m_UpdateCountTimer = new System.Timers.Timer();
                    m_UpdateCountTimer.Interval = 1000;
                    m_UpdateCountTimer.Enabled = false;
                    m_UpdateCountTimer.AutoReset = false;
                    m_UpdateCountTimer.Elapsed += new ElapsedEventHandler(UpdateCountTimer_Elapsed);
                }
                return m_UpdateCountTimer;
            }
        }

        /// <summary>
        /// Sends the pending count changes. For each link type it copies the changed groups into a
        /// fresh dictionary, empties the pending set, and raises that type's updated event with the
        /// copy if the copy has groups and a handler is attached.
        /// </summary>
        void UpdateCountTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            lock (m_UpdateListLock)
            {
                // Stopping under the lock means a change that arrives during the flush starts a
                // fresh one-second wait once the lock is free.
                UpdateCountTimer.Stop();

                foreach (ELinkType eLinkType in m_UpdateList.Keys)
                {
                    // A new dictionary per link type lets listeners keep the event's group set
                    // after the pending set is cleared.
                    NPItemGroupDict itemGroups = new NPItemGroupDict();

                    // Captured by link type. Folder changes raise the updated-folders event, the
                    // same event the folder worker uses for its count updates.
                    NPItemGroupsHandler updateEvent = null;
                    switch (eLinkType)
                    {
                        case ELinkType.Album:
                            updateEvent = OnUpdatedAlbumsInternal;
                            break;
                        case ELinkType.ContentTag:
                            updateEvent = OnUpdatedContentTagsInternal;
                            break;
                        case ELinkType.Folder:
                            updateEvent = OnUpdatedFoldersInternal;
                            break;
                        case ELinkType.LocationTag:
                            updateEvent = OnUpdatedLocationTagsInternal;
                            break;
                    }

                    foreach (NPItemGroup itemGroup in m_UpdateList[eLinkType].Values)
                    {
                        itemGroups.Add(itemGroup);
                    }
                    m_UpdateList[eLinkType].Clear();


                    // Events are raised while m_UpdateListLock is held, so an AdjustCount call on
                    // another thread waits until every handler returns.
                    if (itemGroups.Count > 0 && updateEvent != null)
                    {                        
                        updateEvent(this, new NPNewItemGroupEventArgs(itemGroups));
                    }
                }
                // The per-type dictionaries are dropped as well; AdjustCount creates them again on
                // demand.
                m_UpdateList.Clear();
            }
        }

        /// <summary>
        /// Changes a group's count by nAdjustment, adds the group to the pending set, and makes
        /// sure the flush timer is running. Returns false, without any change, when the group is
        /// neither pending nor in itemGroups. Callers use that result to learn which dictionary a
        /// GUID belongs to.
        /// </summary>
        bool AdjustCount(NPItemGroupDict itemGroups, string strUniqueID, ELinkType eLinkType, int nAdjustment)
        {
            lock (m_UpdateListLock)
            {
                if (!m_UpdateList.ContainsKey(eLinkType))
                {
                    m_UpdateList.Add(eLinkType, new NPItemGroupDict());
                }
                // A group already pending is not looked up in itemGroups again, so the pending
                // object keeps receiving the adjustments.
                if (!m_UpdateList[eLinkType].ContainsKey(strUniqueID))
                {
                    if (!itemGroups.ContainsKey(strUniqueID))
                    {
                        return false;
                    }
                    m_UpdateList[eLinkType].Add(itemGroups[strUniqueID]);
                }

                bool bSubFolder = false;
                // For albums of subtype ignAlbum, the adjustment goes to the album stored under
                // the fixed GUID key instead of the album itself. For example, linking an item to
                // such an album X adds 1 to the fixed-key album and adds it to the pending set; X
                // is pending too, but its own count is unchanged.
                if (eLinkType == ELinkType.Album)
                {
                    if (itemGroups[strUniqueID].SubType == NPItemGroup.ItemsSubType.ignAlbum)
                    { //Is a subfolder                        
                        itemGroups["{11414624-bea4-48a8-b77a-a804b18736f3}"].ItemCount += nAdjustment;
                        bSubFolder = true;
                        if (!m_UpdateList[eLinkType].ContainsKey("{11414624-bea4-48a8-b77a-a804b18736f3}"))
                        {
                            m_UpdateList[eLinkType].Add(itemGroups["{11414624-bea4-48a8-b77a-a804b18736f3}"]);
                        }
                    }
                }
                if (!bSubFolder)
                {
                    m_UpdateList[eLinkType][strUniqueID].ItemCount += nAdjustment;
                }

                // The timer is started only if it is idle, so a steady stream of changes is
                // flushed once a second rather than on every change.
                if (!UpdateCountTimer.Enabled)
                {
                    UpdateCountTimer.Start();
                }
            }
            return true;            
        }

        /// <summary>
        /// One link added: count up by one. Returns AdjustCount's result.
        /// </summary>
        bool AddItemLinksImpl(NPItemGroupDict itemGroups, string strUniqueID, ELinkType eLinkType)
        {
            return AdjustCount(itemGroups, strUniqueID, eLinkType, 1);
        }

        /// <summary>
        /// Whether an item event moved an item into (Added) or out of (Deleted) the folder
        /// currently set as the filter. Unknown covers every other case, including folders that are
        /// not filtered.
        /// </summary>
        private enum EFolderUpdate
        {
            Unknown = -1,
            Added = 0,
            Deleted = 1
        }

        /// <summary>
        /// Reads the item's FolderPath property. An empty or missing path gives Unknown and leaves
        /// the folder groups unchanged.
        /// </summary>
        EFolderUpdate HandleFolderUpdate(IMItem spMItem, bool bItemInFilter)
        {
            EFolderUpdate eUpdate = EFolderUpdate.Unknown;

            // The same FolderPath property and namespace are read for File items in
            // HandleUpdateEvent.
            string strFolderPath = NPPropertyUtils.GetStringProperty(spMItem, "FolderPath", "http://www.nokia.com/Me2e/ns/datastore");
            if (IsPopulated(strFolderPath))
            {
                eUpdate = HandleFolderUpdate(strFolderPath, null, bItemInFilter);
            }
            return eUpdate;
        }

        /// <summary>
        /// Updates folder counts for an item placed in strFolderPath, and taken out of
        /// strOldFolderPath when that is given. It returns whether the filtered folder gained or
        /// lost the item. Only items whose type is in the filter change any count.
        /// </summary>
        private EFolderUpdate HandleFolderUpdate(string strFolderPath, string strOldFolderPath, bool bItemInFilter)
        {
            EFolderUpdate eUpdate = EFolderUpdate.Unknown;
            
            if (m_ItemGroupsFolders.ContainsKey(strFolderPath))
            { //Folder already exists                
                // For a known folder, the +1 goes through AdjustCount and so reaches listeners at
                // the next timer flush.
                if (bItemInFilter)
                {
                    AddItemLinksImpl(m_ItemGroupsFolders, strFolderPath, ELinkType.Folder);
                    // The comparison is case-insensitive, so "C:\Pics\" matches a filter of
                    // "c:\pics\".
                    if (m_FilterController.FilterFolder.IsFilter && strFolderPath.ToLower() == m_FilterController.Folder.ToLower())
                    {
                        eUpdate = EFolderUpdate.Added;
                    }
                }
            }
            else
            { //Folder missing
              //Add  
                m_ItemGroupsFolders.Add(CreateFolderItemGroup(strFolderPath, 0));
                // A folder seen for the first time has its count set directly and is announced
                // right away as a new folder, without going through the flush timer.
                if (bItemInFilter)
                {
                    m_ItemGroupsFolders[strFolderPath].ItemCount++;
                }

                if (OnNewFoldersInternal != null)
                {
                    OnNewFoldersInternal(this, new NPNewItemGroupEventArgs(m_ItemGroupsFolders[strFolderPath]));
                }
            }

            // When an old path is given, a move out of the filtered folder yields Deleted,
            // replacing the Added that a move into it would otherwise return.
            if (strOldFolderPath != null)
            {
                if (bItemInFilter && m_ItemGroupsFolders.ContainsKey(strOldFolderPath))
                {
                    DeleteItemLinksImpl(m_ItemGroupsFolders, strOldFolderPath, ELinkType.Folder);
                    if (m_FilterController.FilterFolder.IsFilter && strOldFolderPath.ToLower() == m_FilterController.Folder.ToLower())
                    {
                        eUpdate = EFolderUpdate.Deleted;
                    }
                }
            }
            return eUpdate;
        }

        /// <summary>
        /// Decides whether a link event affects tag counts, album counts, both or neither, based on
        /// the selected item types. Both flags are reset first, so callers never see a stale value.
        /// </summary>
        private void HandleLinkEvent(string strToGuid, string strFromGuid, ref bool bProcessAlbums, ref bool bProcessTags)
        {
            bProcessAlbums = false;
            bProcessTags = false;

            // With neither images nor videos selected, links change no counts.
            if (!m_FilterController.ItemTypes[ENPItemTypes.Image] && !m_FilterController.ItemTypes[ENPItemTypes.Video])
            {
                return;
            }

            // With both media types selected, both kinds are processed without a query;
            // AdjustCount later rejects GUIDs that are not groups.
            if (m_FilterController.ItemTypes[ENPItemTypes.Image] && m_FilterController.ItemTypes[ENPItemTypes.Video])
            {
                bProcessAlbums = true;
                bProcessTags = true;
            }
            else
            {
                // With one media type selected, the item types of both link ends are read from the
                // store. Quotes are stripped from the GUIDs before they are placed in the quoted
                // filter.
                MEnum files = m_DSUtils.DatastoreGet(
                    NPDataStoreUtils.MakeFieldname("Item", "ItemType"),
                    string.Format("{0} IN (\"{1}\",\"{2}\")",
                    NPDataStoreUtils.MakeFieldname("Item", "GUID"),
                    strToGuid.Replace("\"", ""),
                    strFromGuid.Replace("\"", "")));

                // Exactly two rows are needed. A link whose ends share a GUID, or whose end is
                // missing from the store, gives another count and processes nothing.
                if (files != null && files.Count == 2)
                {
                    string strToItemType = null;
                    string strFromItemType = null;

                    foreach (MItem spMItem in files)
                    {
                        if (spMItem.Properties.KeyExists("ItemType", MetadataStandards.me2eSchema))
                        {
                            if (spMItem.GUID == strToGuid)
                            {
                                strToItemType = System.Convert.ToString(spMItem.Properties["ItemType", MetadataStandards.me2eSchema]);
                            }
                            else if (spMItem.GUID == strFromGuid)
                            {
                                strFromItemType = System.Convert.ToString(spMItem.Properties["ItemType", MetadataStandards.me2eSchema]);
                            }
                        }
                    }

                    if (strToItemType != null && strToItemType.Length > 0 &&
                        strFromItemType != null && strFromItemType.Length > 0)
                    {
                        // Tag case: the link points to a tag or location tag, and its source
                        // item's type is selected. Example: with only images selected, a link from
                        // an image to a tag counts for the tag.
                        if ((strToItemType == MetadataStandards.mtsTag) ||
                            (strToItemType == MetadataStandards.mtsLocationTag))
                        {
                            if (m_FilterController.ItemTypeInFilter(strFromItemType))
                            {
                                bProcessTags = true;
                                return;
                            }
                        }
                        // Album case: the link comes from an album and points to a selected item
                        // type. A link from an album to a video, with only images selected, counts
                        // for nothing.
                        if (strFromItemType == MetadataStandards.mtsAlbum)
                        {
                            if (m_FilterController.ItemTypeInFilter(strToItemType))
                            {
                                bProcessAlbums = true;
                            }
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Handles an add event: a link changes group counts and may reveal a newly filtered item;
        /// a location context is remembered; a new album or tag becomes a group; a new image or
        /// video updates folders, may be forwarded as a new item, and gets a location context if it
        /// has coordinates.
        /// </summary>
        private void HandleAddEvent(IMItem spMItem, EMEventType eMEventType)
        {
            if (spMItem != null)
            {
                // NPDatastoreEvent reads the link ends, item type and GUID from the event item.
                NPDatastoreEvent eventData = new NPDatastoreEvent(spMItem);
                if (eventData.IsLink)
                {
                    // Links created by AddLocationContextImpl come back as add events; each is
                    // recognised once and ignored.
                    if (m_GeneratedLinks.Contains(eventData.Guid))
                    {
                        m_GeneratedLinks.Remove(eventData.Guid);
                        return;
                    }
                    // A link from the fixed album GUID to an item in the latest list only adds 1
                    // to that album's count and ends handling here.
                    if ("{110cbe99-ac70-475c-a589-13a123f2aee9}" == eventData.FromGuid &&
                        m_LatestImagesAndVideos.Contains(eventData.ToGuid))
                    {                        
                        m_LatestImagesAndVideos.Remove(eventData.ToGuid);
                        lock (m_LockAlbum)
                        {
                            AddItemLinksImpl(m_ItemGroupsAlbums, "{110cbe99-ac70-475c-a589-13a123f2aee9}", ELinkType.Album);
                        }
                        return;
                    }
                    
                    bool bProcessAlbums = false;
                    bool bProcessTags = false;
                    bool bUpdated = false;
                    // Both flags are set by HandleLinkEvent, which reads the current item-type
                    // selection.
                    HandleLinkEvent(eventData.ToGuid, eventData.FromGuid, ref bProcessAlbums, ref bProcessTags);

                    // The tag GUID is tried against both tag dictionaries. AdjustCount returns
                    // false for the one that does not hold it, so only the matching kind is
                    // counted, and bUpdated records whether either matched.
                    if (bProcessTags)
                    {
                        bUpdated |= AddItemLinksImpl(m_ItemGroupsContentTags, eventData.ToGuid, ELinkType.ContentTag);
                        bUpdated |= AddItemLinksImpl(m_ItemGroupsLocationTags, eventData.ToGuid, ELinkType.LocationTag);
                    }
                    if (bProcessAlbums)
                    {
                        lock (m_LockAlbum)
                        {                            
                            bUpdated |= AddItemLinksImpl(m_ItemGroupsAlbums, eventData.FromGuid, ELinkType.Album);                            
                        }
                    }

                    // If the link points to a location context seen earlier, its coordinates are
                    // copied onto the link's source item. The GUID goes into m_UpdatedItems so the
                    // resulting update event is ignored.
                    if (m_LocationContexts.ContainsKey(eventData.ToGuid))
                    {
                        NPGeoCoords locContext = m_LocationContexts[eventData.ToGuid];
                        IMItem geoCoordinates = CreateGeoCoordinates(locContext);
                        // CreateGeoCoordinates makes an item without a GUID; setting the source
                        // item's GUID makes the Update apply to that existing item.
                        geoCoordinates.GUID = eventData.FromGuid;
                        DSUtils.Datastore.Update(geoCoordinates, 0);
                        m_UpdatedItems.Add(geoCoordinates.GUID);
                    }


                    // A counted link to a filtered tag, or from a filtered album, means that its
                    // other end may now match the filter.
                    if (bUpdated &&
                        ((m_FilterController.FilterTags.IsFilter &&
                        m_FilterController.FilterTags.Filter != null &&
                        m_FilterController.FilterTags.Filter.Contains(eventData.ToGuid)) ||
                        (m_FilterController.FilterAlbum.IsFilter &&
                        m_FilterController.FilterAlbum.List.Contains(eventData.FromGuid))))
                    {
                        // The added item is the link target for an album (album -> item) and the
                        // link source for a tag (item -> tag).
                        string strAddedItem = (m_FilterController.FilterAlbum.IsFilter &&
                            m_FilterController.FilterAlbum.List.Contains(eventData.FromGuid)) ? eventData.ToGuid : eventData.FromGuid;
                        // Only an item not already cached is fetched in full by GUID, announced
                        // and cached, so a repeated link does not announce it twice. In split
                        // mode, lat and long properties send it to the geo list, and their absence
                        // to the non-geo list.
                        if (ENPQueryType._COUNT == m_ItemCache.CacheContains(strAddedItem, m_bRunningSingleQuery))
                        {
                            MEnum enumItem = DSUtils.DatastoreGet(
                                            GetItemFieldnames(null, true),
                                            NPDataStoreUtils.MakeFieldname("Item", "GUID") + " = \"" + strAddedItem.Replace("\"", "") + "\"");
                            MItem newItem = enumItem[0] as MItem;
                            if (m_bRunningSingleQuery)
                            {
                                FireOnNewItems(newItem, ENPQueryType.AllItems);
                            }
                            else
                            {
                                if (newItem.Properties.KeyExists("lat", MetadataStandards.w3geoSchema) &&
                                    newItem.Properties.KeyExists("long", MetadataStandards.w3geoSchema))
                                {
                                    FireOnNewItems(newItem, ENPQueryType.GeoItems);
                                }
                                else
                                {
                                    FireOnNewItems(newItem, ENPQueryType.NonGeoItems);
                                }
                            }
                            lock (m_ItemCacheLock)
                            {
                                m_ItemCache.AddItem(newItem, m_bRunningSingleQuery);
                            }
                        }
                    }

                }
                else
                { //Item added                        
                    // Location-context items created by this class are dropped from the generated
                    // list and otherwise ignored; others are remembered with their coordinates,
                    // the first one for each GUID winning.
                    if (MetadataStandards.mtsLocationContext == eventData.ItemType)
                    {
                        if (m_GeneratedLocationContexts.Contains(eventData.Guid))
                        {
                            m_GeneratedLocationContexts.Remove(eventData.Guid);
                        }
                        else if (!m_LocationContexts.ContainsKey(eventData.Guid))
                        {
                            m_LocationContexts.Add(eventData.Guid, new NPGeoCoords(spMItem));
                        }
                    }
                    else if (eventData.ItemType != null && eventData.ItemType.Length > 0)
                    {
                        // Convert returns _COUNT for types that are not media item types; albums,
                        // location tags and tags take this branch and become groups.
                        ENPItemTypes eItemType = NPFilterController.Convert(eventData.ItemType);
                        if (ENPItemTypes._COUNT == eItemType)
                        {
                            NPItemGroupDict eventItemGroups = null;
                            NPItemGroupsHandler updateIGEvent = null;
                            object lockObject = null;
                            int nSubType = 0;
                            switch (eventData.ItemType)
                            {
                                case MetadataStandards.mtsAlbum:
                                    eventItemGroups = m_ItemGroupsAlbums;
                                    updateIGEvent = OnNewAlbumsInternal;
                                    lockObject = m_LockAlbum;

                                    // Albums and location tags read their subtype from the Type
                                    // property, each in its own namespace; content tags keep
                                    // subtype 0.
                                    nSubType = System.Convert.ToInt32(spMItem.Properties["Type", MetadataStandards.me2eSchema]);
                                    break;

                                case MetadataStandards.mtsLocationTag:
                                    eventItemGroups = m_ItemGroupsLocationTags;
                                    updateIGEvent = OnNewLocationTagsInternal;
                                    nSubType = System.Convert.ToInt32(spMItem.Properties["Type", "http://www.nokia.com/nokiaphotos/ns/nokiaphotos"]);
                                    break;

                                case MetadataStandards.mtsTag:
                                    eventItemGroups = m_ItemGroupsContentTags;
                                    updateIGEvent = OnNewContentTagsInternal;
                                    break;
                            }
                            // Nothing is added when no new-group handler is attached.
                            if (eventItemGroups != null &&
                                updateIGEvent != null)
                            {
                                NPItemGroup ig = new NPItemGroup(eventData.Guid);
                                ig.Name = System.Convert.ToString(spMItem.Properties["Title", MetadataStandards.me2eSchema]);
                                ig.SubType = nSubType;
                                // Albums are added under m_LockAlbum and only if their GUID is not
                                // yet a key. The handler below fires even when the group was
                                // already present.
                                if (lockObject != null)
                                {
                                    lock (lockObject)
                                    {
                                        if (!eventItemGroups.ContainsKey(ig.UniqueId))
                                        {
                                            eventItemGroups.Add(ig);
                                        }
                                    }
                                }
                                else
                                {
                                    if (!eventItemGroups.Contains(ig))
                                    {
                                        eventItemGroups.Add(ig);
                                    }
                                }

                                updateIGEvent(this, new NPNewItemGroupEventArgs(ig));
                            }
                        }
                        else
                        {
                            bool bFireEvent = false;

                           
                            // Only images and videos update folder groups. When the folder is the
                            // current filter folder, the item is also added to, or removed from,
                            // the current result.
                            switch (NPFilterController.Convert(eventData.ItemType))
                            {                                
                                case ENPItemTypes.Image:
                                case ENPItemTypes.Video:
                                    bool bItemInFilter = m_FilterController.ItemTypeInFilter(eventData.ItemType);
                                    EFolderUpdate eUpdate = HandleFolderUpdate(spMItem, bItemInFilter);
                                    if (bItemInFilter)
                                    {
                                        switch (eUpdate)
                                        {
                                            case EFolderUpdate.Added:
                                            case EFolderUpdate.Deleted:
                                                HandleCurrentFolderUpdate(eUpdate, spMItem);
                                                break;
                                        }
                                    }
                                    break;
                            }

                            // Plain new items are forwarded only after a GetItems run under the
                            // current filters, with no album, tag, folder, keyword or network
                            // filter active, and for a selected type. They go out with a null
                            // request GUID and are then added to the cache.
                            if (m_bGetItemsCalled &&
                                !m_FilterController.FilterAlbum.IsFilter &&
                                !m_FilterController.FilterTags.IsFilter &&
                                !m_FilterController.FilterFolder.IsFilter &&
                                !m_FilterController.FilterKeyword.IsFilter &&
                                !m_FilterController.FilterSameNetworkArea.IsFilter &&
                                m_FilterController.ItemTypeInFilter(eventData.ItemType))
                            {
                                bFireEvent = true;
                            }

                            if (bFireEvent)
                            {
                                FireOnNewItems(spMItem, (Guid?)null);
                                lock (m_ItemCacheLock)
                                {
                                    m_ItemCache.AddItem(spMItem, m_bRunningSingleQuery);
                                }
                            }
                            // Having any one of lat, long or alt is enough to create or update the
                            // item's location context.
                            if (spMItem.Properties["lat", MetadataStandards.w3geoSchema] != null ||
                                spMItem.Properties["long", MetadataStandards.w3geoSchema] != null ||
                                spMItem.Properties["alt", MetadataStandards.w3geoSchema] != null)
                            {
                                HandleGeoLocationUpdate(EUpdateGeoLocation.Added, spMItem);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// One link removed: count down by one. Returns AdjustCount's result.
        /// </summary>
        bool DeleteItemLinksImpl(NPItemGroupDict itemGroups, string strUniqueID, ELinkType eLinkType)
        {
            return AdjustCount(itemGroups, strUniqueID, eLinkType, -1);
        }

        /// <summary>
        /// Wraps the GUID in an empty MItem, so the item-based overload can look it up in the
        /// cache.
        /// </summary>
        void FireDeleteItemEvent(string strItemGuid)
        {
            MItem spItem = new MItemClass();
            spItem.GUID = strItemGuid;
            FireDeleteItemEvent(spItem);
        }

        /// <summary>
        /// Sends a deleted event only for an item that is in the cache, under the request GUID of
        /// the query type the cache reports. Uncached items produce no event.
        /// </summary>
        void FireDeleteItemEvent(MItem spItem)
        {
            ENPQueryType eQueryType = ENPQueryType._COUNT;
            lock (m_ItemCacheLock)
            {
                eQueryType = m_ItemCache.CacheContains(spItem, m_bRunningSingleQuery);
            }
            if (ENPQueryType._COUNT != eQueryType)
            {
                FireOnDeletedItems(spItem, eQueryType);
            }
        }

        /// <summary>
        /// Handles a delete event: a link lowers group counts and may take an item out of the
        /// current result; a deleted album or tag is removed and announced; a deleted plain item
        /// lowers its folder count, loses its links and leaves the cache.
        /// </summary>
        private void HandleDeleteEvent(IMItem spMItem, EMEventType eMEventType)
        {
            if (spMItem != null)
            {
                NPDatastoreEvent eventData = new NPDatastoreEvent(spMItem);
                if (eventData.IsLink)
                {
                    bool bProcessAlbums = false;
                    bool bProcessTags = false;
                    HandleLinkEvent(eventData.ToGuid, eventData.FromGuid, ref bProcessAlbums, ref bProcessTags);

                    string strDeletedItem = null;
                    
                    if (bProcessTags)
                    {
                        // The location-tag dictionary is tried only if the content-tag adjustment
                        // fails, so a GUID found among content tags lowers only that count.
                        if (DeleteItemLinksImpl(m_ItemGroupsContentTags, eventData.ToGuid, ELinkType.ContentTag) ||
                            DeleteItemLinksImpl(m_ItemGroupsLocationTags, eventData.ToGuid, ELinkType.LocationTag))
                        {
                            if (m_FilterController.FilterTags.IsFilter &&
                                m_FilterController.FilterTags.Filter != null &&
                                m_FilterController.FilterTags.Filter.Contains(eventData.ToGuid))
                            {
                                strDeletedItem = eventData.FromGuid; //deleted item is item that was tagged
                            }
                        }
                    }

                    if (bProcessAlbums)
                    {
                        lock (m_LockAlbum)
                        {
                            // Under the album lock, a removed link from an album lowers that
                            // album's count. If that album is in the album filter, the linked item
                            // has left the result.
                            if (DeleteItemLinksImpl(m_ItemGroupsAlbums, eventData.FromGuid, ELinkType.Album))
                            {
                                if (m_FilterController.FilterAlbum.List != null &&
                                    m_FilterController.FilterAlbum.List.Contains(eventData.FromGuid))
                                {
                                    strDeletedItem = eventData.ToGuid; //deleted item is item that was added to album
                                }
                            }
                        }
                    }

                    // When both a tag and an album apply, the album's item is used, because its
                    // assignment comes second. The item gets a deleted event and is then removed
                    // from the cache.
                    if (strDeletedItem != null)
                    {
                        FireDeleteItemEvent(strDeletedItem);
                        lock (m_ItemCacheLock)
                        {
                            m_ItemCache.DeleteItem(strDeletedItem, m_bRunningSingleQuery);
                        }
                    }
                }
                else if (eventData.ItemType != null && eventData.ItemType.Length > 0)
                {
                    ENPItemTypes eItemType = NPFilterController.Convert(eventData.ItemType);
                    if (ENPItemTypes._COUNT == eItemType)
                    {
                        NPItemGroupDict eventItemGroups = null;
                        NPItemGroupsHandler updateIGEvent = null;
                        object lockObject = null;
                        switch (eventData.ItemType)
                        {
                            case MetadataStandards.mtsAlbum:
                                eventItemGroups = m_ItemGroupsAlbums;
                                updateIGEvent = OnDeletedAlbumsInternal;
                                lockObject = m_LockAlbum;
                                break;

                            case MetadataStandards.mtsLocationTag:
                                eventItemGroups = m_ItemGroupsLocationTags;
                                updateIGEvent = OnDeletedLocationTagsInternal;
                                break;

                            case MetadataStandards.mtsTag:
                                eventItemGroups = m_ItemGroupsContentTags;
                                updateIGEvent = OnDeletedContentTagsInternal;
                                break;
                        }
                        if (eventItemGroups != null &&
                            updateIGEvent != null)
                        {
                            // The group is read before it is removed, so the deleted-group event
                            // can still carry it.
                            NPItemGroup ig = eventItemGroups[spMItem.GUID];
                            if (lockObject != null)
                            {
                                lock (lockObject)
                                {
                                    eventItemGroups.Remove(spMItem.GUID);
                                }
                            }
                            else
                            {
                                eventItemGroups.Remove(spMItem.GUID);
                            }

                            updateIGEvent(this, new NPNewItemGroupEventArgs(ig));
                        }

                    }
                    else
                    {
                        // The folder key comes from the item's URI: "C:\Pics\a.jpg" gives
                        // "C:\Pics" plus the separator, "C:\Pics\". A missing URI gives an empty
                        // key, which AdjustCount rejects unless such a group exists.
                        String strURI = System.Convert.ToString(spMItem.Properties["URI", MetadataStandards.me2eSchema]);
                        string strItemFolder = "";
                        if (strURI != null && strURI.Length > 0)
                        {
                            strItemFolder = Path.GetDirectoryName(strURI) + Path.DirectorySeparatorChar;
                        }
                        DeleteItemLinksImpl(m_ItemGroupsFolders, strItemFolder, ELinkType.Folder);
                        // Links pointing to the deleted item are removed through
                        // MDataStoreUtils.DeleteLinksTo.
                        MDataStoreUtils.DeleteLinksTo(eventData.Guid);

                        // The deleted event is sent only if the item is cached; the cache entry is
                        // then removed.
                        FireDeleteItemEvent(spMItem.GUID);
                        lock (m_ItemCacheLock)
                        {
                            m_ItemCache.DeleteItem(spMItem, m_bRunningSingleQuery);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Finds the LocationContext item linked from the given item. Returns the first match, or
        /// null when there is none.
        /// </summary>
        MItem GetLocationContext(string strItemGuid)
        {
            string strSchema = "LocationContext";
            // Quotes are stripped from the GUID before it goes into the quoted filter.
            string strFilter = "LINKS FROM Item AS myItem WHERE (myItem.GUID = \"" + strItemGuid.Replace("\"", "") + "\")";

            MEnum items = DSUtils.DatastoreGet(strSchema, strFilter);
            if (items.Count > 0)
            {
                return items[0] as MItem;
            }
            return null;
        }

        /// <summary>
        /// Builds a new, unsaved LocationContext item carrying the three coordinates under the
        /// me2eSchema names. Null coordinates are passed on to SetDoubleProperty as they are.
        /// </summary>
        private static IMItem CreateLocationContext(NPGeoCoords geoCoords)
        {
            return CreateLocationContext(geoCoords.m_fLat, geoCoords.m_fLong, geoCoords.m_fAlt);
        }
        private static IMItem CreateLocationContext(double? fLat, double? fLong, double? fAlt)
        {
            MItem newItem = new MItemClass();
            newItem.SchemaType = "LocationContext";
            NPPropertyUtils.SetDoubleProperty(newItem, "Latitude", MetadataStandards.me2eSchema, fLat);
            NPPropertyUtils.SetDoubleProperty(newItem, "Longitude", MetadataStandards.me2eSchema, fLong);
            NPPropertyUtils.SetDoubleProperty(newItem, "Altitude", MetadataStandards.me2eSchema, fAlt);
            // The ItemType property lets later add events recognise the item as a location
            // context.
            newItem.Properties.Add(MetadataStandards.mtsLocationContext, "ItemType", MetadataStandards.me2eSchema);
            return newItem;
        }

        /// <summary>
        /// Builds an unsaved Item-schema object holding only the lat, long and alt properties in
        /// the w3geoSchema namespace. Callers give it an existing GUID so that Update merges the
        /// coordinates into that item.
        /// </summary>
        private static IMItem CreateGeoCoordinates(NPGeoCoords geoCoords)
        {
            return CreateGeoCoordinates(geoCoords.m_fLat, geoCoords.m_fLong, geoCoords.m_fAlt);
        }
        private static IMItem CreateGeoCoordinates(double? fLat, double? fLong, double? fAlt)
        {
            MItem newItem = new MItemClass();
            newItem.SchemaType = "Item";
            NPPropertyUtils.SetDoubleProperty(newItem, "lat", MetadataStandards.w3geoSchema, fLat);
            NPPropertyUtils.SetDoubleProperty(newItem, "long", MetadataStandards.w3geoSchema, fLong);
            NPPropertyUtils.SetDoubleProperty(newItem, "alt", MetadataStandards.w3geoSchema, fAlt);
            return newItem;
        }

        /// <summary>
        /// Holds latitude, longitude and altitude read from either naming: the me2eSchema names
        /// used by location contexts, or the w3geoSchema names used by items. A value missing in
        /// both stays null.
        /// </summary>
        private class NPGeoCoords
        {
            public double? m_fLat = null;
            public double? m_fLong = null;
            public double? m_fAlt = null;

            public NPGeoCoords(IMItem spItem)
            {
                // For each coordinate the me2eSchema name wins over the w3geoSchema one when an
                // item carries both.
                if (spItem.Properties.KeyExists("Altitude", MetadataStandards.me2eSchema))
                {
                    m_fAlt = System.Convert.ToDouble(spItem.Properties["Altitude", MetadataStandards.me2eSchema]);
                }
                else if (spItem.Properties.KeyExists("alt", MetadataStandards.w3geoSchema))
                {
                    m_fAlt = System.Convert.ToDouble(spItem.Properties["alt", MetadataStandards.w3geoSchema]);
                }
                if (spItem.Properties.KeyExists("Latitude", MetadataStandards.me2eSchema))
                {
                    m_fLat = System.Convert.ToDouble(spItem.Properties["Latitude", MetadataStandards.me2eSchema]);
                }
                else if (spItem.Properties.KeyExists("lat", MetadataStandards.w3geoSchema))
                {
                    m_fLat = System.Convert.ToDouble(spItem.Properties["lat", MetadataStandards.w3geoSchema]);
                }
                if (spItem.Properties.KeyExists("Longitude", MetadataStandards.me2eSchema))
                {
                    m_fLong = System.Convert.ToDouble(spItem.Properties["Longitude", MetadataStandards.me2eSchema]);
                }
                else if (spItem.Properties.KeyExists("long", MetadataStandards.w3geoSchema))
                {
                    m_fLong = System.Convert.ToDouble(spItem.Properties["long", MetadataStandards.w3geoSchema]);
                }
            }
        }

        /// <summary>
        /// The kind of geo change. The item cache reports it for update events, and
        /// HandleGeoLocationUpdate acts on it.
        /// </summary>
        public enum EUpdateGeoLocation
        {
            None = 0,
            Added = 1,
            Deleted = 2,
            Updated = 3
        }

        /// <summary>
        /// None does nothing; any other value looks up the item's current location context and
        /// passes it on.
        /// </summary>
        void HandleGeoLocationUpdate(EUpdateGeoLocation eGeoLocationUpdate, IMItem spMItem)
        {
            if (eGeoLocationUpdate != EUpdateGeoLocation.None)
            {                
                MItem locContext = GetLocationContext(spMItem.GUID);

                HandleGeoLocationUpdate(eGeoLocationUpdate, spMItem, locContext);
            }
        }

        /// <summary>
        /// Creates a location context from the item's coordinates. During a batch operation it only
        /// records them under the item GUID, replacing an earlier record for the same item.
        /// </summary>
        private void AddLocationContext(IMItem spMItem)
        {
            NPGeoCoords geoCoords = new NPGeoCoords(spMItem);
            if (m_bBatchOperation)
            {
                if (m_PendingLocationContexts.ContainsKey(spMItem.GUID))
                {
                    m_PendingLocationContexts[spMItem.GUID] = geoCoords;
                }
                else
                {
                    m_PendingLocationContexts.Add(spMItem.GUID, geoCoords);
                }
            }
            else
            {
                AddLocationContextImpl(spMItem.GUID, geoCoords);
            }
        }

        /// <summary>
        /// Adds the context first, so its GUID can be read for the link, then links the item to it
        /// as "related" with the collection link type. Both GUIDs are recorded so that the two add
        /// events these writes cause are ignored.
        /// </summary>
        private void AddLocationContextImpl(string strItemGuid, NPGeoCoords geoCoords)
        {
            IMItem locContext = CreateLocationContext(geoCoords);

            DSUtils.Datastore.Add(locContext, 0);
            m_GeneratedLocationContexts.Add(locContext.GUID);

            IMItem link = MDataStoreUtils.CreateLink(strItemGuid, locContext.GUID, "related", MDSConstants.ENPDatastoreLinkTypes.ELinkTypeCollection);
            DSUtils.Datastore.Add(link, 0);
            m_GeneratedLinks.Add(link.GUID);
        }

        /// <summary>
        /// Overwrites all three coordinates on the existing context from the item, marks it changed
        /// and writes it back.
        /// </summary>
        private void UpdateLocationContext(IMItem spMItem, MItem locContext)
        {
            NPGeoCoords geoCoords = new NPGeoCoords(spMItem);

            NPPropertyUtils.SetDoubleProperty(locContext, "Latitude", MetadataStandards.me2eSchema, geoCoords.m_fLat);
            NPPropertyUtils.SetDoubleProperty(locContext, "Longitude", MetadataStandards.me2eSchema, geoCoords.m_fLong);
            NPPropertyUtils.SetDoubleProperty(locContext, "Altitude", MetadataStandards.me2eSchema, geoCoords.m_fAlt);
            locContext.Changed = true;
            DSUtils.Datastore.Update(locContext, 0);
        }

        /// <summary>
        /// Added and Updated fall back to each other by whether a context exists. The context
        /// argument is passed unchanged, so at most one extra step happens: Added with a context
        /// becomes an update, and Updated without one becomes an add.
        /// </summary>
        private void HandleGeoLocationUpdate(EUpdateGeoLocation eGeoLocationUpdate, IMItem spMItem, MItem locContext)
        {
            switch (eGeoLocationUpdate)
            {
                case EUpdateGeoLocation.Added:
                    if (locContext != null)
                    {
                        HandleGeoLocationUpdate(EUpdateGeoLocation.Updated, spMItem, locContext);
                    }
                    else
                    {
                        AddLocationContext(spMItem);
                    }
                    break;
                // Deleted calls MDataStoreUtils.DeleteLinksTo with the context's GUID; nothing
                // happens when there is no context.
                case EUpdateGeoLocation.Deleted:
                    if (locContext != null)
                    {
                        MDataStoreUtils.DeleteLinksTo(locContext.GUID);
                    }
                    break;

                case EUpdateGeoLocation.Updated:
                    if (locContext != null)
                    {
                        UpdateLocationContext(spMItem, locContext);
                    }
                    else
                    {
                        HandleGeoLocationUpdate(EUpdateGeoLocation.Added, spMItem, locContext);
                    }
                    break;
            }
        }


        /// <summary>
        /// True for a non-null, non-empty string.
        /// </summary>
        private static bool IsPopulated(string strValue)
        {
            return (strValue != null && strValue.Length > 0);
        }

        /// <summary>
        /// Adds an item to, or removes it from, the current filtered result after it moved into or
        /// out of the filtered folder. It picks the query type first, so that the event carries the
        /// right request GUID.
        /// </summary>
        private void HandleCurrentFolderUpdate(EFolderUpdate eUpdate, IMItem spMItem)
        {
            ENPQueryType eQueryType = ENPQueryType._COUNT;

            // In single-query mode everything belongs to AllItems, and no coordinates are read.
            if (m_bRunningSingleQuery)
            {
                eQueryType = ENPQueryType.AllItems;
            }
            else
            {
                double fLatitude = NPPropertyUtils.GetDoubleProperty(spMItem, "lat", MetadataStandards.w3geoSchema);
                double fLongitude = NPPropertyUtils.GetDoubleProperty(spMItem, "long", MetadataStandards.w3geoSchema);

                // double.Equals treats NaN as equal to NaN, unlike ==, so these tests catch a
                // missing coordinate. Either coordinate missing leads to a fresh read from the
                // store.
                if ((fLatitude.Equals(Double.NaN)) ||
                    (fLongitude.Equals(Double.NaN)))
                {
                    // An item that the store cannot return with coordinates counts as non-geo; so
                    // does one still lacking lat or long after the read.
                    MItem newItem = MDataStoreUtils.PopulateItem(spMItem.GUID, NPDataStoreUtils.MakeFieldname("GeoCoordinates", "long") +
                        "," + NPDataStoreUtils.MakeFieldname("GeoCoordinates", "lat"), DSUtils.Datastore) as MItem;

                    if (newItem == null)
                    {
                        eQueryType = ENPQueryType.NonGeoItems;
                    }
                    else
                    {
                        fLatitude = NPPropertyUtils.GetDoubleProperty(newItem, "lat", MetadataStandards.w3geoSchema);
                        fLongitude = NPPropertyUtils.GetDoubleProperty(newItem, "long", MetadataStandards.w3geoSchema);
                        if ((fLatitude.Equals(Double.NaN)) ||
                            (fLongitude.Equals(Double.NaN)))
                        {
                            eQueryType = ENPQueryType.NonGeoItems;
                        }
                        else
                        {
                            eQueryType = ENPQueryType.GeoItems;
                        }
                    }
                }
                else
                {
                    eQueryType = ENPQueryType.GeoItems;
                }
            }

            switch (eUpdate)
            {
                case EFolderUpdate.Added:
                    // Added only when the item is not already cached, and the cache is updated
                    // before the new-item event.
                    if (ENPQueryType._COUNT == m_ItemCache.CacheContains(spMItem.GUID, m_bRunningSingleQuery))
                    {
                        m_ItemCache.AddItem(spMItem, m_bRunningSingleQuery);
                        FireOnNewItems(spMItem, eQueryType);
                    }
                    break;

                // Deleted removes the item from the cache and sends the deleted event without
                // checking whether it was cached.
                case EFolderUpdate.Deleted:
                    m_ItemCache.DeleteItem(spMItem, m_bRunningSingleQuery);
                    FireOnDeletedItems(spMItem, eQueryType);
                    break;
            }
        }

        /// <summary>
        /// Handles an update event. A known album or tag GUID gets its title refreshed and
        /// announced. Otherwise the schema type decides: a File may have moved between folders, and
        /// media items may change geo status or only need an updated event.
        /// </summary>
        private void HandleUpdateEvent(IMItem spMItem, EMEventType eMEventType)
        {
            if (spMItem != null)
            {
                NPDatastoreEvent eventData = new NPDatastoreEvent(spMItem);
                // Title counts as changed only when the event item carries a Title property; other
                // changes to groups are ignored.
                bool bTitleUpdated = spMItem.Properties.KeyExists("Title", MetadataStandards.me2eSchema);

                NPItemGroup ig;
                if (m_ItemGroupsAlbums.ContainsKey(eventData.Guid))
                {
                    if (bTitleUpdated)
                    {
                        ig = m_ItemGroupsAlbums[eventData.Guid];
                        ig.Name = System.Convert.ToString(spMItem.Properties["Title", MetadataStandards.me2eSchema]);
                        FireUpdateAlbums(ig);
                    }
                }
                else if (m_ItemGroupsContentTags.ContainsKey(eventData.Guid))
                {
                    if (bTitleUpdated)
                    {
                        ig = m_ItemGroupsContentTags[eventData.Guid];
                        ig.Name = System.Convert.ToString(spMItem.Properties["Title", MetadataStandards.me2eSchema]);
                        FireUpdateContentTags(ig);
                    }
                }
                else if (m_ItemGroupsLocationTags.ContainsKey(eventData.Guid))
                {
                    if (bTitleUpdated)
                    {
                        ig = m_ItemGroupsLocationTags[eventData.Guid];
                        ig.Name = System.Convert.ToString(spMItem.Properties["Title", MetadataStandards.me2eSchema]);
                        FireUpdateLocationTags(ig);
                    }
                }
                else
                {
                    switch (spMItem.SchemaType)
                    {
                        // A file counts as moved only when it has both a FolderPath and a
                        // non-empty OldURI.
                        case "File":
                            string strFolderPath = NPPropertyUtils.GetStringProperty(spMItem, "FolderPath", "http://www.nokia.com/Me2e/ns/datastore");
                            if (IsPopulated(strFolderPath))
                            {
                                string strOldUri = NPPropertyUtils.GetStringProperty(spMItem, "OldURI", "http://www.nokia.com/Me2e/ns/datastore");
                                if (IsPopulated(strOldUri))
                                {
                                    // "C:\Old\a.jpg" gives "C:\Old", and the backslash is added to
                                    // match folder keys; a root such as "C:\" already ends with
                                    // one.
                                    string strOldFolderPath = Path.GetDirectoryName(strOldUri);
                                    if (!(strOldFolderPath.EndsWith("\\")))
                                    {
                                        strOldFolderPath = strOldFolderPath + "\\";
                                    }

                                    if (IsPopulated(strOldFolderPath))
                                    {
                                        // The moved item is assumed to pass the type filter, so
                                        // both folder counts change.
                                        EFolderUpdate eUpdate = HandleFolderUpdate(strFolderPath, strOldFolderPath, true);
                                        switch (eUpdate)
                                        {
                                            case EFolderUpdate.Unknown:
                                                break;

                                            case EFolderUpdate.Added:
                                            case EFolderUpdate.Deleted:
                                                HandleCurrentFolderUpdate(eUpdate, spMItem);
                                                break;
                                        }
                                    }
                                }
                            }

                            break;

                        case "TextNote":
                        case "BlogEntry":
                        case "Audio":
                        case "Message":
                        case "Video":
                        case "Image":
                        case "Item":
                            // Updates this class caused by copying coordinates onto an item are
                            // recognised once and ignored.
                            if (m_UpdatedItems.Contains(eventData.Guid))
                            {
                                m_UpdatedItems.Remove(eventData.Guid);
                                return;
                            }

                            bool bPopulatedItem = false;
                            // An event with no properties carries only the GUID, so the full field
                            // set is fetched first; the cache check is told that the item was
                            // fetched this way.
                            if (spMItem.Properties.Count == 0)
                            {
                                MEnum items = DSUtils.DatastoreGet(GetItemFieldnames(null, true), NPDataStoreUtils.MakeFieldname("Item", "GUID") + " = \"" + eventData.Guid.Replace("\"", "") + "\"");
                                spMItem = items[0] as MItem;
                                bPopulatedItem = true;
                            }

                            EUpdateGeoLocation eGeoLocationUpdate = EUpdateGeoLocation.None;
                            ENPQueryType eQueryType = ENPQueryType._COUNT;
                            lock (m_ItemCacheLock)
                            {                                
                                // Besides the cached query type, the cache reports through the ref
                                // argument which geo change, if any, the update represents.
                                eQueryType = m_ItemCache.CacheContains(spMItem, true, bPopulatedItem, ref eGeoLocationUpdate, m_bRunningSingleQuery);
                            }

                            // Location-context maintenance runs before item events, and in both
                            // query modes.
                            HandleGeoLocationUpdate(eGeoLocationUpdate, spMItem);
                            if (!m_bRunningSingleQuery)
                            {
                                if (ENPQueryType._COUNT != eQueryType)
                                {                                    
                                    // The list-moving logic needs both the geo and non-geo queries
                                    // to have run; otherwise the item only gets an updated event
                                    // under AllItems.
                                    if (!(m_GetGuids[(int)ENPQueryType.GeoItems].Equals(Guid.Empty)) &&
                                        !(m_GetGuids[(int)ENPQueryType.NonGeoItems].Equals(Guid.Empty)))
                                    {
                                        object objLat = spMItem.Properties["lat", MetadataStandards.w3geoSchema];
                                        object objLong = spMItem.Properties["long", MetadataStandards.w3geoSchema];
                                        // An item cached in the geo list that now lacks both lat
                                        // and long moves: it is sent as new to the non-geo list
                                        // and deleted from the geo list. Losing only one of the
                                        // two keeps it in the geo list.
                                        if (objLat == null && objLong == null)
                                        {
                                            if (ENPQueryType.GeoItems == eQueryType)
                                            {
                                                FireOnNewItems(spMItem, ENPQueryType.NonGeoItems);
                                                FireOnDeletedItems(spMItem, ENPQueryType.GeoItems);
                                            }
                                            else
                                            {
                                                FireOnUpdatedItems(spMItem, eQueryType);
                                            }
                                        }
                                        else
                                        {
                                            // An item with coordinates that was in the non-geo
                                            // list moves the other way: deleted there, new in the
                                            // geo list.
                                            if (ENPQueryType.GeoItems == eQueryType)
                                            {
                                                FireOnUpdatedItems(spMItem, eQueryType);
                                            }
                                            else
                                            {
                                                FireOnDeletedItems(spMItem, ENPQueryType.NonGeoItems);
                                                FireOnNewItems(spMItem, ENPQueryType.GeoItems);
                                            }
                                        }                                        
                                    }
                                    else
                                    {
                                        FireOnUpdatedItems(spMItem, ENPQueryType.AllItems);
                                    }
                                }
                            }
                            else
                            {
                                // In single-query mode only items that the cache places under
                                // AllItems are reported as updated.
                                if (eQueryType == ENPQueryType.AllItems)
                                {                                    
                                    FireOnUpdatedItems(spMItem, ENPQueryType.AllItems);
                                }
                            }
                            break;
                    }
                }

            }
        }

        /// <summary>
        /// Entry point for datastore events: sends add, delete and update events to their handlers.
        /// Every exception is logged and none is rethrown, so one bad event does not stop later
        /// ones.
        /// </summary>
        void INPDataLayer.OnDatastoreEvent(IMItem spMItem, EMEventType eMEventType)
        {
            try
            {
                switch (eMEventType)
                {
                    case EMEventType.EMEventType_Add:
                        HandleAddEvent(spMItem, eMEventType);
                        break;
                    case EMEventType.EMEventType_Delete:
                        HandleDeleteEvent(spMItem, eMEventType);
                        break;
                    case EMEventType.EMEventType_Update:
                        HandleUpdateEvent(spMItem, eMEventType);
                        break;

                    case EMEventType.EMEventType_Merge:
                    case EMEventType.EMEventType_Refresh:
                    case EMEventType.EMEventType_Copy:
                    case EMEventType.EMEventType_Move:
                    case EMEventType.EMEventType_Publish:
                        // Not supported by DataLayer; Use DataStore directly 
                        Debug.Assert(false);
                        // Other event types are not handled here; in a release build they are
                        // ignored without a trace.
                        break;
                }
            }
            catch(System.Runtime.InteropServices.InvalidComObjectException ex)
            {
                // A COM object torn down during CancelAll raises this exception; while cancelling,
                // it is dropped without logging.
                if (m_bCancelling == true)
                {
                    return;
                }
                NPExceptionHelper.ProcessUnhandledExceptionLogOnly(ex);
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledExceptionLogOnly(ex);
            }
        }
        #endregion

        #region Worker Threads

        #region GetItems
        /// <summary>
        /// Starts batch retrieval at offset 0; the other overload adds to the offset when it
        /// recurses.
        /// </summary>
        bool GetItemsInBatches(string strFields, bool bAscending,
                string strMainFilter, ENPSortTypes eSortType, bool bItemTypeFilterRequired,
                ref object objHint, int nBatchSize, Dictionary<string, MItem> newCache, Guid getItemsGuid)
        {
            int nOffset = 0;
            return GetItemsInBatches(strFields, bAscending, strMainFilter, eSortType, bItemTypeFilterRequired,
                ref objHint, nBatchSize, nOffset, newCache, getItemsGuid);
        }

        /// <summary>
        /// Fetches one sorted batch that starts at the hint, announces the items not seen before,
        /// and moves the hint to the batch's end. Returns whether more rows may follow. newCache
        /// collects every item of the run across batches and both directions, and is how repeated
        /// rows are recognised.
        /// </summary>
        bool GetItemsInBatches(string strFields, bool bAscending,
                        string strMainFilter, ENPSortTypes eSortType, bool bItemTypeFilterRequired,
                        ref object objHint, int nBatchSize, int nOffset, Dictionary<string, MItem> newCache, Guid getItemsGuid)
        {
            // Marks that a query ran under the current filters, which lets HandleAddEvent forward
            // new items.
            m_bGetItemsCalled = true;
            // The hint becomes a bound on the sort field (>= when ascending, <= when descending),
            // and LIMIT caps the batch. This pages by key, with OFFSET used only when a whole
            // batch repeated earlier rows.
            string strOrderByFilter = GetOrderByFilter(bAscending, strMainFilter, eSortType, objHint);
            string strOrderBy = GetOrderByClause(bAscending, nBatchSize, nOffset, eSortType);

            MItem item = null;
            MEnum batchSkippedItems = new MEnumClass();
            MEnum items = DSUtils.DatastoreGet(strFields, strOrderByFilter, strOrderBy);
            // A batch shorter than requested means the end was reached: asking for 200 and getting
            // 137 stops that direction.
            bool bCanGetMore = (nBatchSize == items.Count);
            int nDataLayerNewItemsRemoved = 0;
            // Keep a record of the untouched hint
            object objNoChangeHint = objHint;
            foreach(MItem temp in items)
            {
                // When the filter controller asks for it, rows whose type is not selected are
                // dropped here. They count neither as new nor as repeated.
                if (!bItemTypeFilterRequired || (m_FilterController.ItemTypeInFilter(System.Convert.ToString(temp.Properties["ItemType", MetadataStandards.me2eSchema]))))
                {
                    // Rows already seen, usually the ones sharing the boundary timestamp, are
                    // counted but not announced again.
                    if (newCache.TryGetValue(temp.GUID, out item))
                    {
                        // Item already in sorting area
                        nDataLayerNewItemsRemoved++;
                    }
                    else
                    {
                        batchSkippedItems.Add(temp);
                        newCache.Add(temp.GUID, temp);
                    }
                }
            }

            // The hint moves to the last row returned, even when none of the rows was new.
            if (items.Count > 0)
            {
                // Update for reaching the end of the items returned
                objHint = UpdateHint(items[items.Count - 1] as MItem, eSortType, bAscending);
            }

            if (batchSkippedItems.Count > 0)
            {
                FireOnNewItems(batchSkippedItems, getItemsGuid);
            }

            // A batch made only of repeated rows triggers a deeper read at offset + batch size
            // when the hint did not move, or is null. Example: 200 rows sharing one timestamp give
            // the same hint each time, so the next call reads rows 200 to 399. Otherwise the loop
            // would read the same rows forever.
            if ((batchSkippedItems.Count == 0) && (nDataLayerNewItemsRemoved > 0))
            {
                // We have removed items from the batch so add more until we have a filled batch
                if (objHint == null || object.Equals(objNoChangeHint, objHint))
                {
                    // We are not at the end of the data (in one of these manners):
                    // ...Either: Our hint is still the same as we passed in 
                    // (we had only removed items before our end, now moved past them)
                    // ...Or: Our hint is null
                    // Perform another GetItemsInBatches with incremented offset to add more removed items

                    bCanGetMore = GetItemsInBatches(strFields, bAscending, strMainFilter, 
                        eSortType, bItemTypeFilterRequired, ref objHint, nBatchSize, nOffset + nBatchSize, newCache, getItemsGuid);
                }
            }

            // When the recursion ran, its result replaces this batch's own "full batch" test.
            return bCanGetMore;
        }
        #endregion GetItems

        #region GetItemsThreadWorker
        /// <summary>
        /// Body of one GetItems request. It either replays the cache, or reads batches from the
        /// store in one or both directions until the requested count is reached or the rows run
        /// out. Then it fills the cache, stores the resume hints and unregisters the request.
        /// </summary>
        void WorkerThreadGetItemsImpl(NPDataLayerWorker spDataLayerWorker, NPGetItemsData itemData)
        {            
            // Stops the request this one continues; fresh requests pass an empty GUID and stop
            // nothing.
            CancelGetItems(itemData.m_guidPreviousGet);

            bool bCanGetMore = true;

            // Checking the filters stores a new snapshot every time, whether or not the cache is
            // replayed.
            lock (m_ItemCacheLock)
            {
                if (!HaveFiltersChanged(true))
                {
                    // Only All requests, with unchanged filters and a filled cache for this geo
                    // mode, are answered from memory.
                    if (ENPGetItemsType.All == itemData.m_eType && m_ItemCache.IsCached(itemData.m_bGeoOnly))
                    {
                        MEnum items = new MEnumClass();
                        foreach (MItem temp in m_ItemCache.GetItems(itemData.m_bGeoOnly))
                        {
                            items.Add(temp);
                            // Cached items go out in events of at most 750: 1,600 cached items
                            // give events of 750, 750 and 100.
                            if (m_nBatchSizeLarge == items.Count)
                            {
                                FireOnNewItems(items, itemData.m_Guid);
                                items.Clear();
                            }
                        }
                        if (items.Count > 0)
                        {
                            FireOnNewItems(items, itemData.m_Guid);
                            items.Clear();
                        }
                        // Setting this flag to false skips the whole store read below.
                        bCanGetMore = false;

                        FireInfoInternal(itemData.m_Guid, ENPDataLayerInfo.BatchCompleted);
                    }
                }
            }

            if (bCanGetMore)
            {
                object hintBefore = null;
                object hintAfter = null;
                // Fresh requests start both directions from the caller's hint. Before and After
                // continue from the hints stored by the last completed run.
                switch (itemData.m_eType)
                {
                    case ENPGetItemsType.All:
                    case ENPGetItemsType.Initial:
                    case ENPGetItemsType.ENPGetItemsType_Next:
                        hintAfter = itemData.m_objHint;
                        hintBefore = itemData.m_objHint;
                        break;
                    case ENPGetItemsType.Before:
                    case ENPGetItemsType.After:
                        lock (m_lockHints)
                        {                            
                            hintAfter = m_objAfterHint;
                            hintBefore = m_objBeforeHint;
                        }
                        break;
                }

                // The cache is cleared before reading and filled only after a completed run, so a
                // cancelled run leaves it empty.
                lock (m_ItemCacheLock)
                {
                    m_ItemCache.ClearAll();
                }

                string strMainFilter = "";
                bool? bItemTypeFilterRequired = false;
                // A false result means nothing can match; the else branch then still reports an
                // empty result and all three milestones, so listeners can close the request.
                if (m_FilterController.GetFilter(ref strMainFilter, itemData.m_bGeoOnly, ref bItemTypeFilterRequired))
                {
                    string strFields = GetItemFieldnames(itemData.m_bGeoOnly, itemData.m_bTimeline);
                    string strHintFieldname = GetHintFieldname(itemData.m_eSortType);
                    Dictionary<string, MItem> newCache = new Dictionary<string, MItem>();

                    // bBefore drives the ascending query from hintAfter, and bAfter the descending
                    // query from hintBefore. Before requests run only the descending query, After
                    // requests only the ascending one.
                    bool bBefore = true;
                    bool bAfter = true;

                    if (ENPGetItemsType.Before == itemData.m_eType)
                    {
                        bBefore = false;
                    }
                    else if (ENPGetItemsType.After == itemData.m_eType)
                    {
                        bAfter = false;
                    }
                    else if (ENPGetItemsType.All == itemData.m_eType)
                    {
                        // An All request whose hint is DateTime.MinValue runs only the ascending
                        // query, from the earliest value on.
                        if (hintBefore is DateTime)
                        {
                            DateTime dt = System.Convert.ToDateTime(hintBefore);
                            if (DateTime.MinValue == dt)
                            {
                                bAfter = false;
                            }
                        }
                    }

                    bool bFirstBatch = true;
                    int nBatchSize = 0;
                    // Each pass reads one batch in every direction still open: first pass 200 each
                    // way, later passes 750.
                    while (bBefore || bAfter)
                    {
                        // Cancellation is checked once per pass. Returning here skips the cache
                        // fill, the hint update and the removal from the running map.
                        if (spDataLayerWorker.IsCancelled)
                        {
                            return;
                        }

                        nBatchSize = (bFirstBatch) ? m_nBatchSizeSmall : m_nBatchSizeLarge;
                        if (bBefore)
                        {
                            bBefore = GetItemsInBatches(strFields, true,
                                        strMainFilter, itemData.m_eSortType, bItemTypeFilterRequired == true,
                                        ref hintAfter, nBatchSize, newCache, itemData.m_Guid);
                        }                        
                        if (bAfter)
                        {
                            bAfter = GetItemsInBatches(strFields, false,
                                        strMainFilter, itemData.m_eSortType, bItemTypeFilterRequired == true,
                                        ref hintBefore, nBatchSize, newCache, itemData.m_Guid);
                        }
                        // Once a direction runs out, its milestone is raised on that pass and
                        // again on each later pass while the other direction continues.
                        if (ENPGetItemsType.Before != itemData.m_eType &&
                            !bBefore)
                        {
                            FireInfoInternal(itemData.m_Guid, ENPDataLayerInfo.ReachedEnd);
                        }
                        if (ENPGetItemsType.After != itemData.m_eType &&
                            !bAfter)
                        {
                            FireInfoInternal(itemData.m_Guid, ENPDataLayerInfo.ReachedStart);
                        }
                        // Stops once enough distinct items were collected. Example: asking for 500
                        // on a fresh request gives up to 400 after the first pass, so a second
                        // pass runs and may go past 500.
                        if (newCache.Count >= itemData.m_nCount)
                        {
                            bBefore = false;
                            bAfter = false;
                        }

                        bFirstBatch = false;
                    }


                    // An empty result still sends one empty new-items event, so listeners see that
                    // the request produced its output.
                    if (newCache.Count == 0)
                    {
                        //Invoke an empty event just to close it
                        FireOnNewItems(new MEnumClass(), itemData.m_Guid);
                    }
                    FireInfoInternal(itemData.m_Guid, ENPDataLayerInfo.BatchCompleted);

                    // The cache keeps exactly the items of this run, for this geo mode.
                    lock (m_ItemCacheLock)
                    {
                        m_ItemCache.Populate(itemData.m_bGeoOnly, newCache);
                    }

                    // The hints stored here are where the next Before or After request resumes.
                    lock (m_lockHints)
                    {
                        m_objAfterHint = hintAfter;
                        m_objBeforeHint = hintBefore;
                    }
                }
                else
                {
                    // If no filter was created then no items found... still need to tell the UI we're done though!
                    FireOnNewItems(new MEnumClass(), itemData.m_Guid);
                    // All three milestones are raised because no read happens in either direction.
                    FireInfoInternal (itemData.m_Guid, ENPDataLayerInfo.ReachedStart);
                    FireInfoInternal (itemData.m_Guid, ENPDataLayerInfo.ReachedEnd);
                    FireInfoInternal (itemData.m_Guid, ENPDataLayerInfo.BatchCompleted);
                }
            }

            // Unregisters the request; if a cancel already removed it, nothing happens.
            lock (m_GetItemsRunningLock)
            {
                m_GetItemsRunning.Remove(itemData.m_Guid);
            }
        }

        /// <summary>
        /// Static worker entry. It unpacks the request data, runs the request, and then raises the
        /// static completion event when a handler is attached.
        /// </summary>
        static void WorkerThreadGetItems(NPDataLayer spDataLayer, NPDataLayerWorker spDataLayerWorker, Object objData)
        {            
            NPGetItemsData itemData = objData as NPGetItemsData;
            spDataLayer.WorkerThreadGetItemsImpl(spDataLayerWorker, itemData);
            if (NPDataLayer._OnGetItemsCompleteEventInternal != null)
            {
                _OnGetItemsCompleteEventInternal();
            }
        }
        #endregion GetItemsThreadWorker

        #region Album Worker Methods
        /// <summary>
        /// Enumerates through all albums and populates the Album ItemGroup Dictionary with the album names.
        /// Will not populate any counts.
        /// </summary>
        /// <param name="albums">The album items group dictionary to populate.</param>
        private void GetAlbumsListImpl(NPItemGroupDict albums)
        {
            // Rebuilds the given dictionary from every row the query returns, with title and
            // subtype; a GUID that appears twice is kept only once. It then sets the list-loaded
            // flag and raises the new-albums event with m_ItemGroupsAlbums, which is the
            // dictionary every caller shown passes in.
            albums.Clear();

            string strFields = "";

            NPDataStoreUtils.AppendFieldname(ref strFields, "Album", "Type");
            NPDataStoreUtils.AppendFieldname(ref strFields, "Item", "Title");
            NPDataStoreUtils.AppendFieldname(ref strFields, "Item", "GUID");

            string strFilter = "";
            
            // Albums are sorted by title with locale-aware, case-insensitive collation, so
            // insertion order follows display order.
            strFilter = strFilter + "ORDER BY " + NPDataStoreUtils.MakeFieldname("Item", "Title") + " COLLATE LocaleAware_NoCase ASC";
            
            MEnum items = DSUtils.DatastoreGet (strFields, "", strFilter);
            NPItemGroup ig;
            Debug.WriteLine("NPData - Albums COUNT =" + items.Count);
            foreach (MItem item in items)
            {
                if (!albums.ContainsKey(item.GUID))
                {
                    ig = new NPItemGroup(item.GUID);
                    ig.Name = System.Convert.ToString(item.Properties["Title", MetadataStandards.me2eSchema]);
                    ig.SubType = System.Convert.ToInt32(item.Properties["Type", MetadataStandards.me2eSchema]);
                    albums.Add(ig);
                }
            }
            m_bGetAlbumsListRun = true;
            // This event is raised without checking for a handler.
            OnNewAlbumsInternal(this, new NPNewItemGroupEventArgs(m_ItemGroupsAlbums));
        }

        /// <summary>
        /// Set once album names have been loaded. Afterwards the album worker only recounts, until
        /// GetAlbums(true) clears it.
        /// </summary>
        private bool m_bGetAlbumsListRun = false;
        /// <summary>
        /// Populates the Album ItemGroup Dictionary with album names and counts. 
        /// The method is very inefficient and should only run ones per filter (i.e. creates a new list each time)
        /// </summary>
        /// <param name="spDataLayerWorker"></param>
        /// <param name="bUpdateOnly"></param>
        private void WorkerThreadGetAlbumsImpl (NPDataLayerWorker spDataLayerWorker, bool? bUpdateOnly)
        {
            // The album lock is held for the whole run, including every event raised, so album
            // link handling in datastore events waits until it ends.
            lock (m_LockAlbum)
            {
                // Count-only runs query one count per album with the current item types, and raise
                // an updated event after each album.
                if (bUpdateOnly == true || m_bGetAlbumsListRun )
                {
                    /* Full count run would take longer time to complete than iterative get count for each album */
                    NPItemTypes npItemTypes = m_FilterController.ItemTypes;
                    foreach (NPItemGroup itemGroup in m_ItemGroupsAlbums.Values)
                    {
                        itemGroup.ItemCount = m_FilterController.GetCountForAlbum(DSUtils, itemGroup.UniqueId, npItemTypes);
                        OnUpdatedAlbumsInternal(this, new NPNewItemGroupEventArgs(itemGroup));
                    }
                }
                else
                {
                    // A first run loads the names, then calls itself in count-only mode; the lock
                    // is re-entrant, so the nested call does not block.
                    GetAlbumsListImpl(m_ItemGroupsAlbums);
                    WorkerThreadGetAlbumsImpl(spDataLayerWorker, true);
                }
            }
        }

        /// <summary>
        /// A null argument (from Start with no data) loads names unless they are already loaded;
        /// true only recounts.
        /// </summary>
        static void WorkerThreadGetAlbums(NPDataLayer spDataLayer, NPDataLayerWorker spDataLayerWorker, Object objData)
        {
            spDataLayer.WorkerThreadGetAlbumsImpl(spDataLayerWorker, (bool?)objData);
        }

        #endregion Album Worker Methods

        #region Folder Worker Methods
        /// <summary>
        /// Builds the folder groups. A full run (bUpdate null or false) lists every folder that
        /// holds images or videos. An update run (true) counts only the selected media types, keeps
        /// the existing groups, resets their counts and adds any new folders.
        /// </summary>
        private void WorkerThreadGetFoldersImpl (NPDataLayerWorker spDataLayerWorker, bool? bUpdate)
        {
            string strFolderPath = NPDataStoreUtils.MakeFieldname("File", "FolderPath");
            // With both media types selected, the full run already counts exactly what the filter
            // would, so counts come in the same query and no update run follows.
            bool bFilterOnMedia = m_FilterController.ItemTypes[ENPItemTypes.Image] && m_FilterController.ItemTypes[ENPItemTypes.Video];
            string strCountAlias = null;
            if (bUpdate == true || bFilterOnMedia)
            {
                // Add count to query only if we are updating or if all media content types are included.
                strCountAlias = "COUNT(" + strFolderPath + ")";
            }
            else
            {
                strCountAlias = "";
            }

            // We need to put "DISTINCT" BEFORE the fieldname and not in ALWAYS postfix mode.
            string strFields = "DISTINCT " + strFolderPath;
            if (bUpdate == true || bFilterOnMedia)
            {
                strFields = strFields + ", " + strCountAlias;
            }
            
            string strFilter = "";            

            // Full runs list folders of both media types even when only one is selected, so
            // folders holding only the other type still appear, with count 0.
            NPItemTypes npItemTypes = new NPItemTypes(false);            
            if (bUpdate == true)
            {
                npItemTypes[ENPItemTypes.Image] = m_FilterController.ItemTypes[ENPItemTypes.Image];
                npItemTypes[ENPItemTypes.Video] = m_FilterController.ItemTypes[ENPItemTypes.Video];
            }
            else
            {
                npItemTypes[ENPItemTypes.Image] = true;
                npItemTypes[ENPItemTypes.Video] = true;
            }
            // A false result means no item-type filter could be built. Every count is then set to
            // 0 without querying.
            bool bAddedItemTypeFilter = m_FilterController.GetItemTypeFilter(ref strFilter, npItemTypes);

            if (bAddedItemTypeFilter)
            {
                string strOrder = "";
                if (bUpdate == true || bFilterOnMedia)
                {
                    strOrder = "GROUP BY " + strFolderPath + " ";
                }

                strOrder = strOrder + "ORDER BY " + strFolderPath + " COLLATE LocaleAware_NoCase ASC";

                // The full run empties the dictionary before querying, so deleted folders
                // disappear.
                if (bUpdate == null || bUpdate == false)
                {
                    // Initial run - we need to clear the folder items dictionary.
                    m_ItemGroupsFolders.Clear();
                }

                MEnum items = DSUtils.DatastoreGet(strFields, strFilter, strOrder);
                // The update run zeroes every count before summing, so a folder with no matching
                // items ends at 0 but stays in the dictionary.
                if (bUpdate == true)
                {
                    // Update run - we keep the folder items dictionary and simply initialize the count to 0 before updating.
                    // Items that have 0 count are not going to be included in the item group.
                    foreach (NPItemGroup ig in m_ItemGroupsFolders.Values)
                    {
                        ig.ItemCount = 0;
                    }
                }

                foreach (MEnumProperty item in items)
                {
                    if (spDataLayerWorker.IsCancelled)
                    {
                        return;
                    }

                    // The path column is read under its field name; the count column under its
                    // aggregate expression.
                    string strPath = System.Convert.ToString(item["FolderPath", "http://www.nokia.com/Me2e/ns/datastore"]);
                    int nCount = 0; // Zero Items
                    if (bUpdate == true || bFilterOnMedia)
                    {
                        nCount = System.Convert.ToInt32(item[strCountAlias, "http://www.nokia.com/Me2e/ns/datastore"]);
                    }
                    // Paths shorter than three characters, such as a bare drive "C:", are skipped.
                    if (strPath != null &&
                        (strPath.Length >= 3)) //Don't add lone drives, e.g. c:
                    {
                        if (m_ItemGroupsFolders.ContainsKey(strPath))
                        {
                            m_ItemGroupsFolders[strPath].ItemCount += nCount;
                        }
                        else
                        {
                            m_ItemGroupsFolders.Add(CreateFolderItemGroup(strPath, nCount));
                        }
                    }
                }
            }
            else
            { //Query filter for folders cancelled
                foreach (NPItemGroup ig in m_ItemGroupsFolders.Values)
                {
                    ig.ItemCount = 0;
                }
            }

            // Update runs raise the updated-folders event; full runs raise the new-folders event,
            // then do the update run when only one media type is selected. Neither event is
            // checked for a handler.
            if (bUpdate != null && bUpdate == true)
            {
                OnUpdatedFoldersInternal(this, new NPNewItemGroupEventArgs(m_ItemGroupsFolders));
            }
            else
            {
                OnNewFoldersInternal(this, new NPNewItemGroupEventArgs(m_ItemGroupsFolders));
                if (!bFilterOnMedia)
                {
                    WorkerThreadGetFoldersImpl(spDataLayerWorker, true);
                }
            }
        }

        /// <summary>
        /// A null argument means a full run, true an update run.
        /// </summary>
        static void WorkerThreadGetFolders(NPDataLayer spDataLayer, NPDataLayerWorker spDataLayerWorker, Object objData)
        {
            spDataLayer.WorkerThreadGetFoldersImpl(spDataLayerWorker, (bool?)objData);
        }
        #endregion Folder Worker Methods

        #region Tag Worker Methods
        /// <summary>
        /// A full run rebuilds the location-tag groups from every item of type location tag, raises
        /// the new-tags event, and then calls itself in count-only mode.
        /// </summary>
        private void WorkerThreadGetLocationTagsImpl(NPDataLayerWorker spDataLayerWorker, bool? bUpdateOnly)
        {
            if (bUpdateOnly == true)
            {
                // Each tag's count is the number of links that point to it.
                GetLinkCounts(m_ItemGroupsLocationTags, "ToGUID", "FromGUID");
                OnUpdatedLocationTagsInternal(this, new NPNewItemGroupEventArgs(m_ItemGroupsLocationTags));
            }
            else
            {
                m_ItemGroupsLocationTags.Clear();

                string strFields = null;
                NPDataStoreUtils.AppendFieldname(ref strFields, "Item", "Title");
                NPDataStoreUtils.AppendFieldname(ref strFields, "LocationTag", "Type");

                string strFilter = string.Format("{0} = \"{1}\"",
                    NPDataStoreUtils.MakeFieldname("Item", "ItemType"),
                    MetadataStandards.mtsLocationTag);

                MEnum items = DSUtils.DatastoreGet(strFields, strFilter);

                foreach (MItem item in items)
                {
                    // Cancellation is checked only in the load loop, and only when a worker is
                    // given; the sync caller passes null.
                    if (spDataLayerWorker != null && spDataLayerWorker.IsCancelled)
                    {
                        return;
                    }
                    NPItemGroup ig = new NPItemGroup(item.GUID);
                    ig.Name = System.Convert.ToString(item.Properties["Title", MetadataStandards.me2eSchema]);
                    ig.SubType = System.Convert.ToInt32(item.Properties["Type", "http://www.nokia.com/nokiaphotos/ns/nokiaphotos"]);

                    m_ItemGroupsLocationTags.Add(ig);
                }
                OnNewLocationTagsInternal(this, new NPNewItemGroupEventArgs(m_ItemGroupsLocationTags));

                // The count-only recursion runs even after a cancelled load returns early? No: the
                // return above leaves before it, so a cancelled load raises neither event.
                WorkerThreadGetLocationTagsImpl(spDataLayerWorker, true);
            }
        }

        static void WorkerThreadGetLocationTags(NPDataLayer spDataLayer, NPDataLayerWorker spDataLayerWorker, Object objData)
        {
            spDataLayer.WorkerThreadGetLocationTagsImpl(spDataLayerWorker, (bool?)objData);
        }

        /// <summary>
        /// Same flow as the location tags, but names come from DSUtils.GetAll for the tag type;
        /// this worker never checks for cancellation.
        /// </summary>
        void WorkerThreadGetContentTagsImpl(NPDataLayerWorker spDataLayerWorker, bool? bUpdateOnly)
        {
            if (bUpdateOnly == true)
            {
                GetLinkCounts(m_ItemGroupsContentTags, "ToGUID", "FromGUID");
                OnUpdatedContentTagsInternal(this, new NPNewItemGroupEventArgs(m_ItemGroupsContentTags));
            }
            else
            {
                m_ItemGroupsContentTags.Clear();
                Convert(DSUtils.GetAll(MetadataStandards.mtsTag), m_ItemGroupsContentTags);
                OnNewContentTagsInternal(this, new NPNewItemGroupEventArgs(m_ItemGroupsContentTags));

                WorkerThreadGetContentTagsImpl(spDataLayerWorker, true);
            }
        }

        /// <summary>
        /// A null argument means a full load then counts; true recounts only.
        /// </summary>
        static void WorkerThreadGetContentTags(NPDataLayer spDataLayer, NPDataLayerWorker spDataLayerWorker, Object objData)
        {
            spDataLayer.WorkerThreadGetContentTagsImpl(spDataLayerWorker, (bool?)objData);
        }

        /// <summary>
        /// Formats the group keys into the IN list that MDataStoreUtils.GetGuidsForQuery produces.
        /// </summary>
        string GetGuidsForQuery(NPItemGroupDict itemGroups)
        {
            return MDataStoreUtils.GetGuidsForQuery(itemGroups.Keys);
        }

        /// <summary>
        /// Sets each group's count to the number of links whose strKey end equals its GUID, using
        /// one GROUP BY query over all keys.
        /// </summary>
        void GetLinkCounts(NPItemGroupDict itemGroups, string strKey, string strCount)
        {
            // An empty dictionary skips the query, which would otherwise carry an empty IN list.
            if (itemGroups.Count == 0)
            {
                return;
            }
            string strKeyField = NPDataStoreUtils.MakeFieldname("Link", strKey);
            string strCountField = NPDataStoreUtils.MakeFieldname("Link", strCount);

            string strCountFunction = "COUNT(" + strCountField + ")";
            string strFields = strKeyField + ", " + strCountFunction;
             
            // For keys {A, B} with three links to A, the query returns a single row, A with count
            // 3.
            string strFilter = strKeyField + " IN " + GetGuidsForQuery(itemGroups);              
            string strOrder = "GROUP BY " + strKeyField;
               
            Dictionary<string, int> calculatedCounts = new Dictionary<string,int>();
            MEnum items = DSUtils.DatastoreGet(strFields, strFilter, strOrder);
            foreach (MEnumProperty item in items)
            {
                calculatedCounts.Add(System.Convert.ToString(item[strKey, MetadataStandards.me2eSchema]), 
                    System.Convert.ToInt32(item[strCountFunction, MetadataStandards.me2eSchema]));
            }
            // Groups absent from the result, such as B above, keep their previous count instead of
            // dropping to 0.
            foreach (NPItemGroup ig in itemGroups.Values)
            {
                // Only the group's key is lowercased, so a match needs the returned key to be
                // lowercase already.
                if (calculatedCounts.ContainsKey(ig.UniqueId.ToLower()))
                {
                    ig.ItemCount = calculatedCounts[ig.UniqueId.ToLower()];
                }
            }
        }

        #endregion Tag Worker Methods

        #endregion Worker Threads

        #region Private Sync Helper Methods
        /// <summary>
        /// Builds a folder group whose key always ends in a backslash, and whose name is the last
        /// folder segment: "D:\Photos\Trip\" is named "Trip".
        /// </summary>
        private static NPItemGroup CreateFolderItemGroup(string strFolderPath, int nCount)
        {
            if (!(strFolderPath.EndsWith("\\")))
            {
                strFolderPath = strFolderPath + "\\";
            }
            NPItemGroup ig = new NPItemGroup(strFolderPath, nCount);

            // The trailing backslash is removed so that Path.GetFileName returns the last segment
            // rather than an empty string.
            strFolderPath = strFolderPath.Substring(0, strFolderPath.Length - 1);
            ig.Name = Path.GetFileName(strFolderPath);
            // A drive root gives an empty name: "c:\" becomes "c:", which has no file name, so the
            // name is "C:".
            if (ig.Name.Length == 0)
            {
                ig.Name = strFolderPath.ToUpper();
            }


            return ig;
        }

        /// <summary>
        /// Compares two GUID strings case-insensitively; returns false when either is null, even
        /// when both are.
        /// </summary>
        private static bool UniqueIDsEqual(string strGuid1, string strGuid2)
        {
            if (strGuid1 == null || strGuid2 == null)
            {
                return false;
            }

            return (strGuid1.ToLower() == strGuid2.ToLower());  
        }

        /// <summary>
        /// Adds one group per item, named by its Title, to resultList and returns that same list.
        /// The direct cast accepts a null title, but a non-string title throws.
        /// </summary>
        private static NPItemGroupDict Convert(MEnum fromList, NPItemGroupDict resultList)
        {
            foreach (MItem item in fromList)
            {
                NPItemGroup ig = new NPItemGroup(item.GUID);
                // No subtype is set, so every content tag built here keeps the default subtype.
                ig.Name = (string)item.Properties["Title", MetadataStandards.me2eSchema];
                resultList.Add(ig);
            }

            return resultList;
        }

        /// <summary>
        /// Adds longitude then latitude to the field list.
        /// </summary>
        private static void GetGeoFieldnames(ref string strFieldnames)
        {
            NPDataStoreUtils.AppendFieldname(ref strFieldnames, "GeoCoordinates", "long");
            NPDataStoreUtils.AppendFieldname(ref strFieldnames, "GeoCoordinates", "lat");
        }

        /// <summary>
        /// Builds the field list for item queries. Geo fields come first when bGeoOnly is true,
        /// last when it is null, and are left out when it is false. Timeline mode puts Title before
        /// FileMissing and adds favourites, time zone, size and message fields.
        /// </summary>
        private static string GetItemFieldnames(bool? bGeoOnly, bool bTimeline)
        {
            string strFieldnames = null;
            // Example: (true, false) gives long, lat, FileMissing, Title, ItemType, URI, the four
            // date fields, Orientation and AntiClockwiseRotationSteps.
            if (bGeoOnly == true)
            {
                GetGeoFieldnames(ref strFieldnames);
            }
            if (bTimeline)
            {
                NPDataStoreUtils.AppendFieldname(ref strFieldnames, "Item", "Title");
                NPDataStoreUtils.AppendFieldname(ref strFieldnames, "File", "FileMissing");
            }
            else
            {
                NPDataStoreUtils.AppendFieldname(ref strFieldnames, "File", "FileMissing");
                NPDataStoreUtils.AppendFieldname(ref strFieldnames, "Item", "Title");
            }
            NPDataStoreUtils.AppendFieldname(ref strFieldnames, "Item", "ItemType");
            NPDataStoreUtils.AppendFieldname(ref strFieldnames, "Item", "URI");
            NPDataStoreUtils.AppendFieldname(ref strFieldnames, "Item", "ImportDate");
            NPDataStoreUtils.AppendFieldname(ref strFieldnames, "Item", "CreationDate");
            NPDataStoreUtils.AppendFieldname(ref strFieldnames, "Item", "LastModifiedDate");
            NPDataStoreUtils.AppendFieldname(ref strFieldnames, "File", "FileModifiedDate");
            NPDataStoreUtils.AppendFieldname(ref strFieldnames, "Image", "Orientation");
            NPDataStoreUtils.AppendFieldname(ref strFieldnames, "NokiaPhotosItem", "AntiClockwiseRotationSteps");

            if (bTimeline)
            {
                NPDataStoreUtils.AppendFieldname(ref strFieldnames, "NokiaPhotosItem", "Favorite");
                NPDataStoreUtils.AppendFieldname(ref strFieldnames, "NokiaPhotosItem", "Timezone");
                NPDataStoreUtils.AppendFieldname(ref strFieldnames, "MediaItem", "Width");
                NPDataStoreUtils.AppendFieldname(ref strFieldnames, "MediaItem", "Height");
                NPDataStoreUtils.AppendFieldname(ref strFieldnames, "Message", "Received");
                NPDataStoreUtils.AppendFieldname(ref strFieldnames, "Message", "ToWhom");
                NPDataStoreUtils.AppendFieldname(ref strFieldnames, "Message", "Sender");
            }

            // Single-query mode needs the coordinates too, so that items can later be sorted into
            // the geo or non-geo list.
            if (bGeoOnly == null)
            {
                GetGeoFieldnames(ref strFieldnames);
            }

            return strFieldnames;
        }

        /// <summary>
        /// Maps the sort type to its field. Sort types not listed give null, and the paging helpers
        /// then add no hint bound and no ORDER BY.
        /// </summary>
        private static string GetHintFieldname(ENPSortTypes eSortType)
        {
            string strHintFieldname = null;

            switch (eSortType)
            {
                case ENPSortTypes.ImportDate:
                    strHintFieldname = NPDataStoreUtils.MakeFieldname("Item", "ImportDate");
                    break;                
                case ENPSortTypes.Description:
                    strHintFieldname = NPDataStoreUtils.MakeFieldname("Item", "Title");
                    break;
                case ENPSortTypes.CreationDate:
                    strHintFieldname = NPDataStoreUtils.MakeFieldname("Item", "CreationDate");
                    break;
            }
            return strHintFieldname;
        }

        /// <summary>
        /// Adds the hint bound to the main filter: &gt;= when ascending, &lt;= when descending.
        /// Without a hint, a field or a value, the main filter is returned unchanged.
        /// </summary>
        private static string GetOrderByFilter(bool bAscending, string strMainFilter, ENPSortTypes eSortType, object objHint)
        {
            try
            {
                if (objHint != null)
                {
                    string strHintField = GetHintFieldname(eSortType);
                    if (strHintField != null && strHintField.Length > 0)
                    {
                        // The bound includes the hint value itself, which is why UpdateHint moves
                        // dates by 1 ms and why repeated rows are removed through newCache.
                        string strComparitor = (bAscending) ? ">=" : "<=";

                        string strValue = null;
                        switch (eSortType)
                        {
                            case ENPSortTypes.ImportDate:
                            case ENPSortTypes.CreationDate:
                                // Dates are compared as OLE Automation numbers, formatted with "."
                                // as the decimal separator whatever the current culture, so 1.5
                                // never becomes "1,5".
                                NumberFormatInfo nfi = new NumberFormatInfo();
                                nfi.NumberDecimalSeparator = ".";
                                strValue = string.Format(nfi, "{0}", System.Convert.ToDateTime(objHint).ToOADate());
                                break;

                            case ENPSortTypes.Description:
                                // Titles are lowercased, their backslashes and double quotes
                                // escaped, and compared with the case-insensitive collation.
                                strValue = string.Format("\"{0}\" COLLATE LocaleAware_NoCase", System.Convert.ToString(objHint).ToLower().Replace(@"\", @"\\").Replace("\"", "\\\""));
                                break;
                        }
                        if (strValue != null && strValue.Length > 0)
                        {
                            // The bound is joined with AND only when a main filter exists, giving
                            // for example "<main> AND (<field> >= <value>)".
                            string strFilter = strMainFilter;
                            if (strFilter.Length > 0)
                            {
                                strFilter += " AND ";
                            }
                            strFilter += string.Format("({0} {1} {2})", strHintField, strComparitor, strValue);
                            return strFilter;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A hint that cannot be converted is logged as a warning, and the unbounded main
                // filter is returned.
                NPExceptionHelper.ProcessUnhandledExceptionLogOnlyWarning(ex);
            }

            return strMainFilter;
        }

        /// <summary>
        /// Passes offset -1, which adds no OFFSET.
        /// </summary>
        private static string GetOrderByClause(bool bAscending, int nBatchSize, ENPSortTypes eSortType)
        {
            return GetOrderByClause(bAscending, nBatchSize, -1, eSortType);
        }
        /// <summary>
        /// Example: CreationDate, descending, batch 750, offset 1500 gives " ORDER BY
        /// &lt;CreationDate field&gt; DESC LIMIT 750 OFFSET 1500". A sort type without a field
        /// gives only the LIMIT and OFFSET parts.
        /// </summary>
        private static string GetOrderByClause(bool bAscending, int nBatchSize, int nOffset, ENPSortTypes eSortType)
        {
            string strOrderBy = "";
            string strHintField = GetHintFieldname(eSortType);
            if (strHintField != null && strHintField.Length > 0)
            {
                strOrderBy += " ORDER BY " + strHintField;
                if (ENPSortTypes.Description == eSortType)
                {
                    strOrderBy += " COLLATE LocaleAware_NoCase";
                }

                if (bAscending)
                {
                    strOrderBy += " ASC";
                }
                else
                {
                    strOrderBy += " DESC";
                }
            }

            strOrderBy += string.Format(" LIMIT {0}", nBatchSize);
            // An offset of 0 or less adds no OFFSET.
            if (nOffset > 0)
            {
                strOrderBy += string.Format(" OFFSET {0}", nOffset);
            }


            return strOrderBy;
        }

        /// <summary>
        /// Reads the sort value of the batch's last item as the next hint. Date hints move 1 ms
        /// back when ascending and 1 ms forward when descending, so the next bound still includes
        /// that exact timestamp and rows sharing it are not lost.
        /// </summary>
        private static object UpdateHint(MItem item, ENPSortTypes eSortType, bool bAscending)
        {
            object objHint = null;

            switch (eSortType)
            {
                case ENPSortTypes.ImportDate:
                    objHint = item.Properties["ImportDate", "http://www.nokia.com/Me2e/ns/datastore"];
                    break;

                case ENPSortTypes.Description:
                    objHint = item.Properties["Title", MetadataStandards.me2eSchema];
                    break;

                case ENPSortTypes.CreationDate:
                    objHint = item.Properties["CreationDate", MetadataStandards.me2eSchema];
                    break;
            }

            // Title hints are not moved; the inclusive bound reads the last title again, and
            // newCache removes the repeat.
            switch (eSortType)
            {
                case ENPSortTypes.ImportDate:
                case ENPSortTypes.CreationDate:
                    DateTime tempDateTime = System.Convert.ToDateTime(objHint);
                    if (bAscending)
                    {
                        tempDateTime = tempDateTime.AddMilliseconds(-1.0);
                    }
                    else
                    {
                        tempDateTime = tempDateTime.AddMilliseconds(1.0);
                    }
                    objHint = tempDateTime;
                    break;
            }


            return objHint;
        }
        #endregion Private Sync Helper Methods
    }
}
