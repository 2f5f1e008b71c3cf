/*
 * Answers the deleted-items interface without keeping any deleted items: every query, restore and
 * purge call ignores its arguments and returns a new, empty enumeration. None of these calls goes
 * through the engine, so they succeed even before Init. Store is set by
 * MDataStoreClass.DeleteControl or by SetDataStore.
 */
namespace Nokia.MPlatform.MDataStore
{
    using Nokia.MPlatform.MItems;
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [ClassInterface(ClassInterfaceType.None), Guid("524028C1-6E05-4B39-8751-DB084A160C1E"), TypeLibType(TypeLibTypeFlags.FCanCreate)]
    public class MDataStoreDeleteControlClass : IMDataStoreDeleteControl, MDataStoreDeleteControl, _IMDataStoreInit
    {
        internal MDataStoreClass Store;

        [DispId(1)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual MEnum GetDeletedItems([In, MarshalAs(UnmanagedType.BStr)] string bstrSchemaType, [In, Optional, MarshalAs(UnmanagedType.Struct)] object varQuery, [In, Optional, MarshalAs(UnmanagedType.Struct)] object varOrdering)
        {
            // The stand-in store deletes for good, so no deleted items are kept.
            return new MEnumClass();
        }
        [return: MarshalAs(UnmanagedType.IDispatch)]
        [DispId(2)]
        public virtual object Restore([In, MarshalAs(UnmanagedType.IDispatch)] object piItemOrEnum, [In, Optional, MarshalAs(UnmanagedType.Struct)] object dwFlags)
        {
            // A fresh enumeration on each call, so two results are never the same object, and
            // adding to one does not change another.
            return new MEnumClass();
        }
        [DispId(3)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        public virtual object RestoreAll()
        {
            return new MEnumClass();
        }
        [return: MarshalAs(UnmanagedType.IDispatch)]
        [DispId(4)]
        public virtual object Purge([In, MarshalAs(UnmanagedType.IDispatch)] object piItemOrEnum, [In, Optional, MarshalAs(UnmanagedType.Struct)] object dwFlags)
        {
            return new MEnumClass();
        }
        [DispId(5)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        public virtual object PurgeAll()
        {
            return new MEnumClass();
        }
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(6)]
        public virtual MEnum GetDeletedItemIds([In, MarshalAs(UnmanagedType.BStr)] string bstrSchemaType, [In, MarshalAs(UnmanagedType.Struct)] object dwFlags, [In, Optional, MarshalAs(UnmanagedType.Struct)] object FromDate, [In, Optional, MarshalAs(UnmanagedType.Struct)] object ToDate)
        {
            return new MEnumClass();
        }
        /// <summary>
        /// Expects a pointer made by GCHandle.ToIntPtr for a handle whose target is an
        /// MDataStoreClass; any other target fails the cast.
        /// </summary>
        public virtual void SetDataStore([In] IntPtr pDataStore)
        {
            Store = (MDataStoreClass)GCHandle.FromIntPtr(pDataStore).Target;
        }
    }
}
