namespace Nokia.MPlatform.MTranscoder
{
    using System.Runtime.InteropServices;

    // The pieces of the MTranscoder type library that the interop lacks: the event
    // interface and the coclass interfaces.

    [ComVisible(false)]
    public interface IMEventListener_Event
    {
        event IMEventListener_OnEventEventHandler OnEvent;
    }

    [Guid("3DD14988-C132-4E2A-B675-D58CE3A8051B")]
    public interface MTranscoder : IMTranscoder, IMEventListener_Event
    {
    }

    [Guid("DE293548-BF12-4DF9-9051-C2B76FAF3239")]
    public interface MTranscodeItem : IMTranscodeItem
    {
    }
}
