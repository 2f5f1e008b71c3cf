namespace Nokia.ElneBex
{
    /// <summary>
    /// Thumbnails come back as byte arrays. Looking one up by GUID or by item creates it if it is
    /// not in the data store.
    /// </summary>
    public interface IThumbnailProvider
    {
        /// <summary>
        /// Gets a thumbnail by item guid.
        /// If the thumbnail is not found in the data store then it
        /// will be created, stored and returned.
        /// </summary>
        byte[] GetThumbnail(int nThumbSize, string strItemGUID);

        /// <summary>
        /// Gets a thumbnail by item object.
        /// If the thumbnail is not found in the data store then it
        /// will be created, stored and returned.
        /// </summary>
        byte[] GetThumbnail(int nThumbSize, object item);

        /// <summary>
        /// Create a thumbnail for the item.
        /// </summary>
        byte[] GetThumbnail(int nThumbnailSize, object itemObj, out double fAspectRatio);
    }
}
