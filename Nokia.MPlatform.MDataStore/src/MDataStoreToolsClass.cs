/*
 * Helper calls for store clients: a schema type check, error text, query escaping, file hashing,
 * file lookup and metadata reading. Only FindFileItems goes through the bound store, so it alone
 * needs Store set and the store initialized.
 */
namespace Nokia.MPlatform.MDataStore
{
    using Nokia.MPlatform.MItems;
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [TypeLibType(TypeLibTypeFlags.FCanCreate), ClassInterface(ClassInterfaceType.None), Guid("83ABC007-4EF9-43CF-A847-9936AB4368C2")]
    public class MDataStoreToolsClass : IMDataStoreTools, MDataStoreTools, _IMDataStoreInit
    {
        internal MDataStoreClass Store;

        [DispId(1)]
        public virtual bool IsSchemaType([In, MarshalAs(UnmanagedType.Interface)] MItem pItem, [In, MarshalAs(UnmanagedType.BStr)] string strSchemaType)
        {
            return MDataStoreEngine.Schema.HasType(pItem, strSchemaType);
        }
        [DispId(2)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual string PrettyPrintError([In, MarshalAs(UnmanagedType.BStr)] string strErrorXML)
        {
            try
            {
                System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                // Malformed XML is caught below and the input is returned unchanged. For
                // well-formed XML the result is the root's text with the tags dropped and the ends
                // trimmed, so <error> Disk full </error> gives "Disk full".
                doc.LoadXml(strErrorXML);
                return doc.DocumentElement.InnerText.Trim();
            }
            catch (System.Xml.XmlException)
            {
                return strErrorXML;
            }
        }
        [DispId(3)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual string QueryStringEscape([In, MarshalAs(UnmanagedType.BStr)] string str)
        {
            return MDataStoreEngine.DataStoreEngine.QueryStringEscape(str);
        }
        [return: MarshalAs(UnmanagedType.BStr)]
        [DispId(4)]
        public virtual string FileHash([In, MarshalAs(UnmanagedType.BStr)] string strFilePath)
        {
            using (System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create())
            using (System.IO.FileStream f = System.IO.File.OpenRead(strFilePath))
                return BitConverter.ToString(md5.ComputeHash(f)).Replace("-", "");
        }
        [DispId(5)]
        public virtual bool FlushEvents([In, Optional, MarshalAs(UnmanagedType.Struct)] object nTimeout)
        {
            // Events are delivered before the call that raised them returns.
            return true;
        }
        [DispId(6)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual MEnum FindFileItems([In, MarshalAs(UnmanagedType.BStr)] string strFilePath, [In] int dwFlags)
        {
            // Builds the query text Item.URI = "<escaped path>" COLLATE LocaleAware_NoCase and
            // runs it on items of type Item; Store.Get throws if the store is not initialized.
            return Store.Get("Item", "Item.URI = \"" + QueryStringEscape(strFilePath) + "\" COLLATE LocaleAware_NoCase", null);
        }
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(7)]
        public virtual MItem ReadFileMetadata([In, MarshalAs(UnmanagedType.BStr)] string strFilePath, [In, Optional, MarshalAs(UnmanagedType.Struct)] object vFlags)
        {
            return MDataStoreEngine.FileMetadata.Read(strFilePath);
        }
        public virtual void SetDataStore([In] IntPtr pDataStore)
        {
            Store = (MDataStoreClass)GCHandle.FromIntPtr(pDataStore).Target;
        }
    }
}
