namespace Nokia.NokiaPhotos.Controllers
{
    using System;
    using System.ComponentModel;
    using Nokia.NokiaPhotos.NPSyncLib;

    /// <summary>
    /// Delegate without parameters
    /// </summary>
    public delegate void NoParamDelegete();

    /// <summary>
    /// Delegate used to report a transcoding problem with an item
    /// </summary>
    /// <param name="item">The item which failed</param>
    public delegate void TranscodingErrorDelgate(MPlatform.MItems.IMItem item);

    /// <summary>
    /// Defines an Transcoder interface
    /// </summary>
    public interface INPTrancodeController: IDisposable
    {
        /// <summary>
        /// Initializes the <see cref="INPTrancodeController"/> object
        /// </summary>
        void Init();

        /// <summary>
        /// Checks if the item can be transcoded.
        /// </summary>
        /// <param name="item">Items which we want to check</param>
        /// <param name="transfer">Transfer object which is used as transcode config</param>
        /// <returns>Returns true if item can be transported, otherwise false.</returns>
        bool IsSupportedViaTranscoding(MPlatform.MItems.IMItem item, MPlatform.MItems.IMItem transfer);

        /// <summary>
        /// Checks if the item must be transcoded.
        /// </summary>
        /// <param name="item">Items which we want to check</param>
        /// <param name="transfer">Transfer object which is used as transcode config</param>
        /// <returns>Returns true if item must be tranported, otherwise false.</returns>
        bool MustBeTranscoded(MPlatform.MItems.IMItem item, MPlatform.MItems.IMItem transfer);

        int[] GetPossibleOutputFormats(MPlatform.MItems.IMItem item, MPlatform.MItems.IMItem transfer);

        /// <summary>
        /// The mime type and the file extension are chosen separately. Pass the same item, transfer
        /// and quality to both methods so that the two results describe the same output.
        /// </summary>
        string GetSuggestedMimeType(MPlatform.MItems.IMItem item, MPlatform.MItems.IMItem transfer, UserSettingsMC.ENPQuality quality);
        string GetSuggestedFileExtension(MPlatform.MItems.IMItem item, MPlatform.MItems.IMItem transfer, UserSettingsMC.ENPQuality quality);

        /// <summary>
        /// Returns if the transcoding is in progress
        /// </summary>
        bool IsTranscoding { get;}

        /// <summary>
        /// This method returns if the item must be transcoded to the
        /// product in basis of user settings
        /// </summary>
        /// <param name="productCode">ProductCode of the transfer we're going to</param>
        /// <param name="item">Item we are going to transcode</param>
        /// <returns>True if the item shoud be transcoded</returns>
        bool MustTranscode(string productCode, MPlatform.MItems.IMItem item);

        /// <summary>
        /// Temporary way to support item cancelation
        /// </summary>
        void Cancel();

        /// <summary>
        /// Occurs when progress state of transfer changes
        /// </summary>
        event ProgressChangedEventHandler ProgressChanged;

        /// <summary>
        /// occurs when the transcoding starts if not initialized yet
        /// </summary>
        event NoParamDelegete TranscodingStarted;

        /// <summary>
        /// occurs when the transcoding finishes for all items
        /// </summary>
        event NoParamDelegete TranscodingEnded;

        /// <summary>
        /// Occurs when the transcoding service has an error
        /// </summary>
        event TranscodingErrorDelgate TranscodingError;

        /// <summary>
        /// Occurs when the transcoding is aborted
        /// </summary>
        event TranscodingErrorDelgate TranscodingAborted;
    }
}
