/*
 * Delegate matching ILBEventListener.OnEvent, kept out of COM by ComVisible(false).
 */
namespace LBTimelineUILib
{
    using System.Runtime.InteropServices;

    [ComVisible(false)]
    public delegate void ILBEventListener_OnEventEventHandler([In, MarshalAs(UnmanagedType.IDispatch)] object piEvent);
}
