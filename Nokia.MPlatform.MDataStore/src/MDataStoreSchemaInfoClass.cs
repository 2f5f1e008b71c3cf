/*
 * Lists the distinct properties found on the stored items of one schema type, giving one small
 * item per property that holds its name and namespace.
 */
namespace Nokia.MPlatform.MDataStore
{
    using Nokia.MPlatform.MItems;
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [Guid("F3F8AD0F-23FC-4CBE-AD9F-B9052E2EA3B7"), ClassInterface(ClassInterfaceType.None), TypeLibType(TypeLibTypeFlags.FCanCreate)]
    public class MDataStoreSchemaInfoClass : IMDataStoreSchemaInfo, MDataStoreSchemaInfo, _IMDataStoreInit
    {
        internal MDataStoreClass Store;

        [DispId(1)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual MEnum GetFieldProperties([In, MarshalAs(UnmanagedType.BStr)] string strSchemaType)
        {
            // One item per field (Name, Namespace) seen on the stored items of the type.
            MEnumClass fields = new MEnumClass();
            // The key is namespace, '#', name: Title in one namespace on many items gives one
            // field, while Title in two namespaces gives two; fields come out in first-seen order.
            System.Collections.Generic.HashSet<string> seen = new System.Collections.Generic.HashSet<string>();
            // Reads every item of the type with no query and no ordering, and throws through
            // CheckedEngine if the store is not initialized; a type with no items gives an empty
            // list.
            foreach (IMItem item in Store.Get(strSchemaType, null, null))
            {
                foreach (IMProperty p in item.Properties)
                {
                    if (!seen.Add(p.Namespace + "#" + p.Name))
                        continue;
                    MItemClass field = new MItemClass();
                    field.Properties["Name", MDataStoreEngine.DataStoreEngine.MdeNs] = p.Name;
                    field.Properties["Namespace", MDataStoreEngine.DataStoreEngine.MdeNs] = p.Namespace;
                    fields.Add(field);
                }
            }
            return fields;
        }
        public virtual void SetDataStore([In] IntPtr pDataStore)
        {
            Store = (MDataStoreClass)GCHandle.FromIntPtr(pDataStore).Target;
        }
    }
}
