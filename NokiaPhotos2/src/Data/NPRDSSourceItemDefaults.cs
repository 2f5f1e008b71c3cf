/*
 * Connects a source item to the item store of a related device and keeps the item's objects, count
 * and busy state in step with it. It takes a browse controller from a factory keyed by the
 * transfer ID and subscribes to its change, update and completion events. Item events are split
 * into links and items, and items are split again by item type, before going to the callbacks
 * interface. The public DefImpl methods then update a lazily loaded collection of object
 * containers, update the parent's count, raise property changes on the parent and pass the change
 * on to subitems. Setup finishes asynchronously through the factory's static event. Dispose
 * removes every subscription and the controller.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

using System.Windows.Threading;



using Microsoft.VisualBasic;

using Nokia.NokiaPhotos.ClassLibrary;
using Nokia.NokiaPhotos.Controllers;
using Nokia.NokiaPhotos.Dialogs;
using Nokia.NokiaPhotos.Utilities;
using Nokia.NokiaPhotos.DataStoreLib;
using Nokia.NokiaPhotos.Controllers.BrowseRDS;
using Nokia.NokiaPhotos.Controllers.DataStoreFilters;
using Nokia.NokiaPhotos.NPResources;

using Nokia.NokiaPhotos.NPSyncLib;

using Nokia.MPlatform.MDataStore;
using Nokia.MPlatform.MItems;

namespace Nokia.NokiaPhotos.Data
{
    /// <summary>
    /// Holds default device-store handling on behalf of a parent source item. Every property change
    /// it causes is raised through the parent, so bindings observe the parent rather than this
    /// instance.
    /// </summary>
    public class NPRDSSourceItemDefaults : IDisposable
    {
        /// <summary>
        /// Also exposed as Transfer. Its TransferID keys the controller in the factory, both when
        /// the controller is created and when it is removed.
        /// </summary>
        protected INPStorage _storage;
        /// <summary>
        /// Captures the dispatcher of whichever thread constructs the instance.
        /// </summary>
        protected Dispatcher _uiDispatcher = Dispatcher.CurrentDispatcher;
        protected NPBrowseRDSController _browseCtrl;
        /// <summary>
        /// When deletion completes, the note is closed and this field is cleared, so a later
        /// completion finds null and skips the close.
        /// </summary>
        protected NPInformationNote _deleteNote;
        /// <summary>
        /// Backing field for IsUpdateInProgress. It is set when a refresh starts and cleared by the
        /// update-finished and update-error handlers.
        /// </summary>
        protected bool _updateInProgress = false;
        protected ObservableCollection<NPSourceItem> _subitems;
        /// <summary>
        /// Null means not loaded. The Objects getter reloads from storage when this is null and
        /// also when it is empty.
        /// </summary>
        protected ObservableCollection<NPObjectContainer> _objects;
        protected NPSourceItem _parent = null;
        protected INPRDSSourceItemCallbacks _callbacks;
        protected bool _initialized = false;

        //NOTE: RDS Default Filter.
        private NPItemTypeFilter _filter = new NPItemTypeFilter();

        #region Ctor & Dtor

        /// <summary>
        /// The factory's InitializationCompleted is static, so it is subscribed before the
        /// controller is created. A completion raised during creation still reaches the handler,
        /// which filters by sender.
        /// </summary>
        public NPRDSSourceItemDefaults(INPStorage storage, NPSourceItem parent, INPRDSSourceItemCallbacks callbacks)
        {
            _storage = storage;
            _parent = parent;
            _callbacks = callbacks;
            _subitems = new ObservableCollection<NPSourceItem>();

            NPBrowseMCControllerFactory.InitializationCompleted += new AsyncCompletedEventHandler(_browseCtrl_InitializationCompleted);
            _browseCtrl = NPBrowseMCControllerFactory.CreateController(Transfer.TransferID, true);
            _browseCtrl.ItemAdded += new NPBrowseRDSController.ItemAddedDelegate(_browseCtrl_ItemAdded);
            _browseCtrl.ItemDeleted += new NPBrowseRDSController.ItemDeletedDelegete(_browseCtrl_ItemDeleted);
            _browseCtrl.ItemUpdated += new NPBrowseRDSController.ItemUpdatedDelegate(_browseCtrl_ItemUpdated);
            _browseCtrl.MCUpdateStarted += new NPBrowseRDSController.MCUpdateStartedDelegate(_browseCtrl_MCUpdateStarted);
            _browseCtrl.MCUpdateFinished += new NPBrowseRDSController.MCUpdateFinishedDelegate(_browseCtrl_MCUpdateFinished);
            _browseCtrl.MCUpdateError += new NPBrowseRDSController.MCUpdateErrorDelegate(_browseCtrl_MCUpdateError);
            _browseCtrl.GetItemsCompleted += new NPRDSGetItemsCompletedEventHandler(_browseCtrl_GetItemsCompleted);
            _browseCtrl.CopyOperationCompleted += new NPRDSCopyCompletedEventHandler(_browseCtrl_CopyOperationCompleted);
            _browseCtrl.DeleteItemsCompleted += new NPRDSDeleteItemsCompletedEventHandler(_browseCtrl_DeleteItemsCompleted);
        }

        #endregion //Ctor & Dtor

        #region Public RDS Operations

        /// <summary>
        /// An add can carry new data for an object that is already shown, so any container with the
        /// same GUID (compared without case) is removed first. A filtered item is then either added
        /// to the loaded collection, when the parent is selected, or only counted. Afterwards the
        /// item is passed to each subitem.
        /// </summary>
        public void RDSItemAddedDefImpl(IMItem item, ObservableCollection<NPSourceItem> subitems)
        {
            // let's check if the added item is an updated Object in the Timeline
            int i = 0;
            // Checking the field and not the property keeps an unloaded collection from being
            // loaded just to search it. An empty but non-null collection still reloads through the
            // Objects getter.
            if (_objects != null)
            {
                foreach (NPObjectContainer cont in Objects)
                {
                    // The foreach loop supplies no index, so i tracks the position. For example, a
                    // match at the third container gives i == 2. The break that follows RemoveAt
                    // keeps the enumerator from running on after the collection changed.
                    if (String.Compare(cont.Object.GUID, item.GUID, true) == 0)
                    {
                        // remove the item from the DataStore, we got an updated data for it
                        NPThumbnailController.RemoveObject(Objects[i].Object);
                        Objects.RemoveAt(i);
                        break;
                    }
                    i++;
                }
            }
            
            List<string> filteredTypes = _filter.GetItemTypes(ENPViewTypeFilter.Organize);//NOTE: RDS Default Filter.
            bool itemAdded = false;

            string itemType = (string)((IMEnumProperty)item.Properties)["ItemType", "http://sw.nokia.com/MdE"];
            if (filteredTypes.Contains(itemType))//NOTE: RDS Default Filter.
            {
                if (_parent.IsSelected)
                {
                    // When nothing is loaded yet, a nonzero parent count means the store has
                    // items, so the Objects getter loads them. A count of zero starts an empty
                    // collection instead. For example, ItemCount 4 loads four containers, and the
                    // new one is added to them.
                    if (_objects == null)
                    {
                        // if the collection is empty, we have to create a new one
                        if (_parent.ItemCount != 0)
                        {
                            _objects = Objects;
                        }
                        else
                        {
                            _objects = new ObservableCollection<NPObjectContainer>();
                        }
                    }

                    NPObjectContainer newObj = new NPObjectContainer(new NPObject(item), _parent);

                    // all the GUIDs from the device are uppercase, here we need lc letters
                    newObj.Object.GUID = newObj.Object.GUID.ToLower();
					newObj.Object.IsRDSObject = true;
                    _parent.AddObjectToCollection(newObj, _objects);
                    _parent.ItemCount = _objects.Count;
                    // Only items that are not of the Image schema type are registered with the
                    // thumbnail controller here. The loading flag below is set for every added
                    // object.
                    if (!NPCTHelper.Instance.IsItemOfSchemaType(newObj.Object.Item, "Image"))
                    {
                        NPThumbnailController.AddObject(newObj.Object);
                    }
                    newObj.Object.IsThumbnailLoadingInProgress = true;
                }
                else
                {
                    // When the parent is not selected, no objects are built and only the count
                    // goes up. This keeps NameWithCount correct without loading the collection.
                    _parent.ItemCount = _parent.ItemCount + 1;
                }
                itemAdded = true;
            }

            // NOTE: RDS Default Filter.
            if (itemAdded)
            {
                _parent.OnPropertyChanged("Objects");
                _parent.OnPropertyChanged("NameWithCount");
            }

            // Each subitem receives the single item wrapped in a one-element enum.
            if (subitems != null)
            {
                MEnumClass _addedItems = new MEnumClass();
                _addedItems.Add(item);

                foreach (NPSourceItem subitem in subitems)
                {
                    subitem.ItemsAdded(_addedItems);
                }
            }
        }

        /// <summary>
        /// Builds a replacement container and then scans Objects, which loads from storage if the
        /// collection is null or empty. A match is swapped in place, and its thumbnail registration
        /// is moved from the old object to the new one. An item with no match is not added and
        /// raises no notification.
        /// </summary>
        public void RDSItemUpdatedDefImpl(IMItem item, ObservableCollection<NPSourceItem> subitems)
        {
            int i = 0;
            bool updated = false;
            NPObject newObj = new NPObject(item);
            newObj.IsRDSObject = true;
            NPObjectContainer newCont = new NPObjectContainer(newObj, _parent);
            for (i = 0; i < Objects.Count; i++)
            {
                if (String.Compare(Objects[i].Object.GUID, newObj.GUID, true) == 0)
                {
                    // all the GUIDs from device are uppercase, here we need lc letters
                    Objects[i].Object.GUID = Objects[i].Object.GUID.ToLower();
                    NPThumbnailController.RemoveObject(Objects[i].Object);
                    Objects[i] = newCont;
                    NPThumbnailController.AddObject(Objects[i].Object);
                    updated = true;
                    break;
                }
            }

            if (updated)
            {
                _parent.OnPropertyChanged("Objects");
            }

            if (subitems != null)
            {
                MEnumClass _updatedItems = new MEnumClass();
                _updatedItems.Add(item);

                foreach (NPSourceItem subitem in subitems)
                {
                    subitem.ItemsUpdated(_updatedItems);
                }
            }
        }

        /// <summary>
        /// If the parent is selected, the matching container is removed and the count is re-synced
        /// from the collection. Otherwise the collection is dropped so that the next Objects read
        /// reloads it, and the count is left as it is.
        /// </summary>
        public void RDSItemDeletedDefImpl(IMItem item, ObservableCollection<NPSourceItem> subitems)
        {
            if (_parent.IsSelected)
            {
                // let's check if the deleted item is in our Objects
                int i = 0;
                foreach (NPObjectContainer cont in Objects)
                {
                    // if yes, we delete it
                    if (String.Compare(cont.Object.GUID, item.GUID, true) == 0)
                    {
                        NPThumbnailController.RemoveObject(Objects[i].Object);
                        Objects.RemoveAt(i);
                        break;
                    }
                    i++;
                }

                _parent.ItemCount = Objects.Count;
                _parent.OnPropertyChanged("NameWithCount");
            }
            else
            {
                // The setter acts only on null. It clears the cached collection and forces a
                // garbage collection.
                Objects = null;
                _parent.OnPropertyChanged("Objects");
                _parent.OnPropertyChanged("NameWithCount");
            }

            // Resets the visible item range to -1, -1 after any deletion, because indexes into the
            // collection may have shifted.
            NPUIGlobals.VisibleItemController.SetVisibleItemIndex(-1, -1);

            if (subitems != null)
            {
                MEnumClass _deleteItems = new MEnumClass();
                _deleteItems.Add(item);

                foreach (NPSourceItem subitem in subitems)
                {
                    subitem.ItemsDeleted(_deleteItems);
                }
            }
        }

        /// <summary>
        /// Link changes have no effect on this item's objects. They are only passed on to subitems,
        /// and nothing happens when subitems is null.
        /// </summary>
        public void RDSLinksAddedDefImpl(IMEnum addedLinks, ObservableCollection<NPSourceItem> subitems)
        {
            if (subitems != null)
            {
                foreach (NPSourceItem subitem in subitems)
                {
                    subitem.LinksAdded(addedLinks);
                }
            }
        }

        /// <summary>
        /// Passes updated links to each subitem and leaves this item's own objects untouched.
        /// </summary>
        public void RDSLinksUpdatedDefImpl(IMEnum updatedLinks, ObservableCollection<NPSourceItem> subitems)
        {
            if (subitems != null)
            {
                foreach (NPSourceItem subitem in subitems)
                {
                    subitem.LinksUpdated(updatedLinks);
                }
            }
        }

        /// <summary>
        /// Passes deleted links to each subitem and leaves this item's own objects untouched.
        /// </summary>
        public void RDSLinksDeletedDefImpl(IMEnum deletedLinks, ObservableCollection<NPSourceItem> subitems)
        {
            if (subitems != null)
            {
                foreach (NPSourceItem subitem in subitems)
                {
                    subitem.LinksDeleted(deletedLinks);
                }
            }
        }
        
        /// <summary>
        /// Album items get no default handling here. These three methods accept the call and do
        /// nothing.
        /// </summary>
        public void RDSAlbumItemAddedDefImpl(IMItem item, ObservableCollection<NPSourceItem> subitems)
        {
        }

        public void RDSAlbumItemDeletedDefImpl(IMItem item, ObservableCollection<NPSourceItem> subitems)
        {
        }

        public void RDSAlbumItemUpdatedDefImpl(IMItem item, ObservableCollection<NPSourceItem> subitems)
        {
        }

        #endregion

        #region Public RDS Specific Operations

        /// <summary>
        /// Move items to the current RelatedDevice
        /// </summary>
        public bool AddItemsToRDS(List<string> GUIDs)
        {
            // The method returns true whenever no exception is thrown, including when the copy is
            // skipped because the controller is busy. It returns false only after the exception
            // handler has run. The copy finishes through _browseCtrl_CopyOperationCompleted.
            try
            {
                using (new NPOverrideCursor())
                {
                    // IsBusy is raised before the copy starts, and raised again by the completion
                    // handler, so the UI can read the controller's state at both points.
                    _parent.OnPropertyChanged("IsBusy");
                    if (!_browseCtrl.IsBusy)
                    {
                        _browseCtrl.CopyToMCAsync(GUIDs);
                    }
                }

                return true;
            }
            catch (Exception err)
            {
                NPExceptionHelper.ProcessUnhandledCommandHandlerException(err);
            }

            return false;
        }

        /// <summary>
        /// Remove items from the current RelatedDevice
        /// </summary>
        /// <param name="selectedItems"></param>
        public bool RemoveItemsFromRDS(List<string> selectedItems)
        {
            string message;
            bool asyncOpTriggered = false;

            // A count of zero also takes this branch and reads element 0, so the list must not be
            // empty. The single item is looked up by GUID with only its title populated, and a
            // missing item gives an empty title.
            if (selectedItems.Count <= 1)
            {
                string propKeys = "Item.Title";
                IMItem rdsItem = MDataStoreUtils.PopulateItem(selectedItems[0], propKeys, DataStore);
                string title = "";

                if (rdsItem != null)
                {
                    title = (string)((IMEnumProperty)rdsItem.Properties)["Title", "http://sw.nokia.com/MdE"];
                }

                message = String.Format(NPResourceUtilities.GetUIString("IDS_DELETION_ITEM_CONF_ONE"), title);
            }
            else
            {
                string ids = NPResourceUtilities.GetUIString("IDS_DELETION_CONF_MANY");
                // Switches the placeholder to group-separated number formatting in the user's
                // culture. For example, 1234 items appear as "1,234" under en-US.
                ids = ids.Replace("{0}", "{0:n0}");
                message = String.Format(NPUIGlobals.UserCultureInfo, ids, selectedItems.Count);
            }

            // Removal starts only after the user answers Yes. The return value tells the caller
            // whether an asynchronous removal was started, which later ends in
            // _browseCtrl_DeleteItemsCompleted.
            if (NPMessageBox.Show(Application.Current.MainWindow, message, NPResourceUtilities.GetUIString("IDS_DELETION_CONF_TITLE"), MessageBoxButton.YesNo, ENPMessageBoxIcon.IconAlert) == MessageBoxResult.Yes)
            {
                using (new NPOverrideCursor())
                {
                    _parent.OnPropertyChanged("IsBusy");
                    _browseCtrl.RemoveItemsFromMC(selectedItems);
                }

                asyncOpTriggered = true;
            }

            return asyncOpTriggered;
        }
        #endregion

        #region Public Operations
        /// <summary>
        /// Removes the given source item from its parent's collection.
        /// </summary>
        /// <param name="sourceitem">the source item.</param>
        public void RemoveSourceItem(NPSourceItem sourceitem)
        {
            // Removes the source item's database item from the device without asking for
            // confirmation. A null source item, or one with no DatabaseItem, is ignored.
            if (sourceitem != null && sourceitem.DatabaseItem != null)
            {
                using (new NPOverrideCursor())
                {
                    List<string> GUIDs = new List<string>();
                    GUIDs.Add(sourceitem.DatabaseItem.GUID);
                    _parent.OnPropertyChanged("IsBusy");
                    _browseCtrl.RemoveItemsFromMC(GUIDs);
                }
            }
        }
        /// <summary>
        /// Refresh all NPSourceItem and NPObject related RDS items.
        /// </summary>
        public void RefreshItems()
        {
            // A refresh is not started while the controller is busy. The update flag is set before
            // the call, and _browseCtrl_MCUpdateFinished or _browseCtrl_MCUpdateError clears it.
            if (!IsBusy)
            {
                IsUpdateInProgress = true;
                _browseCtrl.RefreshAsync();
            }
        }
        #endregion //Public Operations

        #region Public Properties

        public bool IsBusy
        {
            get
            {
                return BrowseMC.IsBusy;
            }
        }
        
        public bool IsUpdateInProgress
        {
            get { return _updateInProgress; }
            set
            {
                // A notification is raised only when the value actually changes, so repeated sets
                // to the same value stay quiet.
                if (_updateInProgress != value)
                {
                    _updateInProgress = value;
                    _parent.OnPropertyChanged("IsUpdateInProgress");
                }
            }
        }

        public virtual NPBrowseRDSController BrowseMC
        {
            get { return _browseCtrl; }
        }

        /// <summary>
        /// Returns items from the underlying storage.
        /// </summary>
        /// <returns></returns>
        public ObservableCollection<NPObject> GetStorageItems()
        {
            // Reads the items synchronously from the controller, sorted by the parent's ordering.
            return BrowseMC.GetItems(_parent.GetOrderBy());
        }

        public bool Initialized
        {
            get { return _initialized; }
            // Unlike IsUpdateInProgress, this setter raises a notification on every set, even when
            // the value is unchanged.
            set { _initialized = value; _parent.OnPropertyChanged("Initialized"); }
        }

        public IMDataStore DataStore
        {
            get { return _browseCtrl.DataStore; }
        }

        public bool CanAddItems
        {
            get
            {
                return !IsBusy;
            }
        }

        public ObservableCollection<NPObjectContainer> Objects
        {
            get
            {
                // Loads lazily. A null or empty collection triggers a synchronous read from
                // storage. AddNPObjects then replaces the placeholder collection created here, so
                // the returned collection is the one it built.
                if (_objects == null || _objects.Count == 0)
                {
                    _objects = new ObservableCollection<NPObjectContainer>();
                    AddNPObjects(GetStorageItems());
                    _parent.OnPropertyChanged("Objects");
                }
                return _objects;
            }
            set
            {
                if (value == null)
                {
                    _objects = null;
		            GC.Collect();
                }
            }
        }

        public ObservableCollection<NPSourceItem> SubItems
        {
            get { return _subitems; }
        }

        #endregion //Public Properties
        #region Private Event Handling

        protected virtual void _browseCtrl_GetItemsCompleted(object sender, NPRDSGetItemsCompletedEventArgs e)
        {
            // Results replace the collection only when the request was neither cancelled nor
            // failed. IsBusy is raised in every case, so the busy indicator always updates.
            if (!e.Cancelled && e.Error == null)
            {
                AddNPObjects(e.Items);
                _parent.OnPropertyChanged("NameWithCount");
            }

            _parent.OnPropertyChanged("IsBusy");
        }

        protected virtual void _browseCtrl_CopyOperationCompleted(object sender, NPRDSCopyCompletedEventArgs e)
        {
            try
            {
                // The error is rethrown inside the try block so it goes through the same command
                // exception handler as other failures. The finally block raises IsBusy whether or
                // not an error occurred.
                if (e.Error != null)
                {
                    throw e.Error;
                }
            }
            catch (Exception err)
            {
                NPExceptionHelper.ProcessUnhandledCommandHandlerException(err);
            }
            finally
            {
                _parent.OnPropertyChanged("IsBusy");
            }
        }

        /// <summary>
        /// An error goes to the command exception handler; the note is closed and IsBusy
        /// re-raised either way.
        /// </summary>
        protected virtual void _browseCtrl_DeleteItemsCompleted(object sender, AsyncCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                NPExceptionHelper.ProcessUnhandledCommandHandlerException(e.Error);
            }

            if (_deleteNote != null)
            {
#pragma warning disable 612,618
                _deleteNote.ReleaseMouseCapture();
                _deleteNote.ReleaseStylusCapture();
#pragma warning restore 612,618
                _deleteNote.Close();
                _deleteNote = null;
            }

            _parent.OnPropertyChanged("IsBusy");
        }

        protected virtual void _browseCtrl_InitializationCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // The factory's event is static and shared by every controller it creates, so
            // completions for other controllers are ignored.
            if (sender != _browseCtrl)
            {
                return;
            }

            // An initialization error is rethrown from inside the handler. In that case
            // Initialized stays false and no refresh starts.
            if (e.Error != null)
            {
                throw e.Error;
            }

            Initialized = true;
            _parent.OnPropertyChanged("IsBusy");
            // The count is read from the controller before the refresh, so the name can show a
            // count before any objects are loaded.
            _parent.ItemCount = _browseCtrl.GetItemCount();
            RefreshItems();
        }

        private void RDSItemAdded(IMItem item)
        {
            if (item == null)
            {
                return;
            }

            // The item type is read from the item's properties. The album type goes to the album
            // callback, and every other type, including a missing one, goes to the general item
            // callback. A null item is dropped before the lookup.
            string itemType = (string)((IMEnumProperty)item.Properties)["ItemType", "http://sw.nokia.com/MdE"];
            switch (itemType)
            {
                case "application/vnd.nokia.mde.album":
                    _callbacks.RDSAlbumItemAdded(item);
                    break;
                default:
                    _callbacks.RDSItemAdded(item);
                    break;
            }
        }


        private void RDSItemUpdated(IMItem item)
        {
            if (item == null)
            {
                return;
            }

            // Uses the same type split as RDSItemAdded: albums go to the album update callback and
            // everything else goes to the item update callback.
            string itemType = (string)((IMEnumProperty)item.Properties)["ItemType", "http://sw.nokia.com/MdE"];
            switch (itemType)
            {
                case "application/vnd.nokia.mde.album":
                    _callbacks.RDSAlbumItemUpdated(item);
                    break;
                default:
                    _callbacks.RDSItemUpdated(item);
                    break;
            }
        }

        private void RDSItemDeleted(IMItem item)
        {
            if (item == null)
            {
                return;
            }

            // Uses the same type split for deletions: albums go to the album deletion callback and
            // all other items go to the item deletion callback.
            string itemType = (string)((IMEnumProperty)item.Properties)["ItemType", "http://sw.nokia.com/MdE"];
            switch (itemType)
            {
                case "application/vnd.nokia.mde.album":
                    _callbacks.RDSAlbumItemDeleted(item);
                    break;
                default:
                    _callbacks.RDSItemDeleted(item);
                    break;
            }
        }

        private void UpdateItems()
        {
            // The synchronous load runs only while the controller is idle. IsBusy is read again
            // before the refresh because the state may have changed since the first check.
            if (!_browseCtrl.IsBusy)
            {
                // here we set only the Objects property in order to raise the related event so
                // the newly loaded item could be shown on time, since the rest of the calls are asynchronous
                AddNPObjects(GetStorageItems());
            }

            if (!_browseCtrl.IsBusy)
            {
                //with this we suggest an update has been issued
                IsUpdateInProgress = true;
                _browseCtrl.RefreshAsync();
            }
        }

        private void AddNPObjects(ObservableCollection<NPObject> objs)
        {
            // The count is zeroed and the thumbnail controller is reset, which drops every earlier
            // thumbnail registration. The count is then set from the new collection. For example,
            // five objects give an ItemCount of 5.
            _parent.ItemCount = 0;
            _objects = new ObservableCollection<NPObjectContainer>();
            NPThumbnailController.Reset();
            foreach (NPObject o in objs)
            {
                NPObjectContainer cont = new NPObjectContainer(o, _parent);
                // all the GUIDs from the device are uppercase, here we need lc letters
                cont.Object.GUID = o.Item.GUID.ToLower();
                cont.Object.IsRDSObject = true;
                _objects.Add(cont);
            }
            _parent.ItemCount = _objects.Count;
            _parent.OnPropertyChanged("Objects");
            _parent.OnPropertyChanged("NameWithCount");
        }

        /// <summary>
        /// Lists the containers whose file is missing. Reading Objects here can trigger a load from
        /// storage.
        /// </summary>
        private List<NPObjectContainer> FileMissingObjects
        {
            get
            {
                List<NPObjectContainer> Items = new List<NPObjectContainer>();

                foreach (NPObjectContainer obj in Objects)
                {
                    if (obj.Object.FileMissing)
                    {
                        Items.Add(obj);
                    }
                }

                return Items;
            }
        }

        private void _browseCtrl_ItemAdded(IMItem item)
        {
            // A link is wrapped into a one-element enum and sent straight to the link callback.
            // Anything else goes through the type split in RDSItemAdded.
            if (NPCTHelper.IsLink(item))
            {
                IMEnum links = new MEnumClass();
                links.Add(item);
                _callbacks.RDSLinksAdded(links);
            }
            else
            {
                RDSItemAdded(item);
            }
        }

        private void _browseCtrl_ItemUpdated(IMItem item)
        {
            // Update events follow the same link-or-item split as additions.
            if (NPCTHelper.IsLink(item))
            {
                IMEnum links = new MEnumClass();
                links.Add(item);
                _callbacks.RDSLinksUpdated(links);
            }
            else
            {
                RDSItemUpdated(item);
            }
        }

        private void _browseCtrl_ItemDeleted(IMItem item)
        {
            // Delete events follow the same link-or-item split as additions.
            if (NPCTHelper.IsLink(item))
            {
                IMEnum links = new MEnumClass();
                links.Add(item);
                _callbacks.RDSLinksDeleted(links);
            }
            else
            {
                RDSItemDeleted(item);
            }
        }

        private void _browseCtrl_MCUpdateFinished()
        {
            //if it is the current source item let's hide the thumbnail loading indicator
            //we didn't load the thumbnail with NPThumbnailController, 
            //so no finished notification was received for those items
            if (_parent.IsSelected)
            {
                foreach (NPObjectContainer i in FileMissingObjects)
                {
                    i.Object.IsThumbnailLoadingInProgress = false;
                }
            }
            // The flag is cleared whether or not the parent is selected.
            IsUpdateInProgress = false;
        }

        private void _browseCtrl_MCUpdateStarted()
        {
            // Marks an update as running when the controller reports one, including updates it
            // starts on its own.
            IsUpdateInProgress = true;
        }

        private void _browseCtrl_MCUpdateError()
        {
            //if it is the current source item let's hide the thumbnail loading indicator
            //we didn't load the thumbnail with NPBrowseController,
            //so no finished notification was received for those items
            if (_parent.IsSelected)
            {
                foreach (NPObjectContainer i in FileMissingObjects)
                {
                    i.Object.IsThumbnailLoadingInProgress = false;
                }
            }
            // The flag is cleared on error too, so the progress state does not stay set after a
            // failed update.
            IsUpdateInProgress = false;
        }

        #region IDisposable implementation

        /// <summary>
        /// The finalizer calls Dispose(false), which does nothing, because all cleanup is done only
        /// when disposing is true.
        /// </summary>
        ~NPRDSSourceItemDefaults()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Detaches every controller handler, including the static factory subscription, which
        /// would otherwise keep this instance reachable through the factory. It then removes the
        /// controller by transfer ID and disposes the subitems. A second call finds both fields
        /// null and does nothing.
        /// </summary>
        public void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_browseCtrl != null)
                {
                    _browseCtrl.ItemAdded -= _browseCtrl_ItemAdded;
                    _browseCtrl.ItemDeleted -= _browseCtrl_ItemDeleted;
                    _browseCtrl.ItemUpdated -= _browseCtrl_ItemUpdated;
                    _browseCtrl.MCUpdateStarted -= _browseCtrl_MCUpdateStarted;
                    _browseCtrl.MCUpdateFinished -= _browseCtrl_MCUpdateFinished;
                    _browseCtrl.MCUpdateError -= _browseCtrl_MCUpdateError;
                    _browseCtrl.GetItemsCompleted -= _browseCtrl_GetItemsCompleted;
                    _browseCtrl.CopyOperationCompleted -= _browseCtrl_CopyOperationCompleted;
                    _browseCtrl.DeleteItemsCompleted -= _browseCtrl_DeleteItemsCompleted;

                    NPBrowseMCControllerFactory.InitializationCompleted -= _browseCtrl_InitializationCompleted;
                    NPBrowseMCControllerFactory.RemoveController(Transfer.TransferID);
                    _browseCtrl = null;
                }

                if (_subitems != null)
                {
                    foreach (NPSourceItem subitem in _subitems)
                    {
                        subitem.Dispose(disposing);
                    }

                    _subitems = null;
                }
            }
        }
        #endregion //IDisposable implementation
        #endregion //Private Event Handling

        #region Public Properties
        /// <summary>
        /// Returns the storage as the transfer. The same TransferID is used to create the
        /// controller and to remove it, so it must not change while the instance is alive.
        /// </summary>
        public INPTransfer Transfer { get { return _storage; } }
        #endregion //Public Properties
    }
}
