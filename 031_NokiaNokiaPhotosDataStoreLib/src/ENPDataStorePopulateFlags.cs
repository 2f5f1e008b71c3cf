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
        All = 0xffff
    }
}
