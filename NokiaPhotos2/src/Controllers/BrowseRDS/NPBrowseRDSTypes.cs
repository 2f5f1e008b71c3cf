namespace Nokia.NokiaPhotos.Controllers.BrowseRDS
{
    using System.ComponentModel;
    using System.Windows;
    using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
    using Nokia.MPlatform.MDataStore;
    using Nokia.MPlatform.MItems;
    using Nokia.MPlatform.MRemoteDataStore;

    using NPSyncLib;

    /// <summary>
    /// Different type of operations available when remote datastore is in use
    /// </summary>
    public enum ENPRDSOperationType
    {
        /// <summary>
        /// None is 0, the default value, so it stands for no operation running.
        /// </summary>
        None,
        CopyFromRDS,
        CopyToRDS,
        RefreshRDS,
        PrepareCopyToRDS,
        PrepareCopyFromRDS,
        Deleting
    }

    /// <summary>
    /// Different type of get opearations available
    /// </summary>
    public enum ENPRDSGetOperationType
    {
        None,
        GetItems,
        GetCount
    }

    /// <summary>
    /// This interface contains common helpermethods which are used from both
    /// mobile and online sources
    /// </summary>
    public interface INPBrowseRDSHelperMethods
    {
        INPTrancodeController Transcoder { get; }

        MEnum TranscodeItems(MEnum items);
        void PrepareTransfer();
        /// <summary>
        /// This returns the items that remain after the unsupported ones are taken out.
        /// HasUnsupportedItems only reports whether any exist.
        /// </summary>
        IMEnum ChekcAndRemoveUnsupportedItems(IMEnum items);
        bool HasUnsupportedItems(IMEnum items);
        void MakeItemsFavoriteIfNecessary(MEnum items, string favoriteGUID);
    }

    /// <summary>
    /// Handler for completed copy operations with MCRDS
    /// </summary>
    /// <param name="sender">The sender of the event</param>
    /// <param name="e">event arguments</param>
    public delegate void NPRDSCopyCompletedEventHandler(object sender, NPRDSCopyCompletedEventArgs e);

    /// <summary>
    /// Handler for getting list of items from MCRDS
    /// </summary>
    /// <param name="sender">The sender of the event</param>
    /// <param name="e">event arguments</param>
    public delegate void NPRDSGetItemsCompletedEventHandler(object sender, NPRDSGetItemsCompletedEventArgs e);

    /// <summary>
    /// Handler for deleting items from MCRDS
    /// </summary>
    /// <param name="sender">The sender of the event</param>
    /// <param name="e">event arguments</param>
    public delegate void NPRDSDeleteItemsCompletedEventHandler(object sender, AsyncCompletedEventArgs e);
}
