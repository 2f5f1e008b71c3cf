/*
 * Declares managed bindings for COM file-system transfer objects. These include an event delegate
 * and a sink class that passes incoming events on to it, an initialization interface, and two
 * coclasses whose members are carried out by the COM object, not in managed code. The runtime
 * routes each call on a coclass to the underlying COM object. Strings travel as BSTRs, items and
 * enumerations as COM interface pointers, and flag arguments as VARIANTs. Both coclasses name the
 * same listener interface as their event source, so both OnEvent events use the delegate type
 * declared here.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
namespace Nokia.MPlatform.MFileSystemTransfer
{
	/// <summary>
	/// Handler signature for events raised through the listener interface. The payload arrives as a
	/// VARIANT marshaled to object, so handlers must check its runtime type themselves.
	/// </summary>
	[ComVisible(false)]
	public delegate void IMEventListener_OnEventEventHandler([In][MarshalAs(UnmanagedType.Struct)] object @event);
	/// <summary>
	/// Hidden from type library browsers and given no generated class interface, this sink
	/// implements the listener interface so the COM side can call OnEvent on it. It relays each
	/// such call to whatever delegate it currently holds.
	/// </summary>
	[TypeLibType(TypeLibTypeFlags.FHidden)]
	[ClassInterface(ClassInterfaceType.None)]
	public sealed class IMEventListener_SinkHelper : Nokia.MPlatform.MEvent.IMEventListener
	{
		/// <summary>
		/// Target for relayed events; while it is null, incoming events are dropped without error.
		/// </summary>
		public IMEventListener_OnEventEventHandler m_OnEventDelegate;
		/// <summary>
		/// Integer kept beside the delegate. This class only ever sets it to zero, so any other
		/// value is written by code that holds the sink.
		/// </summary>
		public int m_dwCookie;
		public void OnEvent(object a)
		{
			// The null check lets a sink exist before a handler is attached without throwing when
			// the COM side calls in.
			if (m_OnEventDelegate != null)
			{
				m_OnEventDelegate(a);
				return;
			}
		}
		/// <summary>
		/// Internal, so only code in this assembly can create sinks. Each sink starts with no
		/// delegate and zero in m_dwCookie.
		/// </summary>
		internal IMEventListener_SinkHelper()
		{
			this.m_dwCookie = 0;
			this.m_OnEventDelegate = null;
		}
	}
	/// <summary>
	/// COM interface identified by its GUID. Init takes a serial number as a BSTR and a
	/// configuration item as an interface pointer.
	/// </summary>
	[ComImport]
	[Guid("A60A0BB0-473E-403C-98F6-72F51047797E")]
	[TypeLibType(4288)]
	public interface IMFileSystemTransferInit
	{
		[DispId(1)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void Init([In][MarshalAs(UnmanagedType.BStr)] string strSerialNumber, [MarshalAs(UnmanagedType.Interface)] Nokia.MPlatform.MItems.MItem piConfig);
	}
	/// <summary>
	/// Coclass with no managed implementation: each extern member is dispatched to the COM object
	/// with this GUID. The class exposes the initialization, transfer-info and transfer interfaces
	/// together.
	/// </summary>
	[ComImport]
	[ComSourceInterfaces("Nokia.MPlatform.MEvent.IMEventListener, Nokia.MPlatform.MEvent, Version=2.4.200.0, Culture=neutral, PublicKeyToken=d59a78cea23b0d7e\0\0")]
	[ClassInterface(ClassInterfaceType.None)]
	[TypeLibType(2)]
	[Guid("FE8E70D8-8542-450F-A1BD-56E917F9E694")]
	public class MFileSystemTransferClass : IMFileSystemTransferInit, MFileSystemTransfer, IMEventListener_Event, Nokia.MPlatform.MTransfer.IMTransferInfo, Nokia.MPlatform.MTransfer.IMTransferInfo2, Nokia.MPlatform.MTransfer.IMTransfer
	{
		public virtual extern event IMEventListener_OnEventEventHandler OnEvent;
		/// <summary>
		/// Explicit interface properties without bodies; like the get_ and set_ methods below, they
		/// are resolved against the COM object.
		/// </summary>
		extern object Nokia.MPlatform.MTransfer.IMTransferInfo.AcceptedTypes { get; }
		extern Nokia.MPlatform.MItems.MItem Nokia.MPlatform.MTransfer.IMTransferInfo.Configuration { get; }
		extern string Nokia.MPlatform.MTransfer.IMTransferInfo.Name { get; }
		extern string Nokia.MPlatform.MTransfer.IMTransferInfo.Type { get; }
		extern string Nokia.MPlatform.MTransfer.IMTransferInfo.UID { get; }
		extern bool Nokia.MPlatform.MTransfer.IMTransferInfo.AllowReceive { set; }
		/// <summary>
		/// Parameters marked Optional and marshaled as Struct travel as VARIANTs, so a caller with
		/// no flag to give can pass Type.Missing.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern void Abort([In][Optional][MarshalAs(UnmanagedType.Struct)] object nFlags);
		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.Struct)]
		[SpecialName]
		public virtual extern object get_AcceptedTypes();
		[SpecialName]
		[return: MarshalAs(UnmanagedType.Interface)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern Nokia.MPlatform.MItems.MItem get_Configuration();
		[return: MarshalAs(UnmanagedType.BStr)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		[SpecialName]
		public virtual extern string get_Name();
		[MethodImpl(MethodImplOptions.InternalCall)]
		[SpecialName]
		[return: MarshalAs(UnmanagedType.BStr)]
		public virtual extern string get_Type();
		[return: MarshalAs(UnmanagedType.BStr)]
		[SpecialName]
		[MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern string get_UID();
		/// <summary>
		/// AllowReceive is write-only here: only a setter exists, with no matching getter.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[SpecialName]
		public virtual extern void set_AllowReceive([In] bool p0);
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1)]
		public virtual extern void Init([In][MarshalAs(UnmanagedType.BStr)] string strSerialNumber, [MarshalAs(UnmanagedType.Interface)] Nokia.MPlatform.MItems.MItem piConfig);
		[MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern void Refresh([In][Optional][MarshalAs(UnmanagedType.Struct)] object nFlags);
		[MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern bool QueryCapability([In] int nCapability);
		/// <summary>
		/// Send, Fetch and Delete each take an item enumeration as a COM interface; Fetch and Enum
		/// also return one.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern void Send([In][MarshalAs(UnmanagedType.Interface)] Nokia.MPlatform.MItems.MEnum piItems, [In][Optional][MarshalAs(UnmanagedType.Struct)] object nFlags);
		[return: MarshalAs(UnmanagedType.Interface)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern Nokia.MPlatform.MItems.MEnum Enum([In][Optional][MarshalAs(UnmanagedType.Struct)] object nFlags, [In][Optional][MarshalAs(UnmanagedType.Struct)] object piFilterEnum);
		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.Interface)]
		public virtual extern Nokia.MPlatform.MItems.MEnum Fetch([In][MarshalAs(UnmanagedType.Interface)] Nokia.MPlatform.MItems.MEnum piItems, [In][Optional][MarshalAs(UnmanagedType.Struct)] object nFlags);
		[MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern void Delete([In][MarshalAs(UnmanagedType.Interface)] Nokia.MPlatform.MItems.MEnum piItems, [In][Optional][MarshalAs(UnmanagedType.Struct)] object nFlags);
		/// <summary>
		/// The status values travel as one VARIANT object, so the compiler does not check their
		/// element types.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern void SetItemStatus([In][MarshalAs(UnmanagedType.Interface)] Nokia.MPlatform.MItems.MEnum pItems, [In][MarshalAs(UnmanagedType.Struct)] object nStatusArray);
	}
	/// <summary>
	/// Second coclass, for listing transfers. GetTransfers2 adds an optional flag VARIANT to the
	/// configuration-only GetTransfers, and Cancel takes its optional flag the same way Abort does.
	/// </summary>
	[ComImport]
	[Guid("C391D95E-6606-4B31-A2D5-0AA6EF482E77")]
	[TypeLibType(2)]
	[ClassInterface(ClassInterfaceType.None)]
	[ComSourceInterfaces("Nokia.MPlatform.MEvent.IMEventListener, Nokia.MPlatform.MEvent, Version=2.4.200.0, Culture=neutral, PublicKeyToken=d59a78cea23b0d7e\0\0")]
	public class MFileSystemTransferEnumClass : IMFileSystemTransferEnum, MFileSystemTransferEnum, IMEventListener_Event, Nokia.MPlatform.MTransfer.IMTransferEnum, Nokia.MPlatform.MTransfer.IMTransferEnum2
	{
		public virtual extern event IMEventListener_OnEventEventHandler OnEvent;
		[return: MarshalAs(UnmanagedType.Interface)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern Nokia.MPlatform.MItems.MEnum GetTransfers([In][MarshalAs(UnmanagedType.Interface)] Nokia.MPlatform.MItems.MItem piConf);
		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.Interface)]
		public virtual extern Nokia.MPlatform.MItems.MEnum GetTransfers2([In][MarshalAs(UnmanagedType.Interface)] Nokia.MPlatform.MItems.MItem piConf, [In][Optional][MarshalAs(UnmanagedType.Struct)] object nFlags);
		[MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern void Cancel([In][Optional][MarshalAs(UnmanagedType.Struct)] object nFlags);
		/// <summary>
		/// Capability codes are plain integers; the answer comes from the COM object.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern bool QueryCapability([In] int nCapability);
	}
}
