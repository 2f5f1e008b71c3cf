namespace Nokia.NokiaPhotos.ContentTypes
{
    /// <summary>
    /// Direction of a message item
    /// </summary>
    public enum ELBMsgDirection
    {
        /// <summary>
        /// Direction unknown
        /// </summary>
        None = -1,

        /// <summary>
        /// The message was sent
        /// </summary>
        Sent = 0,

        /// <summary>
        /// The message was received
        /// </summary>
        Received = 1
    }

    /// <summary>
    /// Types of thumbnails provided by the content types
    /// </summary>
    public enum ELBThumbnailType
    {
        /// <summary>
        /// Unset
        /// </summary>
        INVALID = -1,

        /// <summary>
        /// A jpeg thumbnail
        /// </summary>
        ImageJPEG = 1,

        /// <summary>
        /// A textual thumbnail
        /// </summary>
        Text = 2,

        /// <summary>
        /// A custom thumbnail
        /// </summary>
        Custom = 3,

        /// <summary>
        /// Thumbnail failed
        /// </summary>
        Failed = 4,

        /// <summary>
        /// Thumbnail is missing
        /// </summary>
        Missing = 5
    }
}
