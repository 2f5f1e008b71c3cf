namespace Nokia.MPlatform.MRemoteDataStore
{
	using System;
	/// <summary>
	/// <para>
	///   Contains the type of the event for this RDS event message.
	/// </para>
	/// <para>
	///   The event is sent by the remote datastores when something interesting
	///   happens in the datastore or in the operation performed by the data
	///   store. The event is checked from the event value for this package.
	/// </para>
	/// </summary>
	public enum EMRemoteDataStoreEventType
	{
		/// <summary><para>Refresh operation is started.</para></summary>
		EMRemoteDataStoreEventType_UpdateStarted = 1,
		/// <summary><para>Refresh operation has finished successfully.</para></summary>
		EMRemoteDataStoreEventType_UpdateFinished = 2,
		/// <summary><para>Some error happened in the refresh operation.</para></summary>
		EMRemoteDataStoreEventType_UpdateError = 3,
		/// <summary>
		/// <para>
		///   Progress is being made in the operation and a new event has been
		///   notified.
		/// </para>
		/// </summary>
		EMRemoteDataStoreEventType_Progress = 4,
		/// <summary>
		/// <para>
		///   The connection to the PC or the remote datastore is busy. This
		///   error is due to failure in backend services.
		/// </para>
		/// </summary>
		/// <remarks>
		///   The connection to the PC or the remote datastore may be busy.
		///   The PC may be engaged with some other operation that prevents
		///   us from performing the requested task. The remote datastore may
		///   be do be busy with another operation.
		/// </remarks>
		EMRemoteDataStoreEventType_ConnectionBusy = 5,
		/// <summary>
		/// <para>
		///   The connection needs a user interaction to continue this
		///   operation. This error is user recoverable.
		/// </para>
		/// </summary>
		EMRemoteDataStoreEventType_UserInteractionNeeded = 6,
		/// <summary>
		/// <para>
		///   Item was ignored when synchronizing from PC.
		/// </para>
		/// </summary>
		EMRemoteDataStoreEventType_ItemIgnoredPC = 7,
		/// <summary>
		/// <para>
		///   An error occurred with an item when synchronizing from PC.
		/// </para>
		/// </summary>
		EMRemoteDataStoreEventType_ItemErrorPC = 8,
		/// <summary>
		/// <para>
		///   Item was ignored when synchronizing from transfer.
		/// </para>
		/// </summary>
		EMRemoteDataStoreEventType_ItemIgnoredTransfer  = 9,
		/// <summary>
		/// <para>
		///   An error occurred with an item when synchronizing from transfer.
		/// </para>
		/// </summary>
		EMRemoteDataStoreEventType_ItemErrorTransfer        = 10,
		// Names the photo program uses (distinct, as they share one switch).
		ERemoteDataStoreOperationStarted = EMRemoteDataStoreEventType_UpdateStarted,
		ERemoteDataStoreOperationCompleted = EMRemoteDataStoreEventType_UpdateFinished,
		ERemoteDataStoreError = EMRemoteDataStoreEventType_UpdateError,
		ERemoteDataStoreProgressChanged = EMRemoteDataStoreEventType_Progress,
		ERemoteDataStoreUserActionNeeded = EMRemoteDataStoreEventType_UserInteractionNeeded,
		ERemoteDataStoreItemIgnored = EMRemoteDataStoreEventType_ItemIgnoredPC,
		ERemoteDataStoreItemFailedAndSkipped = EMRemoteDataStoreEventType_ItemErrorPC,
		ERemoteDataStoreItemNotCopied = EMRemoteDataStoreEventType_ItemErrorTransfer,
		ERemoteDataStoreItemConflictSolved = 11,
	}
}
