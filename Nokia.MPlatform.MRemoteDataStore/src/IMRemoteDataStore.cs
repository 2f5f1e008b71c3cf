namespace Nokia.MPlatform.MRemoteDataStore
{
	using System;
	using System.Runtime.InteropServices;
	using System.Runtime.CompilerServices;

	// Import MEvent
	using Nokia.MPlatform.MEvent;

	// Imports MDataStore
	using Nokia.MPlatform.MDataStore;

	// Imports MTransfer
	using Nokia.MPlatform.MTransfer;

	// Imports MItems
	using Nokia.MPlatform.MItems;

	/// <summary>
	/// <para>Setup interface for a remote datastore.</para>
	/// </summary>
	[ComImport]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[TypeLibType(TypeLibTypeFlags.FOleAutomation | TypeLibTypeFlags.FNonExtensible)]
	[Guid("1EDF1045-016C-490D-AC86-5535F79C73CF")]
	public interface IMRemoteDataStore
	{	
		/// <summary>
		/// <para>
		///   Any application must use this method to initialize the remote data
		///   store before using it. If the application needs to connect to a transfer
		///   service object, e.g. when using the data store for backup and restore
		///   purposes, a transfer object must be passed in the <i>piTransfer</i>
		///   argument. The argument can be <i>null</i> if no transfer object is passed.
		/// </para>
		/// </summary>
		/// <param name="piTransfer">
		/// <para>
		///   An optional IMTransfer interface <i>null</i> if no transfer object
		///   is passed.
		/// </para>
		/// </param>
		/// <param name="varDataStore">
		/// <para>
		///   Optional value of a custom defined storage path.
		/// </para>
		/// </param>
		/// <param name="nFlags">
		/// <para>
		///   Optional parameter, reserved for future use, must be NULL.
		/// </para>
		/// </param>
		/// <remarks>
		/// <para>
		///   This method should be called only when the remote datastore is not already initialized.
		///   It is recommended that clients check the data store for initialization by checking
		///   the value of the <i>config</i> property.
		/// </para>
		/// </remarks>
		[MethodImpl(MethodImplOptions.InternalCall)]
		void Init(
			[MarshalAs(UnmanagedType.Interface), In]
			IMTransfer piTransfer,
			[MarshalAs(UnmanagedType.Struct), In, Optional]
			object varDataStore,
			[MarshalAs(UnmanagedType.Struct), In, Optional]
			object nFlags
			);

		/// <summary>
		/// <para>Refreshes all items found in the transfer</para>
		/// </summary>
		/// <param name="nFlags">
		/// <para>
		///   OPTIONAL. Refresh flags; see the reference documents for more information.
		/// </para>
		/// </param>
		/// <remarks>
		/// <para>
		///   This method checks all items found in the transfer. An UpdateStarted event
		///   will be notified when the checking has started, and an UpdateFinished
		///   event when the checking has finished.
		/// </para>
		/// </remarks>
		[MethodImpl(MethodImplOptions.InternalCall)]
		void Refresh(
			[MarshalAs(UnmanagedType.Struct), In, Optional]
			object nFlags
			);
		/// <summary>
		/// <para>Clears all items, topology information and cached PC information.</para>
		/// </summary>
		/// <param name="nFlags">
		/// <para>
		///   Optional parameter, used for future purposes and should be set to 0 or null.
		/// </para>
		/// </param>
		/// <remarks>
		/// <para>
		///   This method restores the datastore to the initial (empty) state.
		/// </para>
		/// <para>
		///   Any items created, updated or deleted by this datastore are also
		///   removed from the transfer.
		/// </para>
		/// <para>
		///   In addition, all errors created during datastore operation
		///   are cleared and all mapping information for items from transfer
		///   is cleared.
		/// </para>
		/// <para>
		///   However, the PC state and items are <i>not</i> cleared as this
		///   might result in a situation where no OSS item has any trace in
		///   the PC Suite. To cleanup the PC please use the <i>hard delete</i>
		///   versions of the datastore operations.
		/// </para>
		/// </remarks>
		[MethodImpl(MethodImplOptions.InternalCall)]
		void Clear(
			[MarshalAs(UnmanagedType.Struct), In, Optional]
			object nFlags
			);
		/// <summary>
		/// <para>Returns whether the datastore is processing operations</para>
		/// </summary>
		/// <returns>
		/// <para>True if there are operations in progress, and false otherwise.</para>
		/// </returns>
		[MethodImpl(MethodImplOptions.InternalCall)]
		bool IsBusy();

		/// <summary>
		/// <para>
		/// Creates a subset of all items in the RDS, filtered according
		/// to the given target.
		/// </para></summary>
		/// <param name="piEnum">
		/// <para>
		/// The container that contains all the items that are in the data store.
		/// </para>
		/// </param>
		/// <param name="eTarget">
		/// <para>
		/// The target for the subset. Please see EMCreateItemSubsetTarget
		/// for description of valid values.
		/// </para>
		/// </param>
		/// <param name="nFlags">
		/// <para>OPTIONAL. Item subset creation flags; for future use, pass 0 or none</para>
		/// </param>
		/// <returns>
		/// <para>The container with the subset of the items</para>
		/// </returns>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.Interface)]
		MEnum CreateItemSubset(
			[MarshalAs(UnmanagedType.Interface), In]
			MEnum piEnum,
			[In]
			int eTarget,
			[MarshalAs(UnmanagedType.Struct), In, Optional]
			object nFlags
			);

		/// <summary>
		/// <para>
		///   This methods syncs a transfer of changes done in the mobile device
		///   to an actual datastore.
		/// </para>
		/// </summary>
		/// <param name="pItems">
		/// <para>
		///   Contains metadata of removed, modified and
		///   added items in the datastore.
		/// </para>
		/// </param>
		/// <param name="nFlags">
		/// <para>
		///   Options for this operation. Optional, expected
		///   to have a value of <i>null</i>.
		/// </para>
		/// </param>
		/// <remarks>
		/// <para>
		///   The item in the parameter is a copy of the items returned by the
		///   CreateItemSubset(), when the target parameter was
		///   EMCreateItemSubsetTarget_Local. The methods create a tree
		///   of items, and this tree is then used in this and further calls.
		/// </para>
		/// </remarks>
		[MethodImpl(MethodImplOptions.InternalCall)]
		void DragDropToTransfer(
			[MarshalAs(UnmanagedType.Interface), In]
			MEnum pItems,
			[MarshalAs(UnmanagedType.Struct), In, Optional]
			object nFlags
			);

		/// <summary>
		/// <para>
		///   This methods syncs a transfer of changes done in the PC to an
		///   actual datastore.
		/// </para>
		/// </summary>
		/// <param name="pItems">
		/// <para>
		///   Contains metadata of removed, modified and
		///   added items in the datastore.
		/// </para>
		/// </param>
		/// <param name="nFlags">
		/// <para>
		///   Options for this operation. Optional, expected
		///   to have a value of <i>null</i>.
		/// </para>
		/// </param>
		/// <remarks>
		/// <para>
		///   The item in the parameter is a copy of the items returned by the
		///   CreateItemSubset(), when the target parameter was
		///   EMCreateItemSubsetTarget_Remote. The methods create a tree
		///   of items, and this tree is then used in this and further calls.
		/// </para>
		/// </remarks>
		[MethodImpl(MethodImplOptions.InternalCall)]
		void DragDropToPC(
			[MarshalAs(UnmanagedType.Interface), In]
			MEnum pItems,
			[MarshalAs(UnmanagedType.Struct), In, Optional]
			object nFlags
			);

		/// <summary>
		/// <para>
		///   This method <i>auto imports</i> items from the transfer.
		/// </para>
		/// <para>
		///   Auto import is the import process the backup and restore process
		///   performs when it uses the datastore to restore
		///   items to the datastores.
		/// </para>
		/// <para>
		///   In addition to this method, the transfer used must also be part
		///   of an Auto Import Transaction which is initiated and brought to a commit
		///   or rollback state by a session engine.
		/// </para>
		/// </summary>
		/// <param name="varFlags">
		/// <para>
		///   <strong>Deprecated.</strong> This parameter should be left <i>null</i>.
		/// </para>
		/// </param>
		[MethodImpl(MethodImplOptions.InternalCall)]
		void AutoImportFromTransfer(
			[MarshalAs(UnmanagedType.Struct), In, Optional]
			object varFlags
			);
	};
}
