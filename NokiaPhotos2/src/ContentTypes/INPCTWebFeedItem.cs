namespace Nokia.NokiaPhotos.ContentTypes
{
    /// <summary>
    /// A interface which can be used by Web feed items
    /// </summary>
    internal interface INPCTWebFeedItem
    {
        /// <summary>
        /// Gets or sets the content text.
        /// </summary>
        /// <value>The content text.</value>
        string Content { get; set; }

        /// <summary>
        /// Gets or sets the URL string.
        /// </summary>
        /// <value>The <see cref="System.String"/> representation of the URL.</value>
        string Link { get; set; }
    }
}
