namespace Nokia.NokiaPhotos.NPSyncLib
{
    /// <summary>
    /// Extends <see cref="INPTransfer"/> interface, support device information such as productCode, model, SN.
    /// </summary>
    public interface INPDevice : INPTransfer
    {
        /// <summary>
        /// NPDevice <see cref="SerialNumber" />
        /// </summary>
        string SerialNumber { get; }

        /// <summary>
        /// NPDevice <see cref="Model" />
        /// </summary>
        string Model { get; }

        /// <summary>
        /// NPDevice <see cref="ProductCode" />
        /// </summary>
        string ProductCode { get; }
    }
}
