/*
 * Imported COM class for image thumbnails. Creating an instance creates the registered COM object,
 * and Generate and QueryCapability are forwarded to it through IMThumbnail.
 */
namespace Nokia.MPlatform.MThumbnailService
{
    using Nokia.MPlatform.MItems;
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [Guid("FA0018CA-BCA5-454B-989C-636C249356FF"), ClassInterface(ClassInterfaceType.None), TypeLibType(TypeLibTypeFlags.FCanCreate), ComImport]
    public class MThumbnailImageClass : IMThumbnail, MThumbnailImage
    {
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern MEnum Generate([In, MarshalAs(UnmanagedType.Interface)] MItem piItem, [In, MarshalAs(UnmanagedType.Struct), Optional] object nFlags);
        /// <summary>
        /// Receives a capability code as an int, such as an EMThumbnailCapability value after a
        /// cast.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern bool QueryCapability([In] int nCapability);
    }
}
