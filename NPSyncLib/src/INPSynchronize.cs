using Nokia.MPlatform.MTransfer;
using System.Collections.Generic;

namespace Nokia.NokiaPhotos.NPSyncLib
{
    /// <summary>
    /// This interface defines the Synchronization ready Transfer for framework utilization.
    /// </summary>
    public interface INPSynchronize : INPTransfer
    {
        /// <summary>
        /// INPSynchronize <see cref="SyncTransfer" />
        /// </summary>
        IMTransfer SyncTransfer { get; }

        /// <summary>
        /// INPSynchronize <see cref="SyncTransferInfo" />
        /// </summary>
        IMTransferInfo SyncTransferInfo { get; }

        /// <summary>
        /// INPSynchronize <see cref="SyncSet" />
        /// </summary>
        List<string> SyncSet { get; }

        /// <summary>
        /// INPSynchronize <see cref="IsSynchronizing" />
        /// </summary>
        bool IsSynchronizing { get; }
    }
}
