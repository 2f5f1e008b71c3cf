namespace LBTimelineUILib
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Managed event view of the ILBEventListener source interface; ILBEventListener_EventProvider
    /// implements it over the connection point.
    /// </summary>
    [ComEventInterface(typeof(ILBEventListener), typeof(ILBEventListener_EventProvider)), ComVisible(false), TypeLibType(TypeLibTypeFlags.FHidden)]
    public interface ILBEventListener_Event
    {
        event ILBEventListener_OnEventEventHandler OnEvent;
    }

    internal sealed partial class ILBEventListener_EventProvider
    {
        event ILBEventListener_OnEventEventHandler ILBEventListener_Event.OnEvent
        {
            add { this.add_OnEvent(value); }
            remove { this.remove_OnEvent(value); }
        }
    }
}
