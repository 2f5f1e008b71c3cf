namespace Nokia.MPlatform.MRemoteDataStore
{
	/// <summary>
	/// <para>
	///   Constants used by the remote datastore when auto importing items
	///   from the transfer.
	/// </para>
	/// <para>
	///     Note that these values are non-persistent, which means that new values
	///     may arrive and some values may be removed after the system is released,
	///     meaning that a new version of the API could be needed after the system
	///     has been released.
	/// </para>
	/// <para>
	///     These values can be combined using the logical OR operator.
	/// </para>
	/// </summary>
	public enum EMAutoImportFlag
	{
		/// <summary>
		/// <para>
		///    This flag orders the data store to ignore the mapping information
		///    the data store obtains from the PC Suite, and forces the data store
		///    to report all distinct items (metadata + content) from the transfer,
		///    and create new mappings from it than to report just the metadata.
		/// </para>
		/// </summary>
		EMAutoImportFlag_ForceRefresh = 1,
		/// <summary>
		/// <para>
		///    By default storeservice does <i>not</i> remove deleted items from
		///    the PC. This is a safety device to prevent anyone but the backup and
		///    restore process from removing items from the PC.
		/// </para>
		/// <para>
		///    If this flag is passed the storeservice will remove those items that
		///    have been removed from the transfer.
		/// </para>
		/// </summary>
		EMAutoImportFlag_HardDelete = 2,
	}
}
