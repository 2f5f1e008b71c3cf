/*
 * Callback signature for OnEvent: it receives a single event object, marshaled as a VARIANT, and
 * is hidden from COM.
 */
namespace Nokia.MPlatform.MThumbnailService
{
    using System.Runtime.InteropServices;

    [ComVisible(false)]
    public delegate void IMEventListener_OnEventEventHandler([In, MarshalAs(UnmanagedType.Struct)] object @event);
}
