namespace Nokia.MPlatform.MDataStore
{
    using Nokia.MPlatform.MItems;
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Deleted-item management; restoring and purging work on items already removed through Delete.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None), Guid("524028C1-6E05-4B39-8751-DB084A160C1E"), TypeLibType(TypeLibTypeFlags.FCanCreate), ComImport]
    public class MDataStoreDeleteControlClass : IMDataStoreDeleteControl, MDataStoreDeleteControl, _IMDataStoreInit
    {
        [MethodImpl(MethodImplOptions.InternalCall), DispId(1)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern MEnum GetDeletedItems([In, MarshalAs(UnmanagedType.BStr)] string bstrSchemaType, [In, Optional, MarshalAs(UnmanagedType.Struct)] object varQuery, [In, Optional, MarshalAs(UnmanagedType.Struct)] object varOrdering);
        /// <summary>
        /// Like Add and Update, takes a single item or an enumeration and returns an IDispatch
        /// result.
        /// </summary>
        [return: MarshalAs(UnmanagedType.IDispatch)]
        [MethodImpl(MethodImplOptions.InternalCall), DispId(2)]
        public virtual extern object Restore([In, MarshalAs(UnmanagedType.IDispatch)] object piItemOrEnum, [In, Optional, MarshalAs(UnmanagedType.Struct)] object dwFlags);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(3)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        public virtual extern object RestoreAll();
        [return: MarshalAs(UnmanagedType.IDispatch)]
        [MethodImpl(MethodImplOptions.InternalCall), DispId(4)]
        public virtual extern object Purge([In, MarshalAs(UnmanagedType.IDispatch)] object piItemOrEnum, [In, Optional, MarshalAs(UnmanagedType.Struct)] object dwFlags);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(5)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        public virtual extern object PurgeAll();
        /// <summary>
        /// Here dwFlags has no Optional attribute and must be supplied; only the date range bounds
        /// may be omitted.
        /// </summary>
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall), DispId(6)]
        public virtual extern MEnum GetDeletedItemIds([In, MarshalAs(UnmanagedType.BStr)] string bstrSchemaType, [In, MarshalAs(UnmanagedType.Struct)] object dwFlags, [In, Optional, MarshalAs(UnmanagedType.Struct)] object FromDate, [In, Optional, MarshalAs(UnmanagedType.Struct)] object ToDate);
        /// <summary>
        /// No DispId, so this call is not available through late binding.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void SetDataStore([In] IntPtr pDataStore);
    }
}
