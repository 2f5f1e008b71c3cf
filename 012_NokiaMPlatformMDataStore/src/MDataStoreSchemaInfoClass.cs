namespace Nokia.MPlatform.MDataStore
{
    using Nokia.MPlatform.MItems;
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Schema inspection wrapper; it must be bound to a store through SetDataStore before use.
    /// </summary>
    [Guid("F3F8AD0F-23FC-4CBE-AD9F-B9052E2EA3B7"), ClassInterface(ClassInterfaceType.None), TypeLibType(TypeLibTypeFlags.FCanCreate), ComImport]
    public class MDataStoreSchemaInfoClass : IMDataStoreSchemaInfo, MDataStoreSchemaInfo, _IMDataStoreInit
    {
        /// <summary>
        /// Returns field properties for one schema type as an enumeration.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(1)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern MEnum GetFieldProperties([In, MarshalAs(UnmanagedType.BStr)] string strSchemaType);
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void SetDataStore([In] IntPtr pDataStore);
    }
}
