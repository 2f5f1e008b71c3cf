namespace Nokia.NokiaPhotos.ContentTypes
{
    /// <summary>
    /// An interface for the content types which report their size
    /// </summary>
    internal interface INPCTSize
    {
        /// <summary>
        /// Gets the height of the content
        /// </summary>
        double Height { get; }

        /// <summary>
        /// Gets the width of the content
        /// </summary>
        double Width { get; }
    }
}
