using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows;
using System;
using Nokia.MPlatform.MDataStore;
using Nokia.MPlatform.MItems;
using Nokia.MPlatform.MRemoteDataStore;
using Nokia.NokiaPhotos.Controllers;
using Nokia.NokiaPhotos.Controllers.BrowseRDS;
using Nokia.NokiaPhotos.Controllers.DataStoreFilters;
using Nokia.NokiaPhotos.DataStoreLib;
using Nokia.NokiaPhotos.Dialogs;
using Nokia.NokiaPhotos.NPResources;
using Nokia.NokiaPhotos.NPSyncLib;
using Nokia.NokiaPhotos.Utilities;

namespace Nokia.NokiaPhotos.Data
{
   
   
    /// <summary>
    /// A source item that represents a MC album.
    /// </summary>
    public class NPMCAlbumSourceItem : NPMCAlbumSourceItemBase, INPRDSSourceItem, INPTransferSourceItem
    {
       /// <summary>
       /// Columns the album content is read with.
       /// </summary>
       private const string MCALBUM_SELECT = "Item.Title, Item.ItemType, Item.ImportDate, File.FileMissing, Item.CreationDate, Item.URI, Item.LastModifiedDate, File.FileModifiedDate, Image.Orientation";
       /// <summary>
       /// {0} takes the album's GUID. The query selects the items linked from that item, and only
       /// when it has the album item type, so a GUID of any other item type matches nothing.
       /// </summary>
       private const string POPULATE_QUERY = "(links from Item as albumItem where albumItem.GUID=\"{0}\" AND albumItem.ItemType = \"application/vnd.nokia.mde.album\")";
       private const string MdESchemaURI = "http://sw.nokia.com/MdE";

       private MRemoteDataStoreClass _ds;

       #region contructor
       /// <summary>
        /// Constructor. Constructs a NPMCAlbumSourceItem.
        /// </summary>
        /// <param name="name">Name of the item.</param>
        /// <param name="parent">Parent item.</param>
        /// <param name="dbItem">Corresponding database item.</param>
        /// <param name="ds">Datastore reference.</param>
        public NPMCAlbumSourceItem(string name, INPRDSSourceItem parent, IMItem dbItem, IMDataStore ds)
            : this(name, parent, dbItem, ds, true)
        { 
        }
       
        /// <summary>
        /// Constructor. Constructs a NPMCAlbumSourceItem.
        /// </summary>
        /// <param name="name">Name of the item.</param>
        /// <param name="parent">Parent item.</param>
        /// <param name="dbItem">Corresponding database item.</param>
        /// <param name="ds">Datastore reference.</param>
        /// <param name="bGetCount">A boolean flag to specify whether the album items need to be populated.</param>
        public NPMCAlbumSourceItem(string name, INPRDSSourceItem parent, IMItem dbItem, IMDataStore ds, bool bGetCount)
            : base(name, parent as NPSourceItem)
        {
           // The type is null when the item has no Type property. Both uses below treat null as an
           // ordinary album.
           int? type = MDataStoreUtils.GetIntPropertyWithCheck(dbItem, "Type", MdESchemaURI);

           // Favourites and captured albums are fixed. A null type counts as renameable. CanDelete
           // returns this same flag, so the fixed albums can't be deleted either.
           this._canRename = !(type != null && (type == (int)MDEAlbumType.Favourites || type == (int)MDEAlbumType.CapturedMc));

           this.m_eType = this.GetAlbumType(type);
           this._dbItem = dbItem;
           // The cast throws InvalidCastException unless ds is an MRemoteDataStoreClass.
           this._ds = (MRemoteDataStoreClass)ds;
           if (bGetCount == true)
           {
               // With bGetCount false, the album's contents are not queried here.
               this.PopulateObjects();
           }
        }
       #endregion contructor

       /// <summary>
       /// Add more MC objects to the MC album from the list of guid specified.
       /// </summary>
       /// <param name="GUIDs">The list of guids corresponding to items to be added to the MC album.</param>
       /// <returns><B>true</B> if object(s) were added to the MC ALbum, <B>false</B> if no objects were added.</returns>
       public override bool AddItemsFromGUIDs(List<string> GUIDs)
       {
           return AddItemsToRDS(GUIDs);
       }

       /// <summary>
       /// Call to remove the object for the specified guids from the MC Album.
       /// </summary>
       /// <param name="GUIDs">A list of guids to be added to the MC Album.</param>
       public void RemoveAlbumItem(List<string> GUIDs)
       { 
       }

       /// <summary>
        /// Call to remove the object for the specified guids.
        /// </summary>
        /// <param name="deletedItems">An IMEnum containing the DB objects corresponding to the values to be removed..</param>
        public override void ItemsDeleted(IMEnum deletedItems)
        {
            // Nothing to remove from an album with no loaded containers. This also covers _objects
            // still being null.
            if ((deletedItems != null) && (this._objects!= null) && (this._objects.Count > 0))
            {
                int cursor;
                NPObjectContainer objCont;
                // Remove the corresponding items from the child item container.
                foreach (IMItem item in deletedItems)
                {
                    // Get all elements that match the GUID.
                    for (cursor = 0; cursor < this._objects.Count; cursor++)
                    {
                        objCont = this._objects[cursor];
                        // This is an exact, case-sensitive GUID match. Only the first matching
                        // container is removed for each deleted item, because the loop breaks.
                        if (item.GUID == objCont.Object.GUID)
                        {
                            // The thumbnail controller drops the object before its container
                            // leaves the collection.
                            NPThumbnailController.RemoveObject(objCont.Object);
                            this._objects.RemoveAt(cursor--);
                            // ItemCount is kept equal to the collection size after every removal.
                            this.ItemCount = this._objects.Count;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Call to save the update album items into the destination album.
        /// </summary>
        /// <param name="updatedItems">The i-enum containing the IMItems.</param>
        public override void ItemsUpdated(IMEnum updatedItems)
        {
            // updatedItems must not be null.
            foreach (IMItem item in updatedItems)
            {
                // An update to the album item itself replaces the stored db item.
                if (item.GUID == this._dbItem.GUID)
                {
                    this._dbItem = item;
                }
                // Containers are replaced only while the album is selected. Otherwise only the
                // base class handles the update.
                if (this.IsSelected)
                {  
                    NPObject obj = new NPObject(item);
                    obj.IsRDSObject = true;
                    NPObjectContainer newObject = new NPObjectContainer(obj, this);
                    for (int cnt = 0; cnt < this.Objects.Count; cnt++)
                    {
                        // GUIDs are compared ignoring case here, unlike ItemsDeleted.
                        if (String.Compare(this.Objects[cnt].Object.GUID, obj.GUID, true) == 0)
                        {
                            this.Objects[cnt].Object.GUID = this.Objects[cnt].Object.GUID.ToLower();
                            NPThumbnailController.RemoveObject(this.Objects[cnt].Object);
                            // The container is replaced by index, so the collection raises a
                            // replace for that slot. The thumbnail controller swaps the old object
                            // for the new one around it.
                            this.Objects[cnt] = newObject;
                            NPThumbnailController.AddObject(this.Objects[cnt].Object);
                            break;
                        }
                    }
                }
            }
            // The base class runs after the containers have been replaced.
            base.ItemsUpdated(updatedItems);
        }

        /// <summary>
        /// Call for the items that are added as the MC  Album items.
        /// </summary>
        /// <param name="addedLinks">The items that are added as association MC album items.</param>
        public override void LinksAdded(IMEnum addedLinks)
        {
            bool bLinkAdded = false;
            foreach (MItem link in addedLinks)
            {
                // Only links from this album count. Links from other albums are ignored.
                if ((string)link.Properties["FromGUID", MdESchemaURI] == DatabaseItem.GUID)
                {
                    // Item was added to the Album.
                    // If the album is not selected, its unlikely that the request would have
                    // come from the source item as this can modify only a selected source item.
                    // If the things are added from aother MC album as selected album, we will always have
                    // to update the album.
                    // In case of no content, the best way to handle this is to process the links added
                    // and check for additems and increase the item count.
                    if (this.IsSelected == true)
                    {
                        // ToGUID is the item that was added to the album.
                        string id = (string)link.Properties["ToGUID", MdESchemaURI];
                        String where = "Item.GUID=\"" + id + "\"";
                        ObservableCollection<NPObject> newCollection = NPUIGlobals.ContentController.GetNPObjects(ORGANIZEVIEW_SELECT, where, GetOrderBy(), ENPViewTypeFilter.Organize, DataStore);
                        // The album proceeds only when exactly one item matches. With no match or
                        // several matches, the collection and the count stay as they were.
                        if (newCollection.Count == 1)
                        {
                            // An item already present is not added twice. The count is still
                            // resynced below.
                            NPObjectContainer oldObject = this.FindObject(id);
                            if (oldObject == null)
                            {
                                if (this._objects == null)
                                {
                                    // A nonzero count goes through the Objects property. An empty
                                    // album starts from a new empty collection.
                                    if (this._itemcount != 0)
                                        this._objects = this.Objects;
                                    else
                                        this._objects = new ObservableCollection<NPObjectContainer>();
                                }

                                newCollection[0].IsRDSObject = true;
                                AddObjectToCollection(new NPObjectContainer(newCollection[0], this), this._objects);
                                NPThumbnailController.AddObject(newCollection[0]);
                            }
                            // The count follows the collection size, not the number of links.
                            this._itemcount = this._objects.Count;
                        }
                    }
                    else
                    {
                        // An album that is not selected runs no query and only counts the link.
                        this._itemcount++;
                    }
                    // This is set for every link from this album, selected or not, so both
                    // notifications fire.
                    bLinkAdded = true;
                }
            }

            // Album is selected, we need to update item count and fire the notify.
            if (bLinkAdded == true)
            {
                // The notifications are raised once per batch, not once per link.
                this.OnPropertyChanged("Objects");
                this.OnPropertyChanged("NameWithCount");
            }
        }

        /// <summary>
        /// Call for the items that are removed as the MC  Album items.
        /// </summary>
        /// <param name="deletedLinks">The items that are removed as association MC album items.</param>
        public override void LinksDeleted(IMEnum deletedLinks)
        {
            bool bObjRemoved = false;
            foreach (MItem link in deletedLinks)
            {
                if ((string)link.Properties["FromGUID", MdESchemaURI] == DatabaseItem.GUID)
                {
                    // Item was removed from the Album. 
                    string id = (string)link.Properties["ToGUID", MdESchemaURI];
                    // When no loaded container matches, the count is left unchanged.
                    NPObjectContainer oldObject = this.FindObject(id);
                    if (oldObject != null)
                    {
                        if (this.IsSelected == true)
                        {
                            // Thumbnails are only tracked while the album is selected.
                            NPThumbnailController.RemoveObject(oldObject.Object);
                        }
                        // A container was found, so _objects is not null here.
                        this._objects.Remove(oldObject);
                        this._itemcount = this._objects.Count;
                        bObjRemoved = true;
                    }
                    // NameWithCount is raised for every matching link, even when nothing was
                    // removed.
                    this.OnPropertyChanged("NameWithCount");
                }
            }
            if (bObjRemoved == true)
            {
                this.OnPropertyChanged("Objects");
            }
        }

        /// <summary>
        /// Gets item representing the DB item.
        /// </summary>
        public override IMItem DatabaseItem
        {
            get { return this._dbItem; }
        }

        /// <summary>
        /// Checks if the source item can be deleted.
        /// </summary>
        public override bool CanDelete
        {
            // Deletion follows the same rule as renaming.
            get { return this._canRename; }
        }

        /// <summary>
        /// Gets the datastore attached to this source item.
        /// </summary>
        public override IMDataStore DataStore
        {
            get { return this._ds; }
        }

        /// <summary>
        /// Populates the items.
        /// </summary>
        protected override void PopulateItems()
        {
            // Each call starts a new collection, so earlier contents are replaced, not merged.
            this._objects = new ObservableCollection<NPObjectContainer>();
            string where = string.Format(CultureInfo.CurrentUICulture, POPULATE_QUERY, this._dbItem.GUID);
            ObservableCollection<NPObject> npObjects = NPUIGlobals.ContentController.GetNPObjects(ORGANIZEVIEW_SELECT, where, GetOrderBy(), ENPViewTypeFilter.Organize, this.DataStore);
            NPObjectContainer objContainer;
            foreach (NPObject item in npObjects)
            {
                objContainer = new NPObjectContainer(item, this);
                // Every loaded object is marked as a remote data store object.
                item.IsRDSObject = true;
                this._objects.Add(objContainer);
            }
            // The count is set after all containers are added.
            this.ItemCount = this._objects.Count;
        }

        /// <summary>
        /// Null and any type not listed map to MCAlbum.
        /// </summary>
        private ENPSourceItemType GetAlbumType(int? type)
        {
            if (type != null)
            {
                switch ((MDEAlbumType)type)
                { 
                    case MDEAlbumType.CapturedMc:
                        return ENPSourceItemType.MCAlbumCaptured;
                    case MDEAlbumType.Favourites:
                        return ENPSourceItemType.MCAlbumFavourites;
                    case MDEAlbumType.User:
                        return ENPSourceItemType.MCUserPredefinedAlbum;
                    default: return ENPSourceItemType.MCAlbum;
                }
            }

            return ENPSourceItemType.MCAlbum;
        }
        
        /// <summary>
        /// Disposes the object container.
        /// </summary>
        /// <param name="disposing">"true" if disposing, else "false"</param>
        public override void Dispose(bool disposing)
        {
            if (disposing && this._ds != null)
            {
                // Only the reference is dropped here.
                this._ds = null;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Refresh the items under MCAlbum based on link add/remove event from MC.
        /// For associatiin MC Album, call the RefreshItem from NM Root.
        /// This should never be called for the PhoneMemory or the MassStorage
        /// </summary>
        public void RefreshItems()
        {
            ((this._parent) as INPRDSSourceItem).RefreshItems();
        }

        #region INPRDSSourceItem Members
        /// <summary>
        /// This will add the selectd items to the RDS.
        /// </summary>
        /// <param name="itemGUIDs">an arraylist of items that are to be added.</param>
        /// <returns>a boolean value indicating is the operation is succesfully completed or not.</returns>
        public bool AddItemsToRDS(List<string> itemGUIDs)
        {
            return true;
        }

        /// <summary>
        /// This will remove the selected items from the RDS.
        /// </summary>
        /// <param name="selectedItems">an list of items indicating the items to be removed.</param>
        /// <returns>a boolean value indicating is the operation is successfully completed or not.</returns>
        public bool RemoveItemsFromRDS(List<string> selectedItems)
        {
            bool retVal = false;
            // When the parent isn't an RDS source item, nothing is asked and false is returned.
            if (this._parent is INPRDSSourceItem)
            {
                string strMessage = string.Empty;
                // A single item gets a message naming it. Any other count gets the count message.
                if (selectedItems != null && selectedItems.Count == 1)
                {
                    string inClause = @"Item.Title";
                    inClause += ", Item.URI";
                    IMItem item = MDataStoreUtils.PopulateItem(selectedItems[0], inClause, this.DataStore);
                    // When the item can't be read, strMessage stays empty and the dialog is still
                    // shown.
                    if (item != null)
                    {
                        string title = (string)item.Properties["Title", MdESchemaURI];
                        string filename = (string)item.Properties["URI", MdESchemaURI];
                        if (filename != null)
                        {
                            filename = Path.GetFileName(filename);
                        }

                        // With no title, the file name without its extension is shown instead.
                        if (title == null)
                        {
                            title = Path.GetFileNameWithoutExtension(filename);
                        }

                        strMessage = string.Format(CultureInfo.CurrentUICulture, NPResourceUtilities.GetUIString("IDS_REMOVE_FROM_ALBUM_ONE"), title, filename);
                    }
                }
                else
                {
                    // selectedItems must not be null, because a null list reaches this branch.
                    strMessage = string.Format(CultureInfo.CurrentUICulture, NPResourceUtilities.GetUIString("IDS_REMOVE_FROM_ALBUM_MANY"), selectedItems.Count);
                }

                // Nothing is removed unless the user answers Yes. No returns false.
                if (NPMessageBox.Show(NPUIGlobals.MainWindow, strMessage, NPResourceUtilities.GetUIString("IDS_DELETION_CONF_TITLE"), MessageBoxButton.YesNo, ENPMessageBoxIcon.IconAlert) == MessageBoxResult.Yes)
                {
                    using (NPOverrideCursor curs = new NPOverrideCursor())
                    {
                        // Without a browse controller, removal can't be requested, so false is
                        // returned.
                        if (((this._parent) as INPRDSSourceItem).BrowseMC != null)
                        {
                            ((this._parent) as INPRDSSourceItem).BrowseMC.RemoveItemsFromMCAlbum(selectedItems, this._dbItem.GUID);
                            retVal = true;
                        }
                        else
                        {
                            retVal = false;
                        }
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Gets the collection of items representing the contents of the source item. Not a valid item for rds source item. Just returns an empty collection.
        /// </summary>
        /// <returns>collection with content currently in the source item.</returns>
        public ObservableCollection<NPObject> GetStorageItems()
        {
            // A new empty collection is returned on every call.
            ObservableCollection<NPObject> objCollection = new ObservableCollection<NPObject>();
            return objCollection;
        }

        /// <summary>
        /// Checks whether the rds is busy.
        /// </summary>
        public bool IsBusy
        {
            // This and the properties below delegate to the parent. They throw
            // NullReferenceException when the parent isn't an INPRDSSourceItem.
            get { return (this._parent as INPRDSSourceItem).IsBusy; }
        }

        /// <summary>
        /// Checks whether update is in progress.
        /// </summary>
        public bool IsUpdateInProgress
        {
            get { return (this._parent as INPRDSSourceItem).IsUpdateInProgress; }
        }

        /// <summary>
        /// Gives the Browse Reference.
        /// </summary>
        public NPBrowseRDSController BrowseMC
        {
            get { return (this._parent as INPRDSSourceItem).BrowseMC; }
        }
        #endregion // INPRDSSourceItem Members

        #region INPTransferSourceItem Members
        /// <summary>
        /// Gets the transfer item for this source item
        /// </summary>
        public INPTransfer Transfer
        {
            get { return (this._parent as INPRDSSourceItem).Transfer; }
        }
        #endregion // INPTransferSourceItem Members
    }
}
