/*
 * Dual COM interface with a single method, CreatePlugin, which takes an item and optional VARIANT
 * flags and returns an MEnum; MThumbnailFactoryClass implements it.
 */
namespace Nokia.MPlatform.MThumbnailService
{
    using Nokia.MPlatform.MItems;
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [Guid("009A41B3-6B59-4645-ABE4-9F7E6E9F8569"), TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable), ComImport]
    public interface IMThumbnailFactory
    {
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall), DispId(1610743808)]
        MEnum CreatePlugin([In, MarshalAs(UnmanagedType.Interface)] MItem piItem, [In, MarshalAs(UnmanagedType.Struct), Optional] object nFlags);
    }
}
