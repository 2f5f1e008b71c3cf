namespace Nokia.NokiaPhotos.Data
{
    using Nokia.NokiaPhotos.NPSyncLib;

    /// <summary>
    /// Interface for "Transfer" Source Items
    /// </summary>
    public interface INPTransferSourceItem
    {
        /// <summary>
        /// Gets the transfer object
        /// </summary>
        /// <value>The transfer Object</value>
        INPTransfer Transfer { get; }
    }
}
