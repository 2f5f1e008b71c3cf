/*
 * Enumerates source item kinds and web feed formats, each member with an explicit integer value.
 */
namespace Nokia.NokiaPhotos.Data
{
    /// <summary>
    /// Types of source items
    /// </summary>
    public enum ENPSourceItemType
    {
        /// <summary>
        /// Values run from 1 to 21 with no zero member, so a default-initialized value matches no
        /// name.
        /// </summary>
        PCItem = 1,
        LifeblogMobile = 2,
        WebFeedMainItem = 3,
        WebFeed = 4,
        PCParentAlbum = 5,
        PCAlbum = 6,
        PCAlbumFavourites = 7,
        PCAlbumLatestImages = 8,
        PCParentFolder = 9,
        PCFolder = 10,
        PCFolderEmpty = 11,
        MCToPhone = 12,
        MCAlbum = 13,
        PCSyncAlbum = 14,
        MCAlbumFavourites = 15,
        MCAlbumCaptured = 16,
        MDSMobile = 17,
        MCUserPredefinedAlbum = 18,
        OVIMainItem = 19,
        OVIItem = 20,
        FileTransfer = 21
    }

    /// <summary>
    /// Formats of web feeds
    /// </summary>
    public enum ENPWebFeedType
    {
        Atom = 0,
        RSS = 1,
        /// <summary>
        /// Unknown is 2, not 0, so a default value reads as Atom.
        /// </summary>
        Unknown = 2
    }
}
