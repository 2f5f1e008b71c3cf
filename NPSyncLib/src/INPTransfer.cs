using Nokia.MPlatform.MItems;
using Nokia.MPlatform.MTransfer;
using Nokia.MPlatform.MDataStore;
using Nokia.MPlatform.MTranscoder;
using Nokia.MPlatform.MTranscodeServer;
using Nokia.MPlatform.MRemoteDataStore;
namespace Nokia.NokiaPhotos.NPSyncLib
{
    /// <summary>
    /// This interface defines the NPDevice for the framework utilization.
    /// </summary>
    public interface INPTransfer
    {
        /// <summary>
        /// NPDevice <see cref="Name"/>
        /// </summary>
        string Name { get; }

        /// <summary>
        /// NPDevice <see cref="TransferID"/>
        /// </summary>
        string TransferID { get; }

        /// <summary>
        /// NPDevice <see cref="OriginalAcceptedTypes"/>
        /// </summary>
        string[] OriginalAcceptedTypes { get; }

        /// <summary>
        /// NPDevice <see cref="TransferItem"/>
        /// </summary>
        IMItem TransferItem { get; set; }

        /// <summary>
        /// NPDevice <see cref="TransferType"/>
        /// </summary>
        ENPTransferType TransferType { get; }

    }
}
