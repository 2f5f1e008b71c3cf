namespace Nokia.MPlatform.MDataStore
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Transaction control. Begin, commit and abort go to whichever store this object was bound to
    /// with SetDataStore.
    /// </summary>
    [ComImport, ClassInterface(ClassInterfaceType.None), Guid("350386EA-9A85-4941-B16D-69C77D515726"), TypeLibType(TypeLibTypeFlags.FCanCreate)]
    public class MDataStoreTransactionClass : IMDataStoreTransaction, MDataStoreTransaction, _IMDataStoreInit
    {
        [MethodImpl(MethodImplOptions.InternalCall), DispId(1)]
        public virtual extern void BeginTransaction();
        [MethodImpl(MethodImplOptions.InternalCall), DispId(2)]
        public virtual extern void CommitTransaction();
        [MethodImpl(MethodImplOptions.InternalCall), DispId(3)]
        public virtual extern void AbortTransaction();
        /// <summary>
        /// Returns its result through a ref parameter, not as a return value, so the caller must
        /// pass a variable to receive it.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(4)]
        public virtual extern void IsInTransaction(ref bool pVal);
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void SetDataStore([In] IntPtr pDataStore);
    }
}
