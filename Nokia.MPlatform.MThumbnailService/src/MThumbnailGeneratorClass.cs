/*
 * Imported COM generator class. Init and Generate are forwarded to the registered COM object, and
 * its IMEventListener outgoing interface is exposed to managed code as the OnEvent event.
 */
namespace Nokia.MPlatform.MThumbnailService
{
    using Nokia.MPlatform.MEvent;
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// ComSourceInterfaces names IMEventListener as the event source, which is how subscribing to
    /// OnEvent is connected to the COM object's callbacks.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None), ComSourceInterfaces("Nokia.MPlatform.MEvent.IMEventListener, Nokia.MPlatform.MEvent, Version=2.4.200.0, Culture=neutral, PublicKeyToken=d59a78cea23b0d7e\0\0"), TypeLibType(TypeLibTypeFlags.FCanCreate), ComImport, Guid("F793E0C3-D9D3-49E0-B373-3C9A51448A74")]
    public class MThumbnailGeneratorClass : IMThumbnailGenerator, MThumbnailGenerator, IMEventListener_Event
    {
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(1)]
        public virtual extern void Init([In, MarshalAs(UnmanagedType.BStr)] string strDataStorePath, [In, MarshalAs(UnmanagedType.Struct), Optional] object nFlags);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(2)]
        public virtual extern void Generate([In, MarshalAs(UnmanagedType.BStr)] string strXML, [In, MarshalAs(UnmanagedType.Struct), Optional] object nFlags);
        /// <summary>
        /// Handlers have the IMEventListener_OnEventEventHandler signature and receive each event
        /// object as it arrives.
        /// </summary>
        public virtual extern event IMEventListener_OnEventEventHandler OnEvent;
    }
}
