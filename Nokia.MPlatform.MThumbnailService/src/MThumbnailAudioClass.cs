/*
 * Imported COM class for audio thumbnails. ComImport with extern methods of runtime code type
 * means that creating an instance creates the registered COM object, and every Generate or
 * QueryCapability call is forwarded to it through IMThumbnail.
 */
namespace Nokia.MPlatform.MThumbnailService
{
    using Nokia.MPlatform.MItems;
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [Guid("325275D8-6E6D-40B7-9B7C-BD58655C0A7C"), TypeLibType(TypeLibTypeFlags.FCanCreate), ClassInterface(ClassInterfaceType.None), ComImport]
    public class MThumbnailAudioClass : IMThumbnail, MThumbnailAudio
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
