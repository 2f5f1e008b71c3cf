using System.Runtime.InteropServices;

// The pieces of the MSyncMLTransfer type library that the interop lacks: the event
// interface and the enumerator, callback and coclass interfaces.
namespace Nokia.MPlatform.MSyncMLTransfer
{
    [ComVisible(false)]
    public interface IMEventListener_Event
    {
        event IMEventListener_OnEventEventHandler OnEvent;
    }

    public interface IMSyncMLTransferEnum
    {
    }

    public interface MSyncMLTransfer : IMSyncMLTransferInit, IMEventListener_Event
    {
    }

    public interface MSyncMLTransfer1X : IMSyncMLTransferInit, IMEventListener_Event
    {
    }

    public interface MSyncMLTransfer2X : IMSyncMLTransferInit, IMEventListener_Event
    {
    }

    public interface MSyncMLTransferEnum : IMSyncMLTransferEnum, IMEventListener_Event
    {
    }

    public interface _MSyncMLCallback : _IMSyncMLCallback
    {
    }
}
