/*
 * Serves as the application's gateway to the media data store. It builds query strings and merges
 * in the active view filters from NPDatastoreFilterHost. It runs get, add, update and remove calls
 * against the store passed in or, when that is null, the current view's store. Deletion runs on a
 * BackgroundWorker that sends files to the Recycle Bin through SHFileOperation, deletes the items
 * with their album links, then raises DeleteDoneEvent on the UI dispatcher captured in Init. Store
 * change events are converted, buffered for a short timer or an explicit batch, grouped by type
 * and queued to an NPDSQueuedEventWorker created with this controller as its handler. Init must
 * run before any query or event handling.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Interop;
using System.Xml.Serialization;
using MapWrapper;
using Nokia.MPlatform.MDataStore;
using Nokia.MPlatform.MItems;
using Nokia.MPlatform.MTranscodeServer;
using Nokia.MPlatform.MTransfer;
using Nokia.NokiaPhotos.Controllers.DataStoreFilters;
using Nokia.NokiaPhotos.DataStoreLib;
using Nokia.NokiaPhotos.Dialogs;
using Nokia.NokiaPhotos.ClassLibrary;
using Nokia.NokiaPhotos.NPResources;
using Nokia.NokiaPhotos.NPSyncLib;
using Nokia.NokiaPhotos.Slideshow;
using Nokia.NokiaPhotos.Utilities;
using Nokia.PCFramework.UI.Windows;
using Nokia.NokiaPhotos.Controls;
using Timer = System.Timers.Timer;

namespace Nokia.NokiaPhotos.Controllers
{
    public partial class NPContentController : IDisposable, INPDSEventHandler
    {
        /// <summary>
        /// Bundles everything worker_DoWork needs into the single argument that
        /// BackgroundWorker.RunWorkerAsync accepts, because DoWork runs on a pool thread and reads
        /// nothing else from the caller.
        /// </summary>
        private class WorkerParams
        {
            /// <summary>
            /// Paths to send to the Recycle Bin; empty when the removal only drops items from the
            /// store.
            /// </summary>
            private List<string> _fileNames;
            /// <summary>
            /// The items to delete from the store, already extended with their album links.
            /// </summary>
            private IMEnum _items;
            private IMDataStore _ds;

            public WorkerParams(List<string> filenames, IMEnum items, IMDataStore ds)
            {
                _items = items;
                _fileNames = filenames;
                _ds = ds;
            }

            public List<string> FileNames
            {
                get { return _fileNames; }
            }

            public IMEnum Items
            {
                get { return _items; }
            }

            public IMDataStore DS
            {
                get { return _ds; }
            }
        }

        /// <summary>
        /// Guards pendingEvents, which the data store event thread, the timer thread and
        /// BatchOperationEnds all touch.
        /// </summary>
        private object batchOperationLocker = new object();
        /// <summary>
        /// Guards m_QueuedEventWorker so it is not enqueued to while DeInitializeDSEventListening
        /// disposes and nulls it.
        /// </summary>
        private object m_QueuedEventWorkerLock = new object();

        private const uint WM_CLOSE = 0x0010;

        /// <summary>
        /// Returns 0 when no top-level window has the given title; worker_RunWorkerCompleted uses
        /// this to find the note to close.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern int FindWindow(string strclassName, string strWindowName);

        [DllImport("user32.dll", EntryPoint = "SendMessage", CharSet = CharSet.Ansi)]
        private static extern IntPtr SendMessage(IntPtr hWnd, uint Msg,
            IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Managed layout of the Win32 SHFILEOPSTRUCT passed by reference to SHFileOperation; the
        /// field order and types must match the native structure.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct SHFILEOPSTRUCT
        {
            public IntPtr hwnd;            // HWND
            public uint wFunc; // UINT
            /// <summary>
            /// Must point to a list of paths ending in two null characters, which RecycleItems
            /// appends before calling Recycle.
            /// </summary>
            public IntPtr pFrom;     // Ptr
            public IntPtr pTo;       // Ptr
            /// <summary>
            /// 16 bits wide, so every FOF_ flag combined in Recycle must fit below 0x10000.
            /// </summary>
            public UInt16 fFlags;
            public int fAnyOperationsAborted;
            public IntPtr
            hNameMappings;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string lpszProgressTitle;
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        public static extern int SHFileOperation(ref SHFILEOPSTRUCT lpFileOp);

        public delegate void DeleteDoneDelegate();

        public delegate void NoParamDelegate();

        /// <summary>
        /// Fires on a thread-pool thread, not the UI thread, which is why the pending event list is
        /// locked.
        /// </summary>
        private Timer timer = new Timer();

        private const int FO_DELETE = 3;
        /// <summary>
        /// With FO_DELETE this moves the file to the Recycle Bin instead of deleting it
        /// permanently.
        /// </summary>
        private const int FOF_ALLOWUNDO = 0x40;
        private const int FOF_NOCONFIRMATION = 0x0010;
        private const int FOF_NORECURSION = 0x1000;
        private const int FOF_NOERRORUI = 0x0400;
        /// <summary>
        /// Timer interval in milliseconds: item events arriving after the first one of a burst are
        /// collected for this long and then flushed together.
        /// </summary>
        private const int EVENTHANDLING_QUEUE_TIME = 400;

        private NPDatastoreFilterHost filterHost;
        /// <summary>
        /// Set by OnFilterChanged when filters are added, removed or cleared, and reset after every
        /// GetItems or GetItemCount query.
        /// </summary>
        private bool filtersChanged = false;

        private bool orderChanged = false;

        private Dictionary<string, NPObject> _npobjects;

        private MDataStoreClass _datastore;
        private Dispatcher uiDispatcher;

        private NPSearchController _searchController;
        public bool IsReady
        {
            get { return _isReady; }
        }

        /// <summary>
        /// Created lazily on first access and only once connection info exists; until then this
        /// returns null.
        /// </summary>
        public NPSearchController SearchController
        {
            get
            {
                if (_searchController == null && NPUIGlobals.ConnectionInfo != null)
                {
                    _searchController = new NPSearchController(NPUIGlobals.ConnectionInfo);
                }
                return _searchController;
            }
        }

        /// <summary>
        /// Always registered with filterHost in Init, so its conditions are part of every filtered
        /// query.
        /// </summary>
        private NPItemTypeFilter itemTypeFilter;
        public NPItemTypeFilter ItemTypeFilter
        {
            get { return itemTypeFilter; }
        }

        private bool _isReady = false;

        /// <summary>
        /// While true, HandleItemEvent buffers every event in pendingEvents until
        /// BatchOperationEnds flushes them.
        /// </summary>
        private bool batchOperation = false;
        /// <summary>
        /// True while datastore_OnEvent is subscribed; also decides whether ObjectDisposedException
        /// from event handling is logged.
        /// </summary>
        private bool _eventHandling = false;
        /// <summary>
        /// Events waiting to be grouped and queued, each tagged with its event type; replaced, not
        /// cleared, when flushed so readers never see a list being emptied.
        /// </summary>
        private List<IMItem> pendingEvents = new List<IMItem>();

        public NPDatastoreFilterHost DatastoreFilter
        {
            get { return filterHost; }
        }

        public Dictionary<string, NPObject> NPObjects
        {
            get { return _npobjects; }
        }

        /// <summary>
        /// Construction does nothing; Init must be called before queries or event handling work.
        /// </summary>
        public NPContentController()
        {
        }

        public void Init()
        {
            // Captured here so that background threads (delete worker, recycle failures) can post
            // back to the thread that called Init.
            uiDispatcher = Dispatcher.CurrentDispatcher;

            // init filters
            filterHost = new NPDatastoreFilterHost();
            filterHost.PropertyChanged += new PropertyChangedEventHandler(OnFilterChanged);
            itemTypeFilter = new NPItemTypeFilter();
            filterHost.AddFilter(itemTypeFilter);

            // System albums are created before the store reference is taken and before events are
            // subscribed, so their creation is not seen as item events by this controller.
            MDataStoreUtils.CreateSystemAlbums(NPResourceUtilities.GetUIString("IDS_MAIN_TAB_FAVOURITES"), NPResourceUtilities.GetUIString("IDS_LATEST_IMAGES_AND_VIDEOS"));

            // Must be assigned before InitializeDSEventListening; StartEventHandling silently
            // skips subscribing while _datastore is null.
            _datastore = (MDataStoreClass)MDataStoreUtils.DataStore;

            InitializeDSEventListening();

            _isReady = true;
        }

        /// <summary>
        /// Returns objects in the order of the guids list, not store order: for guids [B, A] the
        /// result is B then A. A GUID not found is skipped, and a GUID listed twice yields two
        /// objects. Empty guids returns an empty collection without querying.
        /// </summary>
        public ObservableCollection<NPObject> GetSortedNPObjects(String properties, List<string> guids, String query, IMDataStore datastore)
        {
            ObservableCollection<NPObject> items = new ObservableCollection<NPObject>();

            if (guids.Count > 0)
            {
                StringBuilder sb = new StringBuilder("Item");
                sb.Append(".");
                sb.Append("GUID");
                sb.Append(" in ");
                sb.Append(MDataStoreUtils.GetGuidsForQuery(guids));
                if (null != query && query.Length > 0)
                {
                    sb.Append(" AND ");
                    sb.Append(query);
                }

                // ENPViewTypeFilter.None keeps view filters out, so only the GUID list and the
                // caller's query restrict the result.
                IMEnum result = GetItems(properties, sb.ToString(), "", ENPViewTypeFilter.None, datastore);

                foreach (string guid in guids)
                {
                    foreach (IMItem resultItem in result)
                    {
                        if (guid == resultItem.GUID)
                        {
                            // Cleared so freshly loaded items do not look modified to later update
                            // logic.
                            resultItem.Changed = false;
                            items.Add(new NPObject(resultItem));
                        }
                    }
                }
            }

            return items;
        }

        /// <summary>
        /// Runs GetItems with the view's filters and wraps each result item in an NPObject,
        /// resetting its Changed flag first.
        /// </summary>
        public ObservableCollection<NPObject> GetNPObjects(String properties, String query, String orderby, ENPViewTypeFilter viewType, IMDataStore datastore)
        {
            ObservableCollection<NPObject> items = new ObservableCollection<NPObject>();

            IMEnum result = GetItems(properties, query, orderby, viewType, datastore);
            foreach (IMItem resultItem in result)
            {
                resultItem.Changed = false;
                items.Add(new NPObject(resultItem));
            }

            return items;
        }

        /// <summary>
        /// Builds the query from the current UI selection and applies the current view's filters;
        /// an empty selection returns an empty collection without querying.
        /// </summary>
        public ObservableCollection<NPObject> GetSelectedNPObjects(String properties, IMDataStore ds)
        {
            List<string> list = NPUIGlobals.GetCurrentSelection();

            if (list.Count > 0)
            {
                StringBuilder sb = new StringBuilder("Item");
                sb.Append(".");
                sb.Append("GUID");
                sb.Append(" in ");
                sb.Append(MDataStoreUtils.GetGuidsForQuery(list));

                return GetNPObjects(properties, sb.ToString(), "", NPDatastoreFilterHost.NPViewTypeToNPViewTypeFilter(NPUIGlobals.CurrentViewType), ds);
            }

            return new ObservableCollection<NPObject>();
        }

        /// <summary>
        /// Unlike the two-argument overload, this queries even when the selection is empty, and
        /// ANDs the extra query after the GUID condition.
        /// </summary>
        public ObservableCollection<NPObject> GetSelectedNPObjects(String properties, String query, IMDataStore ds)
        {
            StringBuilder sb = new StringBuilder("Item");
            sb.Append(".");
            sb.Append("GUID");
            sb.Append(" in ");
            sb.Append(MDataStoreUtils.GetGuidsForQuery(NPUIGlobals.GetCurrentSelection()));
            if (null != query && query.Length > 0)
            {
                sb.Append(" AND ");
                sb.Append(query);
            }

            return GetNPObjects(properties, sb.ToString(), "", NPDatastoreFilterHost.NPViewTypeToNPViewTypeFilter(NPUIGlobals.CurrentViewType), ds);
        }

        /// <summary>
        /// Finds albums that link to any of the given items. Any exception is swallowed and the
        /// GUIDs collected so far, possibly none, are returned.
        /// </summary>
        public List<string> GetGUIDsFromAlbumsContainingItems(List<string> GUIDs, IMDataStore ds)
        {
            List<string> AlbumGuids = new List<string>();
            try
            {
                // The {0} placeholder survives MakeLinksToQuery and is filled with the GUID list
                // on the next line.
                String query = MDataStoreUtils.MakeLinksToQuery("Item", "myitem", "myitem.GUID in {0}");
                query = string.Format(query, MDataStoreUtils.GetGuidsForQuery(GUIDs));

                IMEnum result = GetItems("Album", query, "", ENPViewTypeFilter.None, ds);
                foreach (MItem item in result)
                {
                    AlbumGuids.Add(item.GUID);
                }
            }
            catch (Exception) { }

            return AlbumGuids;
        }

        /// <summary>
        /// Counts items of itemtype matching the query plus the view's filters; a null datastore
        /// means the current view's store. Unlike GetItems, StackViewer counts as a filtered view
        /// here.
        /// </summary>
        public int GetItemCount(String itemtype, String query, String orderby, ENPViewTypeFilter viewType, IMDataStore datastore)
        {
            IMDataStore ds = datastore != null ? datastore : GetCurrentDS();
            int count = 0;

            // pre-process
            string properties = "COUNT(" + itemtype + ".GUID)";
            // The caller's query is kept as the tail; the filter query is placed in front of it.
            string qs = query;
            bool contextEnabled = viewType != ENPViewTypeFilter.None;
            string s;
            if (contextEnabled)
            {
                s = this.filterHost.GetSelections(viewType);
                if (s.Length > 0)
                {
                    // Filter selections are added to the COUNT expression because filter queries
                    // may refer to them.
                    properties = properties + ", " + s;
                }

                s = this.filterHost.GetQuery(viewType);
                if (s.Length > 0)
                {
                    s = s.Trim();
                }

                if (s.Length > 0)
                {
                    if (qs != null && qs.Length > 0)
                    {
                        s = s + " AND ";
                        // Example: query "Item.Type = 1" with filter query "X" becomes "X AND
                        // Item.Type = 1".
                        qs = qs.Insert(0, s);
                    }
                    else
                    {
                        qs = s;
                    }
                }
            }

            // The sort order is passed only when view filters are active.
            IMEnum result = ds.Get(properties, qs, contextEnabled ? orderby : "");

            // The first property of the result holds the count; if it has several values the last
            // one wins.
            IMEnumProperty countProperty = (IMEnumProperty)result[0];
            foreach (IMProperty prop in countProperty)
            {
                count = Convert.ToInt32(prop.Value);
            }

            // Resetting these marks the current filter and order state as consumed by this query.
            orderChanged = false;
            filtersChanged = false;
            return count;
        }

        /// <summary>
        /// Runs a store query with view filters merged in for every view type except None and
        /// StackViewer. StackViewer skips filters but keeps the caller's sort order; None drops the
        /// sort order too.
        /// </summary>
        public IMEnum GetItems(String properties, String query, String orderby, ENPViewTypeFilter viewType, IMDataStore ds)
        {
            IMDataStore datastore = ds != null ? ds : GetCurrentDS();
            IMEnum result = null;

            // pre-process
            string propQuery = properties;
            string dbQuery = query;
            // StackViewer is excluded so stacks show their own contents without the view's
            // filters.
            bool contextEnabled = viewType != ENPViewTypeFilter.None && viewType != ENPViewTypeFilter.StackViewer;
            if (contextEnabled)
            {
                //pre-process properties
                string selectProps = this.filterHost.GetSelections(viewType);
                if (selectProps.Length > 0)
                {
                    // Extra columns required by the filters are appended to the requested
                    // properties.
                    propQuery = propQuery + ", " + selectProps;
                }
                
                //pre-process query
                string filterQuery = this.filterHost.GetQuery(viewType);
                if (filterQuery.Length > 0)
                {
                    // Trimmed before the second length test so a filter query of only spaces
                    // counts as empty.
                    filterQuery = filterQuery.Trim();
                }

                if (filterQuery.Length > 0)
                {
                    if (dbQuery != null && dbQuery.Length > 0)
                    {
                        filterQuery = filterQuery + " AND ";
                        // Example: dbQuery "Item.GUID in (...)" and filter "A" give "A AND
                        // Item.GUID in (...)".
                        dbQuery = dbQuery.Insert(0, filterQuery);
                    }
                    else
                    {
                        dbQuery = filterQuery;
                    }
                }
            }

            // Only an active filter context or StackViewer keeps the order clause.
            result = datastore.Get(propQuery, dbQuery, contextEnabled || viewType == ENPViewTypeFilter.StackViewer ? orderby : "");
            orderChanged = false;
            filtersChanged = false;
            return result;
        }

        public void UpdateItem(NPObject item, IMDataStore ds)
        {
            UpdateItem(item.Item, ds);
        }

        /// <summary>
        /// Writes the item back with flags 0; a null item is ignored, a null ds means the current
        /// view's store.
        /// </summary>
        public void UpdateItem(IMItem item, IMDataStore ds)
        {
            if (item != null)
            {
                IMDataStore datastore = ds != null ? ds : GetCurrentDS();
                datastore.Update(item, 0);
            }
        }

        public void UpdateItems(IMEnum items, IMDataStore ds)
        {
            UpdateItems(items, 0, ds);
        }

        /// <summary>
        /// Null or empty enumerations are ignored so no empty update reaches the store.
        /// </summary>
        public void UpdateItems(IMEnum items, EMDataStoreUpdateFlags flags, IMDataStore ds)
        {
            if (null != items && items.Count > 0)
            {
                IMDataStore datastore = ds != null ? ds : GetCurrentDS();
                datastore.Update(items, (int)flags);
            }
        }

        public void RemoveItems(IMEnum items, IMDataStore ds)
        {
            RemoveItems(items, ds, false);
        }

        /// <summary>
        /// Items that will be deleted from disk need their URI, so they are reloaded with Item.URI
        /// first; plain removal skips that lookup.
        /// </summary>
        public void RemoveItems(IMEnum items, IMDataStore ds, bool deleteFromDisk)
        {
            if (deleteFromDisk)
            {
                items = MDataStoreUtils.PopulateItems(items, "Item.URI", ds);
            }
            RemoveItemsWithoutPopulate(items, ds, deleteFromDisk);
        }

        /// <summary>
        /// Starts an asynchronous removal and then shows a modal note; the note is shown after
        /// RunWorkerAsync, so the delete runs while the UI thread waits in it. The view's selection
        /// is cleared even when there is nothing to remove.
        /// </summary>
        public void RemoveItemsWithoutPopulate(IMEnum items, IMDataStore ds, bool deleteFromDisk)
        {
            GC.Collect();
            IMDataStore datastore = ds != null ? ds : GetCurrentDS();
            List<string> fileNames = new List<string>();

            NPUIGlobals.CurrentView.ClearSelection();

            if (null == items || items.Count == 0)
            {
                return;
            }

            if (deleteFromDisk)
            {
                // collect all the file names for recycle
                foreach (IMItem item in items)
                {
                    // Reads the URI loaded by RemoveItems; items with an empty URI have no file
                    // and are left out of the recycle list.
                    string fileName = (string)item.Properties["URI", DataStoreConstants.NativeDS];

                    if (fileName != "")
                    {
                        fileNames.Add(fileName);
                    }
                }
            }

            // collect all album links
            IMEnum albumsItems = MDataStoreUtils.GetAlbumLinks(items, datastore);
            // Album links are deleted together with the items so no album keeps pointing at a
            // removed item.
            items.AddAll(albumsItems);

            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += new DoWorkEventHandler(worker_DoWork);
            worker.WorkerReportsProgress = false;
            worker.WorkerSupportsCancellation = false;
            // Completion closes the note and raises DeleteDoneEvent on the UI thread.
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);

            // call delete in worker thread
            WorkerParams argu = new WorkerParams(fileNames, items, datastore);
            worker.RunWorkerAsync(argu);

            if (deleteFromDisk)
            {
                NPInformationNote.ShowModalWithoutFade(NPResourceUtilities.GetUIString("IDS_DELETING"));
            }
            else
            {
                NPInformationNote.ShowModalWithoutFade(NPResourceUtilities.GetUIString("IDS_REMOVING"));
            }
        }

        public void RemoveItems(List<string> guids, IMDataStore ds, bool deleteFromDisk)
        {
            RemoveItems(guids, ds, deleteFromDisk, false);
        }

        /// <summary>
        /// Builds placeholder items carrying only a GUID. With noPopulate they go straight to
        /// removal, otherwise they are first reloaded with their URI when the files are to be
        /// deleted.
        /// </summary>
        public void RemoveItems(List<string> guids, IMDataStore ds, bool deleteFromDisk, bool noPopulate)
        {
            if (guids != null)
            {
                IMEnum items = new MEnumClass();
                foreach (string guid in guids)
                {
                    IMItem item = new MItemClass();
                    item.GUID = guid;
                    items.Add(item);
                }

                if (noPopulate)
                {
                    RemoveItemsWithoutPopulate(items, ds, deleteFromDisk);
                }
                else
                {
                    RemoveItems(items, ds, deleteFromDisk);
                }
            }
        }

        public void AddItem(IMItem item, int flags, IMDataStore ds)
        {
            if (null != item)
            {
                IMDataStore datastore = ds != null ? ds : GetCurrentDS();
                datastore.Add(item, flags);
            }
        }

        public void AddItems(IMEnum items, int flags, IMDataStore ds)
        {
            if (null != items && items.Count > 0)
            {
                IMDataStore datastore = ds != null ? ds : GetCurrentDS();
                datastore.Add(items, flags);
            }
        }

        /// <summary>
        /// Loads the item by GUID and type, then attaches its context items, as selected by flags,
        /// under the no-store namespace.
        /// </summary>
        public IMItem Populate(string guid, string itemType, ENPDataStorePopulateFlags flags, IMDataStore ds)
        {
            IMItem item = MDataStoreUtils.PopulateItem(guid, itemType, ds);
            MDataStoreUtils.PopulateContextItems(item, flags, AppConstants.NPNamespaceURI_NoStore, ds);

            return item;
        }

        /// <summary>
        /// Same as the GUID overload but starts from an existing item; returns the populated item
        /// from MDataStoreUtils, not necessarily the one passed in.
        /// </summary>
        public IMItem Populate(IMItem item, string itemType, ENPDataStorePopulateFlags flags, IMDataStore ds)
        {
            IMItem item_ = MDataStoreUtils.PopulateItem(item, itemType, ds);
            MDataStoreUtils.PopulateContextItems(item_, flags, AppConstants.NPNamespaceURI_NoStore, ds);
            return item_;
        }

        /// <summary>
        /// Returns items whose import or creation date, chosen by the current view order, lies in
        /// the inclusive range, sorted ascending. Reversed bounds are swapped, so (March, January)
        /// acts like (January, March).
        /// </summary>
        public IMEnum LoadObjects(DateTime startDt, DateTime endDt, bool guidsOnly)
        {
            // Dates are compared as OLE Automation day numbers, the form the query stores dates
            // in.
            double startdoub = startDt.ToOADate();
            double enddoub = endDt.ToOADate();
            double lower;

            if (startdoub > enddoub)
            {
                lower = startdoub;
                startdoub = enddoub;
                enddoub = lower;
            }

            string orderBy = "";
            string lookup;
            if (NPUIGlobals.ViewOrder == ENPGetObjectFlags.CompareImportDate)
            {
                lookup = "ImportDate";
                orderBy = @"Order By Item.ImportDate asc";
            }
            else
            {
                lookup = "CreationDate";
                orderBy = @"Order By Item.CreationDate asc";
            }

            // The round-trip format with the invariant culture gives an exact value with a dot
            // decimal separator, whatever the user's locale.
            string queryCreateDate = "Item." + lookup + " >= " + startdoub.ToString("r", CultureInfo.CreateSpecificCulture(""))
                + " AND Item." + lookup + " <= " + enddoub.ToString("r", CultureInfo.CreateSpecificCulture(""));

            //get objects 
            return GetItems("Item" + (guidsOnly ? ".GUID" : ""), queryCreateDate, orderBy, ENPViewTypeFilter.Timeline, MDataStoreUtils.DataStore);
        }

        /// <summary>
        /// Returns the run of items from the first occurrence of either GUID through the next
        /// occurrence of either, inclusive, in the order of objects. Example: objects A B C D with
        /// guid1 = C and guid2 = A gives A B C. When both GUIDs are equal, the start item also ends
        /// the run, giving just that item.
        /// </summary>
        public IMEnum GetBetweenGuids(string guid1, string guid2, IMEnum objects)
        {
            IMEnum result = new MEnumClass();
            bool _started = false;

            int count = objects.Count;
            for (int i = 0; i < count; i++)
            {
                IMItem item = (IMItem)objects[i];
                bool isEnd = false;

                if (!_started)
                {
                    if ((item.GUID == guid1) || (item.GUID == guid2))
                    {
                        _started = true;
                        // Marks the start item so it is not also treated as the end of the run
                        // unless both GUIDs are the same.
                        isEnd = true;
                    }
                }
                if (_started)
                {
                    result.Add(item);
                }
                // After the run ends, a later match starts a new run, so repeated GUIDs in objects
                // can add more ranges.
                if (_started && (!isEnd || guid1 == guid2))
                {
                    if ((item.GUID == guid1) || (item.GUID == guid2))
                    {
                        _started = false;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Looks the item up by GUID in the main store and returns its date as chosen by the
        /// current view order.
        /// </summary>
        public DateTime GetObjectDate(string guid)
        {
            string query = "Item.GUID in (\"" + guid + "\")";
            IMEnum objects = MDataStoreUtils.DataStore.Get("NokiaPhotosItem", query);

            return GetObjectDate((IMItem)objects[0]);
        }

        /// <summary>
        /// ImportDate is used only when the view is ordered by import date and the item has it;
        /// otherwise CreationDate; a null item or one with neither date gives the OLE Automation
        /// zero date.
        /// </summary>
        public DateTime GetObjectDate(IMItem item)
        {
            if ((NPUIGlobals.ViewOrder == ENPGetObjectFlags.CompareImportDate) && item != null && item.Properties.KeyExists("ImportDate", AppConstants.NPDataStoreNamespaceURI))
            {
                return (DateTime)item.Properties["ImportDate", AppConstants.NPDataStoreNamespaceURI];
            }
            else if ((item != null) && item.Properties.KeyExists("CreationDate", DataStoreConstants.NativeDS))
            {
                return (DateTime)item.Properties["CreationDate", DataStoreConstants.NativeDS];
            }
            else
                return DateTime.FromOADate(0);
        }

        /// <summary>
        /// Occurs when a worker thread completes its background task.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Posts WM_CLOSE to the top-level window titled NPDeleteNote; FindWindow returns 0
            // when no such window exists.
            int windowHandle = FindWindow(null, "NPDeleteNote");
            SendMessage((IntPtr)windowHandle, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);

            // Handlers are run on the UI dispatcher and their exceptions are only logged, so a
            // failing handler cannot break the worker's completion.
            this.uiDispatcher.BeginInvoke(DispatcherPriority.Normal, (DeleteDoneDelegate)delegate()
            {
                try
                {
                    // Copied to a local so a handler removed on another thread cannot null the
                    // field between the check and the call.
                    NPContentController.DeleteDoneDelegate del = this.deleteDoneHandlers;
                    if (null != del)
                    {
                        del();
                    }
                }
                catch(Exception ex) 
                {
                    NPExceptionHelper.ProcessUnhandledExceptionLogOnly(ex);
                }
            });
        }

        /// <summary>
        /// Runs on a pool thread: files are recycled first, then the items and album links are
        /// deleted from the store, even if some files failed to recycle.
        /// </summary>
        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // param
            WorkerParams argu = e.Argument as WorkerParams;

            // recycle all the items
            if (argu.FileNames.Count > 0)
            {
                RecycleItems(argu.FileNames);
            }

            // remove them from the datastore
            argu.DS.Delete(argu.Items);
        }

        /// <summary>
        /// Backing delegate for DeleteDoneEvent; the synchronized accessors below serialize changes
        /// to it.
        /// </summary>
        private DeleteDoneDelegate deleteDoneHandlers;
        public event DeleteDoneDelegate DeleteDoneEvent
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                deleteDoneHandlers += value;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                deleteDoneHandlers -= value;
            }
        }

        /// <summary>
        /// Uses the item's own geo latitude first, then the first location context in the current
        /// view's store that has one; Double.MinValue means no location and is also returned for a
        /// null item.
        /// </summary>
        public double GetItemLatitude(IMItem item)
        {
            if (item == null)
            {
                return Double.MinValue;
            }
            if (item.Properties.KeyExists("lat", AppConstants.NPGeoNamespaceURI))
            {
                return (double)item.Properties["lat", AppConstants.NPGeoNamespaceURI];
            }
            IMEnum locationItems = MDataStoreUtils.GetLocationContexts(item, NPUIGlobals.CurrentView.GetDS());

            foreach (IMItem locationItem in locationItems)
            {
                if (locationItem.Properties.KeyExists("Latitude", DataStoreConstants.NativeDS))
                {
                    return (double)locationItem.Properties["Latitude", DataStoreConstants.NativeDS];
                }
            }
            return Double.MinValue;
        }

        /// <summary>
        /// Mirrors GetItemLatitude for longitude, with Double.MinValue meaning no location.
        /// </summary>
        public double GetItemLongitude(IMItem item)
        {
            if (item == null)
            {
                return Double.MinValue;
            }
            if (item.Properties.KeyExists("long", AppConstants.NPGeoNamespaceURI))
            {
                return (double)item.Properties["long", AppConstants.NPGeoNamespaceURI];
            }
            IMEnum locationItems = MDataStoreUtils.GetLocationContexts(item, NPUIGlobals.CurrentView.GetDS());

            foreach (IMItem locationItem in locationItems)
            {
                if (locationItem.Properties.KeyExists("Longitude", DataStoreConstants.NativeDS))
                {
                    return (double)locationItem.Properties["Longitude", DataStoreConstants.NativeDS];
                }
            }
            return Double.MinValue;
        }

        /// <summary>
        /// Formatting is left to ApplicationUtilities, which receives Double.MinValue when there is
        /// no location.
        /// </summary>
        public String GetItemLatitudeString(IMItem item)
        {
            return ApplicationUtilities.GetLatitudeString(GetItemLatitude(item));
        }

        public String GetItemLongitudeString(IMItem item)
        {
            return ApplicationUtilities.GetLongitudeString(GetItemLongitude(item));
        }

        /// <summary>
        /// Called on the worker thread; each failure is reported on the UI dispatcher because
        /// message boxes need the UI thread. Paths that no longer exist are skipped silently.
        /// </summary>
        private void RecycleItems(List<string> fileNames)
        {
            foreach (string fileName in fileNames)
            {
                if (File.Exists(fileName))
                {
                    // SHFileOperation reads pFrom as a list of paths ended by an empty entry, so a
                    // single path needs two trailing null characters.
                    string sPath = fileName + '\0' + '\0';
                    bool bRes = Recycle(sPath);

                    if (!bRes) // deleted failed
                    {
                        this.uiDispatcher.BeginInvoke(DispatcherPriority.Normal, (NoParamDelegate)delegate()
                        {
                            try {
                                NMessageBox.Show(Application.Current.MainWindow,
                                    string.Format(NPResourceUtilities.GetUIString("IDS_DELETE_FILE_FAILED"), fileName),
                                    NPResourceUtilities.GetUIString("IDS_APPLICATION_NAME"),
                                    NMessageBoxButtons.YesNo,
                                    NMessageBoxIcon.Information);
                            }
                            catch (Exception ex) 
                            {
                                NPExceptionHelper.ProcessUnhandledExceptionLogOnly(ex);
                            } });
                    }
                }
            }
        }

        /// <summary>
        /// Remove file from disk.
        /// </summary>
        /// <param name="sPath">The file path to remove.</param>
        /// <returns>If remove success, return true; else return false.</returns>
        public bool Recycle(string sPath)
        {
            // Sends sPath to the Recycle Bin with no confirmation, no error dialog and no
            // recursion into folders; true only when SHFileOperation returns 0.
            SHFILEOPSTRUCT lpFileOp = new SHFILEOPSTRUCT();

            // set param
            lpFileOp.hwnd = IntPtr.Zero; //handle to the dialog box for displaying information about the status of the operation
            lpFileOp.wFunc = FO_DELETE; //delete
            // FOF_NOERRORUI suppresses the shell's own error dialog, so failures surface only
            // through the return value, which RecycleItems reports itself.
            lpFileOp.fFlags = FOF_NOERRORUI | FOF_ALLOWUNDO | FOF_NOCONFIRMATION | FOF_NORECURSION; //do not confirm file name
            lpFileOp.pFrom = Marshal.StringToHGlobalUni(sPath); // file source
            lpFileOp.fAnyOperationsAborted = 0;
            lpFileOp.hNameMappings = IntPtr.Zero;

            int iResult = SHFileOperation(ref lpFileOp);

            return iResult == 0;
        }

        /// <summary>
        /// Only structural changes to the filter set are recorded; other property changes of the
        /// filter host are ignored.
        /// </summary>
        private void OnFilterChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "FilterAdded":
                case "FilterRemoved":
                case "FiltersCleared":
                    filtersChanged = true;
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Joins strings into a double-null-terminated list: ["a", "b"] gives "a\0b\0\0". Null
        /// input gives an empty string.
        /// </summary>
        private string StringArrayToMultiString(string[] sArray)
        {
            string multiString = "";
            if (null == sArray)
            {
                return "";
            }

            for (int i = 0; i < sArray.Length; i++)
            {
                multiString = multiString + sArray[i] + '\0';
            }

            multiString = multiString + '\0';

            return multiString;
        }

        /// <summary>
        /// Null arguments for a store throughout this class resolve to the store of the view
        /// currently shown.
        /// </summary>
        private IMDataStore GetCurrentDS()
        {
            return NPUIGlobals.CurrentView.GetDS();
        }

        void AddToQuery(StringBuilder query, IEnumerable<string> lst)
        {
            AddToQuery(query, lst, true);
        }

        /// <summary>
        /// Appends each string in order directly to the builder, with no separator between them.
        /// </summary>
        void AddToQuery(StringBuilder query, IEnumerable<string> lst, bool addFirstComma)
        {
            foreach (string st in lst)
            {
                query.Append(st);
            }
        }

        // IDisposable 
        public void Dispose()
        {
            // Unsubscribes and stops the flush timer before disposing the queued worker, so no
            // further events are queued to it.
            DeInitializeDSEventListening();
            filterHost.Dispose();
            if (_searchController != null)
            {
                _searchController.Dispose();
            }
        }

        private NPDSQueuedEventWorker m_QueuedEventWorker;

        /// <summary>
        /// From now on HandleItemEvent only buffers events; call BatchOperationEnds to deliver
        /// them.
        /// </summary>
        public void BatchOperationStarts()
        {
            batchOperation = true;
        }

        /// <summary>
        /// Swaps pendingEvents for a fresh list under the lock, then groups and queues the taken
        /// events outside it, so new events can be buffered meanwhile. Also called by timer_Elapsed
        /// to flush timed bursts.
        /// </summary>
        public void BatchOperationEnds()
        {
            batchOperation = false;

            BatchOperationParams param = new BatchOperationParams();
            lock (batchOperationLocker)
            {
                List<IMItem> temp = pendingEvents;
                pendingEvents = new List<IMItem>();
                param.eventObjects = temp;
            }
            EndBatchOperation(param);
        }

        private class BatchOperationParams
        {
            public List<IMItem> eventObjects;
        }

        /// <summary>
        /// The store raises either a single event item or an enumeration of them; nulls inside an
        /// enumeration are skipped, and any other payload is ignored.
        /// </summary>
        private void datastore_OnEvent(object piEvent)
        {
            IMItem eventObj = piEvent as IMItem;

            if (null != eventObj)
            {
                datastore_OnEventImpl(eventObj);
            }
            else
            {
                IMEnum enumObj = piEvent as IMEnum;

                if (null != enumObj)
                {
                    foreach (IMItem item in enumObj)
                    {
                        if (null != item)
                        {
                            datastore_OnEventImpl(item);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps the store's added, removed and modified events to this application's event types
        /// and ignores all others. The affected item is taken as an embedded object or rebuilt from
        /// XML, then passed to HandleItemEvent and to the data layer.
        /// </summary>
        private void datastore_OnEventImpl(IMItem eventObj)
        {
            try
            {
                if (eventObj.Properties.KeyExists(DataStoreConstants.DataMgrEvent, DataStoreConstants.DataMgrEventNsUri))
                {
                    EMEventType eventType = (EMEventType)eventObj.Properties[DataStoreConstants.DataMgrEvent, DataStoreConstants.DataMgrEventNsUri];
                    ENPDSEventType dsEType = ENPDSEventType.UNKNOWN;

                    switch (eventType)
                    {
                        case EMEventType.MDS_EVENT_ITEM_ADDED:
                                dsEType = ENPDSEventType.ItemsAdded;
                            break;
                        case EMEventType.MDS_EVENT_ITEM_REMOVED:
                                dsEType = ENPDSEventType.ItemsDeleted;
                            break;
                        case EMEventType.MDS_EVENT_ITEM_MODIFIED:
                            dsEType = ENPDSEventType.ItemsUpdated;
                            break;
                        default:
                            break;
                    }

                    if (ENPDSEventType.UNKNOWN != dsEType)
                    {
                        IMItem item = null;

                        if (eventObj.Properties.KeyExists(DataStoreConstants.DataMgrEventItem, DataStoreConstants.DataMgrEventNsUri))
                        {
                            item = eventObj.Properties[DataStoreConstants.DataMgrEventItem, DataStoreConstants.DataMgrEventNsUri] as IMItem;
                        }
                        else if (eventObj.Properties.KeyExists(DataStoreConstants.DataMgrEventItemXml, DataStoreConstants.DataMgrEventNsUri))
                        {
                            // Used when the event carries the item as XML instead of an object; a
                            // new item is loaded from that text.
                            string itemXml = Convert.ToString(eventObj.Properties[DataStoreConstants.DataMgrEventItemXml, DataStoreConstants.DataMgrEventNsUri]);
                            item = new MItemClass();
                            item.LoadXML(itemXml);
                        }

                        HandleItemEvent(this, new DSEventArgs(item, dsEType));
                        // The data layer receives the store's own event type, not the mapped one.
                        NPUIGlobals.DataLayer.OnDatastoreEvent(item, eventType);
                    }
                }
            }
            catch (ObjectDisposedException commEx)
            {
                if (_eventHandling)
                { 
                    NPExceptionHelper.ProcessUnhandledExceptionLogOnly(commEx); 
                }
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledExceptionLogOnly(ex); 
            }
        }

        /// <summary>
        /// Creates the lowest-priority queued worker, subscribes to the store, and prepares the
        /// flush timer; the timer starts disabled and is switched on by the first event of a burst.
        /// </summary>
        protected void InitializeDSEventListening()
        {
            lock (m_QueuedEventWorkerLock)
            {
                m_QueuedEventWorker = new NPDSQueuedEventWorker(this, ThreadPriority.Lowest, "_Content");
            }

            StartEventHandling();

            timer.Interval = EVENTHANDLING_QUEUE_TIME;
            timer.Enabled = false;
            timer.Elapsed += new System.Timers.ElapsedEventHandler(timer_Elapsed);
        }

        /// <summary>
        /// Subscribes to the data store's events (again, after StopEventHandling).
        /// </summary>
        public void StartEventHandling()
        {
            // Does nothing if already subscribed or if Init has not yet assigned _datastore, so
            // repeated calls never subscribe twice.
            if (!_eventHandling && _datastore != null)
            {
                _datastore.OnEvent += datastore_OnEvent;
                _eventHandling = true;
            }
        }

        /// <summary>
        /// Stops listening to the data store, e.g. while a restore replaces its content.
        /// </summary>
        public void StopEventHandling()
        {
            if (_eventHandling)
            {
                _datastore.OnEvent -= datastore_OnEvent;
                _eventHandling = false;
            }
        }

        /// <summary>
        /// Stops listening first so no event reaches the worker while it is being disposed.
        /// </summary>
        protected void DeInitializeDSEventListening()
        {
            StopEventHandling();
            timer.Enabled = false;
            lock (m_QueuedEventWorkerLock)
            {
                if (m_QueuedEventWorker != null)
                {
                    m_QueuedEventWorker.Dispose();
                    m_QueuedEventWorker = null;
                }
            }
        }

        /// <summary>
        /// Buffers each item with an event-type tag in pendingEvents. Outside a batch the timer is
        /// started on the first event and timer_Elapsed flushes about 400 ms later; inside a batch
        /// only BatchOperationEnds flushes.
        /// </summary>
        protected void HandleItemEvent(object sender, DSEventArgs e)
        {
            if (null != e.Items)
            {
                if (!batchOperation)
                {
                    // The timer is not restarted for later events, so a burst is flushed 400 ms
                    // after its first event, not after its last.
                    if (!timer.Enabled)
                    {
                        timer.Enabled = true;
                    }
                }

                foreach (IMItem item in e.Items)
                {
                    List<IMItem> items = new List<IMItem>();
                    items.Add(item);

                    if (!batchOperation)
                    {
                        // Because the timer was just enabled above, this direct enqueue runs only
                        // if the timer was switched off in between, such as by timer_Elapsed on
                        // its own thread.
                        if (!timer.Enabled)
                        {
                            NPDSQueuedEventWorker.DSEventWorkerTask task = new NPDSQueuedEventWorker.DSEventWorkerTask();
                            task.eventType = e.EventType;
                            task.items = items;

                            lock (m_QueuedEventWorkerLock)
                            {
                                m_QueuedEventWorker.EnqueueTask(task);
                            }
                        }
                        else
                        {
                            // The tag written here is what GetEventType reads back when
                            // EndBatchOperation groups the buffered items.
                            lock (batchOperationLocker)
                            {
                                switch (e.EventType)
                                {
                                    case ENPDSEventType.ItemsAdded:
                                        item.Properties.Add((int)AppConstants.ENPEventTypes.Created, AppConstants.NPEventType, AppConstants.NPNamespaceURI_NoStore);
                                        pendingEvents.Add(item);
                                        break;
                                    case ENPDSEventType.ItemsDeleted:
                                        item.Properties.Add((int)AppConstants.ENPEventTypes.Deleted, AppConstants.NPEventType, AppConstants.NPNamespaceURI_NoStore);
                                        pendingEvents.Add(item);
                                        break;
                                    case ENPDSEventType.ItemsUpdated:
                                        item.Properties.Add((int)AppConstants.ENPEventTypes.Modified, AppConstants.NPEventType, AppConstants.NPNamespaceURI_NoStore);
                                        pendingEvents.Add(item);
                                        break;
                                }
                            }
                        }
                    }
                    else
                    {
                        lock (batchOperationLocker)
                        {
                            switch (e.EventType)
                            {
                                case ENPDSEventType.ItemsAdded:
                                    item.Properties.Add((int)AppConstants.ENPEventTypes.Created, AppConstants.NPEventType, AppConstants.NPNamespaceURI_NoStore);
                                    pendingEvents.Add(item);
                                    break;
                                case ENPDSEventType.ItemsDeleted:
                                    item.Properties.Add((int)AppConstants.ENPEventTypes.Deleted, AppConstants.NPEventType, AppConstants.NPNamespaceURI_NoStore);
                                    pendingEvents.Add(item);
                                    break;
                                case ENPDSEventType.ItemsUpdated:
                                    item.Properties.Add((int)AppConstants.ENPEventTypes.Modified, AppConstants.NPEventType, AppConstants.NPNamespaceURI_NoStore);
                                    pendingEvents.Add(item);
                                    break;
                            }
                        }
                    }
                }

                
            }
        }

        /// <summary>
        /// Fills in missing favourite, rotation and time zone defaults on supported visual items
        /// that have an item type; values already present are left untouched.
        /// </summary>
        public void SetNPItemProperties(IMItem item, IMDataStore ds)
        {
            if (item.Properties.KeyExists(DataStoreConstants.ItemType, DataStoreConstants.NativeDS))
            {
                if (NPCTHelper.Instance.IsSupportedVisualType(item))
                {
                    if (!item.Properties.KeyExists(AppConstants.IsFavorite, AppConstants.NPNamespaceURI))
                    {
                        // Computed from album links in the store; see IsFavourite.
                        item.Properties[AppConstants.IsFavorite, AppConstants.NPNamespaceURI] = IsFavourite(item, ds);
                    }

                    if (!item.Properties.KeyExists(AppConstants.Rotation, AppConstants.NPNamespaceURI))
                    {
                        item.Properties[AppConstants.Rotation, AppConstants.NPNamespaceURI] = 0;
                    }

                    if (!item.Properties.KeyExists(AppConstants.Timezone, AppConstants.NPNamespaceURI))
                    {
                        item.Properties[AppConstants.Timezone, AppConstants.NPNamespaceURI] = 0;
                    }
                }
            }
        }

        /// <summary>
        /// True when the item is linked from an album of the user-favourites type; a null result
        /// counts as not favourite.
        /// </summary>
        private bool IsFavourite(IMItem item, IMDataStore ds)
        {
            string query = "Links from Album as FavItems where FavItems.Type = " + (int)AppConstants.ENPDataStoreAlbumType.USERFAVORITES + " AND Item.GUID = \"" + item.GUID + "\"";
            IMEnum result = ds.Get("Item.GUID", query, "");
            return result != null && result.Count > 0;
        }

        /// <summary>
        /// Reads back the tag HandleItemEvent stored; any other value throws.
        /// </summary>
        private ENPDSEventType GetEventType(IMItem item)
        {
            int enumEventType = (int)item.Properties["EventType", AppConstants.NPNamespaceURI_NoStore];
            switch (enumEventType)
            {
                case (int)AppConstants.ENPEventTypes.Created:
                    return ENPDSEventType.ItemsAdded;
                case (int)AppConstants.ENPEventTypes.Deleted:
                    return ENPDSEventType.ItemsDeleted;
                case (int)AppConstants.ENPEventTypes.Modified:
                    return ENPDSEventType.ItemsUpdated;
                default:
                    throw new Exception();
            }
        }

        /// <summary>
        /// Splits the buffered events into runs of consecutive equal event type and queues one task
        /// per run, keeping the original order. Example: Added, Added, Updated, Added gives three
        /// tasks: [Added x2], [Updated], [Added]. Any exception ends the loop silently and the
        /// remaining events are dropped.
        /// </summary>
        private void EndBatchOperation(object param)
        {
            try
            {
                BatchOperationParams op = param as BatchOperationParams;
                int i=0;
                while(i<op.eventObjects.Count)
                {
                    ENPDSEventType eventType = GetEventType(op.eventObjects[i]);
                    List<IMItem> sameEventItems = new List<IMItem>();
                    NPDSQueuedEventWorker.DSEventWorkerTask task = new NPDSQueuedEventWorker.DSEventWorkerTask();
                    task.eventType = eventType;
                    // The inner loop advances i, so the outer loop resumes at the first item of a
                    // different type.
                    while(i<op.eventObjects.Count && eventType == GetEventType(op.eventObjects[i]))
                    {
                        sameEventItems.Add(op.eventObjects[i]);
                        i++;
                    }
                    task.items = sameEventItems;

                    lock (m_QueuedEventWorkerLock)
                    {
                        m_QueuedEventWorker.EnqueueTask(task);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Disabled first so the timer fires once per burst despite its default auto-reset.
        /// </summary>
        private void timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            timer.Enabled = false;
            BatchOperationEnds();
        }

        /// <summary>
        /// GUIDs of items this controller updated while handling add events, so the modified event
        /// that update triggers can be recognised and dropped in DSItemsUpdated.
        /// </summary>
        private Dictionary<string, DateTime> _ownUpdates = new Dictionary<string, DateTime>();

        /// <summary>
        /// For newly added supported items, fills in missing default properties, writes back only
        /// those items that changed, and records them in _ownUpdates before passing all items to
        /// search.
        /// </summary>
        public void DSItemsAdded(List<IMItem> items)
        {
            IMEnum update = new MEnumClass();
            foreach (IMItem item in items)
            {
                // Reset so that Changed afterwards reflects only what SetNPItemProperties added.
                item.Changed = false;

                if (NPCTHelper.Instance != null && NPCTHelper.Instance.IsSupportedType(item))
                {
                    SetNPItemProperties(item, MDataStoreUtils.DataStore);
                }

                if (item.Changed)
                {
                    update.Add(item);
                    if (_ownUpdates != null)
                    {
                        // Dictionary.Add throws if the GUID is still recorded from an earlier add
                        // whose update event has not arrived yet.
                        _ownUpdates.Add(item.GUID, DateTime.Now);
                    }
                }
            }

            if (update.Count > 0)
            {
                UpdateItems(update, MDataStoreUtils.DataStore);
            }

            SearchController.ItemAdded(items);
        }

        public void DSItemsDeleted(List<IMItem> items)
        {
            SearchController.ItemDeleted(items);
        }

        /// <summary>
        /// Drops, from the caller's list itself, updates that this controller caused in
        /// DSItemsAdded and consumes their _ownUpdates entry, then passes the rest to search.
        /// </summary>
        public void DSItemsUpdated(List<IMItem> items)
        {
            if (_ownUpdates != null)
            {
                for (int i = 0; i < items.Count; i++)
                {
                    if (_ownUpdates.ContainsKey(items[i].GUID))
                    {
                        _ownUpdates.Remove(items[i].GUID);
                        // The index is stepped back after removal so the item that slides into
                        // position i is checked too: for [X, Y] with X recorded, X is removed and
                        // Y is then checked at index 0.
                        items.RemoveAt(i--);
                    }
                }
            }

            SearchController.ItemUpdated(items);
        }
    }
}
