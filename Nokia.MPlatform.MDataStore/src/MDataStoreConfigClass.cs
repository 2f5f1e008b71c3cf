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
    [ClassInterface(ClassInterfaceType.None), Guid("ABE2915B-66DA-4FD2-90D2-AD6DBBE1EAEE"), TypeLibType(TypeLibTypeFlags.FCanCreate)]
    public class MDataStoreConfigClass : IMDataStoreConfig, MDataStoreConfig, _IMDataStoreInit
    {
        internal MDataStoreClass Store;
        private MEnumClass _watchFolders = new MEnumClass();

        [DispId(2)]
        public virtual void ExtendSchema([In, MarshalAs(UnmanagedType.BStr)] string strClientSchemaXml)
        {
            Store.CheckedEngine.ExtendSchema(strClientSchemaXml);
        }
        [DispId(5)]
        public virtual void Analyze([In] int dwFlags)
        {
            // The stand-in store keeps no statistics, so there is nothing to analyze.
        }
        /// <summary>
        /// Accepts a single item or an enumeration.
        /// </summary>
        [DispId(11)]
        public virtual void SetWatchFolders([In, MarshalAs(UnmanagedType.IDispatch)] object piItemOrEnum)
        {
            _watchFolders = new MEnumClass();
            if (piItemOrEnum is IMEnum)
                _watchFolders.AddAll((MEnum)piItemOrEnum);
            else if (piItemOrEnum != null)
                _watchFolders.Add(piItemOrEnum);
        }
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(12)]
        public virtual MEnum GetWatchFolders()
        {
            return _watchFolders;
        }
        [DispId(1)]
        public virtual string DataStorePath { get { return Store.CheckedEngine.StorePath; } }
        [DispId(3)]
        public virtual int InitFlags { get { return Store.InitFlags; } }
        /// <summary>
        /// Namespaces whose properties the store keeps on the caller's items but never stores
        /// (string[]); shared by every client of the store folder.
        /// </summary>
        [DispId(4)]
        public virtual object NoStoreNamespaces
        {
            get { return Store.CheckedEngine.NoStoreNamespaces; }
            set { Store.CheckedEngine.NoStoreNamespaces = value == null ? null : Array.ConvertAll((object[])value, x => (string)x); }
        }
        [DispId(6)]
        public virtual int Cookie { get { return Store.Cookie; } }
        [DispId(7)]
        public virtual string DataStoreGUID { get { return Store.CheckedEngine.StoreGuid; } }
        [DispId(8)]
        public virtual string DefaultCollate { get { return MDataStoreConstants.DATASTORE_COLLATIONSEQUENCE_BINARY; } }
        [DispId(9)]
        public virtual int DisconnectTimeout { get; set; }
        [DispId(10)]
        public virtual int Version { get { return MDataStoreConstants.CURRENT_DATASTORE_DBVERSION; } }
        /// <summary>
        /// Sets the folder that content of one MIME type is kept in; ("", "") clears them all.
        /// </summary>
        [DispId(13)]
        public virtual void set_ItemStoragePath(string bstrMimeType, string bstrPath)
        {
            Store.CheckedEngine.SetItemStoragePath(bstrMimeType, bstrPath);
        }
        /// <summary>
        /// SetDataStore carries no DispId, so it is reachable only through the vtable and not
        /// through IDispatch late binding; it takes a GCHandle pointer to the store object.
        /// </summary>
        public virtual void SetDataStore([In] IntPtr pDataStore)
        {
            Store = (MDataStoreClass)GCHandle.FromIntPtr(pDataStore).Target;
        }
    }
}
