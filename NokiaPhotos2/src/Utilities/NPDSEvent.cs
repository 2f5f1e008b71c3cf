namespace Nokia.NokiaPhotos.Utilities
{
    using System.Collections.Generic;
    using System.Linq;

    
    using System.Windows.Threading;
    using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
    using Nokia.NokiaPhotos.NPSyncLib;

    /// <summary>
    /// List of datastore event types for the NPDynamicDSController
    /// </summary>
    public enum ENPDSEventType
    {
        /// <summary>
        /// Items were added
        /// </summary>
        ItemsAdded,
        /// <summary>
        /// Items were deleted
        /// </summary>
        ItemsDeleted,
        /// <summary>
        /// Items were updated
        /// </summary>
        ItemsUpdated,

        /// <summary>
        /// This value is currently only used when delegate is called from index service Idle process
        /// </summary>
        UNKNOWN
    }

    /// <summary>
    /// contracts the types which are interested about thoes events
    /// </summary>
    public interface INPDSEventHandler
    {
        /// <summary>
        /// Items added to the datastore
        /// </summary>
        /// <param name="items">list of added items</param>
        void DSItemsAdded(List<MPlatform.MItems.IMItem> items);
        
        /// <summary>
        /// Items deleted from the datastore
        /// </summary>
        /// <param name="items">list of deleted items</param>
        void DSItemsDeleted(List<MPlatform.MItems.IMItem> items);

        /// <summary>
        /// Items updated in the datastore
        /// </summary>
        /// <param name="items">list of updated items</param>
        void DSItemsUpdated(List<MPlatform.MItems.IMItem> items);
    }
}
