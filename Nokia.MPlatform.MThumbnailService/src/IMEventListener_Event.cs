namespace Nokia.MPlatform.MThumbnailService
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Managed event view of the IMEventListener source interface of the creatable classes.
    /// </summary>
    [ComVisible(false), TypeLibType(TypeLibTypeFlags.FHidden)]
    public interface IMEventListener_Event
    {
        event IMEventListener_OnEventEventHandler OnEvent;
    }
}
