/*
 * Implements the service contract in managed code on top of a ThumbnailEngine. Init opens the
 * engine from the data store path and subscribes to its ThumbnailEvent. Each event gets its Type
 * property turned into an EMThumbnailEventType and is then raised as OnEvent. The two query
 * methods and GetThumbnailDS forward to that engine, so Init has to be called first.
 */
namespace Nokia.MPlatform.MThumbnailService
{
    using Nokia.MPlatform.MDataStore;
    using Nokia.MPlatform.MEvent;
    using Nokia.MPlatform.MItems;
    using MThumbnailEngine;
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Main entry point; subscribers receive IMEventListener events as generated, updated or
    /// deleted notices, with the Type property holding EMThumbnailEventType. The work is done by the
    /// MThumbnailEngine stand-in for the native server.
    /// </summary>
    [Guid("0A7F8E67-1A0C-424A-85FB-FA70F0DF9539"), ClassInterface(ClassInterfaceType.None), TypeLibType(TypeLibTypeFlags.FCanCreate)]
    public class MThumbnailServiceClass : IMThumbnailService, MThumbnailService, IMEventListener_Event
    {
        /// <summary>
        /// Assigned only in Init; until then it is null and every other method throws
        /// NullReferenceException.
        /// </summary>
        private ThumbnailEngine _engine;

        [DispId(1)]
        public virtual void Init([In, MarshalAs(UnmanagedType.BStr)] string strDataStorePath, [In, MarshalAs(UnmanagedType.Struct), Optional] object nFlags)
        {
            _engine = ThumbnailEngine.Open(strDataStorePath);
            // A handler is attached to each engine that Init opens, so calling Init a second time
            // wires up events from the new engine as well.
            _engine.ThumbnailEvent += e =>
            {
                // Rewrites the Type value in place as the enum: whatever numeric form the engine
                // stored, Convert.ToInt32 normalizes it first. For example, a stored 3 becomes
                // ThumnbailUpdated. A value that cannot be converted throws before subscribers are
                // called.
                e.Properties[MThumbnailServiceConstants.THUMBNAIL_EVENT_PROPERTY_TYPE, MThumbnailServiceConstants.THUMBNAIL_EVENT_NS] =
                    (EMThumbnailEventType)Convert.ToInt32(e.Properties[MThumbnailServiceConstants.THUMBNAIL_EVENT_PROPERTY_TYPE, MThumbnailServiceConstants.THUMBNAIL_EVENT_NS]);
                // Copying the event to a local means a subscriber removed between the null check
                // and the call cannot cause a null invocation.
                IMEventListener_OnEventEventHandler handler = OnEvent;
                if (handler != null)
                {
                    handler(e);
                }
            };
        }
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(2)]
        public virtual MEnum GetThumbnails([In, MarshalAs(UnmanagedType.IDispatch)] object piItemOrEnum, [In, Optional, MarshalAs(UnmanagedType.Struct)] object dwFlags)
        {
            // Only a boxed int is read as flags; a missing optional argument or any other type,
            // such as a boxed short 2, becomes 0. The final false is the only difference from
            // GetThumbnailsMetaData.
            return _engine.GetThumbnails(piItemOrEnum, dwFlags is int ? (int)dwFlags : 0, false);
        }
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(3)]
        public virtual MEnum GetThumbnailsMetaData([In, MarshalAs(UnmanagedType.IDispatch)] object piItemOrEnum, [Optional, MarshalAs(UnmanagedType.Struct), In] object dwFlags)
        {
            // Applies the same flag handling as GetThumbnails but passes true to the engine.
            return _engine.GetThumbnails(piItemOrEnum, dwFlags is int ? (int)dwFlags : 0, true);
        }
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(4)]
        public virtual MDataStore GetThumbnailDS()
        {
            // Returns the engine's store object itself, so callers work on the same store that the
            // engine uses.
            return _engine.ThumbnailStore;
        }
        /// <summary>
        /// Raised from the handler installed in Init, after the Type property has been converted.
        /// </summary>
        public virtual event IMEventListener_OnEventEventHandler OnEvent;
    }
}
