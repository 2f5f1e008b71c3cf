/*
 * Keeps one device's item list and album sub-items in step with an NPBrowseRDSController, which a
 * factory creates for the device's TransferID. Little works until the factory's static
 * InitializationCompleted event fires for this controller. That handler sets Initialized, reads
 * the item count and albums, and starts an async refresh; most members return null, false or do
 * nothing until then. After that, the controller's item events are routed either to link handlers
 * or to item handlers, which patch the cached Objects list or the name-sorted album SubItems and
 * pass the change on to each sub-item. Copy and delete requests run asynchronously, and their
 * completion events raise IsBusy and IsSynchronizing so bindings re-read the busy state.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Collections.ObjectModel;

using Nokia.MPlatform;
using Nokia.MPlatform.MDataStore;
using Nokia.MPlatform.MItems;

using Nokia.NokiaPhotos.ClassLibrary;
using Nokia.NokiaPhotos.Controllers;
using Nokia.NokiaPhotos.Controllers.BrowseRDS;
using Nokia.NokiaPhotos.Controllers.DataStoreFilters;
using Nokia.NokiaPhotos.Dialogs;
using Nokia.NokiaPhotos.DataStoreLib;
using Nokia.NokiaPhotos.NPResources;
using Nokia.NokiaPhotos.Utilities;
using System.ComponentModel;
using Nokia.NokiaPhotos.NPSyncLib;
using System.Windows.Threading;
using System.Reflection;

namespace Nokia.NokiaPhotos.Data
{
    public class NPMCMDSItemSource : NPMCItemSource, INPRDSSourceItem, INPTransferSourceItem
    {
        private Dispatcher _uiDispatcher;

        /// <summary>
        /// Owned by this source: created through the factory in the constructor and handed back to
        /// the factory with RemoveController in Dispose, after which it is null.
        /// </summary>
        private NPBrowseRDSController _browseCtrl;

        private NPInformationNote _deleteNote;

        /// <summary>
        /// Supplies the item types that belong in the Organize view; RDSItemAdded uses it to decide
        /// whether a new item enters Objects or the count.
        /// </summary>
        private NPItemTypeFilter _filter = new NPItemTypeFilter();

        /// <summary>
        /// Backing value for IsUpdateInProgress. It is set when an async refresh starts and cleared
        /// by the MC update finished or error events.
        /// </summary>
        private bool _updateInProgress;

        /// <summary>
        /// Backing value for Initialized. It stays false until InitializationCompleted arrives for
        /// this source's own controller.
        /// </summary>
        private bool _initDone;


        public NPMCMDSItemSource(NPSyncController controller, INPSyncDevice device)
            : base(controller, device)
        {
            _uiDispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
            _location = device.Name;

            // The factory event is static and shared by all controllers, so the handler compares
            // the sender with _browseCtrl. Dispose must detach it, or the static event keeps this
            // instance reachable.
            NPBrowseMCControllerFactory.InitializationCompleted += new AsyncCompletedEventHandler(_browseCtrl_InitializationCompleted);
            _browseCtrl = NPBrowseMCControllerFactory.CreateController(device.TransferID, true);
            _browseCtrl.ItemAdded += new NPBrowseRDSController.ItemAddedDelegate(_browseCtrl_ItemAdded);
            _browseCtrl.ItemDeleted += new NPBrowseRDSController.ItemDeletedDelegete(_browseCtrl_ItemDeleted);
            _browseCtrl.ItemUpdated += new NPBrowseRDSController.ItemUpdatedDelegate(_browseCtrl_ItemUpdated);
            _browseCtrl.MCUpdateStarted += new NPBrowseRDSController.MCUpdateStartedDelegate(_browseCtrl_MCUpdateStarted);
            _browseCtrl.MCUpdateFinished += new NPBrowseRDSController.MCUpdateFinishedDelegate(_browseCtrl_MCUpdateFinished);
            _browseCtrl.MCUpdateError += new NPBrowseRDSController.MCUpdateErrorDelegate(_browseCtrl_MCUpdateError);
            _browseCtrl.GetItemsCompleted += new NPRDSGetItemsCompletedEventHandler(_browseCtrl_GetItemsCompleted);
            _browseCtrl.CopyOperationCompleted += new NPRDSCopyCompletedEventHandler(_browseCtrl_CopyOperationCompleted);
            _browseCtrl.DeleteItemsCompleted += new NPRDSDeleteItemsCompletedEventHandler(_browseCtrl_DeleteItemsCompleted);

            // Marks this source as the MDSMobile kind, for code that switches on the source type.
            m_eType = ENPSourceItemType.MDSMobile;
        }

        /// <summary>
        /// Returns false before initialization. Otherwise the result is that of AddItemsToRDS.
        /// </summary>
        public override bool AddItemsFromGUIDs(List<String> GUIDs)
        {
            if (Initialized)
            {
                return AddItemsToRDS(GUIDs);
            }

            return false;
        }

        /// <summary>
        /// Deletes one item without asking the user, unlike RemoveItemsFromRDS. A null item, an
        /// item without a DatabaseItem, or a call made before initialization does nothing.
        /// </summary>
        public override void RemoveSourceItem(NPSourceItem sourceitem)
        {
            if (Initialized && sourceitem != null && sourceitem.DatabaseItem != null)
            {
                using (new NPOverrideCursor())
                {
                    // Create list of items that will be deleted
                    List<string> itemsToBeDeleted = new List<string>();
                    itemsToBeDeleted.Add(sourceitem.DatabaseItem.GUID);

                    // Raised before the request is issued, so bindings re-read IsBusy while the
                    // controller works. DeleteItemsCompleted raises it again when the delete ends.
                    OnPropertyChanged("IsBusy");

                    _browseCtrl.RemoveItemsFromMC(itemsToBeDeleted);
                }
            }
        }

        public override IMDataStore DataStore
        {
            get
            {
                if (Initialized && _browseCtrl != null)
                {
                    return _browseCtrl.DataStore;
                }

                return null;
            }
        }

        public override bool IsSynchronizing
        {
            get
            {
                // True when the sync controller reports a sync or the browse controller is busy,
                // and false before initialization whatever the other values are.
                return (Initialized && (_controller.IsSynchronizing || IsBusy));
            }
        }

        public override bool CanAddItems
        {
            get
            {
                // BrowseMC returns null until Initialized is true. The && short-circuit stops that
                // null from being dereferenced here.
                return (Initialized && ((BrowseMC.IsBusy == false)
                    && (_controller.IsDeviceSynchronizing(_device) == false)));
            }
        }

        public NPBrowseRDSController BrowseMC
        {
            get { return Initialized ? _browseCtrl : null; }
        }

        public override System.Collections.ObjectModel.ObservableCollection<NPObjectContainer> Objects
        {
            get
            {
                // The list is built lazily on first read after initialization. AddNPObjects
                // replaces the collection created on the next line with a freshly filled one.
                if (_objects == null && Initialized)
                {
                    _objects = new ObservableCollection<NPObjectContainer>();
                    AddNPObjects(_browseCtrl.GetItems(GetOrderBy()));

                    OnPropertyChanged("Objects");
                }

                return _objects;
            }
            // Only null is accepted. It drops the cache so the next read rebuilds it from the
            // controller. Any other assigned value is ignored.
            set
            {
                if (value == null)
                {
                    _objects = null;
                    GC.Collect();
                }
            }
        }

        /// <summary>
        /// The getter reports false before initialization, even if a refresh flag is set. The
        /// setter raises its notifications only on a real change, so repeated start or finish
        /// events cause no extra UI work.
        /// </summary>
        public bool IsUpdateInProgress
        {
            get { return (Initialized && _updateInProgress); }
            set
            {
                if (_updateInProgress != value)
                {
                    _updateInProgress = value;
                    OnPropertyChanged("IsSynchronizing");
                    OnPropertyChanged("IsUpdateInProgress");
                }
            }
        }

        /// <summary>
        /// Handles an item the controller reports as added. Albums become sub-items. Other items
        /// first lose any existing entry with the same GUID, so a repeat add acts as a replace.
        /// Items of an Organize-view type are then added to the list, or only counted when this
        /// source is not selected. In every case, each sub-item is told about the item afterwards.
        /// </summary>
        private void RDSItemAdded(IMItem item)
        {
            
            if (item == null)
            {
                return;
            }

            // An album added into RDS is added into sub items.
            string itemType = (string)item.Properties["ItemType"];
            switch (itemType)
            {
                case "application/vnd.nokia.mde.album":  // Album
                    RDSAlbumItemAdded(item, false);
                    break;
                default:

            // Check whether this item should be added to the object list or not
            int i = 0;
            if ( _objects != null )
            {
                // The index i runs alongside the foreach. RemoveAt is followed at once by break,
                // so the enumerator never advances over the changed collection.
                foreach (NPObjectContainer npObject in Objects)
                {
                    // GUIDs are compared ignoring case. The stored copies are lower-cased, but
                    // incoming ones may not be.
                    if (String.Compare(npObject.Object.GUID, item.GUID, true) == 0)
                    {
                        NPThumbnailController.RemoveObject(Objects[i].Object);

                        Objects.RemoveAt(i);

                        break;
                    }
                    i++;
                }
            }

            List<String> types = _filter.GetItemTypes(ENPViewTypeFilter.Organize);

            bool bPropertyChanged = false;
            string itemType1 = (string)item.Properties["ItemType"];          
            if (types.Contains(itemType1))
            {
                if (IsSelected)
                {
                    // If items are already counted but the list was never built, reading Objects
                    // loads the full list from the controller. With a count of 0, an empty
                    // collection is enough.
                    if (_objects == null)
                    {
                        if (_itemcount != 0)
                        {
                            _objects = Objects;
                        }
                        else
                        {
                            _objects = new ObservableCollection<NPObjectContainer>();
                        }
                    }

                    NPObjectContainer npc = new NPObjectContainer(new NPObject(item), this);
                    npc.Object.GUID = npc.Object.GUID.ToLower();
                    npc.Object.IsRDSObject = true;

                    AddObjectToCollection(npc, _objects);

                    // The count is taken from the list so NameWithCount matches what is shown. For
                    // example, 5 listed items plus this one gives 6.
                    _itemcount = _objects.Count;

                    // load thumbnail for the new added item
                    if (!NPCTHelper.Instance.IsItemOfSchemaType(npc.Object.Item, "Image"))
                    {
                        NPThumbnailController.AddObject(npc.Object);
                    }
                    npc.Object.IsThumbnailLoadingInProgress = true;
                }
                else
                {
                    // When this source is not selected, the list is not built. Only the count
                    // grows: 5 becomes 6, which keeps NameWithCount right without loading items.
                    ++_itemcount;
                }

                bPropertyChanged = true;
            }

            if (bPropertyChanged)
            {
                OnPropertyChanged("Objects");
                OnPropertyChanged("NameWithCount");
            }
                    break;
            }

                // Notify subitem that an item has added in MCS in case this situation: the album added to the client (mde view)
                // from the other player already exist in album list.
                if (SubItems != null)
                {
                    // Sub-items take an enumeration, so the single item is wrapped in a
                    // one-element MEnumClass. This runs for album items too, because it follows
                    // the switch.
                    IMEnum added= new MEnumClass();
                    added.Add(item, System.Type.Missing);
                    foreach (NPSourceItem npSource in SubItems)
                    {
                        npSource.ItemsAdded(added);
                    }
                }
        }

        /// <summary>
        /// Albums are rebuilt in SubItems. Any other item replaces the entry in Objects whose GUID
        /// matches, ignoring case, at the same index. Its thumbnail registration is swapped from
        /// the old object to the new one. Sub-items are then told of the update in either case.
        /// </summary>
        private void RDSItemUpdated(IMItem item)
        {
            if (item == null)
            {
                return;
            }

            bool isAnyItemsHasChanged = false;

            string itemType = (string)item.Properties["ItemType"];
            switch (itemType)
            {
                case "application/vnd.nokia.mde.album":  // Album
                    RDSAlbumItemUpdated(item);
                    break;
                default:

            NPObject newItem = new NPObject(item);
            newItem.IsRDSObject = true;

            NPObjectContainer newRDSItem = new NPObjectContainer(newItem, this);

            // Reading Objects here may build the list from the controller if it was dropped. An
            // item not in the list is skipped without change.
            for (int i = 0; i < Objects.Count; i++)
            {
                if (String.Compare(Objects[i].Object.GUID, newItem.GUID, true) == 0)
                {
                    Objects[i].Object.GUID = Objects[i].Object.GUID.ToLower();
                    NPThumbnailController.RemoveObject(Objects[i].Object);

                    Objects[i] = newRDSItem;

                    NPThumbnailController.AddObject(Objects[i].Object);
                    isAnyItemsHasChanged = true;
                    break;
                }
            }
                    break;
            }

            if (isAnyItemsHasChanged)
            {
                OnPropertyChanged("Objects");
            }

            // Notify subitem that an item has updated in MCS in case this situation: an existing item added to the client (mde view)
            // from the other player, the thumbnail of this availabe needs to update.
            if (SubItems != null)
            {
                IMEnum update = new MEnumClass();
                update.Add(item, System.Type.Missing);
                foreach (NPSourceItem npSource in SubItems)
                {
                    npSource.ItemsUpdated(update);
                }
            }
        }

        /// <summary>
        /// Albums are removed from SubItems. For other items, a selected source removes the
        /// matching entry and recounts. An unselected source drops the whole list, so it is rebuilt
        /// from the controller the next time Objects is read.
        /// </summary>
        private void RDSItemDeleted(IMItem item)
        {
            if (item == null)
            {
                return;
            }

            // If the item is in list, remove it!
            string itemType = (string)item.Properties["ItemType"];
            switch (itemType)
            {
                case "application/vnd.nokia.mde.album":  // Album
                    RDSAlbumItemDeleted(item);
                    break;
                default:
            if (IsSelected)
            {

                int i = 0;
                foreach (NPObjectContainer npObject in Objects)
                {
                    if (String.Compare(npObject.Object.GUID, item.GUID, true) == 0)
                    {
                        NPThumbnailController.RemoveObject(Objects[i].Object);

                        Objects.RemoveAt(i);

                        break;
                    }
                    i++;
                }

                _itemcount = Objects.Count;
                OnPropertyChanged("NameWithCount");
            }
            else
            {
                // Goes through the Objects setter, which clears the cache and forces a garbage
                // collection.
                Objects = null;

                OnPropertyChanged("Objects");
                OnPropertyChanged("NameWithCount");
            }
                    break;
            }

            // Runs after every non-null deletion, album or not, so the visible item controller no
            // longer points into the changed list.
            NPUIGlobals.VisibleItemController.SetVisibleItemIndex(-1, -1);

            // Notify subitem that an item has deleted in MCS
                if (SubItems != null)
                {
                    IMEnum deletedItems = new MEnumClass();
                    deletedItems.Add(item, System.Type.Missing);
                    foreach (NPSourceItem npSource in SubItems)
                    {
                        npSource.ItemsDeleted(deletedItems);
                    }
                }
        }


        /// <summary>
        /// Link changes do not touch this source's own list. They are only passed on, unchanged, to
        /// each sub-item. With no sub-items, nothing happens.
        /// </summary>
        public void RDSLinksAdded(IMEnum addedLinks)
        {
            if (SubItems != null)
            {
                foreach (NPSourceItem npSource in SubItems)
                {
                    npSource.LinksAdded(addedLinks);
                }
            }
        }

        public void RDSLinksUpdated(IMEnum updatedLinks)
        {
            if (SubItems != null)
            {
                foreach (NPSourceItem npSource in SubItems)
                {
                    npSource.LinksUpdated(updatedLinks);
                }
            }
        }

        public void RDSLinksDeleted(IMEnum deletedLinks)
        {
            if (SubItems != null)
            {
                foreach (NPSourceItem npSource in SubItems)
                {
                    npSource.LinksDeleted(deletedLinks);
                }
            }
        }

        private void ReadPhoneItems()
        {
            ReadAlbums();

            UpdateItems();
        }

        /// <summary>
        /// Builds the album sub-items. The captured and favourite albums come first, under
        /// localized names, and are appended in that order. User-predefined albums and regular
        /// albums follow through RDSAlbumItemAdded, which keeps them sorted by name. IsInSubItems
        /// skips albums already present, so RefreshItems can call this again without duplicating
        /// entries.
        /// </summary>
        private void ReadAlbums()
        {
            if (_subitems == null)
            {
                _subitems = new ObservableCollection<NPSourceItem>();
            }

            string sName = "";
            NPMCAlbumSourceItem item;

            IMItem album = _browseCtrl.CapturedAlbum;

            sName = NPResourceUtilities.GetUIString("IDS_CAPTURED_ALBUM");

            if (album != null && IsInSubItems(album) == false)
            {
                item = new NPMCAlbumSourceItem(sName, this, album, this.DataStore);

                _subitems.Add(item);
                
            }

            album = _browseCtrl.FavoriteAlbum;

            sName = NPResourceUtilities.GetUIString("IDS_MAIN_TAB_FAVOURITES");

            if (album != null && IsInSubItems(album) == false)
            {
                item = new NPMCAlbumSourceItem(sName, this, album, this.DataStore);

                _subitems.Add(item);

            }

            // The one-argument overload asks each album item for its count. RDSItemAdded passes
            // false instead.
            IMEnum userAlbums = _browseCtrl.GetUserPredefinedAlbums();
            {
                foreach (IMItem album1 in userAlbums)
                {
                    RDSAlbumItemAdded(album1);
                }
            }

            IMEnum albums = _browseCtrl.GetAlbums();
            foreach (IMItem album1 in albums)
            {
                RDSAlbumItemAdded(album1);
            }
        }

        private void UpdateItems()
        {
            // If not synchronizing, read the items.
            // NOTE: This needs to be done so that the content is visible also in the case
            //       that the storages are read in "off-line" state.
            if (_browseCtrl.IsBusy == false)
            {
                AddNPObjects(GetStorageItems());
            }

            // If the sync has just completed, call explicit refresh to make sure that all
            // items are up-to-date.
            if (_controller.IsDeviceSynchronizing(_device) == false && _browseCtrl.IsBusy == false)
            {
                IsUpdateInProgress = true;

                _browseCtrl.RefreshAsync();
            }
        }

        /// <summary>
        /// Replaces the whole list rather than merging. Thumbnail and image requests for the old
        /// objects are cleared first. Each new container gets a lower-cased GUID and is marked as
        /// an RDS object, and _itemcount is set from the new list.
        /// </summary>
        private void AddNPObjects( ObservableCollection<NPObject> objs )
        {
            _itemcount = 0;

            _objects = new ObservableCollection<NPObjectContainer>();

            // Clear thumbnail and image requests
            NPThumbnailController.Reset();

            foreach (NPObject newItem in objs)
            {
                var npObj = new NPObjectContainer(newItem, this);

                npObj.Object.GUID = newItem.Item.GUID.ToLower();
                npObj.Object.IsRDSObject = true;

                _objects.Add(npObj);
            }

            _itemcount = _objects.Count;

            OnPropertyChanged("Objects");

            OnPropertyChanged("NameWithCount");
        }

        /// <summary>
        /// The list is replaced only when the fetch was neither cancelled nor failed, so an
        /// interrupted fetch leaves the previous items shown. The busy notifications are raised
        /// either way.
        /// </summary>
        private void _browseCtrl_GetItemsCompleted(object sender, NPRDSGetItemsCompletedEventArgs e)
        {
            // Remove busy - icon
            if ((e.Cancelled == false) && (e.Error == null))
            {
                AddNPObjects(e.Items);

                OnPropertyChanged("NameWithCount");
            }

            OnPropertyChanged("IsBusy");
            OnPropertyChanged("IsSynchronizing");
        }

        /// <summary>
        /// The error is rethrown inside the try so it reaches the shared command-handler exception
        /// path. The finally block still raises the busy notifications when there is an error.
        /// </summary>
        private void _browseCtrl_CopyOperationCompleted(object sender, NPRDSCopyCompletedEventArgs e)
        {
            try
            {
                // Trough the exception if error occured
                if (e.Error != null)
                {
                    throw e.Error;
                }
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledCommandHandlerException(ex);
            }
            finally
            {
                // Remove busy - icon
                OnPropertyChanged("IsBusy");
                OnPropertyChanged("IsSynchronizing");
            }
        }

        private void _browseCtrl_DeleteItemsCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // Trough the exception if error occured
            if (e.Error != null)
            {
                // The error goes to the shared handler; the delete note is still closed and the
                // busy change raised below.
                NPExceptionHelper.ProcessUnhandledCommandHandlerException(e.Error);
            }

            if (_deleteNote != null)
            {
                _deleteNote.ReleaseMouseCapture();
                _deleteNote.ReleaseStylusCapture();
                _deleteNote.Close();
                _deleteNote = null;
            }

            // Remove busy - icon
            OnPropertyChanged("IsBusy");
            OnPropertyChanged("IsSynchronizing");
        }

        /// <summary>
        /// Initialized is set before the error check, so on failure the source still counts as
        /// initialized when the exception is rethrown. The count and item reads below do not run in
        /// that case.
        /// </summary>
        private void _browseCtrl_InitializationCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // The static event carries results for every controller; only our own is handled.
            if (sender != _browseCtrl)
                return;

            this.Initialized = true;

            // trough the exception if error has been occurred
            if (e.Error != null)
            {
                throw e.Error;
            }

            // Clear busy
            OnPropertyChanged("IsBusy");
            // Update phone (device) synchronizing state, this state is set only
            // when doing manual sync from floating menu / file menu.
            OnPropertyChanged("IsSynchronizing");

            // Read item count
            this.ItemCount = _browseCtrl.GetItemCount();

            // Read mde items
            this.RefreshItems();
        }

        /// <summary>
        /// Callers create _subitems before calling this. GUIDs are compared exactly, including
        /// case, against each sub-item's DatabaseItem.
        /// </summary>
        private bool IsInSubItems(IMItem item)
        {
            foreach (NPSourceItem albumItem in _subitems)
            {
                if (albumItem.DatabaseItem.GUID == item.GUID)
                {
                    return true;
                }
            }

            return false;
        }

        public bool Initialized
        {
            get { return _initDone; }
            // Raises Initialized on every assignment, even when the value does not change.
            set
            {
                _initDone = value;
                OnPropertyChanged("Initialized");
            }
        }

        #region Device RDS events

        /// <summary>
        /// Link items go to the sub-items as a one-element enumeration. Everything else goes
        /// through the item handlers, which also inform the sub-items.
        /// </summary>
        private void _browseCtrl_ItemAdded(IMItem item)
        {
            if (NPCTHelper.IsLink(item))
            {
                IMEnum added = new MEnumClass();
                added.Add(item, System.Type.Missing);
                RDSLinksAdded(added);
            }
            else
            {
                RDSItemAdded(item);
            }
        }

        private void _browseCtrl_ItemUpdated(IMItem item)
        {
            if (NPCTHelper.IsLink(item))
            {
                IMEnum updated = new MEnumClass();
                updated.Add(item, System.Type.Missing);
                RDSLinksUpdated(updated);
            }
            else
            {
                RDSItemUpdated(item);
            }
        }

        private void _browseCtrl_ItemDeleted(IMItem item)
        {
            if (NPCTHelper.IsLink(item))
            {
                IMEnum deleted = new MEnumClass();
                deleted.Add(item, System.Type.Missing);
                RDSLinksDeleted(deleted);
            }
            else
            {
                RDSItemDeleted(item);
            }
        }

        #endregion

        #region Device RDS MC events

        // Device
        private void _browseCtrl_MCUpdateFinished()
        {
            if (IsSelected)
            {
                foreach (NPObjectContainer npObject in FileMissingObjects)
                {
                    npObject.Object.IsThumbnailLoadingInProgress = false;
                }
            }

            this.IsUpdateInProgress = false;
        }

        // Device
        private void _browseCtrl_MCUpdateStarted()
        {
            this.IsUpdateInProgress = true;
        }

        // Device
        private void _browseCtrl_MCUpdateError()
        {
            if (IsSelected)
            {
                foreach (NPObjectContainer npObject in FileMissingObjects)
                {
                    npObject.Object.IsThumbnailLoadingInProgress = false;
                }
            }

            this.IsUpdateInProgress = false;
        }

        #endregion

        /// <summary>
        /// Builds a new list on each read. It walks Objects, which can trigger a lazy load, and
        /// keeps only objects with FileMissing set.
        /// </summary>
        private List<NPObjectContainer> FileMissingObjects
        {
            get
            {
                List<NPObjectContainer> objects = new List<NPObjectContainer>();
                foreach (NPObjectContainer npObject in Objects)
                {
                    if (npObject.Object.FileMissing)
                    {
                        objects.Add(npObject);
                    }
                }

                return objects;
            }
        }


        /// <summary>
        /// Only a sync of this source's own device is affected. A running refresh is cancelled, and
        /// false is returned while the browse controller is still busy. Other devices, or a call
        /// before initialization, get true.
        /// </summary>
        protected override bool _controller_SynchronizationStarting(INPSyncDevice dev)
        {
            if (Initialized && this.Device.TransferID == dev.TransferID)
            {
                if (this.IsUpdateInProgress)
                {
                    _browseCtrl.CancelAsync();
                }

                return (this.IsBusy == false);
            }

            return true;
        }

        /// <summary>
        /// Detaches every controller handler and the static factory handler, then removes the
        /// controller from the factory by TransferID. Without this, those events would keep calling
        /// into a disposed source.
        /// </summary>
        public override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Desctructor is called when shell destroys the MC item source
                if (_browseCtrl != null)
                {
                    _browseCtrl.ItemAdded -= _browseCtrl_ItemAdded;
                    _browseCtrl.ItemDeleted -= _browseCtrl_ItemDeleted;
                    _browseCtrl.ItemUpdated -= _browseCtrl_ItemUpdated;
                    _browseCtrl.MCUpdateStarted -= _browseCtrl_MCUpdateStarted;
                    _browseCtrl.MCUpdateFinished -= _browseCtrl_MCUpdateFinished;
                    _browseCtrl.MCUpdateError -= new NPBrowseRDSController.MCUpdateErrorDelegate(_browseCtrl_MCUpdateError);
                    _browseCtrl.GetItemsCompleted -= _browseCtrl_GetItemsCompleted;
                    _browseCtrl.CopyOperationCompleted -= _browseCtrl_CopyOperationCompleted;
                    _browseCtrl.DeleteItemsCompleted -= _browseCtrl_DeleteItemsCompleted;
                    NPBrowseMCControllerFactory.InitializationCompleted -= new AsyncCompletedEventHandler(_browseCtrl_InitializationCompleted);
                    NPBrowseMCControllerFactory.RemoveController(_device.TransferID);
                    _browseCtrl = null;
                }

            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Does nothing before initialization. Albums are always reread. The async refresh starts
        /// only when the device is not synchronizing and the controller is idle, and
        /// IsUpdateInProgress is set just before it starts.
        /// </summary>
        public void RefreshItems()
        {
            //Read albums
            if (Initialized)
            {
                ReadAlbums();

                if (_controller.IsDeviceSynchronizing(_device) == false)
                {
                    if (_browseCtrl.IsBusy == false)
                    {
                        IsUpdateInProgress = true;

                        // Immediate RDS update
                        _browseCtrl.RefreshAsync();
                    }
                }
            }
        }

        /// <summary>
        /// Returns true whenever the source is initialized, even when the copy was skipped because
        /// the controller was busy. Returns false before initialization, or when an exception was
        /// passed to the shared handler.
        /// </summary>
        public bool AddItemsToRDS(List<string> itemGUIDs)
        {
            try
            {
                if (Initialized)
                {
                    using (new NPOverrideCursor())
                    {

                        // Notify busy
                        OnPropertyChanged("IsBusy");

                        // Copy items to MC Mobile
                        if (_browseCtrl.IsBusy == false)
                        {
                            _browseCtrl.CopyToMCAsync(itemGUIDs);
                        }

                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                NPExceptionHelper.ProcessUnhandledCommandHandlerException(e);
            }

            return false;
        }

        /// <summary>
        /// Asks the user to confirm before deleting. Returns true only when the user answers Yes
        /// and the request is issued; a No answer or an uninitialized source gives false. The
        /// delete itself finishes asynchronously in DeleteItemsCompleted.
        /// </summary>
        public bool RemoveItemsFromRDS(List<string> itemGUIDs)
        {
            string msg;
            bool result = false;

            if (Initialized)
            {
                // Construct message box text
                if (itemGUIDs.Count <= 1)
                {
                    string itemProperty = "Item.Title";

                    // Only the title property is loaded for the single item. If the lookup finds
                    // nothing, the message uses an empty file name.
                    IMItem item = MDataStoreUtils.PopulateItem(itemGUIDs[0], itemProperty, this.DataStore);
                    string fileName = "";

                    if (item != null)
                    {
                        fileName = (string)item.Properties["Title"];
                    }
                    msg = String.Format(NPResourceUtilities.GetUIString("IDS_DELETION_ITEM_CONF_ONE"), fileName);
                }
                else
                {
                    string idsMessage = NPResourceUtilities.GetUIString("IDS_DELETION_CONF_MANY");
                    // Adds the n0 format to the placeholder so the count is grouped by the user's
                    // culture. For example, 1234 items show as 1,234 with en-US settings.
                    idsMessage = idsMessage.Replace("{0}", "{0:n0}");
                    msg = String.Format(NPUIGlobals.UserCultureInfo, idsMessage, itemGUIDs.Count);
                }

                // Ask user whether he really want's to delete the files
                if (NPMessageBox.Show(NPUIGlobals.MainWindow, msg,
                                           NPResourceUtilities.GetUIString("IDS_DELETION_CONF_TITLE"),
                                          System.Windows.MessageBoxButton.YesNo, ENPMessageBoxIcon.IconAlert) == MessageBoxResult.Yes)
                {
                    using (new NPOverrideCursor())
                    {
                        // Notify busy
                        OnPropertyChanged("IsBusy");


                        _browseCtrl.RemoveItemsFromMC(itemGUIDs);
                    }

                    return true;
                }
            }

            return result;
        }

        // for MSC related items (create/update/destory)
        public void RDSAlbumItemAdded(IMItem item)
        {
            RDSAlbumItemAdded(item, true);
        }
        /// <summary>
        /// Does nothing before initialization or when an album with the same GUID is already
        /// present. When bGetCount is true, the new album item is asked for its count.
        /// </summary>
        public void RDSAlbumItemAdded(IMItem item, bool bGetCount)
        {
            int i;

            if (Initialized)
            {
                if (_subitems == null)
                {
                    _subitems = new ObservableCollection<NPSourceItem>();
                }

                if (IsInSubItems(item) == false)
                {
                    string sName = "";

                    int albumType = 0;

                    if (item.Properties.KeyExists("Type"))
                    {
                        albumType = Convert.ToInt32(item.Properties["Type"]);
                    }

                    // The captured and favourite album kinds get localized names. Any other album
                    // uses its Title, or an empty name when Title is missing.
                    switch (albumType)
                    {
                        case (int)MDEAlbumType.CapturedMc:  // Captured album
                            sName = NPResourceUtilities.GetUIString("IDS_CAPTURED_ALBUM");
                            break;
                        case (int)MDEAlbumType.Favourites:  // Favourites album
                            sName = NPResourceUtilities.GetUIString("IDS_MAIN_TAB_FAVOURITES");
                            break;
                        default:
                            if (item.Properties.KeyExists("Title"))
                            {
                                sName = (string)item.Properties["Title"];
                            }
                            break;
                    }

                    NPMCAlbumSourceItem albumItem = new NPMCAlbumSourceItem(sName, this, item, this.DataStore, bGetCount);

                    bool isInserted = false;
                    // Inserts before the first MCAlbum entry whose name is equal or greater under
                    // culture-sensitive CompareTo. With MCAlbum names Beach and Zoo, a new Party
                    // lands before Zoo. An equal name goes ahead of the existing one. Entries of
                    // other types are passed over.
                    for (i = 0; i < _subitems.Count; i++)
                    {
                        if (_subitems[i].Type == ENPSourceItemType.MCAlbum && _subitems[i].Name.CompareTo(sName) >= 0)
                        {
                            _subitems.Insert(i, albumItem);
                            isInserted = true;
                            break;
                        }
                    }
                    if (isInserted == false)
                    {
                        _subitems.Add(albumItem);
                    }

                    OnPropertyChanged("SubItems");
                }

            }
        }

        /// <summary>
        /// Removes the first NPMCAlbumSourceItem whose GUID matches exactly, and raises SubItems.
        /// Nothing changes when no entry matches.
        /// </summary>
        public void RDSAlbumItemDeleted(IMItem item)
        {
            if (_subitems != null)
            {
                if (Initialized)
                {
                    for (int i = 0; i < _subitems.Count; i++)
                    {
                        if (_subitems[i] is NPMCAlbumSourceItem
                            && (_subitems[i] as NPMCAlbumSourceItem).DatabaseItem.GUID == item.GUID)
                        {
                            _subitems.RemoveAt(i);
                            OnPropertyChanged("SubItems");
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the matching sub-item at its current index, so the order is not re-sorted even
        /// when the title changed. The new name comes from Title alone and is empty when Title is
        /// missing.
        /// </summary>
        public void RDSAlbumItemUpdated(IMItem item)
        {
            if (Initialized)
            {
                if (_subitems == null)
                {
                    _subitems = new ObservableCollection<NPSourceItem>();
                }

                for (int i = 0; i < _subitems.Count; i++)
                {
                    NPSourceItem npSource = _subitems[i];

                    if (npSource.DatabaseItem.GUID == item.GUID)
                    {
                        string sName = "";
                        if (item.Properties.KeyExists("Title"))
                        {
                            sName = (string)item.Properties["Title"];
                        }
                        NPMCAlbumSourceItem albumItem = new NPMCAlbumSourceItem(sName, this, item, this.DataStore);

                        _subitems.RemoveAt(i);
                        _subitems.Insert(i, albumItem);

                        OnPropertyChanged("SubItems");
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Returns null before initialization. Otherwise it returns the controller's items in the
        /// order given by GetOrderBy.
        /// </summary>
        public ObservableCollection<NPObject> GetStorageItems()
        {
            ObservableCollection<NPObject> items = null;

            if (Initialized)
            {
                items = _browseCtrl.GetItems(GetOrderBy());
            }

            return items;


        }

        /// <summary>
        /// Before initialization the &amp;&amp; short-circuit returns false without touching the
        /// controller.
        /// </summary>
        public bool IsBusy
        {
            get { return Initialized && _browseCtrl.IsBusy; }
        }


        public INPTransfer Transfer
        {
            get { return this.BrowseMC.Storage; }
        }
    }
}
