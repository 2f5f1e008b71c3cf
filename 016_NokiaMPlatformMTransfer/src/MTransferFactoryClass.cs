namespace Nokia.MPlatform.MTransfer
{
    using Nokia.MPlatform.MItems;
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// The runtime creates the COM object behind this class, and the class has no managed code of
    /// its own. ClassInterfaceType.None means callers must go through the implemented interfaces.
    /// Events are raised through IMEventListener_Event.
    /// </summary>
    [ComImport, Guid("65DE03EA-179B-4C38-8601-D46F23A99AB0"), TypeLibType(TypeLibTypeFlags.FCanCreate), ClassInterface(ClassInterfaceType.None), ComSourceInterfaces("Nokia.MPlatform.MEvent.IMEventListener, Nokia.MPlatform.MEvent, Version=2.4.200.0, Culture=neutral, PublicKeyToken=d59a78cea23b0d7e\0\0")]
    public class MTransferFactoryClass : IMTransferFactory, MTransferFactory, IMEventListener_Event
    {
        /// <summary>
        /// The call is forwarded to the component by DispId 2. If nFlags is omitted, it reaches the
        /// component as a missing argument rather than as zero.
        /// </summary>
        [DispId(2), MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Cancel([Optional, MarshalAs(UnmanagedType.Struct), In] object nFlags);
        /// <summary>
        /// piConfig carries the config-namespace keys used to select transfers. The returned
        /// enumeration comes from the component, and the dispatch goes by DispId 1.
        /// </summary>
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall), DispId(1)]
        public virtual extern MEnum GetTransfers([In, MarshalAs(UnmanagedType.Interface)] MItem piConfig, [MarshalAs(UnmanagedType.Struct), Optional, In] object nFlags);
    }
}
