/*
 * Declares the COM interop surface for a transfer component. A sink helper forwards native
 * listener callbacks to a .NET delegate. Several COM-imported interfaces send, enumerate, fetch
 * and delete items passed as MEnum collections, list transfers for a configuration item, refresh
 * transfer info, and load or save item enumerations as XML. The integer enums supply the values
 * passed through the VARIANT-typed nFlags parameters and the int capability queries. None of the
 * interface methods has a managed body, so every call goes straight to the native object.
 */
namespace Nokia.MPlatform.MTransfer
{
    
    /// <summary>
    /// Its signature matches IMEventListener.OnEvent, so the sink can hand the event VARIANT on
    /// unchanged. ComVisible(false) keeps this delegate type out of what COM clients can see.
    /// </summary>
    [global::System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate void IMEventListener_OnEventEventHandler([global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute( global::System.Runtime.InteropServices.UnmanagedType.Struct)] object @event);
    
    /// <summary>
    /// ClassInterfaceType.None stops a class interface from being generated, so COM callers reach
    /// this object only through IMEventListener. FHidden hides it from type library browsers.
    /// </summary>
    [global::System.Runtime.InteropServices.ClassInterfaceAttribute(global::System.Runtime.InteropServices.ClassInterfaceType.None)]
    [global::System.Runtime.InteropServices.TypeLibTypeAttribute(global::System.Runtime.InteropServices.TypeLibTypeFlags.FHidden)]
    public sealed class IMEventListener_SinkHelper : global::Nokia.MPlatform.MEvent.IMEventListener
    {
        /// <summary>
        /// Left public so that code registering the sink can assign handlers. While it is null,
        /// OnEvent drops incoming events silently.
        /// </summary>
        public global::Nokia.MPlatform.MTransfer.IMEventListener_OnEventEventHandler m_OnEventDelegate;
        
        /// <summary>
        /// Integer cookie held alongside the delegate; the constructor sets it to zero, and nothing
        /// in this class reads or changes it afterwards.
        /// </summary>
        public int m_dwCookie;
        
        /// <summary>
        /// Invokes the assigned delegate with the event object as received; a multicast delegate
        /// runs each handler in turn. An exception thrown by a handler propagates back to the
        /// native caller, where the runtime turns it into a failure HRESULT.
        /// </summary>
        public void OnEvent([global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute( global::System.Runtime.InteropServices.UnmanagedType.Struct)] object @event)
        {
            if ((this.m_OnEventDelegate != null))
            {
                this.m_OnEventDelegate(@event);
                return;
            }
        }
        
        /// <summary>
        /// Internal, so only code in the same assembly can create sinks. Both fields start at their
        /// empty values until the creator fills them in.
        /// </summary>
        internal IMEventListener_SinkHelper()
        {
            this.m_dwCookie = 0;
            this.m_OnEventDelegate = null;
        }
    }
    
    /// <summary>
    /// IUnknown-based ComImport interface: calls are dispatched through the vtable in declaration
    /// order. Reordering, inserting or removing methods makes calls land on the wrong native entry.
    /// Under the default HRESULT translation, a failing native call surfaces as a COMException, and
    /// the declared return value maps to the native out/retval parameter.
    /// </summary>
    [global::System.Runtime.InteropServices.ComImportAttribute()]
    [global::System.Runtime.InteropServices.InterfaceTypeAttribute(global::System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    [global::System.Runtime.InteropServices.GuidAttribute("CF929096-292B-42FD-8DB3-17A106168211")]
    [global::System.Runtime.InteropServices.TypeLibTypeAttribute(((short)(384)))]
    public interface IMTransfer
    {
        
        /// <summary>
        /// The items to send arrive as an MEnum. nFlags is an optional VARIANT, so a caller may
        /// omit it, and the interop layer then passes a missing value rather than zero.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Send([global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute( global::System.Runtime.InteropServices.UnmanagedType.Interface)] global::Nokia.MPlatform.MItems.MEnum piItems, [global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.OptionalAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Struct)] object nFlags);
        
        /// <summary>
        /// Both arguments are optional VARIANTs. The filter is passed untyped as a VARIANT rather
        /// than as an interface, so any type check on it happens on the native side.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
        global::Nokia.MPlatform.MItems.MEnum Enum([global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.OptionalAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute( global::System.Runtime.InteropServices.UnmanagedType.Struct)] object nFlags, [global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.OptionalAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute( global::System.Runtime.InteropServices.UnmanagedType.Struct)] object piFilterEnum);
        
        /// <summary>
        /// Takes the items to fetch as an MEnum and returns the fetched items as a new MEnum. The
        /// EMTransferFetchFlags values (1 and 2) are distinct bits.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
        global::Nokia.MPlatform.MItems.MEnum Fetch([global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute( global::System.Runtime.InteropServices.UnmanagedType.Interface)] global::Nokia.MPlatform.MItems.MEnum piItems, [global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.OptionalAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Struct)] object nFlags);
        
        /// <summary>
        /// Same shape as Send: an item enumeration plus optional flags, with no result. Failure is
        /// reported only by exception.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Delete([global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute( global::System.Runtime.InteropServices.UnmanagedType.Interface)] global::Nokia.MPlatform.MItems.MEnum piItems, [global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.OptionalAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Struct)] object nFlags);
        
        /// <summary>
        /// Takes only the optional flags VARIANT, so it identifies no particular operation through
        /// its arguments.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Abort([global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.OptionalAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Struct)] object nFlags);
        
        /// <summary>
        /// Takes a plain int, so EMTransferCapability members must be cast, for example
        /// (int)EMTransferCapability.EMTransferCapability_Delete, which passes 4.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        bool QueryCapability([global::System.Runtime.InteropServices.InAttribute()] int nCapability);
        
        /// <summary>
        /// Unlike the other nFlags parameters, nStatusArray is not optional; it travels as a single
        /// VARIANT whose contents are not checked on the managed side.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void SetItemStatus([global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute( global::System.Runtime.InteropServices.UnmanagedType.Interface)] global::Nokia.MPlatform.MItems.MEnum pItems, [global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute( global::System.Runtime.InteropServices.UnmanagedType.Struct)] object nStatusArray);
    }
    
    /// <summary>
    /// A separate vtable interface with its own GUID; casting a native object to it performs a
    /// QueryInterface, which fails with an InvalidCastException if the object does not implement
    /// it.
    /// </summary>
    [global::System.Runtime.InteropServices.ComImportAttribute()]
    [global::System.Runtime.InteropServices.InterfaceTypeAttribute(global::System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    [global::System.Runtime.InteropServices.TypeLibTypeAttribute(((short)(384)))]
    [global::System.Runtime.InteropServices.GuidAttribute("B1F2D683-07DE-4918-8891-4FAF83EFD74C")]
    public interface IMTransferEnum
    {
        
        /// <summary>
        /// Returns the transfers for the configuration item piConf as an MEnum. This version has no
        /// flags argument.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
        global::Nokia.MPlatform.MItems.MEnum GetTransfers([global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute( global::System.Runtime.InteropServices.UnmanagedType.Interface)] global::Nokia.MPlatform.MItems.MItem piConf);
        
        /// <summary>
        /// Same int-in, bool-out shape as IMTransfer.QueryCapability. The EMTransferEnumCapability
        /// values are the ones in the 1 to 4 range.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        bool QueryCapability([global::System.Runtime.InteropServices.InAttribute()] int nCapability);
    }
    
    /// <summary>
    /// Not derived from IMTransferEnum. Code needing GetTransfers2 or Cancel must query this
    /// interface separately.
    /// </summary>
    [global::System.Runtime.InteropServices.ComImportAttribute()]
    [global::System.Runtime.InteropServices.InterfaceTypeAttribute(global::System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    [global::System.Runtime.InteropServices.TypeLibTypeAttribute(((short)(384)))]
    [global::System.Runtime.InteropServices.GuidAttribute("4533C3AD-412C-468C-8F3A-08E744107925")]
    public interface IMTransferEnum2
    {
        
        /// <summary>
        /// Adds an optional flags VARIANT to the GetTransfers call of IMTransferEnum.
        /// EMGetTransfersFlags values 1 and 2 are separate bits, so both together make 3.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
        global::Nokia.MPlatform.MItems.MEnum GetTransfers2([global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Interface)] global::Nokia.MPlatform.MItems.MItem piConf, [global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.OptionalAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute( global::System.Runtime.InteropServices.UnmanagedType.Struct)] object nFlags);
        
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Cancel([global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.OptionalAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Struct)] object nFlags);
    }
    
    /// <summary>
    /// Without an InterfaceTypeAttribute this interface defaults to dual. The DispIds allow
    /// late-bound IDispatch calls besides vtable calls, and changing them breaks late-bound
    /// callers.
    /// </summary>
    [global::System.Runtime.InteropServices.ComImportAttribute()]
    [global::System.Runtime.InteropServices.TypeLibTypeAttribute(((short)(4288)))]
    [global::System.Runtime.InteropServices.GuidAttribute("AFC9A1F2-DF2C-4931-93E4-7F4C7414E587")]
    public interface IMTransferFactory
    {
        
        /// <summary>
        /// Dispatch ID 1. It takes an optional flags VARIANT alongside the configuration item.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispIdAttribute(1)]
        [return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
        global::Nokia.MPlatform.MItems.MEnum GetTransfers([global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute( global::System.Runtime.InteropServices.UnmanagedType.Interface)] global::Nokia.MPlatform.MItems.MItem piConfig, [global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.OptionalAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute( global::System.Runtime.InteropServices.UnmanagedType.Struct)] object nFlags);
        
        /// <summary>
        /// Dispatch ID 2.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispIdAttribute(2)]
        void Cancel([global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.OptionalAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute( global::System.Runtime.InteropServices.UnmanagedType.Struct)] object nFlags);
    }
    
    /// <summary>
    /// Holds a single vtable method, so its layout is just IUnknown plus Refresh.
    /// </summary>
    [global::System.Runtime.InteropServices.ComImportAttribute()]
    [global::System.Runtime.InteropServices.InterfaceTypeAttribute(global::System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    [global::System.Runtime.InteropServices.TypeLibTypeAttribute(((short)(384)))]
    [global::System.Runtime.InteropServices.GuidAttribute("FE1E9C8A-8475-48CA-92E9-DFC96EF60A05")]
    public interface IMTransferInfo2
    {
        
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Refresh([global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.OptionalAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute( global::System.Runtime.InteropServices.UnmanagedType.Struct)] object nFlags);
    }
    
    /// <summary>
    /// Also dual by default, with fixed DispIds 1 and 2 for Load and Save.
    /// </summary>
    [global::System.Runtime.InteropServices.ComImportAttribute()]
    [global::System.Runtime.InteropServices.TypeLibTypeAttribute(((short)(4288)))]
    [global::System.Runtime.InteropServices.GuidAttribute("35F0538B-924D-4BDC-ABAF-4E8BAADA8F22")]
    public interface IMXMLSerializer
    {
        
        /// <summary>
        /// varXML is a VARIANT, so the managed side does not restrict what is passed in. The result
        /// comes back as an item enumeration.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispIdAttribute(1)]
        [return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
        global::Nokia.MPlatform.MItems.MEnum Load([global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute( global::System.Runtime.InteropServices.UnmanagedType.Struct)] object varXML, [global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.OptionalAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute( global::System.Runtime.InteropServices.UnmanagedType.Struct)] object nFlags);
        
        /// <summary>
        /// Returns a VARIANT, so callers receive object and must test its runtime type before
        /// casting. filterNamespaces and nFlags may both be omitted.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispIdAttribute(2)]
        [return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Struct)]
        object Save([global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute( global::System.Runtime.InteropServices.UnmanagedType.Interface)] global::Nokia.MPlatform.MItems.MEnum piEnum, [global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.OptionalAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute( global::System.Runtime.InteropServices.UnmanagedType.Struct)] object filterNamespaces, [global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.OptionalAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute( global::System.Runtime.InteropServices.UnmanagedType.Struct)] object nFlags);
    }
    
    /// <summary>
    /// Each upper-case alias shares the value of a prefixed member; for example, METHOD_FETCH
    /// equals EMTransferMethod_Fetch, which is 3. With duplicate values, ToString or Enum.GetName
    /// may return either name. No member of any enum here is zero, so default(T) names no member.
    /// </summary>
    public enum EMTransferMethod
    {
        EMTransferMethod_Send = 1,
        EMTransferMethod_Enum = 2,
        EMTransferMethod_Fetch = 3,
        EMTransferMethod_Delete = 4,
        EMTransferMethod_SetItemStatus = 5,
        /// <summary>
        /// SetItemStatus (5) has no alias, so METHOD_ names cover only values 1 through 4.
        /// </summary>
        METHOD_SEND = EMTransferMethod_Send,
        METHOD_ENUM = EMTransferMethod_Enum,
        METHOD_FETCH = EMTransferMethod_Fetch,
        METHOD_DELETE = EMTransferMethod_Delete,
    }
    
    /// <summary>
    /// 16777216 is 2^24, a single bit above every value of the other enums in this namespace.
    /// OR-ing it with them therefore never collides, for example 16777216 | 1 = 16777217.
    /// </summary>
    public enum EMTransferFlags
    {
        EMTransfer_Asynchronous = 16777216,
    }
    
    /// <summary>
    /// There is no [Flags] attribute, so ToString on the combined value 3 yields the text "3"
    /// rather than both names.
    /// </summary>
    public enum EMGetTransfersFlags
    {
        EMGetTransfersFlags_ReturnFailedTransfers = 1,
        EMGetTransfersFlags_DoNotInitialize = 2,
    }
    
    /// <summary>
    /// Holds one bit, value 1.
    /// </summary>
    public enum EMXMLSerializerSaveFlags
    {
        EMXMLSerializerSaveFlags_SaveAsDOMDocument = 1,
    }
    
    public enum EMTransferFetchFlags
    {
        EMTransferFetch_NoFiles = 1,
        EMTransferFetch_Thumbnail = 2,
    }
    
    /// <summary>
    /// Bits 1 and 2. This set shares value 1 with many other enums here, so the type of a flag must
    /// be known before it is read.
    /// </summary>
    public enum EMTransferSendFlags
    {
        EMTransferSend_UseSetItemStatus = 1,
        EMTransferSend_NewCaptured = 2,
    }
    
    /// <summary>
    /// Eight distinct powers of two from 1 to 128, so any mix fits in one byte; for example,
    /// Changed | Deleted = 6. Without [Flags], ToString on 6 prints "6".
    /// </summary>
    public enum EMTransferEnumFlags
    {
        EMTransferEnum_GUIDAndDate = 1,
        EMTransferEnum_Changed = 2,
        EMTransferEnum_Deleted = 4,
        EMTransferEnum_Acquired = 8,
        EMTransferEnum_Folders = 16,
        EMTransferEnum_FoldersOnly = 32,
        EMTransferEnum_NonRecursive = 64,
        EMTransferEnum_DefaultFolders = 128,
    }
    
    /// <summary>
    /// These are sequential identifiers, not bits: 1 | 2 = 3, which equals UnsubscribedGrouping, so
    /// OR-ing them yields another member rather than a set.
    /// </summary>
    public enum EMTransferEnumCapability
    {
        EMTransferEnumCapability_DynamicConnections = 1,
        EMTransferEnumCapability_Asynchronous = 2,
        EMTransferEnumCapability_UnsubscribedGrouping = 3,
        EMTransferEnumCapability_SortBySubscriptionStatus = 4,
    }
    
    /// <summary>
    /// Sequential codes from 1 to 4, each naming one comparison, not combinable bits.
    /// </summary>
    public enum EMTransferEnumFilterOperators
    {
        EMTransferEnumFilterOperator_Equal = 1,
        EMTransferEnumFilterOperator_NotEqual = 2,
        EMTransferEnumFilterOperator_LessThan = 3,
        EMTransferEnumFilterOperator_GreaterThan = 4,
    }
    
    /// <summary>
    /// Three exclusive modes numbered 1 to 3.
    /// </summary>
    public enum EMItemDeleteMode
    {
        EMItemDeleteMode_NoDelete = 1,
        EMItemDeleteMode_HardDelete = 2,
        EMItemDeleteMode_SoftDelete = 3,
    }
    
    /// <summary>
    /// Identifiers for QueryCapability, queried one at a time. The aliases reuse 3, 4 and 7, while
    /// CAPABILITY_FETCH (10) and CAPABILITY_CREATE_ADDRESS_BOOK (11) continue past RemoteID (9) as
    /// new values rather than aliases.
    /// </summary>
    public enum EMTransferCapability
    {
        EMTransferCapability_Asynchronous = 1,
        EMTransferCapability_ActiveServer = 2,
        EMTransferCapability_EnumAndFetch = 3,
        EMTransferCapability_Delete = 4,
        EMTransferCapability_SetItemStatus = 5,
        EMTransferCapability_EnumFiltering = 6,
        EMTransferCapability_ModifyAcceptedTypes = 7,
        EMTransferCapability_PersistentGUID = 8,
        EMTransferCapability_RemoteID = 9,
        CAPABILITY_ENUM = EMTransferCapability_EnumAndFetch,
        CAPABILITY_DELETE = EMTransferCapability_Delete,
        CAPABILITY_MIME = EMTransferCapability_ModifyAcceptedTypes,
        CAPABILITY_FETCH = 10,
        CAPABILITY_CREATE_ADDRESS_BOOK = 11,
    }
    
    /// <summary>
    /// ET_ITEMSTATUSUPDATE (10) is a new value, not an alias, while the other ET_ names repeat 1,
    /// 2, 3 and 5. A switch over this type that lists both a member and its alias gives a duplicate
    /// case label.
    /// </summary>
    public enum EMTransferEventType
    {
        EMTransferEventType_Completed = 1,
        EMTransferEventType_Progress = 2,
        EMTransferEventType_Error = 3,
        EMTransferEventType_Aborted = 4,
        EMTransferEventType_ItemSent = 5,
        EMTransferEventType_ItemReceived = 6,
        EMTransferEventType_ItemDeleted = 7,
        EMTransferEventType_ConnectionBusy = 8,
        EMTransferEventType_UserInteractionNeeded = 9,
        ET_COMPLETE = EMTransferEventType_Completed,
        ET_PROGRESS = EMTransferEventType_Progress,
        ET_ERROR = EMTransferEventType_Error,
        ET_ITEMSENT = EMTransferEventType_ItemSent,
        ET_ITEMSTATUSUPDATE = 10,
    }
    
    /// <summary>
    /// A single member, value 1.
    /// </summary>
    public enum EMTransferFactoryEventType
    {
        EMTransferFactoryEventType_UserInteractionNeeded = 1,
    }
    
    /// <summary>
    /// STATUS_SUCCESS and STATUS_FAILURE equal 1 and 2. Updated (3) and Ignored (4) have no short
    /// aliases.
    /// </summary>
    public enum EMItemStatus
    {
        EMItemStatus_Success = 1,
        EMItemStatus_Error = 2,
        EMItemStatus_Updated = 3,
        EMItemStatus_Ignored = 4,
        STATUS_SUCCESS = EMItemStatus_Success,
        STATUS_FAILURE = EMItemStatus_Error,
    }
    
    /// <summary>
    /// Three device event codes, 1 to 3, each standing alone.
    /// </summary>
    public enum EMTransferDeviceEvent
    {
        EMTransferDeviceEvent_Connected = 1,
        EMTransferDeviceEvent_Disconnected = 2,
        EMTransferDeviceEvent_Reset = 3,
    }
}
