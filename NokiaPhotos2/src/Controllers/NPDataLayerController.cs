/*
 * Static controller that chooses which items the main view shows and fills the album, folder and
 * tag trees the first time they are needed. SetFilter stores the new filter type, value and
 * display text. It then clears the data-layer selection contexts that do not match, pushes the
 * filter value into the data layer and resets the search, tag and source selection in the UI.
 * Finally it empties the current view, optionally starts an item fetch and publishes a
 * description. HandleEvent lets new-item handlers check an event against the current request and
 * filter. DSEventArgs pairs an item collection with an event type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Nokia.MPlatform.MItems;
using Nokia.MPlatform.MDataStore;
using Nokia.NokiaPhotos.NPResources;
using Nokia.NokiaPhotos.Utilities;

namespace Nokia.NokiaPhotos.Controllers
{
    /// <summary>
    /// All state is static, so every caller shares one current filter and one set of populated
    /// flags.
    /// </summary>
    class NPDataLayerController
    {
        public enum EFilterType
        {
            All,
            /// <summary>
            /// None is the only type that makes SetFilter set m_bFilterDisplaysItems to false, so
            /// HandleEvent(args) then rejects new-item events.
            /// </summary>
            None,
            Album,
            Folder,
            Tag,
            Keywords,
            NetworkArea,
        }

        private delegate void NoParamDelegate();

        /// <summary>
        /// Read by HandleEvent(args); it is true after any SetFilter call whose type is not None.
        /// </summary>
        private static bool m_bFilterDisplaysItems = false;
        /// <summary>
        /// Re-entrancy guard. A SetFilter call made while another is still running returns at once
        /// and is dropped, not queued.
        /// </summary>
        private static bool m_bSetFilterRunning = false;

        public static void SetFilter(EFilterType eType, object filter, string strFilterDisplay)
        {
            // Defaults to fetching items for the new filter.
            SetFilter(eType, filter, strFilterDisplay, true);
        }

        public static void SetFilter(EFilterType eType, object filter, string strFilterDisplay, bool bGetItems)
        {
            // Without a forced refresh, the context that matches the new type is left in place
            // before the switch overwrites it.
            SetFilter(eType, filter, strFilterDisplay, bGetItems, false);
        }
        private static EFilterType m_eCurrentType = EFilterType.None;

        public static EFilterType CurrentFilterType
        {
            get { return m_eCurrentType; }
        }

        private static object m_objCurrentFilter = null;

        public static string CurrentFilterString
        {
            get
            {
                // Returns null when the stored filter is not a string, such as a tag list or an
                // album object.
                return m_objCurrentFilter as string;
            }
        }
        private static string m_strFilterDisplay = null;

        public static void Refresh()
        {
            // Re-applies the stored filter with an item fetch. Before any filter has been set,
            // this means type None with a null filter, which clears every context.
            SetFilter(m_eCurrentType, m_objCurrentFilter, m_strFilterDisplay);
        }

        public static void SetFilter(EFilterType eType, object filter, string strFilterDisplay, bool bGetItems, bool bForceRefresh)
        {
            try
            {
                // The early return sits inside the try, so it skips the reset at the end and
                // leaves the running flag untouched.
                if (m_bSetFilterRunning) return;

                // These are stored before any UI work, so they keep the new values even if a later
                // step throws.
                m_objCurrentFilter = filter;
                m_eCurrentType = eType;
                m_strFilterDisplay = strFilterDisplay;
                m_bSetFilterRunning = true;
                

                if (EFilterType.None == eType)
                {
                    m_bFilterDisplaysItems = false;
                }
                else
                {
                    m_bFilterDisplaysItems = true;
                }

                // set selection contexts
                if (bForceRefresh || EFilterType.Album != eType) NPUIGlobals.DataLayer.AlbumGuid = null;
                if (bForceRefresh || EFilterType.Folder != eType) NPUIGlobals.DataLayer.Folder = null;
                if (bForceRefresh || EFilterType.Tag != eType) NPUIGlobals.DataLayer.TagGuids = null;
                if (bForceRefresh || EFilterType.Keywords != eType) NPUIGlobals.DataLayer.Keywords = null;
                if (bForceRefresh || EFilterType.NetworkArea != eType) NPUIGlobals.DataLayer.SameNetworkArea = null;

                // Set only for Tag, Keywords and NetworkArea, and passed to DisplayShowAllButton.
                bool bAnalyzePeopleEvents = false;
                // Stays null for All and None, so the published source description is cleared.
                string strItemDescription = null;

                // create the filter description
                switch (eType)
                {
                    case EFilterType.Album:
                        NPUIGlobals.DataLayer.AlbumGuid = filter;
                        strItemDescription = strFilterDisplay;
                        break;
                    case EFilterType.Tag:
                        // A Tag filter is expected to be a List<List<String>>; if it is not, the
                        // Count read below throws and the catch ends the call.
                        NPUIGlobals.DataLayer.TagGuids = filter as List<List<String>>;
                        // With two inner lists the plural resource is used, followed by a space
                        // and the display text.
                        if ((filter as List<List<String>>).Count > 1)
                            strItemDescription = NPResourceUtilities.GetUIString("IDS_PLURAL_ITEM_TO_TAG");
                        else
                            strItemDescription = NPResourceUtilities.GetUIString("IDS_SINGULAR_ITEM_TO_TAG");
                        strItemDescription += " " + strFilterDisplay;
                        bAnalyzePeopleEvents = true;
                        break;
                    case EFilterType.Folder:
                        // Convert.ToString turns a null filter into an empty string.
                        NPUIGlobals.DataLayer.Folder = Convert.ToString(filter);
                        strItemDescription = strFilterDisplay;
                        break;
                    case EFilterType.Keywords:
                        NPUIGlobals.DataLayer.Keywords = Convert.ToString(filter);
                        strItemDescription = NPResourceUtilities.GetUIString("IDS_SEARCH_FILTER_DESCRIPTION");
                        // The resource string is used as a format pattern, with the display text
                        // as its first argument.
                        strItemDescription = string.Format(strItemDescription, strFilterDisplay);
                        bAnalyzePeopleEvents = true;
                        break;
                    case EFilterType.NetworkArea:
                        // The direct cast throws for a filter that is not a List<String>, which
                        // ends the call through the catch.
                        NPUIGlobals.DataLayer.SameNetworkArea = (List<String>)filter;
                        strItemDescription = NPResourceUtilities.GetUIString("IDS_MENU_SAME_NETWORK_AREA");
                        bAnalyzePeopleEvents = true;
                        break;
                }

                // clear the search if the filter isn't keywords
                if (EFilterType.Keywords != eType)
                {
                    // Search text and search state are cleared for every type except Keywords,
                    // because a keyword filter is itself the search.
                    NPUIGlobals.MainWindow.SearchTextBox.Text = "";
                    if (NPUIGlobals.MainWindow.SearchController != null)
                    {
                        NPUIGlobals.MainWindow.SearchController.ClearSearch();
                    }
                }

                // clear the selection on the folders and albums if the filter isn't albums or folders
                if (EFilterType.Album != eType && EFilterType.Folder != eType && EFilterType.All != eType && EFilterType.None != eType)
                    NPUIGlobals.Sources.SelectedItem.IsSelected = false;

                // clear tags
                if (EFilterType.Tag != eType)
                    NPUIGlobals.MainWindow.TagManager.ClearSelection();

                // The view is shown and emptied before the fetch starts, so fetched items fill an
                // empty view.
                NPUIGlobals.MainWindow.DisplayShowAllButton(bAnalyzePeopleEvents);
                NPUIGlobals.CurrentView.ShowMainView();
                NPUIGlobals.CurrentView.ClearItems();

                // initiate a get items
                if (bGetItems)
                {
                    // When bGetItems is false, the view stays empty until something else fetches
                    // items.
                    NPUIGlobals.CurrentView.GetDataLayerItems();
                }

                // The description is set after the fetch starts, and the change notification tells
                // bindings on CurrentItemSource to refresh.
                NPUIGlobals.Sources.ItemSourceFilterDesc = strItemDescription;
                NPUIGlobals.Sources.OnPropertyChanged("CurrentItemSource");
                m_bSetFilterRunning = false;

            }
            catch (Exception)
            {
                // Any exception is swallowed here. Steps already done stay applied, but the guard
                // is reset so later calls still run.
                m_bSetFilterRunning = false;
            }
        }

        /// <summary>
        /// A null event guid matches every request; otherwise the guids must be equal. For example,
        /// a result tagged with an older request's guid returns false.
        /// </summary>
        public static bool HandleEvent(Nullable<Guid> guidEvent, Guid guidGetItems)
        {
            // handle all events or just the first
            return guidEvent == null || guidEvent.Equals(guidGetItems);
                
        }

        public static bool HandleEvent(Nokia.Photos.NPNewItemEventArgs args, Guid guidGetItems)
        {
            // The event must match the request guid and also pass the item and filter check.
            return HandleEvent(args.m_Guid, guidGetItems) && HandleEvent(args);
        }

        public static bool HandleEvent(Nokia.Photos.NPNewItemEventArgs args)
        {
            // Events without an item collection are rejected whatever the current filter is.
            if (args.m_Items == null)
            {
                // no cookie!  this has to come from somewhere else!  don't handle
                return false;
            }
            return m_bFilterDisplaysItems;
        }
        /// <summary>
        /// The public setters let other code reset this flag, so the next unforced PopulateAlbums
        /// fetches again.
        /// </summary>
        private static bool m_bPopulatedAlbums = false;

        public static bool HasPopulatedAlbums
        {
            get { return m_bPopulatedAlbums; }
            set { m_bPopulatedAlbums = value; }
        }

        private static bool m_bPopulatedFolders = false;

    

        public static bool HasPopulatedFolders
        {
            get { return m_bPopulatedFolders; }
            set { m_bPopulatedFolders = value; }
        }
        private static bool m_bPopulatedTreeView = false;

        public static bool HasPopulatedTreeView
        {
            get { return m_bPopulatedTreeView; }
            set { m_bPopulatedTreeView = value; }
        }

        public static void PopulateTreeView()
        {
            PopulateTreeView(false);
        }

        public static void PopulateTreeView(bool bForce)
        {
            if (!m_bPopulatedTreeView || bForce)
            {
                // Clearing happens under a lock on the albums list itself, so other code locking
                // the same list does not see it half-cleared.
                var pcSource = NPUIGlobals.Sources.PCSource;
                NPUIGlobals.Sources.PCSource.FolderItemSource.InvalidateSourceItems();
                lock (NPUIGlobals.Sources.PCSource.AlbumsItemSource.Albums)
                {
                    NPUIGlobals.Sources.PCSource.AlbumsItemSource.Albums.Clear();
                }
                // Both lists were just emptied, so both are fetched again, the albums as a full
                // reload rather than a recount.
                PopulateAlbums(true);
                PopulateFolders(true);

            }
        }

        public static void PopulateAlbums()
        {
            PopulateAlbums(false);
        }

        public static void PopulateAlbums(bool bForce)
        {
            if (!m_bPopulatedAlbums || bForce)
            {
                // populate the PC source albums
                NPUIGlobals.DataLayer.GetAlbums(bForce);
                // The flag is set only after GetAlbums returns; bForce is passed through to the
                // data layer.
                m_bPopulatedAlbums = true;
            }
        }

        public static void PopulateFolders()
        {
            PopulateFolders(false);
        }

        public static void PopulateFolders(bool bForce)
        {
            if (!m_bPopulatedFolders || bForce)
            {
                // Unlike GetAlbums, GetFolders takes no force argument, so a forced call just
                // repeats the same request.
                NPUIGlobals.DataLayer.GetFolders();
                m_bPopulatedFolders = true;
            }
        }

        /// <summary>
        /// One flag is shared by PopulateTagView and PopulateTagViewSync, so running either one
        /// makes an unforced call to the other do nothing.
        /// </summary>
        static bool m_bPopulateTagView = false;
        // populate the tags view
        public static void PopulateTagView()
        {
            PopulateTagView(false);
        }

        public static void PopulateTagView (bool bForce)
        {
            if (!m_bPopulateTagView || bForce)
            {
                // Content tags are requested before location tags, and the flag is set after both
                // calls return.
                NPUIGlobals.DataLayer.GetContentTags();
                NPUIGlobals.DataLayer.GetLocationTags();
                m_bPopulateTagView = true;
            }
        }

        // populate the tags view
        public static void PopulateTagViewSync()
        {
            PopulateTagViewSync(false);
        }

        public static void PopulateTagViewSync(bool bForce)
        {
            if (!m_bPopulateTagView || bForce)
            {
                // The same content-then-location order, using the Sync variants of the data-layer
                // calls.
                NPUIGlobals.DataLayer.GetContentTagsSync();
                NPUIGlobals.DataLayer.GetLocationTagsSync();
                m_bPopulateTagView = true;
            }
        }
    }

    /// <summary>
    /// Carries a set of store items and the kind of data-store event that affected them.
    /// </summary>
    public class DSEventArgs : EventArgs
    {
        IMEnum m_Items;
        ENPDSEventType m_eEventType;

        public DSEventArgs(IMEnum items, ENPDSEventType type)
        {
            m_Items = items;
            m_eEventType = type;
        }
        public DSEventArgs(IMItem item, ENPDSEventType type)
        {
            // A single item is wrapped in a new MEnumClass and keyed by its GUID, so handlers can
            // treat one item like any other collection.
            m_Items = new MEnumClass();
            m_Items.Add(item, item.GUID);
            m_eEventType = type;
        }

        /// <summary>
        /// The public setters let a handler replace the items or the event type before passing the
        /// arguments on.
        /// </summary>
        public IMEnum Items
        {
            set { m_Items = value; }
            get { return m_Items; }
        }
        public ENPDSEventType EventType
        {
            set { m_eEventType = value; }
            get { return m_eEventType; }
        }
    }
}
