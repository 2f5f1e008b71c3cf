/*
 * Declares the managed COM interop surface of a SyncML transfer component. It contains an event
 * sink, an initialization interface, string constants, three creatable transfer classes, a
 * transfer enumerator class and an IUnknown-based callback interface. The classes carry no managed
 * bodies: each extern member is supplied by the runtime, which forwards the call to the COM object
 * activated from the class Guid. IMEventListener_SinkHelper implements the listener interface that
 * the classes name as their event source, and relays each OnEvent call to a stored delegate. The
 * three transfer classes share one member set; the 2X class adds event control with FlushEvents,
 * and MSyncMLTransferClass adds IMTransferInfo2 and Refresh on top of that.
 */
namespace Nokia.MPlatform.MSyncMLTransfer
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Security;

    /// <summary>
    /// Receives IMEventListener callbacks as a managed object and relays them to one delegate.
    /// ClassInterfaceType.None means COM callers see only the interfaces the class implements, and
    /// FHidden keeps the type out of type-library browsing.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None), TypeLibType(TypeLibTypeFlags.FHidden)]
    public sealed class IMEventListener_SinkHelper : Nokia.MPlatform.MEvent.IMEventListener
    {
        /// <summary>
        /// Target invoked for each incoming event. It is public so that code which subscribes the
        /// sink can set it. A single delegate field still dispatches to several handlers if a
        /// multicast delegate is stored.
        /// </summary>
        public IMEventListener_OnEventEventHandler m_OnEventDelegate;
        /// <summary>
        /// Slot for the connection cookie of the subscription that delivers events to this sink.
        /// The shown code only sets it to 0 in the constructor.
        /// </summary>
        public int m_dwCookie;

        /// <summary>
        /// Entry point the COM source calls for each event, with the event payload arriving as a
        /// marshaled VARIANT. The payload is passed through unchanged.
        /// </summary>
        public void OnEvent(object a)
        {
            // When no delegate is set, the event is dropped silently rather than raising an
            // exception back into the COM caller.
            if (m_OnEventDelegate != null)
            {
                m_OnEventDelegate(a);
                return;
            }
        }

        /// <summary>
        /// Internal, so only this assembly can create sinks. It starts with no target and a zero
        /// cookie, which means events received before a delegate is assigned are ignored.
        /// </summary>
        internal IMEventListener_SinkHelper()
        {
            this.m_dwCookie = 0;
            this.m_OnEventDelegate = null;
        }
    }

    /// <summary>
    /// Handler signature for events from the transfer classes. UnmanagedType.Struct on an object
    /// parameter marshals it as a VARIANT, so the handler receives whatever value type or interface
    /// the COM side packed into it. ComVisible(false) keeps the delegate itself out of COM
    /// exposure.
    /// </summary>
    [ComVisible(false)]
    public delegate void IMEventListener_OnEventEventHandler([In, MarshalAs(UnmanagedType.Struct)] object @event);

    /// <summary>
    /// Dual interface: FDual and FDispatchable allow both vtable and IDispatch calls, and
    /// FNonExtensible means the dispatch member set is fixed. Each of the three transfer classes
    /// implements it.
    /// </summary>
    [ComImport, Guid("D841222D-7D80-4049-BF92-84D22D095BFD"), TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)]
    public interface IMSyncMLTransferInit
    {
        /// <summary>
        /// Passes a serial number as a BSTR and a configuration item as an interface pointer to the
        /// COM object. DispId(1) is the dispatch identifier late-bound callers use for this method.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(1)]
        void Init([In, MarshalAs(UnmanagedType.BStr)] string strSerialNumber, [MarshalAs(UnmanagedType.Interface)] Nokia.MPlatform.MItems.MItem piConfig);
    }

    /// <summary>
    /// Holds only compile-time string constants. Being abstract, it cannot be instantiated, and its
    /// members are read as MSyncMLConstants.NAME. Because they are const, their values are copied
    /// into each assembly that references them when that assembly is compiled.
    /// </summary>
    [Guid("7AA8DD26-F2BE-4457-9C87-4CDCE1BBF114")]
    public abstract class MSyncMLConstants
    {
        /// <summary>
        /// The three constants name an event property, a namespace URI and a configuration
        /// property. Their MarshalAs attributes describe them as BSTRs for type-library purposes.
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public const string SYNCML_EVENT_PROPERTY_STARTSEND = "StartSend";
        [MarshalAs(UnmanagedType.BStr)]
        public const string SYNCML_NS = "http://www.mobile.example/Me2e/ns/transfer#syncml";
        [MarshalAs(UnmanagedType.BStr)]
        public const string SYNCML_PROPERTY_COPYMDS = "CopyMDSSupport";
    }

    /// <summary>
    /// ComImport with FCanCreate lets managed code write new MSyncMLTransfer1XClass(); the runtime
    /// then creates the COM object registered under this Guid. This is the smallest of the three
    /// transfer classes: it lacks IMEventControl, so it has no FlushEvents.
    /// </summary>
    [ComImport, Guid("E437BE7E-9BF1-4FB1-B48E-3FAABE963617"), ClassInterface(ClassInterfaceType.None), ComSourceInterfaces("Nokia.MPlatform.MEvent.IMEventListener, Nokia.MPlatform.MEvent, Version=2.4.200.0, Culture=neutral, PublicKeyToken=d59a78cea23b0d7e\0\0"), TypeLibType(TypeLibTypeFlags.FCanCreate)]
    public class MSyncMLTransfer1XClass : IMSyncMLTransferInit, MSyncMLTransfer1X, IMEventListener_Event, Nokia.MPlatform.MTransfer.IMTransferInfo, Nokia.MPlatform.MTransfer.IMTransfer
    {
        /// <summary>
        /// Adding or removing a handler is runtime-implemented through the event interface the
        /// class lists. Handlers receive the VARIANT payload described by
        /// IMEventListener_OnEventEventHandler.
        /// </summary>
        public virtual extern event IMEventListener_OnEventEventHandler OnEvent;
        /// <summary>
        /// These explicit IMTransferInfo properties are extern and reachable only through an
        /// IMTransferInfo reference. On the class itself, the same data is exposed by the public
        /// get_ methods and set_AllowReceive. AllowReceive has only a setter.
        /// </summary>
        extern object Nokia.MPlatform.MTransfer.IMTransferInfo.AcceptedTypes { get; }
        extern Nokia.MPlatform.MItems.MItem Nokia.MPlatform.MTransfer.IMTransferInfo.Configuration { get; }
        extern string Nokia.MPlatform.MTransfer.IMTransferInfo.Name { get; }
        extern string Nokia.MPlatform.MTransfer.IMTransferInfo.Type { get; }
        extern string Nokia.MPlatform.MTransfer.IMTransferInfo.UID { get; }
        extern bool Nokia.MPlatform.MTransfer.IMTransferInfo.AllowReceive { set; }
        /// <summary>
        /// Same Init as IMSyncMLTransferInit, exposed directly on the class with the same dispatch
        /// identifier.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(1)]
        public virtual extern void Init([In, MarshalAs(UnmanagedType.BStr)] string strSerialNumber, [MarshalAs(UnmanagedType.Interface)] Nokia.MPlatform.MItems.MItem piConfig);
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern Nokia.MPlatform.MItems.MItem get_Configuration();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string get_Name();
        [return: MarshalAs(UnmanagedType.BStr)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern string get_Type();
        [return: MarshalAs(UnmanagedType.BStr)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern string get_UID();
        [return: MarshalAs(UnmanagedType.Struct)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern object get_AcceptedTypes();
        /// <summary>
        /// Hands an item enumeration to the COM object. nFlags is marshaled as a VARIANT, and
        /// Optional lets late-bound or optional-aware callers leave it out.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void Send([In, MarshalAs(UnmanagedType.Interface)] Nokia.MPlatform.MItems.MEnum piItems, [In, Optional, MarshalAs(UnmanagedType.Struct)] object nFlags);
        /// <summary>
        /// Returns an item enumeration from the COM object. Both arguments are optional VARIANTs,
        /// so the filter is passed as an object rather than a typed interface.
        /// </summary>
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern Nokia.MPlatform.MItems.MEnum Enum([In, Optional, MarshalAs(UnmanagedType.Struct)] object nFlags, [In, Optional, MarshalAs(UnmanagedType.Struct)] object piFilterEnum);
        /// <summary>
        /// Takes an enumeration of items and returns another enumeration from the COM object. The
        /// shown code does not say how the two relate.
        /// </summary>
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern Nokia.MPlatform.MItems.MEnum Fetch([In, MarshalAs(UnmanagedType.Interface)] Nokia.MPlatform.MItems.MEnum piItems, [In, Optional, MarshalAs(UnmanagedType.Struct)] object nFlags);
        /// <summary>
        /// Delete and Abort return nothing. A failing HRESULT from the COM object reaches the
        /// caller as an exception through standard interop.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void Delete([In, MarshalAs(UnmanagedType.Interface)] Nokia.MPlatform.MItems.MEnum piItems, [In, Optional, MarshalAs(UnmanagedType.Struct)] object nFlags);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void Abort([In, Optional, MarshalAs(UnmanagedType.Struct)] object nFlags);
        /// <summary>
        /// Backs the write-only AllowReceive property. The bool is marshaled with the default COM
        /// rule for the interface.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void set_AllowReceive([In] bool p0);
        /// <summary>
        /// Takes an integer capability code and returns whether the object reports it. The codes
        /// themselves are defined outside this file.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern bool QueryCapability([In] int nCapability);
        /// <summary>
        /// nStatusArray travels as a VARIANT, so an array passed here is marshaled as a SAFEARRAY
        /// inside that VARIANT. Its pairing with pItems is decided by the COM object.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void SetItemStatus([In, MarshalAs(UnmanagedType.Interface)] Nokia.MPlatform.MItems.MEnum pItems, [In, MarshalAs(UnmanagedType.Struct)] object nStatusArray);
    }

    /// <summary>
    /// Creatable transfer class with the same members as MSyncMLTransfer1XClass, plus
    /// IMEventControl, which contributes FlushEvents.
    /// </summary>
    [ComImport, ComSourceInterfaces("Nokia.MPlatform.MEvent.IMEventListener, Nokia.MPlatform.MEvent, Version=2.4.200.0, Culture=neutral, PublicKeyToken=d59a78cea23b0d7e\0\0"), ClassInterface(ClassInterfaceType.None), TypeLibType(TypeLibTypeFlags.FCanCreate), Guid("1E374BCA-95BF-4E50-9DC8-9D893413DE15")]
    public class MSyncMLTransfer2XClass : IMSyncMLTransferInit, MSyncMLTransfer2X, IMEventListener_Event, Nokia.MPlatform.MTransfer.IMTransferInfo, Nokia.MPlatform.MTransfer.IMTransfer, Nokia.MPlatform.MEvent.IMEventControl
    {
        /// <summary>
        /// Event subscription on this class works the same way as on MSyncMLTransfer1XClass.
        /// </summary>
        public virtual extern event IMEventListener_OnEventEventHandler OnEvent;
        extern object Nokia.MPlatform.MTransfer.IMTransferInfo.AcceptedTypes { get; }
        extern Nokia.MPlatform.MItems.MItem Nokia.MPlatform.MTransfer.IMTransferInfo.Configuration { get; }
        extern string Nokia.MPlatform.MTransfer.IMTransferInfo.Name { get; }
        extern string Nokia.MPlatform.MTransfer.IMTransferInfo.Type { get; }
        extern string Nokia.MPlatform.MTransfer.IMTransferInfo.UID { get; }
        extern bool Nokia.MPlatform.MTransfer.IMTransferInfo.AllowReceive { set; }
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(1)]
        public virtual extern void Init([In, MarshalAs(UnmanagedType.BStr)] string strSerialNumber, [MarshalAs(UnmanagedType.Interface)] Nokia.MPlatform.MItems.MItem piConfig);
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern Nokia.MPlatform.MItems.MItem get_Configuration();
        [return: MarshalAs(UnmanagedType.BStr)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern string get_Name();
        [return: MarshalAs(UnmanagedType.BStr)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern string get_Type();
        [return: MarshalAs(UnmanagedType.BStr)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern string get_UID();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Struct)]
        public virtual extern object get_AcceptedTypes();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void Send([In, MarshalAs(UnmanagedType.Interface)] Nokia.MPlatform.MItems.MEnum piItems, [In, Optional, MarshalAs(UnmanagedType.Struct)] object nFlags);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern Nokia.MPlatform.MItems.MEnum Enum([In, Optional, MarshalAs(UnmanagedType.Struct)] object nFlags, [In, Optional, MarshalAs(UnmanagedType.Struct)] object piFilterEnum);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern Nokia.MPlatform.MItems.MEnum Fetch([In, MarshalAs(UnmanagedType.Interface)] Nokia.MPlatform.MItems.MEnum piItems, [In, Optional, MarshalAs(UnmanagedType.Struct)] object nFlags);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void Delete([In, MarshalAs(UnmanagedType.Interface)] Nokia.MPlatform.MItems.MEnum piItems, [In, Optional, MarshalAs(UnmanagedType.Struct)] object nFlags);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void Abort([In, Optional, MarshalAs(UnmanagedType.Struct)] object nFlags);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void set_AllowReceive([In] bool p0);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern bool QueryCapability([In] int nCapability);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void SetItemStatus([In, MarshalAs(UnmanagedType.Interface)] Nokia.MPlatform.MItems.MEnum pItems, [In, MarshalAs(UnmanagedType.Struct)] object nStatusArray);
        /// <summary>
        /// Takes an optional timeout VARIANT and returns a bool from the COM object. Only the 2X
        /// class and MSyncMLTransferClass declare this method.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern bool FlushEvents([In, Optional, MarshalAs(UnmanagedType.Struct)] object varTimeout);
    }

    /// <summary>
    /// The most complete transfer class. It has everything in MSyncMLTransfer2XClass and also
    /// implements IMTransferInfo2, which contributes Refresh.
    /// </summary>
    [ComImport, ClassInterface(ClassInterfaceType.None), ComSourceInterfaces("Nokia.MPlatform.MEvent.IMEventListener, Nokia.MPlatform.MEvent, Version=2.4.200.0, Culture=neutral, PublicKeyToken=d59a78cea23b0d7e\0\0"), TypeLibType(TypeLibTypeFlags.FCanCreate), Guid("C08A471B-1A52-46E8-B7B6-339C379571A4")]
    public class MSyncMLTransferClass : IMSyncMLTransferInit, MSyncMLTransfer, IMEventListener_Event, Nokia.MPlatform.MTransfer.IMTransferInfo, Nokia.MPlatform.MTransfer.IMTransferInfo2, Nokia.MPlatform.MTransfer.IMTransfer, Nokia.MPlatform.MEvent.IMEventControl
    {
        public virtual extern event IMEventListener_OnEventEventHandler OnEvent;
        extern object Nokia.MPlatform.MTransfer.IMTransferInfo.AcceptedTypes { get; }
        extern Nokia.MPlatform.MItems.MItem Nokia.MPlatform.MTransfer.IMTransferInfo.Configuration { get; }
        extern string Nokia.MPlatform.MTransfer.IMTransferInfo.Name { get; }
        extern string Nokia.MPlatform.MTransfer.IMTransferInfo.Type { get; }
        extern string Nokia.MPlatform.MTransfer.IMTransferInfo.UID { get; }
        extern bool Nokia.MPlatform.MTransfer.IMTransferInfo.AllowReceive { set; }
        /// <summary>
        /// Attribute order differs from the other classes, but DispId(1) and runtime dispatch are
        /// identical.
        /// </summary>
        [DispId(1), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void Init([In, MarshalAs(UnmanagedType.BStr)] string strSerialNumber, [MarshalAs(UnmanagedType.Interface)] Nokia.MPlatform.MItems.MItem piConfig);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern Nokia.MPlatform.MItems.MItem get_Configuration();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string get_Name();
        [return: MarshalAs(UnmanagedType.BStr)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern string get_Type();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string get_UID();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Struct)]
        public virtual extern object get_AcceptedTypes();
        /// <summary>
        /// Declared only on this class. It takes an optional flags VARIANT and returns nothing.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void Refresh([In, Optional, MarshalAs(UnmanagedType.Struct)] object nFlags);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void Send([In, MarshalAs(UnmanagedType.Interface)] Nokia.MPlatform.MItems.MEnum piItems, [In, Optional, MarshalAs(UnmanagedType.Struct)] object nFlags);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern Nokia.MPlatform.MItems.MEnum Enum([In, Optional, MarshalAs(UnmanagedType.Struct)] object nFlags, [In, Optional, MarshalAs(UnmanagedType.Struct)] object piFilterEnum);
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern Nokia.MPlatform.MItems.MEnum Fetch([In, MarshalAs(UnmanagedType.Interface)] Nokia.MPlatform.MItems.MEnum piItems, [In, Optional, MarshalAs(UnmanagedType.Struct)] object nFlags);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void Delete([In, MarshalAs(UnmanagedType.Interface)] Nokia.MPlatform.MItems.MEnum piItems, [In, Optional, MarshalAs(UnmanagedType.Struct)] object nFlags);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void Abort([In, Optional, MarshalAs(UnmanagedType.Struct)] object nFlags);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void set_AllowReceive([In] bool p0);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern bool QueryCapability([In] int nCapability);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void SetItemStatus([In, MarshalAs(UnmanagedType.Interface)] Nokia.MPlatform.MItems.MEnum pItems, [In, MarshalAs(UnmanagedType.Struct)] object nStatusArray);
        /// <summary>
        /// FlushEvents here matches the 2X declaration and is forwarded to the same COM entry
        /// through IMEventControl.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern bool FlushEvents([In, Optional, MarshalAs(UnmanagedType.Struct)] object varTimeout);
    }

    /// <summary>
    /// Creatable enumerator class whose COM object supplies transfer enumerations. It raises events
    /// through the same IMEventListener source as the transfer classes.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None), TypeLibType(TypeLibTypeFlags.FCanCreate), Guid("B0551A7B-80C4-4D7C-A71A-7C0B1BBA8A00"), ComSourceInterfaces("Nokia.MPlatform.MEvent.IMEventListener, Nokia.MPlatform.MEvent, Version=2.4.200.0, Culture=neutral, PublicKeyToken=d59a78cea23b0d7e\0\0"), ComImport]
    public class MSyncMLTransferEnumClass : IMSyncMLTransferEnum, MSyncMLTransferEnum, IMEventListener_Event, Nokia.MPlatform.MTransfer.IMTransferEnum, Nokia.MPlatform.MTransfer.IMTransferEnum2
    {
        public virtual extern event IMEventListener_OnEventEventHandler OnEvent;
        /// <summary>
        /// Takes a configuration item and returns an enumeration from the COM object. GetTransfers2
        /// is the variant that also accepts optional flags.
        /// </summary>
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern Nokia.MPlatform.MItems.MEnum GetTransfers([In, MarshalAs(UnmanagedType.Interface)] Nokia.MPlatform.MItems.MItem piConf);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern bool QueryCapability([In] int nCapability);
        /// <summary>
        /// Same inputs as GetTransfers plus an optional flags VARIANT. It comes from
        /// IMTransferEnum2.
        /// </summary>
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern Nokia.MPlatform.MItems.MEnum GetTransfers2([In, MarshalAs(UnmanagedType.Interface)] Nokia.MPlatform.MItems.MItem piConf, [In, Optional, MarshalAs(UnmanagedType.Struct)] object nFlags);
        /// <summary>
        /// Takes only an optional flags VARIANT. Which pending work it stops is determined by the
        /// COM object.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void Cancel([In, Optional, MarshalAs(UnmanagedType.Struct)] object nFlags);
    }

    /// <summary>
    /// IUnknown-only interface, so it supports vtable calls alone and cannot be reached through
    /// IDispatch. Unlike the classes above, it has no coclass here.
    /// </summary>
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("FD4E6AA1-18C6-4479-B48C-8F8A95E2B3C3")]
    public interface _IMSyncMLCallback
    {
        /// <summary>
        /// The callback pointer is passed as a raw IntPtr, so the runtime neither marshals it nor
        /// manages its reference count. Keeping the pointed-to object alive for as long as the COM
        /// side may use it is left to the caller.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void Init(IntPtr pSyncMLCallbackIF);
    }
}
