/*
 * Declares managed views of a native transfer component: a creatable COM class whose extern
 * members the runtime forwards to the native object, the interfaces it is reached through, string
 * keys for its properties, and the event plumbing. A caller creates MMTPTransferClass, gives Init
 * a device, a configuration item and a PnP id, then sends, enumerates, fetches or deletes items as
 * MEnum collections. Native events arrive through an IMEventListener sink,
 * IMEventListener_SinkHelper, which passes each one to the delegate stored in it and so on to
 * OnEvent handlers.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Nokia.MPlatform.MMTPTransfer {

	/// <summary>
	/// ComImport with extern members means no managed bodies exist: every call crosses into the COM
	/// object, and each parameter is marshaled as its MarshalAs attribute says.
	/// </summary>
	[ComImport]
	[ComSourceInterfaces("Nokia.MPlatform.MEvent.IMEventListener, Nokia.MPlatform.MEvent, Version=2.4.200.0, Culture=neutral, PublicKeyToken=d59a78cea23b0d7e\0\0")]
	[TypeLibType((short)2)]
	[ClassInterface((short)0)]
	[Guid("B4EE31F3-0A71-4EF0-87F7-57CD1E7F6122")]
	public class MMTPTransferClass: Nokia.MPlatform.MMTPTransfer.IMMTPTransfer, Nokia.MPlatform.MMTPTransfer.MMTPTransfer, Nokia.MPlatform.MMTPTransfer.IMEventListener_Event, Nokia.MPlatform.MTransfer.IMTransferInfo, Nokia.MPlatform.MTransfer.IMTransfer, Nokia.MPlatform.MEvent.IMEventControl, Nokia.MPlatform.MMTPTransfer.IMMTPTransferInit
	{
		/// <summary>
		/// Handlers get each event as one object unmarshaled from a VARIANT; subscribing goes
		/// through the IMEventListener_Event interface this class implements.
		/// </summary>
		public virtual extern event IMEventListener_OnEventEventHandler OnEvent;
		extern object Nokia.MPlatform.MTransfer.IMTransferInfo.AcceptedTypes { get; }
		extern Nokia.MPlatform.MItems.MItem Nokia.MPlatform.MTransfer.IMTransferInfo.Configuration { get; }
		extern string Nokia.MPlatform.MTransfer.IMTransferInfo.Name { get; }
		extern string Nokia.MPlatform.MTransfer.IMTransferInfo.Type { get; }
		extern string Nokia.MPlatform.MTransfer.IMTransferInfo.UID { get; }
		extern bool Nokia.MPlatform.MTransfer.IMTransferInfo.AllowReceive { set; }
		/// <summary>
		/// Takes the device as a bare IUnknown, a configuration item, and a PnP id passed as a
		/// BSTR; DispId 1 matches the Init of IMMTPTransfer.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		[DispId(1)]
		public virtual extern void Init([In, MarshalAs(UnmanagedType.IUnknown)] object piDevice, [In, MarshalAs(UnmanagedType.Interface)] Nokia.MPlatform.MItems.MItem piConfig, [In, MarshalAs(UnmanagedType.BStr)] string strPnPID);

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.Interface)]
		public virtual extern Nokia.MPlatform.MItems.MItem get_Configuration();
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.BStr)]
		public virtual extern string get_Name();
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.BStr)]
		public virtual extern string get_Type();
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.BStr)]
		public virtual extern string get_UID();
		/// <summary>
		/// The result comes back as a VARIANT, so the object may be any automation type; callers
		/// must check what they get before casting.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.Struct)]
		public virtual extern object get_AcceptedTypes();
		/// <summary>
		/// The flags are an optional VARIANT that callers may leave out; the other optional object
		/// parameters in this class follow the same pattern.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		public virtual extern void Send([In, MarshalAs(UnmanagedType.Interface)] Nokia.MPlatform.MItems.MEnum piItems, [Optional, In, MarshalAs(UnmanagedType.Struct)] object nFlags);
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.Interface)]
		public virtual extern Nokia.MPlatform.MItems.MEnum Enum([Optional, In, MarshalAs(UnmanagedType.Struct)] object nFlags, [Optional, In, MarshalAs(UnmanagedType.Struct)] object piFilterEnum);
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.Interface)]
		public virtual extern Nokia.MPlatform.MItems.MEnum Fetch([In, MarshalAs(UnmanagedType.Interface)] Nokia.MPlatform.MItems.MEnum piItems, [Optional, In, MarshalAs(UnmanagedType.Struct)] object nFlags);
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		public virtual extern void Delete([In, MarshalAs(UnmanagedType.Interface)] Nokia.MPlatform.MItems.MEnum piItems, [Optional, In, MarshalAs(UnmanagedType.Struct)] object nFlags);
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		public virtual extern void Abort([Optional, In, MarshalAs(UnmanagedType.Struct)] object nFlags);
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		public virtual extern void set_AllowReceive([In] bool p0);
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		public virtual extern bool QueryCapability([In] int nCapability);
		/// <summary>
		/// nStatusArray is required and travels as an untyped VARIANT, so its layout must be what
		/// the native side expects; the marshaler does not check it against pItems.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		public virtual extern void SetItemStatus([In, MarshalAs(UnmanagedType.Interface)] Nokia.MPlatform.MItems.MEnum pItems, [In, MarshalAs(UnmanagedType.Struct)] object nStatusArray);
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		public virtual extern bool FlushEvents([Optional, In, MarshalAs(UnmanagedType.Struct)] object varTimeout);
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.BStr)]
		public virtual extern string GetDevicePnPID();
		/// <summary>
		/// IUnknown returns arrive as untyped runtime wrappers; cast to the expected interface
		/// before use.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.IUnknown)]
		public virtual extern object GetPortableDeviceValues();
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.IUnknown)]
		public virtual extern object GetPortableDevice();
		/// <summary>
		/// The argument is marshaled as a plain IUnknown pointer, so any COM object is accepted
		/// with no type check on the managed side.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		public virtual extern void SetPortableDevice([In, MarshalAs(UnmanagedType.IUnknown)] object piPortableDevice);
	}

	/// <summary>
	/// Abstract and holding only const strings, so it is never instantiated. Const values are
	/// copied into calling assemblies at compile time; changing one here has no effect on callers
	/// until they are rebuilt.
	/// </summary>
	[Guid("BBA4959D-FD8B-4FFF-91A0-8610B89796CF")]
	public abstract class MMTPTransferConstants
	{
		[MarshalAs(UnmanagedType.BStr)]
		public const string MTP_NS = "http://www.nokia.com/Me2e/ns/transfer#mtp";
		[MarshalAs(UnmanagedType.BStr)]
		public const string MTP_ASYNCHRONOUS_OPERATION = "AsynchronousOperation";
		[MarshalAs(UnmanagedType.BStr)]
		public const string MTP_PUOID = "PUOID";
		[MarshalAs(UnmanagedType.BStr)]
		public const string MTP_ORIGINALFILENAME = "OriginalFilename";
		[MarshalAs(UnmanagedType.BStr)]
		public const string MTP_ALBUMART = "AlbumArt";
		[MarshalAs(UnmanagedType.BStr)]
		public const string MTP_STORAGEID = "StorageID";
		[MarshalAs(UnmanagedType.BStr)]
		public const string MTP_STORAGENAME = "StorageName";
		[MarshalAs(UnmanagedType.BStr)]
		public const string MTP_SYNCPARTNER = "SyncPartner";
		[MarshalAs(UnmanagedType.BStr)]
		public const string MTP_POWERSOURCE = "PowerSource";
		[MarshalAs(UnmanagedType.BStr)]
		public const string MTP_POWERLEVEL = "PowerLevel";
		[MarshalAs(UnmanagedType.BStr)]
		public const string MTP_PROTOCOL = "Protocol";
		[MarshalAs(UnmanagedType.BStr)]
		public const string MTP_FRIENDLYNAME = "FriendlyName";
		[MarshalAs(UnmanagedType.BStr)]
		public const string MTP_DEVICETYPE = "DeviceType";
		[MarshalAs(UnmanagedType.BStr)]
		public const string MTP_STORAGETYPE = "StorageType";
		[MarshalAs(UnmanagedType.BStr)]
		public const string MTP_STORAGEFILESYSTEM = "StorageFileSystem";
		[MarshalAs(UnmanagedType.BStr)]
		public const string MTP_STORAGEDESCRIPTION = "StorageDescription";
		[MarshalAs(UnmanagedType.BStr)]
		public const string MTP_STORAGESERIALNUMBER = "StorageSerialNumber";
		[MarshalAs(UnmanagedType.BStr)]
		public const string MTP_DEVICEICON = "DeviceIcon";
		[MarshalAs(UnmanagedType.BStr)]
		public const string MTP_DEVICEBRANDINGART = "DeviceBrandingArt";
		[MarshalAs(UnmanagedType.BStr)]
		public const string MTP_CONFIG_PROPERTY_CONFIGXML = "PropertyConfigXML";
		[MarshalAs(UnmanagedType.BStr)]
		public const string MTP_CONFIG_PROPERTY_EXTENDCONFIGXML = "ExtendPropertyConfigXML";
		[MarshalAs(UnmanagedType.BStr)]
		public const string MTP_ITEM_PROPERTY_LIST = "List";
		[MarshalAs(UnmanagedType.BStr)]
		public const string MTP_ITEM_PROPERTY_COUNT = "Count";
		[MarshalAs(UnmanagedType.BStr)]
		public const string MTP_ITEM_PROPERTY_LISTITEMS = "ListItems";
		[MarshalAs(UnmanagedType.BStr)]
		public const string MTP_REFERENCEPUOID = "ReferencePUOID";
		[MarshalAs(UnmanagedType.BStr)]
		public const string MTP_REFERENCES = "References";
		[MarshalAs(UnmanagedType.BStr)]
		public const string MTP_DEFAULT_MAIN_MUSIC_FOLDER = "DefaultMainMusicFolder";
		[MarshalAs(UnmanagedType.BStr)]
		public const string MTP_DEFAULT_MAIN_VIDEO_FOLDER = "DefaultMainVideoFolder";
		[MarshalAs(UnmanagedType.BStr)]
		public const string MTP_DEFAULT_MAIN_IMAGE_FOLDER = "DefaultMainImageFolder";
	}

	/// <summary>
	/// TypeLibType 4288 combines FDual, FNonExtensible and FDispatchable, so Init can be called
	/// through the vtable or through IDispatch by DispId 1.
	/// </summary>
	[Guid("B04661B8-82A2-41E9-80CD-B185A3C4823C")]
	[ComImport]
	[TypeLibType((short)4288)]
	public interface IMMTPTransfer
	{
		[System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1)]
		void Init([In, MarshalAs(UnmanagedType.IUnknown)] object piDevice, [In, MarshalAs(UnmanagedType.Interface)] Nokia.MPlatform.MItems.MItem piConfig, [In, MarshalAs(UnmanagedType.BStr)] string strPnPID);
	}


	/// <summary>
	/// InterfaceType 1 makes this an IUnknown-only vtable interface: the order of declared methods
	/// sets the vtable slots, so reordering or inserting members breaks calls into the native
	/// object. TypeLibType 384 is FOleAutomation plus FNonExtensible.
	/// </summary>
	[ComImport]
	[InterfaceType((short)1)]
	[Guid("76C2C603-F28A-4883-B7EB-2517E3B14E1C")]
	[TypeLibType((short)384)]
	public interface IMMTPTransferInit
	{
		[System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string GetDevicePnPID();
		[System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.IUnknown)]
		object GetPortableDeviceValues();
		[System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.IUnknown)]
		object GetPortableDevice();
		[System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.InternalCall)]
		void SetPortableDevice([In, MarshalAs(UnmanagedType.IUnknown)] object piPortableDevice);
	}

	/// <summary>
	/// Handler type behind OnEvent; ComVisible false keeps it out of COM exports, and its single
	/// argument is the event payload unmarshaled from a VARIANT.
	/// </summary>
	[ComVisible(false)]
	public delegate void IMEventListener_OnEventEventHandler([In, MarshalAs(UnmanagedType.Struct)] object @event);
	/// <summary>
	/// Receives IMEventListener callbacks from native code and relays each one to a single managed
	/// delegate; ClassInterfaceType.None exposes only the implemented interface, and FHidden hides
	/// the class in type libraries.
	/// </summary>
	[ClassInterface(ClassInterfaceType.None)]
	[TypeLibType(TypeLibTypeFlags.FHidden)]
	public sealed class IMEventListener_SinkHelper: Nokia.MPlatform.MEvent.IMEventListener
	{
		/// <summary>
		/// Only one delegate is held, so several handlers must be combined into it as a multicast
		/// delegate; while it is null, events are dropped.
		/// </summary>
		public IMEventListener_OnEventEventHandler m_OnEventDelegate;

		/// <summary>
		/// Starts at zero and is set nowhere in this class; it is public so that outside code can
		/// store a value with the sink.
		/// </summary>
		public int m_dwCookie;


		/// <summary>
		/// Called from native code with the event payload; if no delegate is set, the event is
		/// ignored rather than raising an error.
		/// </summary>
		public void OnEvent(object a)
		{
			if (m_OnEventDelegate != null)
			{
				m_OnEventDelegate(a);
				return;
			}
		}

		internal IMEventListener_SinkHelper()
		{
			this.m_dwCookie = 0;
			this.m_OnEventDelegate = null;
		}
	}


}
