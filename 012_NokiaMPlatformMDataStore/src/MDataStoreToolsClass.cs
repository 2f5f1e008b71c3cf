namespace Nokia.MPlatform.MDataStore
{
    using Nokia.MPlatform.MItems;
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Utility wrapper around the store: type checks, error formatting, query escaping and file
    /// inspection.
    /// </summary>
    [ComImport, TypeLibType(TypeLibTypeFlags.FCanCreate), ClassInterface(ClassInterfaceType.None), Guid("83ABC007-4EF9-43CF-A847-9936AB4368C2")]
    public class MDataStoreToolsClass : IMDataStoreTools, MDataStoreTools, _IMDataStoreInit
    {
        /// <summary>
        /// Marshals as a plain bool; the return value carries no MarshalAs attribute.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(1)]
        public virtual extern bool IsSchemaType([In, MarshalAs(UnmanagedType.Interface)] MItem pItem, [In, MarshalAs(UnmanagedType.BStr)] string strSchemaType);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(2)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string PrettyPrintError([In, MarshalAs(UnmanagedType.BStr)] string strErrorXML);
        /// <summary>
        /// Escapes a value for use inside a query string, so callers should pass raw text through
        /// this, not hand-quote it.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(3)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string QueryStringEscape([In, MarshalAs(UnmanagedType.BStr)] string str);
        [return: MarshalAs(UnmanagedType.BStr)]
        [MethodImpl(MethodImplOptions.InternalCall), DispId(4)]
        public virtual extern string FileHash([In, MarshalAs(UnmanagedType.BStr)] string strFilePath);
        /// <summary>
        /// nTimeout is optional; the bool result reports whether flushing finished.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(5)]
        public virtual extern bool FlushEvents([In, Optional, MarshalAs(UnmanagedType.Struct)] object nTimeout);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(6)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern MEnum FindFileItems([In, MarshalAs(UnmanagedType.BStr)] string strFilePath, [In] int dwFlags);
        /// <summary>
        /// Returns the metadata as an item; vFlags is optional.
        /// </summary>
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall), DispId(7)]
        public virtual extern MItem ReadFileMetadata([In, MarshalAs(UnmanagedType.BStr)] string strFilePath, [In, Optional, MarshalAs(UnmanagedType.Struct)] object vFlags);
        /// <summary>
        /// No DispId, so this call is not available through late binding.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void SetDataStore([In] IntPtr pDataStore);
    }
}
