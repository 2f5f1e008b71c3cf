/*
 * Holds the top-level list of photo sources and passes data-store changes, filter changes and
 * property refreshes on to each of them. On first access the list is built with the PC source and
 * then the web-feed source. Ovi sources are added only by UpdateOviSources, which removes every
 * OVIMainItem entry and adds them again from the current accounts. PCSource and OviSource are
 * found by scanning that list and are then cached in fields. Selecting a source hooks its
 * PropertyChanged, so a change to its Location is raised again as CurrentItemSource, the localized
 * "items from" caption.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Nokia.NokiaPhotos.DataStoreLib;
using Nokia.MPlatform.MItems;
using Nokia.NokiaPhotos.NPResources;
using Nokia.NokiaPhotos.Controllers;
namespace Nokia.NokiaPhotos.Data
{
    public class NPMainLevelItemSources : INotifyPropertyChanged
    {
        #region Fields

        /// <summary>
        /// Created on first read of WebFeeds, with this instance passed as host, so the same object
        /// appears both here and in the source list.
        /// </summary>
        private NPWebFeedItemSource m_WebFeeds;
        private ObservableCollection<NPSourceItem> m_sourceitems;
        /// <summary>
        /// Starts as null. The SelectedItem getter fills it on first read by asking the PC source
        /// to select its default entry.
        /// </summary>
        protected NPSourceItem _selitem;
        #region PropertyChanged Event

        public event PropertyChangedEventHandler PropertyChanged;
        #endregion PropertyChanged Event

        /// <summary>
        /// Caches for the PCSource and OviSource scans. _oviItem is cleared whenever the Ovi
        /// entries are replaced so that the next read scans the list again.
        /// </summary>
        NPPCItemSource _pcItem = null;
        NPOviItemsource _oviItem = null;

        /// <summary>
        /// Flat view is the default. ViewModeTree reports the inverse of this flag.
        /// </summary>
        private bool _viewmodeFlat = true;
        /// <summary>
        /// Set by FilterChanged. When it is non-empty it takes priority over
        /// m_strItemSourceFilterDesc in CurrentItemSource.
        /// </summary>
        string _filterDescription = null;
        #endregion Fields 

        #region Constructors

        public NPMainLevelItemSources()
        {
        }

        #endregion Constructors 

        #region Methods

        // Public Methods
        public NPWebFeedItemSource WebFeeds
        {
            get
            {
                if (m_WebFeeds == null)
                {
                    m_WebFeeds = new NPWebFeedItemSource(NPResourceUtilities.GetUIString("IDS_WEBFEED_SOURCE"), this);
                }

                return m_WebFeeds;
            }
        }

        /// <summary>
        /// The list is built on first access, and the order matters: the PC source goes at index 0
        /// and web feeds at index 1. PCSource, and every notification loop, depend on this lazy
        /// build having happened.
        /// </summary>
        ObservableCollection<NPSourceItem> _sourceitems
        {
            get
            {
                if (m_sourceitems == null)
                {
                    m_sourceitems = new ObservableCollection<NPSourceItem>();
                    m_sourceitems.Add(new NPPCItemSource(this));
                    m_sourceitems.Add(WebFeeds);                    

                }
                return m_sourceitems;
            }
        }

        /// <summary>
        /// With two Ovi accounts this adds two sources, each labelled with the localized Ovi name
        /// followed by " - " and the user name. With no accounts it adds a single entry that has a
        /// null account.
        /// </summary>
        private void LoadOviSources()
        {
            if (NPUIGlobals.OviController.Accounts.Count > 0)
            {
                foreach (NPOviAccount account in NPUIGlobals.OviController.Accounts)
                {
                    _sourceitems.Add(new NPOviItemsource(NPResourceUtilities.GetUIString("IDS_SHARE_ON_OVI") + " - " + account.UserName, this, account));
                }
            }
            else
            {
                _sourceitems.Add(new NPOviItemsource(NPResourceUtilities.GetUIString("IDS_SHARE_ON_OVI"), this, null));
            }
        }

        /// <summary>
        /// Only Location is forwarded, because that is the only selected-item property that
        /// CurrentItemSource reads.
        /// </summary>
        void _selitem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Location")
            {
                OnPropertyChanged("CurrentItemSource");
            }
        }

        /// <summary>
        /// Forwards the property name to every top-level source, each of which handles it for its
        /// own items.
        /// </summary>
        public void OnAllItemPropertyChanged(string prop)
        {
            foreach (NPSourceItem item in _sourceitems)
            {
                item.OnAllItemPropertyChanged(prop);
            }
        }
        public void OnPropertyChanged(string prop)
        {
            if (PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(prop));
            }
        }

        /// <summary>
        /// Clearing Objects makes the selected source rebuild its object list the next time it is
        /// read. Raising SelectedItem then makes bindings re-read it.
        /// </summary>
        public void UpdateSelectedItemsObjects()
        {
            // remove current item objects 
            this.SelectedItem.Objects = null;

            OnPropertyChanged("SelectedItem");
        }

        /// <summary>
        /// Matches are collected into a separate list first, because removing from _sourceitems
        /// while it is being enumerated by foreach would throw InvalidOperationException.
        /// </summary>
        public void UpdateOviSources()
        {
            ObservableCollection<NPSourceItem> remList = new ObservableCollection<NPSourceItem>();
            foreach (NPSourceItem source in _sourceitems)
            {
                if (source.Type == ENPSourceItemType.OVIMainItem)
                {
                    remList.Add(source);
                }
            }

            foreach (NPSourceItem item in remList)
            {
                _sourceitems.Remove(item);
            }

            // The cached Ovi source is about to be replaced, so it is cleared here and OviSource
            // will rescan the rebuilt list.
            _oviItem = null;
            LoadOviSources();
        }

        /// <summary>
        /// Runs the PC source's refresh steps in a fixed order: invalidate its sub-items, drop
        /// cached objects, reload sources, then clear and invalidate its objects. If there is no PC
        /// source it does nothing.
        /// </summary>
        public void UpdateSources()
        {
            if (PCSource != null)
            {
                PCSource.InvalidateSourceItems();
                PCSource.ResetCachedObjects();
                PCSource.RefreshSources();
                PCSource.Objects = null;
                PCSource.InvalidateObjects();
            }
        }
        /// <summary>
        /// The datastore change handlers below all work the same way: the same enumeration is
        /// passed to every top-level source, and each source decides for itself what is relevant.
        /// </summary>
        public void ItemsAddedToDatastore(IMEnum addedItems)
        {
            foreach (NPSourceItem item in _sourceitems)
            {
                item.ItemsAdded(addedItems);
            }
        }

        public void ItemsDeletedFromDatastore(IMEnum deletedItems)
        {
            foreach (NPSourceItem item in _sourceitems)
            {
                item.ItemsDeleted(deletedItems);
            }
        }

        public void ItemsUpdatedInDatastore(IMEnum updatedItems)
        {
            foreach (NPSourceItem item in _sourceitems)
            {
                item.ItemsUpdated(updatedItems);
            }
        }
        public void LinksAddedToDatastore(IMEnum addedLinks)
        {
            foreach (NPSourceItem item in _sourceitems)
            {
                item.LinksAdded(addedLinks);
            }
        }

        public void LinksDeletedFromDatastore(IMEnum deletedLinks)
        {
            foreach (NPSourceItem item in _sourceitems)
            {
                item.LinksDeleted(deletedLinks);
            }
        }

        public void LinksUpdatedInDatastore(IMEnum updatedLinks)
        {
            foreach (NPSourceItem item in _sourceitems)
            {
                item.LinksUpdated(updatedLinks);
            }
        }

        /// <summary>
        /// There are three branches. PC folders and PC albums are removed through the PC source.
        /// Any other item is removed only if it has a database item and CanDelete is true, and then
        /// only by the top-level source that is its ParentSource.
        /// </summary>
        public void RemoveSourceItem(NPSourceItem item)
        {
            if ((item as NPPCFolderSourceItem) != null)
            {
                // When the folder is a watched root, each sub-folder with a non-empty location is
                // added as a watched folder before the root is removed, so those sub-folders keep
                // being watched.
                if ((NPUIGlobals.FolderWatchController.GetWatchType(item.Location) & (NPWatchFolderType.RootFolder)) > 0)
                {
                    if (item.SubItems != null)
                    {
                        foreach (NPSourceItem subFolders in item.SubItems)
                        {
                            if (subFolders.Location != null	&& subFolders.Location.Length > 0)
                            {
                                NPUIGlobals.FolderWatchController.AddFolder(subFolders.Location);
                            }
                        }
                    }
                    NPUIGlobals.FolderWatchController.RemoveFolder(item.Location);
                }
                this.PCSource.RemoveSourceItem(item);
            }
            else if ((item as NPPCAlbumSourceItem) != null)
            {
                this.PCSource.RemoveSourceItem(item);
            }
            else
            {
                IMItem theItem = item.DatabaseItem;

                if (theItem != null)
                {
                    // At most one removal happens, because the loop stops at the first source that
                    // matches and allows deletion.
                    foreach (NPSourceItem source in _sourceitems)
                    {
                        if (source == item.ParentSource)
                        {
                            if (item.CanDelete == true)
                            {
                                source.RemoveSourceItem(item);
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when there is no PC source. Otherwise it returns whatever the PC source
        /// creates for the path.
        /// </summary>
        public NPSourceItem AddNewFolder(string strFolderPath)
        {
            return (PCSource == null) ? null : PCSource.AddNewFolder(strFolderPath);
        }

        public void AddNewPCAlbum(string strName)
        {
            if (PCSource != null)
            {
                PCSource.AddNewAlbum(strName);
            }
        }
        
        public NPSourceItem AddNewWebFeed(string uri, bool prompt)
        {
            return WebFeeds.AddNewWebFeed(uri, prompt);
        }

        /// <summary>
        /// Resets only the first child whose WebFeedURL is exactly equal (an ordinal,
        /// case-sensitive string comparison). If no child matches, nothing happens.
        /// </summary>
        public void SetWebFeedDirty(string Uri)
        {
            foreach (NPWebFeedSourceItem item in WebFeeds.SubItems)
            {
                if (item.WebFeedURL == Uri)
                {
                    item.ResetWebFeed();
                    break;
                }
            }
        }

        /// <summary>
        /// Renames only the first feed whose URL exactly equals oldUri. If none match, the call is
        /// ignored.
        /// </summary>
        public void UpdateFeedURL(string oldUri, string newUri)
        {
            foreach (NPWebFeedSourceItem item in WebFeeds.SubItems)
            {
                if (item.WebFeedURL == oldUri)
                {
                    item.WebFeedURL = newUri;
                    break;
                }
            }
        }

        /// <summary>
        /// Stores the new description for the caption, then drops the cached objects of the PC
        /// source and of each of its direct sub-items so they are rebuilt under the new filter.
        /// Finally it lets every top-level source react.
        /// </summary>
        public void FilterChanged(string filterDescription, string filterProp)
        {
            _filterDescription = filterDescription;

            OnPropertyChanged("CurrentItemSource");
            PCSource.ResetCachedObjects();

            foreach (NPSourceItem item in PCSource.SubItems)
            {
                item.Objects = null;
            }

            foreach (NPSourceItem item in this.Items)
            {
                item.FilterChanged();
            }
        }

        public bool HasWebFeeds()
        {
            return (WebFeeds.SubItems != null && WebFeeds.SubItems.Count > 0);
        }

        /// <summary>
        /// A null argument refreshes every web feed. Otherwise only the given feed is refreshed.
        /// </summary>
        public void RefreshWebFeed(NPWebFeedSourceItem webFeed)
        {
            if (webFeed == null)
            {
                foreach (NPWebFeedSourceItem item in WebFeeds.SubItems)
                {
                    item.RefreshWebFeed();
                }
            }
            else
            {
                webFeed.RefreshWebFeed();
            }
        }

        public bool IsMCSourceSelected()
        {
            return (this.SelectedItem is NPMCItemSource || this.SelectedItem is NPMCAlbumSourceItem);
        }

        #region Properties

        // Public Properties

        public string ItemSourceFilterDesc
        {
            set
            {
                m_strItemSourceFilterDesc = value;
            }
        }

        /// <summary>
        /// There are three cases. If FilterChanged set "Favourites", the caption is
        /// IDS_ITEMS_FROM_AND with &lt;FROM&gt; replaced by the PC source location and
        /// &lt;FROM2&gt; replaced by "Favourites". If that is empty but ItemSourceFilterDesc is
        /// set, the same template is used with that text. If neither is set, IDS_ITEMS_FROM is used
        /// with the PC location in timeline view and the selected item's location in other views.
        /// </summary>
        public string CurrentItemSource
        {
            get
            {
                string strItemSource = null;
                if (this._filterDescription != null && this._filterDescription.Length > 0)
                {
                    strItemSource = NPResourceUtilities.GetUIString("IDS_ITEMS_FROM_AND");
                    strItemSource = strItemSource.Replace("<FROM>", PCSource.Location);
                    strItemSource = strItemSource.Replace("<FROM2>", this._filterDescription);
                }
                else if (m_strItemSourceFilterDesc != null && m_strItemSourceFilterDesc.Length > 0)
                {
                    strItemSource = NPResourceUtilities.GetUIString("IDS_ITEMS_FROM_AND");
                    strItemSource = strItemSource.Replace("<FROM>", PCSource.Location);
                    strItemSource = strItemSource.Replace("<FROM2>", m_strItemSourceFilterDesc);
                }
                else
                {
                    strItemSource = NPResourceUtilities.GetUIString("IDS_ITEMS_FROM");
                    if (ENPViewType.TimelineView == NPUIGlobals.CurrentViewType)
                    {
                        strItemSource = strItemSource.Replace("<FROM>", PCSource.Location);
                    }
                    else
                    {
                        strItemSource = strItemSource.Replace("<FROM>", SelectedItem.Location);
                    }
                }
                return strItemSource;
            }
        }

        /// <summary>
        /// Written only through the write-only ItemSourceFilterDesc property and read only by
        /// CurrentItemSource.
        /// </summary>
        private string m_strItemSourceFilterDesc = null;
        public bool ViewModeFlat
        {
            get { return _viewmodeFlat; }
            // The PC folder source is refreshed on every assignment, even when the value is
            // unchanged.
            set 
            { 
                _viewmodeFlat = value;
                PCSource.RefreshFolderSource();
                OnPropertyChanged("ViewModeFlat");
            }
        }
        public bool ViewModeTree
        {
            get
            {
                return !_viewmodeFlat;
            }
            set
            {
            }
        }

        /// <summary>
        /// Returns the first NPPCItemSource in the list and caches it. If none exists the field
        /// stays null, and the next read scans again.
        /// </summary>
        public NPPCItemSource PCSource
        {
            get
            {
                if (_pcItem == null)
                {
                    foreach (NPSourceItem item in _sourceitems)
                    {
                        _pcItem = (item as NPPCItemSource);
                        if (_pcItem != null) 
                            break;
                    }

                }
                return _pcItem;
            }
        }

        /// <summary>
        /// Returns the first Ovi source and caches it until UpdateOviSources clears the cache.
        /// </summary>
        public NPOviItemsource OviSource
        {
            get
            {
                if (_oviItem == null)
                {
                    foreach (NPSourceItem item in _sourceitems)
                    {
                        _oviItem = (item as NPOviItemsource);
                        if (_oviItem != null)
                            break;
                    }
                }
                return _oviItem;
            }
        }

        /// <summary>
        /// Returns the live collection rather than a copy, and reading it triggers the lazy build.
        /// </summary>
        public ObservableCollection<NPSourceItem> Items
        {
            get
            {
                return this._sourceitems;
            }
        }

        public NPSourceItem SelectedItem
        {
            get
            {
                // The getter depends on SelectSourceItem having assigned _selitem before
                // IsSelected is set on it. The albums source is used instead whenever a current
                // source directory is stored in the window settings.
                if (_selitem == null)
                {
                    if (NPUIGlobals.WindowSettings.CurrentSourceDir == null || NPUIGlobals.WindowSettings.CurrentSourceDir.Length <= 0)
                    {
                        PCSource.SelectSourceItem(true);
                    }
                    else 
                    {
                        PCSource.AlbumsItemSource.SelectSourceItem(true);
                    }

                    _selitem.IsSelected = true;
                }
                return _selitem;
            }
            // Unhooks the handler from the previous source and clears its IsSelected before
            // switching, so only one source stays hooked and selected. The new value must not be
            // null, since it is dereferenced straight away.
            set
            {
                if (_selitem != null)
                {
                    _selitem.PropertyChanged -= new PropertyChangedEventHandler(_selitem_PropertyChanged);
                    _selitem.IsSelected = false;
                }
                _selitem = value;
                _selitem.IsSelected = true;
                _selitem.PropertyChanged += new PropertyChangedEventHandler(_selitem_PropertyChanged);
                OnPropertyChanged("SelectedItem");
                OnPropertyChanged("CurrentItemSource");
            }
        }
        #endregion Properties 

        #endregion Methods 
    }
}
