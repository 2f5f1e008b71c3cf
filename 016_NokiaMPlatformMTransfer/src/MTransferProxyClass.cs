namespace Nokia.MPlatform.MTransfer
{
    using Nokia.MPlatform.MItems;
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Like the factory, this class is only a handle on a COM object. Its members are reached
    /// through IMTransfer, IMTransferInfo and IMTransferProxy, and device and progress events
    /// arrive through IMEventListener_Event.
    /// </summary>
    [ComImport, ComSourceInterfaces("Nokia.MPlatform.MEvent.IMEventListener, Nokia.MPlatform.MEvent, Version=2.4.200.0, Culture=neutral, PublicKeyToken=d59a78cea23b0d7e\0\0"), ClassInterface(ClassInterfaceType.None), Guid("40620A2A-AA07-49AA-AA81-8079C7062966"), TypeLibType(TypeLibTypeFlags.FCanCreate)]
    public class MTransferProxyClass : IMTransferProxy, MTransferProxy, IMEventListener_Event, IMTransfer, IMTransferInfo
    {
        /// <summary>
        /// Both arguments are optional. When one is omitted, it is passed as missing, not as null
        /// or zero.
        /// </summary>
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern MEnum Enum([In, MarshalAs(UnmanagedType.Struct), Optional] object nFlags, [Optional, MarshalAs(UnmanagedType.Struct), In] object piFilterEnum);
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Abort([In, MarshalAs(UnmanagedType.Struct), Optional] object nFlags);
        /// <summary>
        /// Returns a new enumeration of the fetched items. The piItems collection passed in is a
        /// separate object.
        /// </summary>
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern MEnum Fetch([In, MarshalAs(UnmanagedType.Interface)] MEnum piItems, [Optional, MarshalAs(UnmanagedType.Struct), In] object nFlags);
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Delete([In, MarshalAs(UnmanagedType.Interface)] MEnum piItems, [MarshalAs(UnmanagedType.Struct), In, Optional] object nFlags);
        /// <summary>
        /// nCapability is passed as a plain int, with no check on this side.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern bool QueryCapability([In] int nCapability);
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Send([MarshalAs(UnmanagedType.Interface), In] MEnum piItems, [MarshalAs(UnmanagedType.Struct), In, Optional] object nFlags);
        /// <summary>
        /// nStatusArray is marshalled as a VARIANT and, unlike the other arguments, is required.
        /// Its entries are applied to the items in pItems.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void SetItemStatus([MarshalAs(UnmanagedType.Interface), In] MEnum pItems, [In, MarshalAs(UnmanagedType.Struct)] object nStatusArray);
    }
}
