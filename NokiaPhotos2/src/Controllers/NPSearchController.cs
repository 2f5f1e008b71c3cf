/*
 * Keeps the search box's keyword suggestions and the keyword index in step with the data store,
 * and applies or clears the keyword filter on the content view. Data-store change batches arrive
 * through the list overloads of ItemAdded, ItemUpdated and ItemDeleted. They are filtered and
 * queued as tasks on an NPDSQueuedEventWorker created with this controller as its handler. The
 * DSItems members then pass each item to the single-item handlers, which reload visual items by
 * GUID and hand them to the keyword manager. Suggestion requests first start initialization on a
 * background thread. Each request is tagged with a fresh Guid so only the newest result is
 * forwarded through GetSuggestionCompleted. NPCalendarItem builds a one-line description from a
 * calendar entry's title and times.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;

using Nokia.MPlatform.MDataStore;
using Nokia.MPlatform.MItems;
using Nokia.NokiaPhotos;
using Nokia.NokiaPhotos.ClassLibrary;
using Nokia.NokiaPhotos.Controllers.DataStoreFilters;
using Nokia.NokiaPhotos.DataStoreLib;
using Nokia.NokiaPhotos.NPSearchLib;
using Nokia.NokiaPhotos.Controls;
using Nokia.NokiaPhotos.Utilities;
using Nokia.Photos;

using rt = System.Runtime.InteropServices;

namespace Nokia.NokiaPhotos.Controllers
{
    /// <summary>
    /// Serves as the autocomplete data source and as a data-store event handler; initialization is
    /// lazy and gated by MakeReady, and Dispose shuts down the queued worker.
    /// </summary>
    public class NPSearchController : IAutoCompleteBoxDataSource, INPDSEventHandler, IDisposable
    {

        #region Members
        INPKeywordManager m_KeywordManager;
        INPKeywordSearch m_KeywordSearch;
        /// <summary>
        /// Filter registered with the content controller's data-store filter; ClearSearch removes
        /// it and IsFiltered reports whether it is non-null.
        /// </summary>
        NPSearchFilter _filter;
        /// <summary>
        /// When true, the single-item ItemAdded, ItemUpdated and ItemDeleted handlers return at
        /// once, so queued batches reach the keyword manager only while this is false.
        /// </summary>
        bool _ignoreKeywordMgrMethodCalls;
        /// <summary>
        /// Option values captured by SetSearchTypes; NeedSearchTypeChanges compares them with the
        /// current options.
        /// </summary>
        bool _lastSearchCalendarEntries;
        bool _lastSearchPhonebookEntries;
        /// <summary>
        /// Guards creation, use and disposal of m_QueuedEventWorker, which happen on the init
        /// thread, the notifying thread and the disposing thread.
        /// </summary>
        readonly object m_QueuedEventWorkerLock = new object();
        /// <summary>
        /// Data store passed to Populate when reloading items; it is set in Init, which is why
        /// QueueWork waits for initialization before anything is queued.
        /// </summary>
        IMDataStore _ds;
        NPDSQueuedEventWorker m_QueuedEventWorker;

        /// <summary>
        /// Created from the global data stores and connection info on first access; code should go
        /// through this property, since the field may still be null.
        /// </summary>
        INPKeywordManager KeywordManager
        {
            get
            {
                if (m_KeywordManager == null)
                {
                    m_KeywordManager = NPKeywordMgrFactory.CreateKeywordManager(MDataStoreUtils.DataStore, MDataStoreUtils.KeywordDataStore, NPUIGlobals.ConnectionInfo);
                }
                return m_KeywordManager;
            }
        }

        INPKeywordSearch KeywordSearch
        {
            get
            {
                if (m_KeywordSearch == null)
                {
                    m_KeywordSearch = NPKeywordMgrFactory.CreateNPKeywordSuggestions(MDataStoreUtils.DataStore, MDataStoreUtils.KeywordDataStore, NPUIGlobals.ConnectionInfo);
                }
                return m_KeywordSearch;
            }
        }

        /// <summary>
        /// Set only after Init returns without throwing; GetSuggestionListAsync sends nothing while
        /// it is false.
        /// </summary>
        bool _isReady;
        /// <summary>
        /// Set when initialization starts and never cleared, so Init is attempted at most once per
        /// instance.
        /// </summary>
        bool _isInitializing;
        /// <summary>
        /// Signalled when Init finishes, whether it succeeded or threw, releasing callers blocked
        /// in MakeReady(false).
        /// </summary>
        readonly System.Threading.ManualResetEvent _initDone = new System.Threading.ManualResetEvent(false);
        NPCOMUtilityObjectsLib.INPConnectionInfo _conInfo;
        /// <summary>
        /// Token of the newest suggestion request; Guid.Empty until the first request is sent.
        /// </summary>
        Guid _currentGetState;

        #endregion

        #region Events
        #endregion

        #region Interface / API
        #endregion

        #region Implementation
        /// <summary>
        /// Only stores the connection info; no work happens until the first MakeReady. A null
        /// conInfo means MakeReady never starts Init and always returns false.
        /// </summary>
        public NPSearchController(NPCOMUtilityObjectsLib.INPConnectionInfo conInfo)
        {
            _conInfo = conInfo;
        }

        // Blocking
        bool MakeReady(bool async)
        {
            // Starts Init once, on a new thread when async is true or inline otherwise, and
            // returns whether initialization has completed successfully. With async true the call
            // returns at once, so the first GetSuggestionListAsync usually sees false and sends no
            // request.
            if (!_isReady && (_conInfo != null) && !_isInitializing)
            {
                _isInitializing = true;
                if (async)
                {
                    System.Threading.Thread t = new System.Threading.Thread(StartInit);
                    t.Start();
                }
                else
                {
                    StartInit();
                }
            }
            // A synchronous caller waits even if it did not start Init, so it cannot run ahead of
            // an initialization already running on the background thread.
            if (!async && _isInitializing)
            {
                _initDone.WaitOne();
            }
            return _isReady;
        }

        /// <summary>
        /// The finally block signals _initDone even when Init throws. Waiters are then released
        /// with _isReady still false, and since _isInitializing stays set, MakeReady does not start
        /// Init again.
        /// </summary>
        void StartInit()
        {
            try
            {
                Init(_conInfo);
                _isReady = true;
            }
            finally
            {
                _initDone.Set();
            }
        }

        /// <summary>
        /// Order matters: the completion handler is hooked before any request can be made, _ds is
        /// cached before queued tasks can reload items, and the worker is created under the lock so
        /// QueueWork and Dispose see either null or a complete worker.
        /// </summary>
        private void Init(NPCOMUtilityObjectsLib.INPConnectionInfo conInfo)
        {

            using (new NPPerformanceTimer("NPSearchController init."))
            {
                KeywordSearch.GetSuggestionListCompleted += kwSearch_GetSuggestionCompleted;

                _ds = MDataStoreUtils.DataStore;

                // init queued event worker
                lock (m_QueuedEventWorkerLock)
                    m_QueuedEventWorker = new NPDSQueuedEventWorker(this, System.Threading.ThreadPriority.Lowest, "_Search");

                SetSearchTypes();
            }
        }

        /// <summary>
        /// Builds the list of tag types the suggestion search leaves out. For example, with
        /// calendar search off, phonebook search on, and only images and videos enabled, the list
        /// holds CALENDARENTRY, AUDIO, SAVEDMUSICLIST and MESSAGE.
        /// </summary>
        private void SetSearchTypes()
        {
            _lastSearchCalendarEntries = NPUIGlobals.OptionsController.SearchCalendarEntries;
            _lastSearchPhonebookEntries = NPUIGlobals.OptionsController.SearchPhonebookEntries;
            List<int> list = new List<int>();
            if (NPUIGlobals.OptionsController.SearchCalendarEntries == false)
            {
                list.Add((int)NPContentTypeConstants.NP_TAGTYPE_CALENDARENTRY);
            }
            if (NPUIGlobals.OptionsController.SearchPhonebookEntries == false)
            {
                list.Add((int)NPContentTypeConstants.NP_TAGTYPE_CONTACT);
            }
            NPItemTypes itypes = NPUIGlobals.DataLayer.ItemTypes;
            if (itypes[ENPItemTypes.Images] == false)
            {
                list.Add((int)NPContentTypeConstants.NP_TAGTYPE_IMAGE);
            }
            if (itypes[ENPItemTypes.Videos] == false)
            {
                list.Add((int)NPContentTypeConstants.NP_TAGTYPE_VIDEO);
            }
            if (itypes[ENPItemTypes.Audio] == false)
            {
                list.Add((int)NPContentTypeConstants.NP_TAGTYPE_AUDIO);
            }
            // Saved music lists are excluded only when both music and recordings are off; either
            // one alone keeps them searchable.
            if (itypes[ENPItemTypes.Music] == false && itypes[ENPItemTypes.Recordings] == false)
            {
                list.Add((int)NPContentTypeConstants.NP_TAGTYPE_SAVEDMUSICLIST);
            }
            if (itypes[ENPItemTypes.Messages] == false)
            {
                list.Add((int)NPContentTypeConstants.NP_TAGTYPE_MESSAGE);
            }


            // The whole exclusion list is replaced on each call, so a type that is turned back on
            // becomes searchable again.
            KeywordSearch.ExcludeTypes = list;
        }
        /// <summary>
        /// Performs search on all Items
        /// </summary>        
        public void Search(string keywords)
        {
            // A repeated search with the same text does nothing; otherwise the keyword filter is
            // set, passing the text for both of SetFilter's value arguments.
            if (NPUIGlobals.DataLayer.Keywords != keywords)
            {
                NPDataLayerController.SetFilter(NPDataLayerController.EFilterType.Keywords, keywords, keywords);
            }
        }

        /// <summary>
        /// Clears the search.
        /// </summary>
        public void ClearSearch()
        {
            // With no filter set this is a no-op; otherwise the filter is removed, the field
            // cleared, and the main window told that filtering changed.
            if (_filter != null)
            {
                NPUIGlobals.ContentController.DatastoreFilter.RemoveFilter(_filter);
                _filter = null;
                NPUIGlobals.MainWindow.FilteringChanged();
            }
        }

        /// <summary>
        /// Determines whether this instance is filtered.
        /// </summary>
        /// <returns>
        /// 	<c>true</c> if this instance is filtered; otherwise, <c>false</c>.
        /// </returns>
        public bool IsFiltered()
        {
            return _filter != null;
        }

        // INPDSEventHandler Implementation

        public void ItemAdded(System.Collections.Generic.List<IMItem> items)
        {
            // These list overloads only queue the batch; the keyword work for each item happens
            // when the queued task is processed.
            QueueWork(items, ENPDSEventType.ItemsAdded);
        }

        public void ItemUpdated(System.Collections.Generic.List<IMItem> items)
        {
            QueueWork(items, ENPDSEventType.ItemsUpdated);
        }

        public void ItemDeleted(System.Collections.Generic.List<IMItem> items)
        {
            QueueWork(items, ENPDSEventType.ItemsDeleted);
        }

        public bool IgnoreKWManagerCalls
        {
            get
            {
                return _ignoreKeywordMgrMethodCalls;
            }
            set
            {
                _ignoreKeywordMgrMethodCalls = value;
            }
        }
        /// <summary>
        /// Nothing is requested until initialization has succeeded. Any outstanding request is
        /// cancelled and the new one gets a fresh Guid, so only its result passes
        /// kwSearch_GetSuggestionCompleted. Exclusion types are rebuilt first so option changes
        /// take effect, and the count argument is a fixed 20.
        /// </summary>
        public void GetSuggestionListAsync(string searchTxt)
        {
            if (MakeReady(true))
            {
                // Before the first request the token is Guid.Empty, and there is nothing to
                // cancel.
                if (Guid.Empty != _currentGetState)
                {
                    KeywordSearch.CancelAsync(_currentGetState);
                }
                _currentGetState = Guid.NewGuid();
                SetSearchTypes();
                KeywordSearch.GetSuggestionListAsync(searchTxt, 20, _currentGetState);
            }
        }

        public event AutoCompleteSuggestionsCompletedEventHandler GetSuggestionCompleted;

        #region Keyword Mgr methods ************************************************************************************
        /// <summary>
        /// A visual item is reloaded with all properties and added to the keyword index. A link
        /// causes the visual item at either end to be reloaded and re-indexed as an update. Other
        /// item types are ignored.
        /// </summary>
        public void ItemAdded(IMItem item)
        {
            if (IgnoreKWManagerCalls || item == null)
                return;
            if (NPCTHelper.Instance.IsSupportedVisualType(item))
            {
                // reload
                IMItem itemNew = NPUIGlobals.ContentController.Populate(item.GUID, "Item*", ENPDataStorePopulateFlags.All, _ds);
                // A null reload ends handling for this item.
                if (null == itemNew)
                {
                    return;
                }
                KeywordManager.ItemAdded(itemNew);
            }
            else if (NPCTHelper.IsLink(item))
            {
                // check if a tag is added or linked to a visual item -> update that visual item
                IMItem itemVisual = GetVisualItemInLink(item);
                if (itemVisual != null)
                {
                    // reload 
                    IMItem visItem = NPUIGlobals.ContentController.Populate(itemVisual.GUID, "Item", ENPDataStorePopulateFlags.All, _ds);
                    KeywordManager.ItemUpdated(visItem);
                }
            }
        }

        /// <summary>
        /// Three steps run in turn. A visual item is reloaded and re-indexed. A supported
        /// non-visual item re-indexes each visual item at the From end of links pointing to it.
        /// Then, for any item whose reloaded type is a tag or location tag, each visual item linked
        /// to that tag is re-indexed as well, so one visual item may be updated more than once.
        /// </summary>
        public void ItemUpdated(IMItem item)
        {
            if (IgnoreKWManagerCalls || item == null)
                return;
            if (NPCTHelper.Instance.IsSupportedVisualType(item))
            {
                // reload
                IMItem itemNew = NPUIGlobals.ContentController.Populate(item.GUID, "Item", ENPDataStorePopulateFlags.All, _ds);

                if (null == itemNew)
                {
                    return;
                }
                KeywordManager.ItemUpdated(itemNew);
            }
            else if (NPCTHelper.Instance.IsSupportedNonVisualType(item))
            {
                // find any link targeted at this tag.
                // Update any found visual items aswell
                IMEnum links = this.GetLinksWhereToGuidIs(item.GUID);
                // Replaces the link list with the items found at the From end of those links; the
                // result is null when there were no links.
                links = GetRelatedVisualItems(links);
                if (links != null)
                {
                    foreach (IMItem linkItem in links)
                    {
                        if (NPCTHelper.Instance.IsSupportedVisualType(linkItem))
                        {
                            // reload 
                            IMItem visItem = NPUIGlobals.ContentController.Populate(linkItem.GUID, "Item", ENPDataStorePopulateFlags.All, _ds);
                            KeywordManager.ItemUpdated(visItem);
                        }
                    }
                }
            }


            // update even visuals when some tag is updated..
            item = NPUIGlobals.ContentController.Populate(item.GUID, "Item", ENPDataStorePopulateFlags.All, _ds);
            // The item is reloaded here to read its ItemType in the MdE namespace; handling stops
            // if the reload returns null.
            if (null == item)
            {
                return;
            }
            string type = (string)item.Properties["ItemType", MPlatformConstants.MdENamespace];
            if ((type == MPlatformConstants.ContentTypes.TAG || type == MPlatformConstants.ContentTypes.LOCATIONTAG))
            {
                // Filter text in the data store's query language selecting items that link to the
                // tag item with this GUID; the GUID is placed between double quotes unchanged.
                string filter = "LINKS TO Item AS tagItem  WHERE (tagItem.GUID = \"" + item.GUID + "\")";
                IMEnum visualItems = NPUIGlobals.ContentController.GetItems("Item", filter, "", ENPViewTypeFilter.None, null);
                foreach (IMItem vitem in visualItems)
                {
                    if (NPCTHelper.Instance.IsSupportedVisualType(vitem))
                    {
                        // reload 
                        IMItem visItem = NPUIGlobals.ContentController.Populate(vitem.GUID, "Item", ENPDataStorePopulateFlags.All, _ds);
                        KeywordManager.ItemUpdated(visItem);
                    }
                }
            }

        }

        /// <summary>
        /// A deleted visual item goes to the keyword manager as received, without a reload. A
        /// deleted link re-indexes the visual item at either end. Other item types are ignored.
        /// </summary>
        public void ItemDeleted(IMItem item)
        {
            if (IgnoreKWManagerCalls || item == null)
                return;
            if (NPCTHelper.Instance.IsSupportedVisualType(item))
            {
                // verify possible current Tags
                KeywordManager.ItemDeleted(item);
            }
            else if (NPCTHelper.IsLink(item))
            {
                // check if a tag is removed from a link targeted to a visual item -> update that visual item

                IMItem itemVisual = GetVisualItemInLink(item);
                if (itemVisual != null)
                {
                    // reload 
                    IMItem visItem = NPUIGlobals.ContentController.Populate(itemVisual.GUID, "Item", ENPDataStorePopulateFlags.All, _ds);

                    KeywordManager.ItemUpdated(visItem);
                }
            }
        }
        #endregion Keyword Mgr methods ********************************************************************************

        #region Event Queuing and Work ********************************************************************************

        /// <summary>
        /// Waits for initialization so _ds and the worker exist before anything is queued. If the
        /// worker was never created, the batch is dropped at the null check below.
        /// </summary>
        void QueueWork(List<IMItem> items, ENPDSEventType type)
        {
            // Make sure keyword manager exists
            MakeReady(false);

            // Items flagged with a true NoEventHandling property in the non-stored namespace are
            // removed from the caller's list in place. The i-- keeps the index on the element that
            // shifted into the freed slot. For example, with [A, B, C] where B is flagged, i=1
            // removes B, i drops to 0, then i=1 checks C.
            if (items != null && items.Count > 0)
            {
                // optimize
                for (int i = 0; i < items.Count; i++)
                {
                    IMItem item = items[i];
                    // The key is checked first; only a present key whose value is true excludes
                    // the item.
                    if (item.Properties.KeyExists("NoEventHandling", MPlatformConstants.NokiaPhotosNamespaces.NOSTORE) && (bool)item.Properties["NoEventHandling", MPlatformConstants.NokiaPhotosNamespaces.NOSTORE])
                    {
                        items.RemoveAt(i);
                        i--;
                    }
                }

                // A batch in which every item is flagged queues nothing.
                if (items.Count > 0)
                {
                    // add the event and wake up the worker thread
                    NPDSQueuedEventWorker.DSEventWorkerTask task = new NPDSQueuedEventWorker.DSEventWorkerTask();
                    task.eventType = type;
                    // The task holds the same list object the caller passed in, already trimmed of
                    // flagged items.
                    task.items = items;
                    lock (m_QueuedEventWorkerLock)
                        if (m_QueuedEventWorker != null)
                            m_QueuedEventWorker.EnqueueTask(task);
                }
            }
        }
        #endregion Event Queuing and Work

        #region Helper Methods

        /// <summary>
        /// Fetches only Item.ItemType for the items whose GUID matches the link's ToGUID or
        /// FromGUID, using a filter of the form "{item type}.{GUID property} IN ("to","from")". It
        /// returns the first of those that is a supported visual type, or null. Callers use only
        /// its GUID and reload the full item.
        /// </summary>
        IMItem GetVisualItemInLink(IMItem link)
        {
            IMDataStore ds = MDataStoreUtils.DataStore;
            string filter = String.Format("{0}.{1} IN (\"{2}\",\"{3}\")",
            NPContentTypeConstants.ENPTypes.Item,
            NPContentTypeConstants.EItemProperties.GUID,
            Convert.ToString(link.Properties["ToGUID", MPlatformConstants.MdENamespace]),
            Convert.ToString(link.Properties["FromGUID", MPlatformConstants.MdENamespace]));
            IMEnum visualItems = ds.Get("Item.ItemType",
                filter, "");
            if (visualItems != null && visualItems.Count > 0)
            {
                foreach (IMItem item in visualItems)
                {
                    if (NPCTHelper.Instance.IsSupportedVisualType(item))
                    {
                        return item;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Builds one IN filter over the FromGUID of each link and fetches those items, of any
        /// type; callers check for visual types themselves. For a null or empty list it returns
        /// null. With links from g1 and g2 the filter ends in IN ("g1" ,"g2" ), because each GUID
        /// is followed by a quote, a space and a comma, and only the final comma is trimmed.
        /// </summary>
        IMEnum GetRelatedVisualItems(IMEnum links)
        {
            if (links != null && links.Count > 0)
            {
                IMDataStore ds = MDataStoreUtils.DataStore;
                StringBuilder filter = new StringBuilder(NPContentTypeConstants.ENPTypes.Item);
                filter.Append('.');
                filter.Append(NPContentTypeConstants.EItemProperties.GUID);
                filter.Append(" IN (");
                foreach (IMItem item in links)
                {
                    filter.Append('"');
                    filter.Append((string)item.Properties["FromGUID", MPlatformConstants.MdENamespace]);
                    filter.Append("\" ,");
                }
                if (filter[filter.Length - 1] == ',')  //to remove last char(,)
                {
                    filter.Remove(filter.Length - 1, 1);
                }
                filter.Append(')');

                return ds.Get(NPContentTypeConstants.ENPTypes.Item, filter.ToString(), "");
            }
            return null;
        }
        /// <summary>
        /// Fetches each link whose ToGUID equals guid; the value is placed between double quotes
        /// unchanged.
        /// </summary>
        IMEnum GetLinksWhereToGuidIs(string guid)
        {
            IMDataStore ds = MDataStoreUtils.DataStore;
            string filter = NPContentTypeConstants.ENPTypes.Link + "." + NPContentTypeConstants.ELinkProperties.ToGUID + @" = """ + guid + @"""";
            return ds.Get(NPContentTypeConstants.ENPTypes.Link, filter, "");
        }

        /// <summary>
        /// True when either the phonebook or the calendar search option differs from the value
        /// SetSearchTypes last captured.
        /// </summary>
        bool NeedSearchTypeChanges
        {
            get
            {
                return _lastSearchPhonebookEntries != NPUIGlobals.OptionsController.SearchPhonebookEntries ||
                    _lastSearchCalendarEntries != NPUIGlobals.OptionsController.SearchCalendarEntries;
            }
        }
        #endregion

        #region event handlers
        void kwSearch_GetSuggestionCompleted(object sender, GetSuggestionListCompletedEventArgs e)
        {
            // Results from superseded or cancelled requests are dropped by comparing their Guid
            // with _currentGetState. UserState is cast to Guid, which matches how
            // GetSuggestionListAsync issues every request.
            if (_currentGetState == (Guid)e.UserState && !e.Cancelled && GetSuggestionCompleted != null)
            {
                // The keyword search result, error, cancel flag and token are rewrapped unchanged
                // in the autocomplete event args.
                AutoCompleteSuggestionsCompletedEventArgs ev = new AutoCompleteSuggestionsCompletedEventArgs(e.Result, e.Error, e.Cancelled, e.UserState);
                GetSuggestionCompleted(this, ev);
            }
        }
        #endregion

        #endregion

        #region ** Property changed related ***

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        #region ** INPDSEventHandler Members

        /// <summary>
        /// Per-item fan-out for a processed batch; each item goes through the single-item handler,
        /// which also applies the IgnoreKWManagerCalls check and the null check.
        /// </summary>
        public void DSItemsAdded(List<IMItem> items)
        {
            foreach (IMItem item in items)
            {
                this.ItemAdded(item);
            }
        }

        public void DSItemsDeleted(List<IMItem> items)
        {
            foreach (IMItem item in items)
            {
                this.ItemDeleted(item);
            }
        }

        public void DSItemsUpdated(List<IMItem> items)
        {
            foreach (IMItem item in items)
            {
                this.ItemUpdated(item);
            }
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Takes the lock used by QueueWork, so once this returns, later batches find the worker
        /// null and are not queued.
        /// </summary>
        public void Dispose()
        {
            lock (m_QueuedEventWorkerLock)
            {
                if (m_QueuedEventWorker != null)
                {
                    m_QueuedEventWorker.Dispose();
                    m_QueuedEventWorker = null;
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// Holds a calendar entry's type, title and start and end times, with the times kept as
    /// preformatted strings.
    /// </summary>
    public class NPCalendarItem
    {
        #region Properties
        /// <summary>
        /// Get/Set the type of item. 
        /// </summary>
        public int Type { get; set; }

        /// <summary>
        /// Get/Set the item start time.
        /// </summary>
        public string StartTime { get; set; }

        /// <summary>
        /// Get/Set the item end time.
        /// </summary>
        public string EndTime { get; set; }

        /// <summary>
        /// Get/Set the item title.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Joins the non-empty parts as "Title Start - End", skipping missing parts without
        /// adjusting the separators. For example, Title "Meeting" with StartTime "10:00" and no
        /// EndTime gives "Meeting 10:00", while no Title with the same start gives " 10:00".
        /// </summary>
        public string Description
        {
            get
            {
                string descriptionString = "";

                if (null != Title && Title.Length > 0)
                {
                    descriptionString += Title;
                }

                if (null != StartTime && StartTime.Length > 0)
                {
                    descriptionString += " " + StartTime;
                }

                if (null != EndTime && EndTime.Length > 0)
                {
                    descriptionString += " - " + EndTime;
                }

                return descriptionString;
            }
        }

        #endregion Properties
    }
}
