/*
 * Declares a COM-imported coclass for a sync that spans several clients. GetClients returns an
 * enumeration of clients for a serial number, and StartSync takes such an enumeration plus
 * optional flags. All methods are extern InternalCall and are carried through COM, and progress is
 * reported through OnEvent.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using Nokia.MPlatform.MItems;
using Nokia.MPlatform.MEvent;
using Nokia.MPlatform.MSynchronizationService;
namespace Nokia.MPlatform.MSynchronizationService
{
	[Guid("02870C92-3E1D-4AEE-9BF7-6CCD126A4FAB")]
	[TypeLibType(TypeLibTypeFlags.FCanCreate)]
	[ComSourceInterfaces("Nokia.MPlatform.MEvent.IMEventListener, Nokia.MPlatform.MEvent, Version=2.4.200.0, Culture=neutral, PublicKeyToken=d59a78cea23b0d7e\x0\x0")]
	[ClassInterface(ClassInterfaceType.None)]
	[ComImport]
	public class MSingleClickSyncClass : IMSingleClickSync, MSingleClickSync, IMEventListener_Event
	{
		public virtual extern event IMEventListener_OnEventEventHandler OnEvent;
		/// <summary>
		/// The return is marshalled as an interface pointer of the same MEnum type that StartSync
		/// accepts as piClients, so it can be passed straight back.
		/// </summary>
		[return: MarshalAs(UnmanagedType.Interface)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1)]
		public virtual extern Nokia.MPlatform.MItems.MEnum GetClients([In] [MarshalAs(UnmanagedType.BStr)] string strSerialNumber);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(2)]
		public virtual extern void StartSync([In] [MarshalAs(UnmanagedType.Interface)] Nokia.MPlatform.MItems.MEnum piClients, [Optional] [In] [MarshalAs(UnmanagedType.Struct)] object nFlags);

		/// <summary>
		/// The DispIds 1 to 4 are the dispatch ids that late-bound callers use, so renumbering them
		/// would break those callers.
		/// </summary>
		[DispId(3)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern void AbortSync();

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(4)]
		public virtual extern void Clear();
	}
}
