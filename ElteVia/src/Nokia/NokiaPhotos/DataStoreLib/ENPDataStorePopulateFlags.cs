/*
 * Bit flags that can be OR-combined. Each named value is its own bit, and All sets the low sixteen
 * bits.
 */
using System.Runtime;

namespace Nokia.NokiaPhotos.DataStoreLib
{
    [System.Flags]
    public enum ENPDataStorePopulateFlags
    {
        ContactContext = 1,
        CalendarContext = 2,
        LocationContext = 4,
        Tags = 8,
        LocationTags = 16,
        All = 0xffff,
    }
}
