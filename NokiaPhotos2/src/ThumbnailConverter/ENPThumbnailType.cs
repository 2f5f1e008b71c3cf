namespace Nokia.NokiaPhotos.ThumbnailConverter
{
    /// <summary>
    /// A duplicate enum. Did not want to include LBContentType.dll just for the enum
    /// Types of thumbnails available. Duplicated in SearchLib and C#. 
    /// </summary>
    public enum ENPThumbnailType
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
        /// A textual thumbnail. Used for audio
        /// </summary>
        Text = 2,
        
        /// <summary>
        /// A custom thumbnail
        /// </summary>
        Custom = 3,
        
        /// <summary>
        /// Thumbnail failed. There exists several reasons for failure.
        /// </summary>
        Failed = 4,
        
        /// <summary>
        /// Thumbnail is missing. This usually means that the corresponding object is missing
        /// so thumbnail is missing as well
        /// </summary>
        Missing = 5,

        /// <summary>
        /// Fastcheck through file system for example BB Lifeblot.osbu format)
        /// </summary>
        Fast = 6    
    }
}
