/*
 * Declares a COM-imported coclass whose members have no managed body. Each method is extern with
 * InternalCall, so calls go out through the COM interfaces the class lists. OnEvent is sourced
 * from the listener interface named in ComSourceInterfaces. Init takes a serial number, and the
 * other methods start, abort or clear a sync, show configuration or log UI, or query a capability
 * by an integer code.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using Nokia.MPlatform.MItems;
using Nokia.MPlatform.MEvent;
using Nokia.MPlatform.MSynchronizationService;
namespace Nokia.MPlatform.MSynchronizationService
{
	[ComSourceInterfaces("Nokia.MPlatform.MEvent.IMEventListener, Nokia.MPlatform.MEvent, Version=2.4.200.0, Culture=neutral, PublicKeyToken=d59a78cea23b0d7e\x0\x0")]
	[ClassInterface(ClassInterfaceType.None)]
	[Guid("CD2572D9-C513-4CDF-81AD-96DEC8B8ED86")]
	[TypeLibType(TypeLibTypeFlags.FCanCreate)]
	[ComImport]
	public class MClientSyncProxyClass : IMClientSync, MClientSyncProxy, IMEventListener_Event, IMClientSyncProxy
	{
		/// <summary>
		/// The class has no managed storage for this event, so subscribing is routed to the COM
		/// connection point of the listener source interface.
		/// </summary>
		public virtual extern event IMEventListener_OnEventEventHandler OnEvent;
		[MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern bool Init([In] [MarshalAs(UnmanagedType.BStr)] string strSerialNumber);

		[MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern void StartSync();

		[MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern void AbortSync();

		[MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern void Clear();

		[MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern void ShowConfig();

		[MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern void ShowLog();

		[MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern bool QueryCapability([In] int nCapability);
	}
}
