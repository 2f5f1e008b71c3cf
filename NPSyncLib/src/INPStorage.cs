using Nokia.MPlatform.MDataStore;
using Nokia.MPlatform.MRemoteDataStore;
using Nokia.MPlatform.MTransfer;

namespace Nokia.NokiaPhotos.NPSyncLib
{
    /// <summary>
    /// This interface defines the Storage for device in framework utilization.
    /// </summary>
    public interface INPStorage : INPTransfer
    {
        /// <summary>
        /// INPStorage <see cref="DataStore" />
        /// </summary>
        IMRemoteDataStore DataStore { get; }

        /// <summary>
        /// INPStorage <see cref="StorageTransfer" />
        /// </summary>
        IMTransfer StorageTransfer { get; }

        /// <summary>
        /// INPStorage <see cref="StorageTransferInfo" />
        /// </summary>
        IMTransferInfo StorageTransferInfo { get; }

        /// <summary>
        /// Read memory information from Storage.
        /// <see cref="ENPDeviceMemoryType" />
        /// </summary>
        /// <param name="saveSettings">true to store setting</param>
        void ReadMemInfos(bool saveSettings);

        /// <summary>
        /// INPStorage <see cref="PreferredDrive" />
        /// </summary>
        string PreferredDrive { get; set; }

        /// <summary>
        /// Resource allocation.
        /// </summary>
        /// <param name="datastore"><see cref="IMDataStore" /></param>
        void Init(IMDataStore datastore);
    }
}
