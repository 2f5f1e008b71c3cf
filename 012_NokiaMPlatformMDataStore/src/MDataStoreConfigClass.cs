namespace Nokia.MPlatform.MDataStore
{
    using Nokia.MPlatform.MItems;
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Configuration companion object; like the other _IMDataStoreInit classes it is bound to a
    /// store through SetDataStore.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None), Guid("ABE2915B-66DA-4FD2-90D2-AD6DBBE1EAEE"), TypeLibType(TypeLibTypeFlags.FCanCreate), ComImport]
    public class MDataStoreConfigClass : IMDataStoreConfig, MDataStoreConfig, _IMDataStoreInit
    {
        [MethodImpl(MethodImplOptions.InternalCall), DispId(2)]
        public virtual extern void ExtendSchema([In, MarshalAs(UnmanagedType.BStr)] string strClientSchemaXml);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(5)]
        public virtual extern void Analyze([In] int dwFlags);
        /// <summary>
        /// Accepts a single item or an enumeration.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(11)]
        public virtual extern void SetWatchFolders([In, MarshalAs(UnmanagedType.IDispatch)] object piItemOrEnum);
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall), DispId(12)]
        public virtual extern MEnum GetWatchFolders();
        /// <summary>
        /// SetDataStore carries no DispId, so it is reachable only through the vtable and not
        /// through IDispatch late binding; it takes a raw native pointer, not a managed reference.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void SetDataStore([In] IntPtr pDataStore);
    }
}
