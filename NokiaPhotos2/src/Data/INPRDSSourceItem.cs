namespace Nokia.NokiaPhotos.Data
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows;

    using Controllers.BrowseRDS;
    using MPlatform.MDataStore;
    using MPlatform.MItems;
    using NokiaPhotos.Utilities;

    using NPSyncLib;

    /// <summary>
    ///  Methods used for the communication between the NPRDSSourceItem and the memory card.
    /// </summary>
    public interface INPRDSSourceItemCallbacks
    {
        /// <summary>
        /// Notification about that a new item has been added to the remote source.
        /// </summary>
        /// <param name="item">The added item.</param>
        void RDSItemAdded(IMItem item);

        /// <summary>
        /// Notification about that a new item has been updated from remote source.
        /// </summary>
        /// <param name="item">The updated item.</param>
        void RDSItemUpdated(IMItem item);

        /// <summary>
        /// Notification about that a new item has been deleted from remote source.
        /// </summary>
        /// <param name="item">The deleted item.</param>
        void RDSItemDeleted(IMItem item);

        /// <summary>
        /// Notification about that a new link(s) have been added to the remote source.
        /// </summary>
        /// <param name="addedLinks">List of added items.</param>
        void RDSLinksAdded(IMEnum addedLinks);

        /// <summary>
        /// Notification about that link(s) have been updated from the remote source.
        /// </summary>
        /// <param name="updatedLinks">List of updated items.</param>
        void RDSLinksUpdated(IMEnum updatedLinks);

        /// <summary>
        /// Notification about that link(s) have been deleted from the remote source.
        /// </summary>
        /// <param name="deletedLinks">List of deleted items.</param>
        void RDSLinksDeleted(IMEnum deletedLinks);

        /// <summary>
        /// Notification about a new item has been added to remote source Album
        /// </summary>
        /// <param name="item">The added item.</param>
        void RDSAlbumItemAdded(IMItem item);

        /// <summary>
        /// Notification about a new item has been deleted from remote source Album
        /// </summary>
        /// <param name="item">The deleted item.</param>
        void RDSAlbumItemDeleted(IMItem item);

        /// <summary>
        /// Notification about a new item has been updated from remote source Album
        /// </summary>
        /// <param name="item">The updated item.</param>
        void RDSAlbumItemUpdated(IMItem item);
    }
    
   

    /// <summary>
    /// Generic interface to be inherited by mobile and remote specific RDS Source items
    /// </summary>
    public interface INPRDSSourceItem : INPTransferSourceItem
    {
        /// <summary>
        /// Refreshes all the items inside the RDS
        /// </summary>
        void RefreshItems();

        /// <summary>
        /// Add the items to the associated RDS
        /// </summary>
        /// <param name="itemGUIDs">List of LUID of items to be added</param>
        /// <returns>true if remove has been processed, or false if there were now items to remove</returns>
        bool AddItemsToRDS(System.Collections.Generic.List<string> itemGUIDs);

        /// <summary>
        /// Remove the items from the associated RDS
        /// </summary>
        /// <param name="itemGUIDs">List of LUID of items to be removed</param>
        /// <returns>true if remove has been processed, or false if there were now items to remove</returns>
        bool RemoveItemsFromRDS(System.Collections.Generic.List<string> itemGUIDs);
        
        /// <summary>
        /// Takes all the items from memory card and returns them as .net collection
        /// </summary>
        /// <returns>NPObject collection</returns>
        ObservableCollection<NPObject> GetStorageItems();

        /// <summary>
        /// Gets a value indicating whether this instance is busy.
        /// </summary>
        /// <value><c>true</c> if this instance is busy; otherwise, <c>false</c>.</value>
        bool IsBusy { get; }

        /// <summary>
        /// If the previosu if busy, indicate if the update process of the Rds is running or not
        /// </summary>
        bool IsUpdateInProgress { get; }

        /// <summary>
        /// Gets the browse RDS controller
        /// </summary>
        NPBrowseRDSController BrowseMC { get; }
    }
}
