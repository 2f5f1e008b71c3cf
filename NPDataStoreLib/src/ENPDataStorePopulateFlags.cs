namespace Nokia.NokiaPhotos.DataStoreLib
{
    using System;

    /// <summary>
    /// Service flags that indicate the operations that the client wants to perform on the data store.
    /// </summary>
    [FlagsAttribute]
    public enum ENPDataStorePopulateFlags
    {
        ContactContext = 0x1,
        CalendarContext = 0x2,
        LocationContext = 0x4,
        Tags = 0x8,
        LocationTags = 0x10,
        /// <summary>
        /// All sets the low sixteen bits, so it includes every flag above; combine others with
        /// bitwise OR.
        /// </summary>
        All = 0xffff,
        // Names the callers use.
        None = 0,
        ImportantProperties = 0x20,
        DateTaken = 0x40,
        ItemsThumbnailSmall = 0x80,
        AllProperties = All,
        POP_ALL_TYPES = All,
        NPCDSPF_PopulateAll = All,
        ENPDSPopulateFlags_ALL = All,
        kENPDataStorePopulateAll = All
    }
}
