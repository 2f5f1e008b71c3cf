/*
 * Imported COM class that implements IMThumbnailFactory. Creating an instance creates the
 * registered COM object, and CreatePlugin is forwarded to it with the same dispatch id as the
 * interface method.
 */
namespace Nokia.MPlatform.MThumbnailService
{
    using Nokia.MPlatform.MItems;
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [Guid("79856622-7B3A-4E6E-A763-81B6601DE08F"), ClassInterface(ClassInterfaceType.None), TypeLibType(TypeLibTypeFlags.FCanCreate), ComImport]
    public class MThumbnailFactoryClass : IMThumbnailFactory, MThumbnailFactory
    {
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(1610743808)]
        public virtual extern MEnum CreatePlugin([In, MarshalAs(UnmanagedType.Interface)] MItem piItem, [In, MarshalAs(UnmanagedType.Struct), Optional] object nFlags);
    }
}
