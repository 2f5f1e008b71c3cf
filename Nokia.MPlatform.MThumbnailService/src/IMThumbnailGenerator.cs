/*
 * Dual COM interface for a generator. Init takes a data store path and Generate takes an XML
 * string, both as BSTRs and both with optional VARIANT flags. Neither method returns a value, and
 * the class that implements the interface also declares an OnEvent event source.
 */
namespace Nokia.MPlatform.MThumbnailService
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [Guid("29F9887F-345A-408A-95AC-06CF9A8A996A"), ComImport, TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)]
    public interface IMThumbnailGenerator
    {
        [MethodImpl(MethodImplOptions.InternalCall), DispId(1)]
        void Init([In, MarshalAs(UnmanagedType.BStr)] string strDataStorePath, [In, MarshalAs(UnmanagedType.Struct), Optional] object nFlags);
        [DispId(2), MethodImpl(MethodImplOptions.InternalCall)]
        void Generate([In, MarshalAs(UnmanagedType.BStr)] string strXML, [In, MarshalAs(UnmanagedType.Struct), Optional] object nFlags);
    }
}
