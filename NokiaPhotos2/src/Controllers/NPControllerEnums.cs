namespace Nokia.NokiaPhotos.Controllers
{
    using System;

    /// <summary>
    /// Flags telling which ends of the datastore are included in a result
    /// </summary>
    [Flags]
    public enum ENPDataStoreFlags
    {
        /// <summary>
        /// Both flags can be set together: BeginOfDSIncluded | EndOfDSIncluded = 3 means the result
        /// reaches both ends of the datastore.
        /// </summary>
        BeginOfDSIncluded = 1,
        EndOfDSIncluded = 2
    }

    /// <summary>
    /// Type of an import source
    /// </summary>
    public enum ENPDirectoryType
    {
        FileImport = 0,
        DirectoryImport = 1
    }

    /// <summary>
    /// Flags used when objects are fetched from the datastore
    /// </summary>
    [Flags]
    public enum ENPGetObjectFlags
    {
        /// <summary>
        /// Unknown is -1, which has every bit set, so a bitwise test of Unknown against any flag
        /// below succeeds.
        /// </summary>
        Unknown = -1,
        CompareLastModifiedDate = 1,
        CompareImportDate = 32,
        CompareDescription = 128,
        /// <summary>
        /// OrderAscending is 0 and sets no bit, so it cannot be detected with a bitwise test.
        /// Ascending order is simply the absence of OrderDescending. Example: CompareImportDate |
        /// OrderDescending = 34.
        /// </summary>
        OrderAscending = 0,
        OrderDescending = 2,
        // Other names the views and settings use for the same flags.
        FlagsNone = OrderAscending,
        DescOrder = OrderDescending,
        OrderByDateTimeTaken = CompareLastModifiedDate,
        OrderByMetadataModified = CompareLastModifiedDate,
        CompareCreationDate = CompareLastModifiedDate,
        OrderByImportDate = CompareImportDate,
        OrderByHumanName = CompareDescription,
        NotDefaultSort = CompareDescription
    }

    /// <summary>
    /// Status of a single imported item
    /// </summary>
    public enum ENPImportItemStatus
    {
        NotStarted = 0,
        WaitingForCommit = 1,
        Rollbacked = 2,
        Imported = 3,
        Failed = 4,
        Duplicate = 5
    }

    /// <summary>
    /// Types of tags
    /// </summary>
    public enum ENPTagType
    {
        Unknown = 0,
        ContentTag = 1,
        LocationTag = 2,
        AutomaticLocationTag = 3
    }

    /// <summary>
    /// Tells at which end the timeline ran out of content
    /// </summary>
    public enum ENPTimelineOutOfContent
    {
        /// <summary>
        /// These values are the same as BeginOfDSIncluded and EndOfDSIncluded in ENPDataStoreFlags.
        /// </summary>
        ELBOutOfContent_Begin = 1,
        ELBOutOfContent_End = 2
    }

    /// <summary>
    /// Status of a transcode item
    /// </summary>
    public enum ENPTranscodeItemStatus
    {
        Undefined = -1,
        Initialized = 0,
        Queued = 1,
        Transcoding = 2,
        Paused = 3,
        Transcoded = 4,
        Aborted = 5,
        Failed = 6
    }

    /// <summary>
    /// Type of a watched folder
    /// </summary>
    public enum NPWatchFolderType
    {
        None = 0,
        RootFolder = 1,
        SubFolder = 2,
        /// <summary>
        /// This enum has no [Flags] attribute, but SubAndRootFolder = 3 equals RootFolder |
        /// SubFolder.
        /// </summary>
        SubAndRootFolder = 3
    }
}
