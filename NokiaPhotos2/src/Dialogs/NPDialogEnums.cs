namespace Nokia.NokiaPhotos.Dialogs
{
    /// <summary>
    /// How often to look for new images
    /// </summary>
    public enum ENPLookForImages
    {
        /// <summary>
        /// The default value 0 is LookContinuously.
        /// </summary>
        LookContinuously = 0,
        LookOnce = 1,
        DontLook = 2
    }

    /// <summary>
    /// Icons shown in message boxes
    /// </summary>
    public enum ENPMessageBoxIcon
    {
        /// <summary>
        /// Numbering starts at 1, so the default value 0 names no icon.
        /// </summary>
        IconAlert = 1,
        IconCancel = 2,
        IconExclamation = 3,
        IconNone = 4
    }

    /// <summary>
    /// Where imported files are kept
    /// </summary>
    public enum ENPWhereToKeep
    {
        /// <summary>
        /// The default value 0 is KeepAtCurrent.
        /// </summary>
        KeepAtCurrent = 0,
        CopyToNPFolder = 1,
        MoveToNPFolder = 2
    }

    /// <summary>
    /// Types of web services to post to
    /// </summary>
    public enum NPWebServiceType
    {
        Blog = 0,
        OVI = 1,
        Flickr = 2,
        Vox = 3
    }
}
