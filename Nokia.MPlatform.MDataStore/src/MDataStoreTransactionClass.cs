/*
 * Forwards begin, commit, abort and the in-transaction query to the engine of the bound store.
 * Each call throws through CheckedEngine when that store is not initialized, and Store must first
 * be set by MDataStoreClass.Transaction or by SetDataStore.
 */
namespace Nokia.MPlatform.MDataStore
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [ClassInterface(ClassInterfaceType.None), Guid("350386EA-9A85-4941-B16D-69C77D515726"), TypeLibType(TypeLibTypeFlags.FCanCreate)]
    public class MDataStoreTransactionClass : IMDataStoreTransaction, MDataStoreTransaction, _IMDataStoreInit
    {
        internal MDataStoreClass Store;

        [DispId(1)]
        public virtual void BeginTransaction()
        {
            Store.CheckedEngine.BeginTransaction();
        }
        [DispId(2)]
        public virtual void CommitTransaction()
        {
            Store.CheckedEngine.CommitTransaction();
        }
        [DispId(3)]
        public virtual void AbortTransaction()
        {
            Store.CheckedEngine.AbortTransaction();
        }
        [DispId(4)]
        public virtual void IsInTransaction(ref bool pVal)
        {
            // The state comes back through the ref argument rather than a return value, matching
            // the COM signature.
            pVal = Store.CheckedEngine.IsInTransaction;
        }
        public virtual void SetDataStore([In] IntPtr pDataStore)
        {
            Store = (MDataStoreClass)GCHandle.FromIntPtr(pDataStore).Target;
        }
    }
}
