namespace Nokia.NokiaPhotos
{
    using Nokia.NokiaPhotos.DataStoreLib;

    /// <summary>
    /// Item namespaces the timeline page reads properties in.
    /// </summary>
    public static class NSConstants
    {
        public const string NS_MDE = MDSConstants.M_MDE_NS;
    }
}

namespace Nokia.NokiaPhotos.Data
{
    using Nokia.MPlatform.MDataStore;

    /// <summary>
    /// The Type property of a phone album (MdE namespace), as the phone's data store writes it.
    /// </summary>
    public enum MDEAlbumType
    {
        User = EMAlbumType.EMAlbumType_UserPredefined,
        Favourites = EMAlbumType.EMAlbumType_SystemFavourite,
        CapturedMc = EMAlbumType.EMAlbumType_SystemCamera
    }
}
