/*
 * Imported COM class for video thumbnails. Creating an instance creates the registered COM object,
 * and Generate and QueryCapability are forwarded to it through IMThumbnail.
 */
namespace Nokia.MPlatform.MThumbnailService
{
    using Nokia.MPlatform.MItems;
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [ComImport, ClassInterface(ClassInterfaceType.None), Guid("85DF47BE-6CA9-4982-91A3-B3FE1C868C63"), TypeLibType(TypeLibTypeFlags.FCanCreate)]
    public class MThumbnailVideoClass : IMThumbnail, MThumbnailVideo
    {
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern MEnum Generate([In, MarshalAs(UnmanagedType.Interface)] MItem piItem, [Optional, MarshalAs(UnmanagedType.Struct), In] object nFlags);
        /// <summary>
        /// Receives a capability code as an int, such as an EMThumbnailCapability value after a
        /// cast.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern bool QueryCapability([In] int nCapability);
    }
}
