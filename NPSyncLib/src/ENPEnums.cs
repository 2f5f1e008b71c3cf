using Nokia.NokiaPhotos.ClassLibrary;
using System;

namespace Nokia.NokiaPhotos.NPSyncLib
{
    /// <summary>
    /// Synchronization directions.
    /// </summary>
    [Flags]
    public enum ENPSynchronizationDirection
    {
        /// <summary>
        /// Flag values. Both is ToDevice | ToPC, so test the bits with a mask rather than by
        /// equality.
        /// </summary>
        None = 0,
        ToDevice = 1,
        ToPC = 2,
        /// <summary>
        /// Equal to ToDevice | ToPC; keep it in step if either bit changes.
        /// </summary>
        Both = 3,
    }

    /// <summary>
    /// Synchronization status.
    /// </summary>
    public enum ENPSynchronizationStatus
    {
        /// <summary>
        /// Plain values, not flags, so a status holds one state at a time.
        /// </summary>
        None = 0,
        Synchronizing = 1,
        Completed = 2,
        AbortedByDevice = 3,
        /// <summary>
        /// Set when the PC side cancels a running synchronization.
        /// </summary>
        AbortedByPC = 4,
        Error = 5,
        Preparing = 6,
        DeviceIsBusy = 7,
        // Reported by the photo program's sync controller; no manager here sets it.
        ESyncDone_FailedToSync = 8,
    }

    /// <summary>
    /// Synchronization event types.
    /// </summary>
    public enum ENPSynchronizationEventType
    {
        /// <summary>
        /// Discovery timeout.
        /// </summary>
        Timeout = 0,
        /// <summary>
        /// Synchronization status changed.
        /// </summary>
        StatusChanged = 1,
        /// <summary>
        /// New item(s) found from remote device.
        /// </summary>
        DeviceContentChanged = 2,
        /// <summary>
        /// Synchronization progress changed.
        /// </summary>
        SynchronizationProgress = 3,
        /// <summary>
        /// Adding items cancelled.
        /// </summary>
        ItemsAdd_Cancelled = 4,
        /// <summary>
        /// Items were ignored when adding.
        /// </summary>
        ItemsAdd_ItemsIgnored = 5,
        /// <summary>
        /// User settings needed for adding items.
        /// </summary>
        ItemsAdd_UserSettingsNeeded = 6,
        /// <summary>
        /// Remove operation cancelled.
        /// </summary>
        ItemsRemove_Cancelled = 7,
        /// <summary>
        /// Synchronization is about to start.
        /// </summary>
        SynchronizationStarting = 8,
        /// <summary>
        /// Synchronization finished.
        /// </summary>
        SynchronizationFinished = 9,
        /// <summary>
        /// Transcoding has been started.
        /// </summary>
        TranscodingStarted = 10,
        /// <summary>
        /// Transcoding has been finished.
        /// </summary>
        TranscodingFinished = 11,
        /// <summary>
        /// Media can't be transcoded.
        /// </summary>
        TranscodingError = 12,
        /// <summary>
        /// Transcoding aborted.
        /// </summary>
        TranscodingAborted = 13,
        /// <summary>
        /// Transcoding progress.
        /// </summary>
        TranscodingProgress = 14,
        /// <summary>
        /// User interaction needed.
        /// </summary>
        UserInteractionNeeded = 15,
        /// <summary>
        /// Item related event.
        /// </summary>
        ItemEvent = 16,
        // Event types the photo program's controllers handle; no manager here raises them.
        EDB_Transaction_Begin = 17,
        EDB_Transaction_Commit = 18,
        ESyncNotified_AlreadyExistingResults = 19,
        ESyncCancelNotifyReply = 20,
        EESKeyToPCHasChanged = 21,
        NP_STARTED_EVENT = 22,
        NP_SENDWAITCOMPLETED_EVENT = 23,
        NP_ITEMPROCESSED_EVENT = 24,
    }

    /// <summary>
    /// Item event types.
    /// </summary>
    public enum ENPSynchronizationItemEventType
    {
        /// <summary>
        /// New item added into transfer.
        /// </summary>
        ItemAdded = 0,
        /// <summary>
        /// Item has been updated in the transfer.
        /// </summary>
        ItemUpdated = 1,
        /// <summary>
        /// Item has been ignored in the transfer.
        /// </summary>
        ItemIgnored = 2,
        /// <summary>
        /// Item has been deleted in the transfer.
        /// </summary>
        ItemDeleted = 3,
        /// <summary>
        /// Item cannot be transfered for  some reason.
        /// </summary>
        ItemError = 4,
    }

    /// <summary>
    /// Item ignoring information.
    /// </summary>
    public enum ENPSynchronizationItemIgnoreReasons
    {
        /// <summary>
        /// unknown reason.
        /// </summary>
        unknown = 0,
        /// <summary>
        /// File is missing from the device.
        /// </summary>
        file_missing = 1,
        /// <summary>
        /// Item has already in sync-Set.
        /// </summary>
        item_already_in_syncset = 2,
    }

    /// <summary>
    /// Transer types in transfer framework.
    /// </summary>
    public enum ENPTransferType
    {
        /// <summary>
        /// Synchronized from Lifeblog.
        /// </summary>
        Lifeblog = 1,
        /// <summary>
        /// Synchronized from MDS.
        /// </summary>
        MDS = 2,
        /// <summary>
        /// Copy files to directory or from directory.
        /// </summary>
        File = 3,
    }

    /// <summary>
    ///  Update Check Interval
    /// </summary>
    public enum ENPUpdateCheckIntervalEnum
    {
        /// <summary>
        /// Weekly (Every 7 Days)
        /// </summary>
        Weekly = 0,
        /// <summary>
        ///  Monthly (Every 30/31 Days)
        /// </summary>
        Monthly = 1,
        /// <summary>
        ///  Never
        /// </summary>
        Never = 2,
        /// <summary>
        ///  Daily (Every 24hrs)
        /// </summary>
        Daily = 3,
    }

    /// <summary>
    /// Kinds of memory reported by a storage when it reads its memory information.
    /// </summary>
    public enum ENPDeviceMemoryType
    {
        /// <summary>
        /// Used when the kind of memory cannot be determined.
        /// </summary>
        Unknown = 0,
        Device = 1,
        Mass = 2,
        Card = 3
    }
}
