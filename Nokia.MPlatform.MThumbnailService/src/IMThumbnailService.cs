/*
 * Dual COM contract for the thumbnail service, implemented in managed code by
 * MThumbnailServiceClass. Init receives the data store path, the two query methods return an MEnum
 * for an item or an enumeration, and GetThumbnailDS exposes the backing data store.
 */
namespace Nokia.MPlatform.MThumbnailService
{
    using Nokia.MPlatform.MDataStore;
    using Nokia.MPlatform.MItems;
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [ComImport, TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable), Guid("CFB1839C-E7F0-40AA-A260-2EBA182DF34E")]
    public interface IMThumbnailService
    {
        [MethodImpl(MethodImplOptions.InternalCall), DispId(1)]
        void Init([In, MarshalAs(UnmanagedType.BStr)] string strDataStorePath, [In, MarshalAs(UnmanagedType.Struct), Optional] object nFlags);
        /// <summary>
        /// The parameter is marshaled as IDispatch, so a single argument can carry either an item
        /// or an enumeration. The flags travel as a VARIANT and are read as EMGetThumbnailsFlags
        /// bits.
        /// </summary>
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(2), MethodImpl(MethodImplOptions.InternalCall)]
        MEnum GetThumbnails([In, MarshalAs(UnmanagedType.IDispatch)] object piItemOrEnum, [In, Optional, MarshalAs(UnmanagedType.Struct)] object dwFlags);
        /// <summary>
        /// Takes the same inputs as GetThumbnails; in MThumbnailServiceClass the two methods differ
        /// only in the bool passed to the engine.
        /// </summary>
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall), DispId(3)]
        MEnum GetThumbnailsMetaData([In, MarshalAs(UnmanagedType.IDispatch)] object piItemOrEnum, [In, MarshalAs(UnmanagedType.Struct), Optional] object dwFlags);
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(4), MethodImpl(MethodImplOptions.InternalCall)]
        MDataStore GetThumbnailDS();
    }
}
