/*
 * Bit flags for thumbnail queries: the low three bits hold a size code, and the higher bits hold
 * options that can be OR-ed onto it.
 */
namespace Nokia.MPlatform.MThumbnailService
{
    public enum EMGetThumbnailsFlags
    {
        EMThumbnailSize_Small = 1,
        EMThumbnailSize_Medium = 2,
        EMThumbnailSize_Large = 3,
        /// <summary>
        /// Masking with 7 recovers the size code: for example, Medium | Synchronous is 10, and 10
        /// &amp; 7 gives 2.
        /// </summary>
        EMGetThumbnailsFlags_SizeMask = 7,
        EMGetThumbnailsFlags_Synchronous = 8,
        EMGetThumbnailsFlags_SynchronousStoreToDB = 0x10
    }
}
