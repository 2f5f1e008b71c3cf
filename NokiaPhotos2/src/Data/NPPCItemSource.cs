/*
 * Represents the PC node of the source tree and owns its four child nodes: favourites, latest
 * items, albums and folders. The constructor creates all four and subscribes to the data layer's
 * new and updated album events. Both handlers feed OnAlbumsImpl, which matches each incoming item
 * group to the favourites or latest node, attaches it and may select that node. ItemsAdded keeps
 * only items of the organize view's types and either appends them to the shown collection or just
 * refreshes the count text. Folder work is delegated to the folder child, and Dispose unsubscribes
 * and disposes every child.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Threading;

using Nokia.MPlatform.MItems;
using Nokia.NokiaPhotos.Controllers;
using Nokia.NokiaPhotos.Controllers.BrowseRDS;
using Nokia.NokiaPhotos.Controllers.DataStoreFilters;
using Nokia.NokiaPhotos.ClassLibrary;
using Nokia.NokiaPhotos.DataStoreLib;
using Nokia.NokiaPhotos.Dialogs;
using Nokia.NokiaPhotos.NPResources;
using Nokia.NokiaPhotos.Utilities;
using Nokia.Photos;

namespace Nokia.NokiaPhotos.Data
{
    public class NPPCItemSource : NPSourceItem
    {
        /// <summary>
        /// Builds a new list on every read: favourites, then latest items, then each album from the
        /// albums node. Callers may change the list without touching the tree.
        /// </summary>
        public List<NPSourceItem> Albums
        {
            get
            {
                List<NPSourceItem> lsi = new List<NPSourceItem>();
                lsi.Add(FavouriteSourceItem);
                lsi.Add(LatestItemsSourceItem);
                foreach (NPSourceItem nsi in AlbumsItemSource.Albums)
                {
                    lsi.Add(nsi);
                }
                return lsi;
            }
        }

        /// <summary>
        /// The field initializer creates this eagerly. The getter's null check only matters after
        /// Dispose has cleared the field, when a later read builds a fresh instance.
        /// </summary>
        NPPCAlbumItemSource m_albumsItemSource = new NPPCAlbumItemSource();
        public NPPCAlbumItemSource AlbumsItemSource
        {
            get
            {
                if (m_albumsItemSource == null)
                    m_albumsItemSource = new NPPCAlbumItemSource();
                return m_albumsItemSource;
            }
        }

        /// <summary>
        /// Created on first read with this node as its parent. Dispose clears the field, so a read
        /// after that makes a new one.
        /// </summary>
        NPPCFavouriteSourceItem m_favouriteSourceItem;
        public NPPCFavouriteSourceItem FavouriteSourceItem
        {
            get
            {
                if (m_favouriteSourceItem == null)
                    m_favouriteSourceItem = new NPPCFavouriteSourceItem(this);
                return m_favouriteSourceItem;
            }
        }

        /// <summary>
        /// Uses the same lazy pattern. Folder requests such as GetFolder, AddNewFolder and
        /// RemoveSourceItem all go through this getter.
        /// </summary>
        NPPCFolderItemSource m_folderItemSource;
        public NPPCFolderItemSource FolderItemSource
        {
            get
            {
                if (m_folderItemSource == null)
                    m_folderItemSource = new NPPCFolderItemSource(this);
                return m_folderItemSource;
            }
        }

        NPPCLatestItemsSourceItem m_latestItemsSourceItem;
        public NPPCLatestItemsSourceItem LatestItemsSourceItem
        {
            get
            {
                if (m_latestItemsSourceItem == null)
                    m_latestItemsSourceItem = new NPPCLatestItemsSourceItem(this);
                return m_latestItemsSourceItem;
            }
        }

        /// <summary>
        /// RemoveSourceItem reads the host to learn the view mode, and Dispose clears it.
        /// </summary>
        private NPMainLevelItemSources _host = null;
        /// <summary>
        /// Backing value for ItemCount. Every set raises NameWithCount so the label text refreshes.
        /// </summary>
        private int m_nItemCount = 0;

        /// <summary>
        /// Fixed group ids, compared with NPItemGroup.UniqueId to recognise the favourites group
        /// and the latest items group among incoming album groups.
        /// </summary>
        private static Guid k_guidFavourites = new Guid("{11414624-bea4-48a8-b77a-a804b18736f3}");
        private static Guid k_guidLatestImagesAndVideos = new Guid("{110cbe99-ac70-475c-a589-13a123f2aee9}");

        #region constructor
        public NPPCItemSource(NPMainLevelItemSources host)
        {
            {
                // The localized PC source label serves both as the group title and as its Name.
                ItemGroup = new NPItemGroup( NPResourceUtilities.GetUIString( "IDS_PC_SOURCE" ) );
                ItemGroup.Name = NPResourceUtilities.GetUIString( "IDS_PC_SOURCE" );
            }
            _host = host;
            m_bUsesDataLayer = true;
            m_bCanAddItems = true;

            //Set properties according to the VCLegacy values
            m_eType = ENPSourceItemType.PCItem;

            // Lets listen data layer events for new albums
            //
            NPUIGlobals.DataLayer.OnNewAlbums += DataLayer_OnNewAlbums;
            // Handlers run OnAlbumsImpl for new and changed albums; they are removed in Dispose
            // and in the finalizer.
            NPUIGlobals.DataLayer.OnUpdatedAlbums += DataLayer_OnUpdatedAlbums;

            //Call the Gets to force the creation of the subnodes
            object ob = this.FolderItemSource;
            object ob2 = this.LatestItemsSourceItem;
            object ob3 = this.FavouriteSourceItem;
            // Together with the reads above, this runs each lazy getter now, so all child nodes
            // exist before the first binding or album event. The albums node already exists from
            // its field initializer.
            object ob4 = this.AlbumsItemSource;
        }

        ~NPPCItemSource()
        {
            // Runs at finalization; until Dispose, the data layer's handler list keeps this
            // instance reachable.
            NPUIGlobals.DataLayer.OnNewAlbums -= DataLayer_OnNewAlbums;
            NPUIGlobals.DataLayer.OnUpdatedAlbums -= DataLayer_OnUpdatedAlbums;
        }
        #endregion

        #region IMItemsEventListener
        /// <summary>
        /// Only items whose ItemType is in the organize view's type list count. When this node is
        /// selected, each matching item is wrapped, added to the shown collection and handed to the
        /// thumbnail controller. Otherwise only the count text is refreshed, once per matching
        /// item.
        /// </summary>
        public override void ItemsAdded(IMEnum addedItems)
        {
            //step 1: check item type applies to this collection
            NPItemTypeFilter typeFilter = new NPItemTypeFilter();
            List<String> validItemTypes = typeFilter.GetItemTypes(ENPViewTypeFilter.Organize);
            bool bRefreshItems = false;
            //step 2: if applicable check if the source item is selected
            foreach (MItem item in addedItems)
            {
                String realItemType = (string)((IMEnumProperty)item.Properties)["ItemType", "http://sw.nokia.com/MdE"];
                if (validItemTypes.Contains(realItemType))
                {
                    if (IsSelected)
                    {
                        if (this._objects == null)
                        {
                            this._objects = Objects;
                        }

                        NPObject nob = new NPObject(item);
                        // ObservableCollection support
                        //
                        AddObjectToCollection(new NPObjectContainer(nob, this), _objects);
                        bRefreshItems = true;
                        NPThumbnailController.AddObject(nob);
                    }
                    else
                    {
                        //step 3: update the count on the source item
                        OnPropertyChanged("NameWithCount");
                    }
                }
            }

            //step 4: update the UI list of images if applicable
            if (bRefreshItems == true)
            {
                // Objects and NameWithCount are raised once after the loop, not per item, so a
                // batch of additions causes one list refresh.
                OnPropertyChanged("Objects");
                OnPropertyChanged("NameWithCount");
            }
        }
        #endregion

        #region NPSourceItem override
        
        public override int ItemCount
        {
            get
            {
                return m_nItemCount;
            }
            set
            {
                m_nItemCount = value;
                OnPropertyChanged("NameWithCount");
            }
        }

        private NPSourceItem CheckIfSourceItemExists(NPSourceItem parentToStartFinding, string path)
        {
            return null;
        }

        public NPSourceItem HasSourceFolderAlready(string strLocation)
        {
            return FolderItemSource.HasSourceFolderAlready(strLocation);
        }

        public NPPCFolderSourceItem AddNewFolder(string strName)
        {
            return FolderItemSource.AddNewFolder(strName);
        }

        /// <summary>
        /// GetNextFreeAlbumName derives from strName a name that no album uses yet. The created
        /// album item is only stored in the data store, and no tree node is built here.
        /// </summary>
        public void AddNewAlbum(string strName)
        {
            String newName = AlbumsItemSource.GetNextFreeAlbumName(strName);

            IMItem refNewAlbum = MDataStoreUtils.CreateAlbum(newName);
            this.DataStore.Add(refNewAlbum, 0);
        }

        /// <summary>
        /// Drops the cached object collection and raises Objects so that bound views read the
        /// property again.
        /// </summary>
        public void ResetCachedObjects()
        {
            _objects = null;
            // OnPropertyChanged will hook ObservableCollection creation
            //
            OnPropertyChanged("Objects");
        }

        public void UpdateFlatSimilarFolderLocations(string oldloc, string newloc, string oldName, string newName)
        {
            FolderItemSource.UpdateFlatSimilarFolderLocations(oldloc, newloc, oldName, newName);
        }

        public void UpdateSimilarFolderLocations(NPSourceItem si, string oldloc, string newloc, string oldName, string newName)
        {
            FolderItemSource.UpdateSimilarFolderLocations(si, oldloc, newloc, oldName, newName);
        }

        public override void InvalidateObjects()
        {
            OnPropertyChanged("Objects");
        }

        public override void FilterChanged()
        {
        }

        /// <summary>
        /// Folder nodes are removed through the folder child, and then the folder tree is rebuilt.
        /// In both view modes this comes down to RefreshTree followed by a SubItems notification.
        /// Any other node is deleted from the data store through its item group's Item. A node
        /// without an item group is left alone.
        /// </summary>
        public override void RemoveSourceItem(NPSourceItem sourceitem)
        {
            if (sourceitem == null)
                return;

            if (sourceitem is NPPCFolderSourceItem)
            {
                FolderItemSource.RemoveSourceItem(sourceitem);
                //Tree mode removes both source tree items 
                //and folder tree items so thats why this is needed
                if (this._host.ViewModeFlat)
                {
                    this.RefreshFolderSource();
                }
                else
                {
                    FolderItemSource.RefreshTree();
                    FolderItemSource.OnPropertyChanged("SubItems");
                }
            }
            else
            {
                if (sourceitem.ItemGroup != null)
                {
                    this.DataStore.Delete(sourceitem.ItemGroup.Item);
                }
            }
        }

        public NPSourceItem GetLatestAlbum()
        {
            return LatestItemsSourceItem;
        }

        public NPSourceItem GetFolder(string location)
        {
            return FolderItemSource.GetFolder(location);
        }

        private static bool IsFolderPCFavourites( NPItemGroup ig )
        {
            // new Guid throws FormatException when UniqueId is not in GUID form. Inside
            // OnAlbumsImpl that ends the rest of the batch, and the event handler logs the
            // exception.
            return k_guidFavourites.Equals( new Guid( ig.UniqueId ));
        }

        private static bool IsFolderFavourites(NPItemGroup ig)
        {
            // The latest items group is excluded first, so it never lands in favourites even if
            // its SubType is album.
            if (IsFolderLatestImagesAndVideos(ig) == true)
                return false;
            // Every group of album subtype counts as favourites, as does the fixed favourites
            // group.
            return ((NPItemGroup.ItemsSubType.ignAlbum == ig.SubType) || IsFolderPCFavourites(ig));
        }

        public static bool IsFolderLatestImagesAndVideos(NPItemGroup ig)
        {
            return k_guidLatestImagesAndVideos.Equals( new Guid( ig.UniqueId ));
        }

        // Invalidate all source items used for folders /albums to have latest corresponding object under
        //
        public void InvalidateSourceItems()
        {
            FolderItemSource.InvalidateSourceItems();
        }

        /// <summary>
        /// This notifies WPF that this PC source item has changed
        /// </summary>
        public void RefreshSources()
        {
            OnPropertyChanged("SubItems");
        }

        /// <summary>
        /// Refreshes System(folder) sources
        /// </summary>
        public void RefreshFolderSource()
        {
            FolderItemSource.RefreshTree();
            FolderItemSource.OnPropertyChanged("SubItems");            
        }

        /// <summary>
        /// Notifies WPF that subsources of PC source items have changed.
        /// </summary>
        public void RefreshSubSources()
        {
            FolderItemSource.OnPropertyChanged("SubItems");
            AlbumsItemSource.OnPropertyChanged("SubItems");
        }

        /// <summary>
        /// Each GUID is populated with important properties, date taken and a small thumbnail. All
        /// of them are gathered in one enum and added in a single AddItems call, and an empty list
        /// still makes that call with an empty enum. The cursor override is disposed in finally
        /// even when population fails. The method returns true whenever no exception escapes.
        /// </summary>
        public override bool AddItemsFromGUIDs(List<string> GUIDs)
        {
            IMEnum itemsToAdd;
            IMItem refItem;
            NPOverrideCursor overrideCursor = new NPOverrideCursor();
            try
            {
                //create a new empty enum to hold the items that we need to add
                itemsToAdd = new MEnumClass();
                //go through each GUID to be added and populate it into an MItem for the enum
                foreach (String strGUID in GUIDs)
                {
                    refItem = NPUIGlobals.ContentController.Populate(strGUID, "Item",
                        ENPDataStorePopulateFlags.ImportantProperties |
                        ENPDataStorePopulateFlags.DateTaken |
                        ENPDataStorePopulateFlags.ItemsThumbnailSmall,
                        this.DataStore);
                    itemsToAdd.Add(refItem, System.Type.Missing);
                }
                //add the enum to this source item
                NPUIGlobals.ContentController.AddItems(itemsToAdd, (int)Nokia.NokiaPhotos.DataStoreLib.ENPPopulateType.EPopulateTNAlbumId, this.DataStore);
            }
            finally
            {
                if (overrideCursor != null)
                {
                    overrideCursor.Dispose();
                }
            }
            return true; 
        }

        internal void AddItemsFromMC(List<string> list, string deviceType, string deviceID)
        {
            // When no controller is created for the device ID, nothing is copied. Errors raised
            // while starting the copy go to the command handler exception processing instead of to
            // the caller.
            NPBrowseRDSController controller = NPBrowseMCControllerFactory.CreateController(deviceID, false);
            try
            {
                if (controller != null)
                {
                    controller.CopyToPCAsync(list);
                }
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledCommandHandlerException(ex);
            }
        }

        #region NPSourceItem interface: items
        /// <summary>
        /// Built once, on first read, in display order: favourites, latest items, albums, folders.
        /// Later reads return the same collection.
        /// </summary>
        ObservableCollection<NPSourceItem> _subitems = null;
        public override ObservableCollection<NPSourceItem> SubItems
        {
            get
            {
                if (_subitems == null)
                {
                    _subitems = new ObservableCollection<NPSourceItem>();
                    _subitems.Add(FavouriteSourceItem);
                    _subitems.Add(LatestItemsSourceItem);
                    _subitems.Add(AlbumsItemSource);
                    _subitems.Add(FolderItemSource);
                }

                return _subitems;
            }
        }
        #endregion

        #region NPSourceItem interface: objects
        public override ObservableCollection<NPObjectContainer> Objects
        {
            get 
            { 
                return _objects; 
            }
            // The setter only clears. A non-null value is ignored, and null has an effect only
            // when a collection is cached.
            set
            {
                if (_objects != null && value == null)
                {
                    _objects = null;

                    // Just to make sure memory won't get too big - invoke garbage collection immediately 
                    //
                    GC.Collect();
                }                
            }
        }
        #endregion

        #endregion

        #region IDisposable
        /// <summary>
        /// Unsubscribing first stops album events from reaching children that are about to be
        /// disposed. Each child is disposed and its field nulled, so the lazy getters would build
        /// fresh children if read afterwards.
        /// </summary>
        public override void Dispose(bool disposing)
        {
            if (disposing)
            {
                NPUIGlobals.DataLayer.OnNewAlbums -= DataLayer_OnNewAlbums;
                NPUIGlobals.DataLayer.OnUpdatedAlbums -= DataLayer_OnUpdatedAlbums;
                if (m_albumsItemSource != null)
                {
                    m_albumsItemSource.Dispose(disposing);
                    m_albumsItemSource = null;
                }

                if (m_folderItemSource != null)
                {
                    m_folderItemSource.Dispose(disposing);
                    m_folderItemSource = null;
                }

                if (m_favouriteSourceItem != null)
                {
                    m_favouriteSourceItem.Dispose(disposing);
                    m_favouriteSourceItem = null;
                }

                if (m_latestItemsSourceItem != null)
                {
                    m_latestItemsSourceItem.Dispose(disposing);
                    m_latestItemsSourceItem = null;
                }
                _host = null;
            }
            base.Dispose(disposing);
        }
        #endregion

        #region DataLayer
        // DataLayer event handlers
        //
        private void DataLayer_OnNewAlbums(NPDataLayer dataLayer, NPNewItemGroupEventArgs args)
        {
            // Exceptions are logged and swallowed here, so a failure in this node does not
            // propagate back into the data layer's event raise.
            try
            {
                OnAlbumsImpl(args.m_ItemGroups, true);
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledExceptionLogOnly(ex);
            }
        }

        private void DataLayer_OnUpdatedAlbums(NPDataLayer dataLayer, NPNewItemGroupEventArgs args)
        {
            try
            {
                OnAlbumsImpl(args.m_ItemGroups, false);
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledExceptionLogOnly(ex);
            }
        }

        // Handle Favourites & LatestContent b4 actual folders & albums
        //
        private void OnAlbumsImpl(NPItemGroupDict itemGroups, bool bNew)
        {
            // Groups that are neither favourites nor latest items are ignored. Favourites groups
            // are added to the favourites node, and latest groups update that node's count. In
            // both cases the matched node takes the group as its ItemGroup, and its NameWithCount
            // refresh is queued asynchronously.
            NPSourceItem si;
            foreach (NPItemGroup ig in itemGroups.Values)
            {
                si = null;
                if (IsFolderFavourites(ig))
                {
                    si = FavouriteSourceItem;
                    FavouriteSourceItem.AddAlbum(ig);
                }
                else
                    if (IsFolderLatestImagesAndVideos(ig))
                    {
                        si = LatestItemsSourceItem;
                        LatestItemsSourceItem.UpdatedItemCount( ig.ItemCount );
                    }
                if (si != null)
                {
                    si.ItemGroup = ig;
                    // Background priority should be more than enought, and improve UI activity
                    //
                    Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new NPSourceItemDispatcher(ChangedNameWithCount), si);

                    // Only newly created groups can trigger selection, and only the group whose id
                    // equals the saved current source.
                    if (bNew)
                    {
                        if (ig.UniqueId == NPUIGlobals.WindowSettings.CurrentSourceDir)
                        {
                            // Where this value is used, the view is not the timeline, so it
                            // reduces to whether the current filter differs from the group id.
                            // Scrolling is skipped when the filter already shows this group.
                            bool bScrollToSI = NPUIGlobals.CurrentViewType != ENPViewType.TimelineView
                                && NPDataLayerController.CurrentFilterString != ig.UniqueId;
                            // In the timeline view the node is only remembered as the previous
                            // selection. In other views SelectSourceItem runs synchronously on the
                            // dispatcher before the loop continues.
                            if (NPUIGlobals.CurrentViewType == ENPViewType.TimelineView)
                            {
                                NPUIGlobals.PageTimeline.PrevSelectedItem = si;
                            }
                            else
                            {
                                Dispatcher.Invoke(DispatcherPriority.DataBind, new NPSourceItem.DelegateSourceItemBool(SelectSourceItem), si, bScrollToSI);
                            }
                        }
                    }
                }
            }
        }
        #endregion
    }
}
