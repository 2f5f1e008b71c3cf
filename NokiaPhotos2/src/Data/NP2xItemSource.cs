/*
 * Presents a Nokia 2.x device as a source item by handing almost all work to an
 * NPRDSSourceItemDefaults helper built in the constructor. The helper receives the device as
 * storage and this object as its callback target, so RDS item and link notifications come back
 * here and are forwarded to the helper's default handlers. Objects, browsing, transfer and busy
 * state are read from that helper. The constructor also adds a single "To phone" sub item. Before
 * a synchronization of this device starts, the source cancels a running update.
 */
using System.Collections.Generic;
using MDataStore = Nokia.MPlatform.MDataStore;
using Nokia.NokiaPhotos.Controllers;
using Nokia.NokiaPhotos.Controllers.BrowseRDS;
using Nokia.MPlatform.MItems;
using Contracts = System.Diagnostics.Contracts;
using Nokia.NokiaPhotos.Controllers.DataStoreFilters;
using Nokia.NokiaPhotos.NPSyncLib;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using Nokia.NokiaPhotos.ClassLibrary;
using Nokia.NokiaPhotos.NPResources;

namespace Nokia.NokiaPhotos.Data
{
    /// <summary>
    /// A Nokia 2.x item source is a source item connected to a Nokia 2.x device
    /// containers the main items path on the device
    ///
    /// In _subitems it contains the subitem for the "To phone" album
    /// If the MC db file has been read, it also has albums
    /// </summary>
    public class NP2xItemSource
        : 
        NPMCItemSource, 
        Nokia.NokiaPhotos.Data.INPRDSSourceItem, 
        Nokia.NokiaPhotos.Data.INPTransferSourceItem,
        Nokia.NokiaPhotos.Data.INPRDSSourceItemCallbacks
    {
        /// <summary>
        /// Transfer item the controller returns for this device; exposed through ToPhoneItem and
        /// dropped on Dispose.
        /// </summary>
        private IMItem _toPhoneItem;
        /// <summary>
        /// Helper that does the storage, browse and transfer work; created in the constructor and
        /// set to null by Dispose.
        /// </summary>
        private NokiaPhotos.Data.NPRDSSourceItemDefaults _rdsSource;

        /// <summary>
        /// INPRDSSourceItemCallbacks
        /// </summary>
        #region

        public void RDSItemAdded(IMItem item)
        {
            // Item and link callbacks pass null as the second argument to the helper's default
            // implementations.
            this._rdsSource.RDSItemAddedDefImpl(item, null);
        }

        public void RDSItemUpdated(IMItem item)
        {
            this._rdsSource.RDSItemUpdatedDefImpl(item, null);
        }

        public void RDSItemDeleted(IMItem item)
        {
            this._rdsSource.RDSItemDeletedDefImpl(item, null);
        }

        public void RDSLinksAdded(MPlatform.MItems.IMEnum addedLinks)
        {
            this._rdsSource.RDSLinksAddedDefImpl(addedLinks, null);
        }

        public void RDSLinksUpdated(MPlatform.MItems.IMEnum updatedLinks)
        {
            this._rdsSource.RDSLinksUpdatedDefImpl(updatedLinks, null);
        }

        public void RDSLinksDeleted(MPlatform.MItems.IMEnum deletedLinks)
        {
            this._rdsSource.RDSLinksDeletedDefImpl(deletedLinks, null);
        }

        /// <summary>
        /// The album callbacks are empty, so album changes reported by the store get no handling at
        /// this level.
        /// </summary>
        public void RDSAlbumItemAdded(MPlatform.MItems.IMItem item)
        {
        }
        public void RDSAlbumItemDeleted(MPlatform.MItems.IMItem item)
        {
        }
        public void RDSAlbumItemUpdated(MPlatform.MItems.IMItem item)
        {
        }

        #endregion

        /// <summary>
        /// INPRDSSourceItem
        /// </summary>
        #region
        public bool Initialized
        {
            get
            {
                return this._rdsSource.Initialized;
            }
        }
        #endregion

        /// <summary>
        /// INPTransferSourceItem
        /// </summary>
        #region
        public override bool AddItemsFromGUIDs(List<string> GUIDs)
        {
            // Adding by GUID is the same operation as AddItemsToRDS, so both paths end in the
            // helper.
            return AddItemsToRDS(GUIDs);
        }

        public override void RemoveSourceItem(NPSourceItem sourceitem)
        {
            this._rdsSource.RemoveSourceItem(sourceitem);
        }
        #endregion

        public NP2xItemSource(Controllers.NPSyncController controller, INPSyncDevice device)
            : base(controller, device)
        {
            // Because of the 'as' cast, the helper gets null storage when the device does not
            // implement INPStorage; 'this' is passed twice, as owner and as the target of the RDS*
            // callbacks above.
            this._rdsSource = new NPRDSSourceItemDefaults(device as INPStorage, this, this);

            _toPhoneItem = controller.GetTransferItem(device);
            // Adds to _subitems, which the base constructor has already created.
            this.ReadToPhoneItems();
        }

        public override ObservableCollection<NPObjectContainer> Objects
        {
            get
            {
                // Returns null once Dispose has cleared the helper; in that state the setter does
                // nothing.
                if (this._rdsSource != null)
                {
                    return this._rdsSource.Objects;
                }

                return null;
            }
            set
            {
                if (this._rdsSource != null)
                {
                    this._rdsSource.Objects = value;
                }
            }
        }
        
        public override MDataStore.IMDataStore DataStore
        {
            get
            {
                return _rdsSource.BrowseMC.DataStore;
            }
        }

        public override bool CanAddItems
        {
            get
            {
                // Adding is refused while the browse controller is busy or the controller is
                // synchronizing this device.
                return 
                    (!this.BrowseMC.IsBusy && !_controller.IsDeviceSynchronizing(_device));
            }
        }

        public IMItem ToPhoneItem
        {
            get
            {
                return _toPhoneItem;
            }
        }

        private void ReadToPhoneItems()
        {
            _subitems.Add(new NPMCToPhoneSourceItem(NPResources.NPResourceUtilities.GetUIString("IDS_TO_PHONE_ALBUM"), this));
        }

        public override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_toPhoneItem != null)
                {
                    _toPhoneItem = null;
                }

                if (_rdsSource != null)
                {
                    // The helper is disposed before base.Dispose, which then disposes the sub
                    // items and detaches from the controller events.
                    this._rdsSource.Dispose(disposing);
                    this._rdsSource = null;
                }

            }

            base.Dispose(disposing);
        }

        public void RefreshItems()
        {
            this._rdsSource.RefreshItems();
        }

        public bool AddItemsToRDS(List<string> itemGUIDs)
        {
            return this._rdsSource.AddItemsToRDS(itemGUIDs);
        }

        public bool RemoveItemsFromRDS(List<string> selectedItems)
        {
            return this._rdsSource.RemoveItemsFromRDS(selectedItems);
        }

        public ObservableCollection<NPObject> GetStorageItems()
        {
            // Reads the current items through the browse controller, ordered by the sort order
            // GetOrderBy supplies.
            return this._rdsSource.BrowseMC.GetItems(GetOrderBy());
        }

        public bool IsBusy
        {
            get
            {
                return _rdsSource.IsBusy;
            }
        }

        public bool IsUpdateInProgress
        {
            get
            {
                return this._rdsSource.IsUpdateInProgress;
            }
        }

        public Nokia.NokiaPhotos.Controllers.BrowseRDS.NPBrowseRDSController BrowseMC
        {
            get
            {
                return _rdsSource.BrowseMC;
            }
        }

        public NPSyncLib.INPTransfer Transfer
        {
            get
            {
                return this._rdsSource.Transfer;
            }
        }

        protected override bool _controller_SynchronizationStarting(INPSyncDevice dev)
        {
            // Acts only when initialized and the starting sync is for this device, matched by
            // TransferID; any other case returns true. A running update is cancelled, and the
            // result is false if the helper still reports busy afterwards.
            if (this.Initialized && this.Device.TransferID == dev.TransferID)
            {
                if (this.IsUpdateInProgress == true)
                {
                    this._rdsSource.BrowseMC.CancelAsync();
                }

                return !IsBusy;
            }

            return true;
        }
    }
}
