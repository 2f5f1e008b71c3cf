namespace Nokia.NokiaPhotos.DataStoreLib
{
    /// <summary>
    /// How items that were populated from the store are added back: the value is passed on as
    /// the data store's add flags, and EPopulateTNAlbumId sets none of them (the items keep their
    /// files where they are, as with a plain Add).
    /// </summary>
    public enum ENPPopulateType
    {
        EPopulateTNAlbumId = 0
    }
}
