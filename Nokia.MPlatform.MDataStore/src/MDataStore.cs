namespace Nokia.MPlatform.MDataStore
{
    using Nokia.MPlatform.MEvent;
    using System.Runtime.InteropServices;

    // The coclass interfaces and the event interface of the type library, which the
    // interop left out: callers hold the store and its companion objects through these names.

    public interface MDataStore : IMDataStore, IMEventListener_Event
    {
    }

    public interface MDataStoreConfig : IMDataStoreConfig
    {
    }

    public interface MDataStoreDeleteControl : IMDataStoreDeleteControl
    {
    }

    public interface MDataStoreSchemaInfo : IMDataStoreSchemaInfo
    {
    }

    public interface MDataStoreTools : IMDataStoreTools
    {
    }

    public interface MDataStoreTransaction : IMDataStoreTransaction
    {
    }

    [ComVisible(false)]
    public interface IMEventListener_Event
    {
        event IMEventListener_OnEventEventHandler OnEvent;
    }
}
