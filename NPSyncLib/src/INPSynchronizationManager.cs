using Nokia.MPlatform.MDataStore;
using Nokia.MPlatform.MItems;
using System;

namespace Nokia.NokiaPhotos.NPSyncLib
{
    /// <summary>
    /// This interface defines the Synchronization for framework utilization.
    /// </summary>
    public interface INPSynchronizationManager : IDisposable
    {
        /// <summary>
        /// Resource allocation.
        /// </summary>
        /// <param name="datastore"></param>
        void Init(IMDataStore datastore);

        /// <summary>
        /// Add Items into sync-Set.
        /// </summary>
        /// <param name="device"><see cref="INPSyncDevice"/></param>
        /// <param name="items">Items</param>
        void AddItems(INPSyncDevice device, IMEnum items);

        /// <summary>
        ///  Remove Items from sync-Set.
        /// </summary>
        /// <param name="device"><see cref="INPSyncDevice"/></param>
        /// <param name="items">Items</param>
        void RemoveItems(INPSyncDevice device, IMEnum items);

        /// <summary>
        /// Synchronize
        /// </summary>
        /// <param name="device"><see cref="INPSyncDevice"/></param>
        /// <param name="direction">Synchronization <see cref="ENPSynchronizationDirection"/> directions</param>
        /// <param name="syncSet">seed items (if null, the transfer item of the device is used)</param>
        void Synchronize(INPSyncDevice device, ENPSynchronizationDirection direction, IMEnum syncSet);

        /// <summary>
        ///  Check wether or not device is still being synchronized. 
        /// </summary>
        /// <param name="device"><see cref="INPSyncDevice"/></param>
        /// <returns></returns>
        bool IsDeviceSynchronizing(INPSyncDevice device);

        /// <summary>
        /// Cancel Synchronization
        /// </summary>
        void CancelSync();

        /// <summary>
        /// Returns <see cref="IMItem"/> representing current Transfer configuration.
        /// Can be used in synchronization launches as a seed item.
        /// </summary>
        /// <param name="device"><see cref="INPSyncDevice"/></param>
        /// <returns><see cref="IMItem"/> </returns>
        IMItem GetTransferItem(INPSyncDevice device);

        /// <summary>
        /// Create sync-Set.
        /// </summary>
        /// <param name="device"><see cref="INPSyncDevice"/></param>
        /// <param name="seedItems">seedItems</param>
        /// <returns>sync-Set <see cref="IMEnum"/></returns>
        IMEnum CreateSyncSubSet(INPSyncDevice device, IMEnum seedItems);

        /// <summary>
        /// Synchronization event, see type <see cref="ENPSynchronizationEventType"/>.
        /// </summary>
        event NPSynchronizationDelegate SynchronizationEvent;
    }
}
