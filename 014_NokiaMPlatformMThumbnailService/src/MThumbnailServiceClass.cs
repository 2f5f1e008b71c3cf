namespace Nokia.MPlatform.MThumbnailService
{
    using Nokia.MPlatform.MDataStore;
    using Nokia.MPlatform.MEvent;
    using Nokia.MPlatform.MItems;
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Main entry point; subscribers receive IMEventListener events as generated, updated or
    /// deleted notices, with the Type property holding EMThumbnailEventType.
    /// </summary>
    [Guid("0A7F8E67-1A0C-424A-85FB-FA70F0DF9539"), ClassInterface(ClassInterfaceType.None), ComSourceInterfaces("Nokia.MPlatform.MEvent.IMEventListener, Nokia.MPlatform.MEvent, Version=2.4.200.0, Culture=neutral, PublicKeyToken=d59a78cea23b0d7e\0\0"), TypeLibType(TypeLibTypeFlags.FCanCreate), ComImport]
    public class MThumbnailServiceClass : IMThumbnailService, MThumbnailService, IMEventListener_Event
    {
        /// <summary>
        /// Start the service on a data store before asking for previews.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(1)]
        public virtual extern void Init([In, MarshalAs(UnmanagedType.BStr)] string strDataStorePath, [In, MarshalAs(UnmanagedType.Struct), Optional] object nFlags);
        /// <summary>
        /// Item or enumeration goes in as IDispatch; size is chosen by the low three bits of
        /// dwFlags.
        /// </summary>
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(2), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern MEnum GetThumbnails([In, MarshalAs(UnmanagedType.IDispatch)] object piItemOrEnum, [In, Optional, MarshalAs(UnmanagedType.Struct)] object dwFlags);
        /// <summary>
        /// Returns preview details, not image data.
        /// </summary>
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(3)]
        public virtual extern MEnum GetThumbnailsMetaData([In, MarshalAs(UnmanagedType.IDispatch)] object piItemOrEnum, [Optional, MarshalAs(UnmanagedType.Struct), In] object dwFlags);
        /// <summary>
        /// DispId 4 matches IMThumbnailService for dispatch.
        /// </summary>
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(4), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern MDataStore GetThumbnailDS();
    }
}
