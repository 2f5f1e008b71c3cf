using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using Nokia.MPlatform.MItems;
using Nokia.MPlatform.MSynchronizationService;
using Nokia.MPlatform.MDataStore;
using Nokia.MPlatform.MTransfer;
using Nokia.MPlatform.MEvent;
namespace Nokia.MPlatform.MSynchronizationService
{
	/// <summary>
	/// Sync engine over a data store; the DispIds fix the dispatch order, and DispId 7 is not
	/// assigned here.
	/// </summary>
	[TypeLibType(TypeLibTypeFlags.FCanCreate)]
	[ComSourceInterfaces("Nokia.MPlatform.MEvent.IMEventListener, Nokia.MPlatform.MEvent, Version=2.4.200.0, Culture=neutral, PublicKeyToken=d59a78cea23b0d7e\x0\x0")]
	[Guid("1916FD5E-BE5A-4698-A99A-A77ADA18B491")]
	[ClassInterface(ClassInterfaceType.None)]
	[ComImport]
	public class MSynchronizationServiceClass : IMSynchronization, MSynchronizationService, IMEventListener_Event
	{
		public virtual extern event IMEventListener_OnEventEventHandler OnEvent;
		public virtual extern bool AllowReceive { set; }
		/// <summary>
		/// Binds the service to a data store; the other calls work against that store.
		/// </summary>
		[DispId(1)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern void Init([MarshalAs(UnmanagedType.Interface)] [In] Nokia.MPlatform.MDataStore.MDataStore piDS, [In] [Optional] [MarshalAs(UnmanagedType.Struct)] object nFlags);

		/// <summary>
		/// Returns an enumeration built from the transfer and the input items, which can then be
		/// passed to Synchronize.
		/// </summary>
		[return: MarshalAs(UnmanagedType.Interface)]
		[DispId(2)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern Nokia.MPlatform.MItems.MEnum PrepareForSynchronize([MarshalAs(UnmanagedType.Interface)] [In] IMTransfer piTransfer, [In] [MarshalAs(UnmanagedType.Interface)] Nokia.MPlatform.MItems.MEnum piEnum, [Optional] [In] [MarshalAs(UnmanagedType.Struct)] object nFlags);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(3)]
		public virtual extern void Synchronize([MarshalAs(UnmanagedType.Interface)] [In] IMTransfer piTransfer, [MarshalAs(UnmanagedType.Interface)] [In] Nokia.MPlatform.MItems.MEnum piEnum, [In] [Optional] [MarshalAs(UnmanagedType.Struct)] object nFlags);

		[DispId(4)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern void Abort();

		[return: MarshalAs(UnmanagedType.Interface)]
		[DispId(5)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern Nokia.MPlatform.MItems.MItem GetTransferItem([In] [MarshalAs(UnmanagedType.Interface)] IMTransfer piTransfer);

		[DispId(6)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern void SetRemoteItemDelete([MarshalAs(UnmanagedType.Interface)] [In] Nokia.MPlatform.MItems.MItem piItem, [Optional] [In] [MarshalAs(UnmanagedType.Struct)] object nMode);

		/// <summary>
		/// piTransferItem and nFlags are VARIANTs, so an omitted value reaches the service as a
		/// missing argument instead of a null interface.
		/// </summary>
		[DispId(8)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern int Add([MarshalAs(UnmanagedType.Interface)] [In] Nokia.MPlatform.MItems.MItem piItem, [Optional] [In] [MarshalAs(UnmanagedType.Struct)] object piTransferItem, [Optional] [In] [MarshalAs(UnmanagedType.Struct)] object nFlags);

		/// <summary>
		/// Unlike the other flag parameters, nFlags here is required and passed as a plain int.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.Interface)]
		[DispId(9)]
		public virtual extern Nokia.MPlatform.MItems.MItem MergeItems([MarshalAs(UnmanagedType.Interface)] [In] Nokia.MPlatform.MItems.MItem piLeftItem, [MarshalAs(UnmanagedType.Interface)] [In] Nokia.MPlatform.MItems.MItem piRightItem, [In] int nFlags);

		[DispId(10)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.Interface)]
		public virtual extern Nokia.MPlatform.MItems.MEnum CreateSyncSubset([MarshalAs(UnmanagedType.Interface)] [In] Nokia.MPlatform.MItems.MItem piTransferItem, [In] [MarshalAs(UnmanagedType.Interface)] Nokia.MPlatform.MItems.MEnum piEnum, [Optional] [In] [MarshalAs(UnmanagedType.Struct)] object nFlags);

		/// <summary>
		/// dtSync is marshalled as a COM date; bDelete is optional and sent as a VARIANT.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(11)]
		public virtual extern void SetItemSyncState([MarshalAs(UnmanagedType.Interface)] [In] Nokia.MPlatform.MItems.MItem piTransferItem, [MarshalAs(UnmanagedType.Interface)] [In] Nokia.MPlatform.MItems.MItem piItem, [In] DateTime dtSync, [Optional] [In] [MarshalAs(UnmanagedType.Struct)] object bDelete);

		/// <summary>
		/// Looks up the transfer record by the value stored under TransferUID, not by its GUID.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.Interface)]
		[DispId(12)]
		public virtual extern Nokia.MPlatform.MItems.MItem GetTransferItemFromUID([MarshalAs(UnmanagedType.BStr)] [In] string strTransferUID);
	}
}
