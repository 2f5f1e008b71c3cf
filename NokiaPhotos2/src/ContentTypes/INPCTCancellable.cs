namespace Nokia.NokiaPhotos.ContentTypes
{
    /// <summary>
    /// An interface for the content types whose ongoing operation can be cancelled
    /// </summary>
    internal interface INPCTCancellable
    {
        /// <summary>
        /// Cancels the ongoing operation
        /// </summary>
        void Cancel();
    }
}
