namespace Nokia.MPlatform.MDataStore
{
    using Nokia.MPlatform.MEvent;
    using Nokia.MPlatform.MItems;
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// COM coclass wrapper; the runtime creates the native object and every extern member forwards
    /// to it, so signatures, DispIds and marshalling must match the type library exactly.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None), TypeLibType(TypeLibTypeFlags.FCanCreate), Guid("B09A893A-ECB0-4555-B12B-B8FBFC797FD7"), ComSourceInterfaces(typeof(IMEventListener)), ComImport]
    public class MDataStoreClass : IMDataStore, MDataStore, IMEventListener_Event
    {
        /// <summary>
        /// Optional object parameters are passed as VARIANTs; omitted ones go across as missing
        /// values, not null.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(1)]
        public virtual extern void Init([In, Optional, MarshalAs(UnmanagedType.Struct)] object strDataStorePath, [In, Optional, MarshalAs(UnmanagedType.Struct)] object dwFlags, [In, Optional, MarshalAs(UnmanagedType.Struct)] object strApplicationName);
        /// <summary>
        /// Takes a single item or an enumeration of items and returns an IDispatch object, so
        /// callers must cast the result themselves.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(2)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        public virtual extern object Add([In, MarshalAs(UnmanagedType.IDispatch)] object piItemOrEnum, [In, Optional, MarshalAs(UnmanagedType.Struct)] object dwFlags);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(3)]
        public virtual extern void Delete([In, MarshalAs(UnmanagedType.IDispatch)] object piItemOrEnum);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(4)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        public virtual extern object Update([In, MarshalAs(UnmanagedType.IDispatch)] object piItemOrEnum, [In, Optional, MarshalAs(UnmanagedType.Struct)] object dwFlags);
        /// <summary>
        /// Query and ordering are optional VARIANTs; the schema type string is required.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(5)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern MEnum Get([In, MarshalAs(UnmanagedType.BStr)] string bstrSchemaType, [In, Optional, MarshalAs(UnmanagedType.Struct)] object varQuery, [In, Optional, MarshalAs(UnmanagedType.Struct)] object varOrdering);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(6)]
        public virtual extern int GetCount([In, MarshalAs(UnmanagedType.BStr)] string bstrItemType, [In, Optional, MarshalAs(UnmanagedType.Struct)] object varQuery);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(10)]
        public virtual extern void Cancel();
        /// <summary>
        /// Unlike Delete, this variant takes flags and returns an IDispatch result.
        /// </summary>
        [return: MarshalAs(UnmanagedType.IDispatch)]
        [MethodImpl(MethodImplOptions.InternalCall), DispId(11)]
        public virtual extern object Delete2([In, MarshalAs(UnmanagedType.IDispatch)] object piItemOrEnum, [In, Optional, MarshalAs(UnmanagedType.Struct)] object dwFlags);
        /// <summary>
        /// UnInit pairs with Init on the same instance.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(14)]
        public virtual extern void UnInit();
    }
}
