/*
 * Declares the managed view of a set of COM synchronization components: three COM interfaces, a
 * creatable class that exposes events, an event sink, and the enums whose integer codes travel
 * through these calls. The interface methods have no managed body; the runtime forwards each call
 * to the COM object, marshaling strings as BSTRs, objects as VARIANTs and item or enumeration
 * arguments as interface pointers. IMSynchronization takes a data store in Init and a transfer
 * plus an MEnum in PrepareForSynchronize and Synchronize. Events reach managed code through
 * IMEventListener_SinkHelper, which passes each OnEvent to one stored delegate.
 */
namespace Nokia.MPlatform.MSynchronizationService {
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using Nokia.MPlatform.MDataStore;
    using Nokia.MPlatform.MEvent;
    using Nokia.MPlatform.MItems;
    using Nokia.MPlatform.MTransfer;
    
    /// <summary>
    /// The interface derives from IUnknown only, so COM binds its methods by slot position in
    /// declaration order. Reordering, inserting or removing a method here would call the wrong
    /// native slot.
    /// </summary>
    [ComImport, Guid("E9BAAA61-474E-4EC8-876C-3CFE61512DE6"), TypeLibType(TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FOleAutomation), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMClientSync
    {
        /// <summary>
        /// The serial number goes to COM as a BSTR, and the result comes back as a bool.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        bool Init([In(), MarshalAs(UnmanagedType.BStr)] string strSerialNumber);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void StartSync();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void AbortSync();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void Clear();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void ShowConfig();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void ShowLog();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        bool QueryCapability([In()] int nCapability);
    }

    /// <summary>
    /// Dual interface: late-bound callers reach members by the DispId values below, and early-bound
    /// callers reach them by vtable order. Both must stay as declared.
    /// </summary>
    [ComImport, Guid("FC15F77E-43A4-4366-BCC9-BDF8C7BFCEEC"), TypeLibType(TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    public interface IMSingleClickSync
    {
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(1)]
        MEnum GetClients([In(), MarshalAs(UnmanagedType.BStr)] string strSerialNumber);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(2)]
        void StartSync([In(), MarshalAs(UnmanagedType.Interface)] MEnum piClients, [In(), Optional, MarshalAs(UnmanagedType.Struct)] object nFlags);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(3)]
        void AbortSync();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(4)]
        void Clear();
    }

    [ComImport, Guid("DA47883C-5E5E-432A-A2B6-0A994897825D"), TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible)]
    public interface IMSynchronization
    {
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(1)]
        void Init([In(), MarshalAs(UnmanagedType.Interface)] MDataStore piDS, [In(), Optional, MarshalAs(UnmanagedType.Struct)] object nFlags);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(2)]
        MEnum PrepareForSynchronize([In(), MarshalAs(UnmanagedType.Interface)] IMTransfer piTransfer, [In(), MarshalAs(UnmanagedType.Interface)] MEnum piEnum, [In(), Optional, MarshalAs(UnmanagedType.Struct)] object nFlags);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(3)]
        void Synchronize([In(), MarshalAs(UnmanagedType.Interface)] IMTransfer piTransfer, [In(), MarshalAs(UnmanagedType.Interface)] MEnum piEnum, [In(), Optional, MarshalAs(UnmanagedType.Struct)] object nFlags);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(4)]
        void Abort();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(5)]
        MItem GetTransferItem([In(), MarshalAs(UnmanagedType.Interface)] IMTransfer piTransfer);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(6)]
        void SetRemoteItemDelete([In(), MarshalAs(UnmanagedType.Interface)] MItem piItem, [In(), Optional, MarshalAs(UnmanagedType.Struct)] object nMode);
        /// <summary>
        /// Whether items may be received from the transfer (to the PC) in the next Synchronize.
        /// </summary>
        [DispId(7)]
        bool AllowReceive { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] set; }
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(8)]
        int Add([In(), MarshalAs(UnmanagedType.Interface)] MItem piItem, [In(), Optional, MarshalAs(UnmanagedType.Struct)] object piTransferItem, [In(), Optional, MarshalAs(UnmanagedType.Struct)] object nFlags);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(9)]
        [return: MarshalAs(UnmanagedType.Interface)]
        MItem MergeItems([In(), MarshalAs(UnmanagedType.Interface)] MItem piLeftItem, [In(), MarshalAs(UnmanagedType.Interface)] MItem piRightItem, [In()] int nFlags);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(10)]
        [return: MarshalAs(UnmanagedType.Interface)]
        MEnum CreateSyncSubset([In(), MarshalAs(UnmanagedType.Interface)] MItem piTransferItem, [In(), MarshalAs(UnmanagedType.Interface)] MEnum piEnum, [In(), Optional, MarshalAs(UnmanagedType.Struct)] object nFlags);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(11)]
        void SetItemSyncState([In(), MarshalAs(UnmanagedType.Interface)] MItem piTransferItem, [In(), MarshalAs(UnmanagedType.Interface)] MItem piItem, [In()] DateTime dtSync, [In(), Optional, MarshalAs(UnmanagedType.Struct)] object bDelete);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(12)]
        MItem GetTransferItemFromUID([In(), MarshalAs(UnmanagedType.BStr)] string strTransferUID);
    }

    /// <summary>
    /// The 2.x sync service: a plain class (no COM here), the same sync service over the sync stand-in. The event source string is a null-separated list of interfaces
    /// ending in a double null, so the trailing "\0\0" must stay. Each entry must name the
    /// assembly-qualified type exactly or event hookup fails at run time.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None), Guid("8282007E-6F8A-4143-9D2C-D462E76D255C"), TypeLibType(TypeLibTypeFlags.FCanCreate), ComSourceInterfaces("Nokia.MPlatform.MEvent.IMEventListener, Nokia.MPlatform.MEvent, Version=2.4.200.0, Culture=neutral, PublicKeyToken=d59a78cea23b0d7e\0\0")]
    public class M2XServiceClass : MSynchronizationServiceClass, IMSynchronization, M2XService, IMEventListener_Event
    {
    }

    /// <summary>
    /// FHidden keeps the type out of type-library browsing. The class implements IMEventListener so
    /// that COM can call OnEvent on it.
    /// </summary>
    [TypeLibType(TypeLibTypeFlags.FHidden), ClassInterface(ClassInterfaceType.None)]
    public sealed class IMEventListener_SinkHelper : IMEventListener
    {
        // Fields
        public IMEventListener_OnEventEventHandler m_OnEventDelegate;
        /// <summary>
        /// Connection cookie for this sink, zero until something assigns it.
        /// </summary>
        public int m_dwCookie;

        // Methods
        internal IMEventListener_SinkHelper()
        {
            // The constructor is internal, so only code in this assembly can create a sink. It
            // starts with no cookie and no handler.
            this.m_dwCookie = 0;
            this.m_OnEventDelegate = null;
        }

        public void OnEvent(object @event)
        {
            // If no delegate is set, the event is dropped without error instead of throwing.
            if (this.m_OnEventDelegate != null) {
                this.m_OnEventDelegate(@event);
            }
        }
    }

    /// <summary>
    /// The delegate is hidden from COM because only managed code invokes it, through the sink
    /// helper.
    /// </summary>
    [ComVisible(false)]
    public delegate void IMEventListener_OnEventEventHandler([In(), MarshalAs(UnmanagedType.Struct)] object @event);

    /// <summary>
    /// The codes queried through IMClientSync.QueryCapability. Numbering starts at 1, so 0 names no
    /// capability.
    /// </summary>
    public enum EMClientSyncCapability
    {
        EMClientSyncCapability_SupportShowConfig = 1,
        EMClientSyncCapability_SupportShowLog = 2,
        EMClientSyncCapability_Restore = 3,
        EMClientSyncCapability_SyncItem = 4
    }

    /// <summary>
    /// Six names share two values: PCToMC, MClientSyncOut and ECSDToMC are all 1, and MCToPC,
    /// MClientSyncIn and ECSDToPC are all 2. Comparisons treat the aliases as equal. A switch with
    /// cases for two aliases of one value fails to compile.
    /// </summary>
    public enum EMClientSyncDirection
    {
        EMClientSyncDirection_PCToMC = 1,
        EMClientSyncDirection_MCToPC = 2,
        MClientSyncOut = EMClientSyncDirection_PCToMC,
        MClientSyncIn = EMClientSyncDirection_MCToPC,
        ECSDToMC = EMClientSyncDirection_PCToMC,
        ECSDToPC = EMClientSyncDirection_MCToPC
    }

    /// <summary>
    /// Like the other enums here, it starts at 1, so default(EMClientSyncEventType), which is 0,
    /// matches no member.
    /// </summary>
    public enum EMClientSyncEventType
    {
        EMClientSyncEventType_Completed = 1,
        EMClientSyncEventType_Progress = 2,
        EMClientSyncEventType_Error = 3,
        EMClientSyncEventType_Aborted = 4,
        EMClientSyncEventType_Log = 5
    }

    /// <summary>
    /// Per-item result codes, 1 through 5. A value of 0 names no status.
    /// </summary>
    public enum EMClientSyncStatus
    {
        EMClientSyncStatus_Added = 1,
        EMClientSyncStatus_Updated = 2,
        EMClientSyncStatus_Ignored = 3,
        EMClientSyncStatus_Deleted = 4,
        EMClientSyncStatus_Error = 5
    }

    /// <summary>
    /// Codes 1 to 8. Only Supported (1) reports a usable state, and the rest name the side or
    /// subsystem that is missing or outdated.
    /// </summary>
    public enum EMClientSyncSupportState
    {
        EMClientSyncSupportState_Supported = 1,
        EMClientSyncSupportState_DeviceOldSWVersion = 2,
        EMClientSyncSupportState_DeviceSWMissing = 3,
        EMClientSyncSupportState_PCOldSWVersion = 4,
        EMClientSyncSupportState_PCSWMissing = 5,
        EMClientSyncSupportState_SubsystemFailure = 6,
        EMClientSyncSupportState_RequiresConfiguration = 7,
        EMClientSyncSupportState_NotInitialized = 8
    }

    /// <summary>
    /// Values that can be boxed for the nMode VARIANT of IMSynchronization.SetRemoteItemDelete.
    /// </summary>
    public enum EMRemoteItemDeleteMode
    {
        EMRemoteItemDeleteMode_NoDelete = 1,
        EMRemoteItemDeleteMode_HardDelete = 2,
        EMRemoteItemDeleteMode_SoftDelete = 3,
        EMRemoteItemDeleteMode_Flush = 4
    }

    /// <summary>
    /// Mirrors the first four codes of EMClientSyncEventType (1 to 4) but has no Log entry.
    /// </summary>
    public enum EMSingleClickSyncEventType
    {
        EMSingleClickSyncEventType_Completed = 1,
        EMSingleClickSyncEventType_Progress = 2,
        EMSingleClickSyncEventType_Error = 3,
        EMSingleClickSyncEventType_Aborted = 4
    }

    /// <summary>
    /// A single flag value of 1. Any other bit set here names nothing.
    /// </summary>
    public enum EMSingleClickSyncInitFlags
    {
        EMSingleClickSyncInitFlags_Asynchronous = 1
    }

    /// <summary>
    /// The codes run continuously from 1 to 18; the hex literals 0x10, 0x11 and 0x12 are 16, 17 and
    /// 18. PC-side item events are 7 to 11 and transfer-side item events are 12 to 16.
    /// </summary>
    public enum EMSyncEventType
    {
        EMSyncEventType_Completed = 1,
        EMSyncEventType_Progress = 2,
        EMSyncEventType_Error = 3,
        EMSyncEventType_Aborted = 4,
        EMSyncEventType_QueryRemoteItemDelete = 5,
        EMSyncEventType_FlushRemoteItemDelete = 6,
        EMSyncEventType_ItemAddedPC = 7,
        EMSyncEventType_ItemUpdatedPC = 8,
        EMSyncEventType_ItemDeletedPC = 9,
        EMSyncEventType_ItemIgnoredPC = 10,
        EMSyncEventType_ItemErrorPC = 11,
        EMSyncEventType_ItemAddedTransfer = 12,
        EMSyncEventType_ItemUpdatedTransfer = 13,
        EMSyncEventType_ItemDeletedTransfer = 14,
        EMSyncEventType_ItemIgnoredTransfer = 15,
        EMSyncEventType_ItemErrorTransfer = 0x10,
        EMSyncEventType_ConnectionBusy = 0x11,
        EMSyncEventType_UserInteractionNeeded = 0x12
    }

    /// <summary>
    /// Each value is a distinct bit, so values can be OR'd into one nFlags argument. For example,
    /// Asyncronous | PreserveRemoteItems gives 1 | 4 = 5. The enum lacks [Flags], so ToString on
    /// that combination prints "5" rather than the member names.
    /// </summary>
    public enum EMSynchronizeFlags
    {
        EMSynchronizeFlags_Asyncronous = 1,
        EMSynchronizeFlags_UseSetRemoteItemDelete = 2,
        EMSynchronizeFlags_PreserveRemoteItems = 4,
        EMSynchronizeFlags_NewCaptured = 8,
        EMSynchronizeFlags_UpdateTransferItemLinks = 0x10,
        EMSynchronizeFlags_UseDataStoreBatcher = 0x20
    }
}
