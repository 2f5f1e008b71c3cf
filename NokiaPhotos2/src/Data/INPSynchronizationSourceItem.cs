namespace Nokia.NokiaPhotos.Data
{
    using Nokia.NokiaPhotos.Controllers;
    using Nokia.NokiaPhotos.NPSyncLib;

    /// <summary>
    /// Private interface for SynchronizationSourceItems
    /// </summary>
    internal interface INPSynchronizationSourceItem
    {
        /// <summary>
        /// Starts remote synchronization is enabled, otherwise starts sourceitem specific processing
        /// </summary>
        /// <returns>true if synchronization started, otherwise false</returns>
        bool Synchronize();

        /// <summary>
        /// Gets the device associated with this source item
        /// </summary>
        /// <value>NPSyncDevice if exists, otherwise null</value>
        INPSyncDevice Device { get; }

        /// <summary>
        /// Gets the Sync Controller associated with this item
        /// </summary>
        /// <value>SyncController if exists, otherwise null</value>
        NPSyncController SyncController { get; } 
    }
}
