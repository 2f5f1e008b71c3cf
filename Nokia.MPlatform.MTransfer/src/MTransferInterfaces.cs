namespace Nokia.MPlatform.MTransfer
{
    using Nokia.MPlatform.MItems;
    using System;
    using System.Runtime.InteropServices;

    // The pieces of the MTransfer type library that the interop lacks: the event
    // interface, IMTransferInfo, IMTransferProxy and the coclass interfaces.

    [ComVisible(false)]
    public interface IMEventListener_Event
    {
        event IMEventListener_OnEventEventHandler OnEvent;
    }

    [Guid("4C8B6E43-5A7E-4B29-9F0C-1E2A6A9C0B11")]
    public interface IMTransferInfo
    {
        object AcceptedTypes { get; }
        MItem Configuration { get; }
        string Name { get; }
        string Type { get; }
        string UID { get; }
        bool AllowReceive { set; }
    }

    [Guid("0E9B1D52-4F63-4A7C-8E41-2B7D5C6A8F22")]
    public interface IMTransferProxy
    {
        object InternalObject { get; set; }
    }

    [Guid("AFC9A1F2-DF2C-4931-93E4-7F4C7414E587")]
    public interface MTransferFactory : IMTransferFactory, IMEventListener_Event
    {
    }

    [Guid("6B1F0A9E-2D3C-4E5F-8A7B-9C0D1E2F3A41")]
    public interface MTransferProxy : IMTransferProxy, IMEventListener_Event
    {
    }

    [Guid("35F0538B-924D-4BDC-ABAF-4E8BAADA8F22")]
    public interface MXMLSerializer : IMXMLSerializer
    {
    }

    /// <summary>
    /// Enum flags of a storage transfer. Sub folders are included unless
    /// EMTransferEnum_NonRecursive is given, so including them is the empty flag set.
    /// </summary>
    public enum EMStorageTransferEnumFlags
    {
        MStorageTransferEnumFlags_IncludeSubFolders = 0,
    }
}
