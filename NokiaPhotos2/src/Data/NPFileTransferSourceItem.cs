/*
 * Wraps a file-transfer storage as a source item by handing nearly all data-store, RDS and browse
 * work to an NPRDSSourceItemDefaults helper built in the constructor, while this class adds the
 * synchronization hooks. The helper calls back into this object through the RDS callback methods,
 * which pass SubItems back so the helper updates this item's children. The NPSyncController is
 * shared: the constructor subscribes to its PropertyChanged and SynchronizationStarting events,
 * and Dispose has to run to remove them, or the controller keeps calling into this item.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Forms;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using Nokia.MPlatform.MDataStore;
using Nokia.MPlatform.MItems;
using Nokia.MPlatform.MRemoteDataStore;
using Nokia.NokiaPhotos.ClassLibrary;
using Nokia.NokiaPhotos.Controllers;
using Nokia.NokiaPhotos.Controllers.BrowseRDS;
using Nokia.NokiaPhotos.NPResources;
using Nokia.NokiaPhotos.NPSyncLib;

namespace Nokia.NokiaPhotos.Data
{
    /// <summary>
    /// Source item for file transfer
    /// </summary>
    /// 
    public class NPFileTransferSourceItem : NPSourceItem, INPRDSSourceItem, INPTransferSourceItem, INPRDSSourceItemCallbacks, INPSynchronizationSourceItem
    {
        //Stores methods that handle RDS requests. We use NPRDSSourceItemDefaults instead of implementing these methods againg.
        private NPRDSSourceItemDefaults _rdsSource;
        /// <summary>
        /// Sync controller passed in by the creator; Dispose detaches its handlers and then sets it
        /// to null.
        /// </summary>
        private NPSyncController _controller;
        /// <summary>
        /// Source item that is used to display MTP or UPnP file transfers
        /// </summary>
        /// <param name="storage">the storage</param>
        /// <param name="controller">the parent FileTransfer controller</param>
        public NPFileTransferSourceItem(INPFileStorage storage, NPSyncController controller)
        {
            // The helper is built first because the name and location below come from its
            // Transfer, and it receives this object as its callback target so RDS notifications
            // arrive in the RDSItem and RDSLinks methods below.
            _rdsSource = new NPRDSSourceItemDefaults(storage, this, this);
			_name = _location = _rdsSource.Transfer.Name;
			m_eType = ENPSourceItemType.FileTransfer;
			_objects = null;
            _controller = controller;
            // These handlers keep this item reachable from the controller until Dispose removes
            // them.
            _controller.PropertyChanged += new PropertyChangedEventHandler(issync_PropertyChanged);
            _controller.SynchronizationStarting += new NPSyncController.SynchronizationStartingDelegate(_controller_SynchronizationStarting);
        }

        /// <summary>
        /// Checked by _controller_SynchronizationStarting, so a source whose helper is not yet
        /// initialized never blocks a sync.
        /// </summary>
        public bool Initialized
        {
            get { return _rdsSource.Initialized; }
        }

        #region Source Overwrites
        /// <summary>
        /// Adding by GUID goes straight to the remote data store through the helper, and the
        /// helper's boolean result is returned unchanged.
        /// </summary>
        public override bool AddItemsFromGUIDs(List<string> GUIDs)
        {
            return AddItemsToRDS(GUIDs);
        }

        public override void RemoveSourceItem(NPSourceItem sourceitem)
        {
            _rdsSource.RemoveSourceItem(sourceitem);
        }
        
        public override IMDataStore DataStore
        {
            get { return _rdsSource.DataStore; }
        }

        public override bool CanAddItems
        {
            get { return _rdsSource.CanAddItems; }
        }

        public override ObservableCollection<NPObjectContainer> Objects
        {
            get 
            {
                // The null check keeps the getter usable after Dispose has released the helper: it
                // then returns null, and the setter does nothing.
                if (_rdsSource != null)
                {
                    return _rdsSource.Objects;
                }
                return null;
            }
            set 
            {
                if (_rdsSource != null)
                {
                    _rdsSource.Objects = value;
                }
            }
        }

        public override ObservableCollection<NPSourceItem> SubItems
        {
            get
            {
                return _rdsSource.SubItems;
            }
        }

		public override void Dispose(bool disposing)
		{
			// Only the explicit dispose path touches the controller and helper; with disposing
			// false, only the base class runs.
			if (disposing)
			{
                // Handlers are detached before the reference is dropped; otherwise the controller
                // would still call into this disposed item.
                if (_controller != null)
                {
                    _controller.SynchronizationStarting -= _controller_SynchronizationStarting;
                    _controller.PropertyChanged -= issync_PropertyChanged;
                    _controller = null;
                }
				if (_rdsSource != null)
				{
					_rdsSource.Dispose(disposing);
					_rdsSource = null;
				}
			}
			base.Dispose(disposing);
		}
        #endregion

        #region IRDSSourceItem
        public void RefreshItems()
        {
             _rdsSource.RefreshItems();
        }

        public bool AddItemsToRDS(List<string> itemGUIDs)
        {
            return _rdsSource.AddItemsToRDS(itemGUIDs);
        }

        public bool RemoveItemsFromRDS(List<string> selectedItems)
        {
            return _rdsSource.RemoveItemsFromRDS(selectedItems);
        }

        public ObservableCollection<NPObject> GetStorageItems()
        {
            return _rdsSource.GetStorageItems();
        }

        public bool IsBusy
        {
            get { return _rdsSource.IsBusy; }
        }

        public bool IsUpdateInProgress
        {
            get { return _rdsSource.IsUpdateInProgress; }
        }

        public NPBrowseRDSController BrowseMC
        {
            get { return _rdsSource.BrowseMC; }
        }
        #endregion
        #region INPTransferSourceItem Members
        public INPTransfer Transfer
        {
            get { return _rdsSource.Transfer; }
        }
        #endregion

        #region INPRDSSourceItemCallbacks Members
        /// <summary>
        /// Each RDS notification goes to the helper's default handler together with this item's
        /// SubItems, so the helper edits the child list shown under this source.
        /// </summary>
        public void RDSItemAdded(IMItem item)
        {
            _rdsSource.RDSItemAddedDefImpl(item, SubItems);
        }

        public void RDSItemUpdated(IMItem item)
        {
            _rdsSource.RDSItemUpdatedDefImpl(item, SubItems);
        }

        public void RDSItemDeleted(IMItem item)
        {
            _rdsSource.RDSItemDeletedDefImpl(item, SubItems);
        }

        public void RDSLinksAdded(IMEnum addedLinks)
        {
            _rdsSource.RDSLinksAddedDefImpl(addedLinks, SubItems);
        }

        public void RDSLinksUpdated(IMEnum updatedLinks)
        {
            _rdsSource.RDSLinksUpdatedDefImpl(updatedLinks, SubItems);
        }

        public void RDSLinksDeleted(IMEnum deletedLinks)
        {
            _rdsSource.RDSLinksDeletedDefImpl(deletedLinks, SubItems);
        }

        /// <summary>
        /// Album-level notifications are accepted but have no effect for this source.
        /// </summary>
        public void RDSAlbumItemAdded(IMItem item)
        {
        }

        public void RDSAlbumItemDeleted(IMItem item)
        {
        }

        public void RDSAlbumItemUpdated(IMItem item)
        {
        }
        #endregion

        #region INPSynchronizationSourceItem methods

        /// <summary>
        /// Starts synchronization
        /// </summary>
        /// <returns>true, if synchronization was started</returns>
        public Boolean Synchronize()
        {
            // When IsDeviceSynchronizing is already true the controller is not called again; the
            // method returns true in both cases.
            if (!IsDeviceSynchronizing)
            {
                _controller.Synchronize(Device);
            }
            return true;
        }

        #endregion

        public INPSyncDevice Device
        {
            // Null when the transfer does not implement INPSyncDevice; Synchronize passes this
            // value to the controller, and _controller_SynchronizationStarting reads its
            // TransferID.
            get { return Transfer as INPSyncDevice; }
        }

        public NPSyncController SyncController
        {
            get { return _controller; }
        }

        #region property changed handling
        protected void issync_PropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Only the controller's IsSynchronizing change is passed on, raised under both
            // property names so bindings to either refresh; all other controller property changes
            // are ignored.
            if (args.PropertyName == @"IsSynchronizing")
            {
                OnPropertyChanged(@"IsSynchronizing");
                OnPropertyChanged(@"IsDeviceSynchronizing");
            }
        }
        #endregion

        /// <summary>
        /// Lets this source veto a starting sync through the returned flag. For another device, or
        /// before the helper is initialized, it returns true; for this device it cancels any
        /// running browse update and allows the sync only when the helper is not busy.
        /// </summary>
        protected virtual bool _controller_SynchronizationStarting(INPSyncDevice dev)
        {
            if (Initialized  && Device.TransferID == dev.TransferID)
            {
                if (IsUpdateInProgress)
                    _rdsSource.BrowseMC.CancelAsync();
                return !IsBusy;
            }
            return true;
        }
    }
}
