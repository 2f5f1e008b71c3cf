/*
 * Imported COM interface, IUnknown-based rather than dispatch, that the audio, image and video
 * thumbnail classes implement. Generate takes an item and an optional VARIANT flags value and
 * returns an MEnum, while QueryCapability reports whether an int capability code is supported.
 */
namespace Nokia.MPlatform.MThumbnailService
{
    using Nokia.MPlatform.MItems;
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [Guid("AC4D5076-DBB6-484A-8DE3-7D64CE2EC1B6"), ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), TypeLibType((short) 0x180)]
    public interface IMThumbnail
    {
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        MEnum Generate([In, MarshalAs(UnmanagedType.Interface)] MItem piItem, [In, MarshalAs(UnmanagedType.Struct), Optional] object nFlags);
        /// <summary>
        /// The capability is passed as a raw int, so an EMThumbnailCapability value needs a cast.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        bool QueryCapability([In] int nCapability);
    }
}
