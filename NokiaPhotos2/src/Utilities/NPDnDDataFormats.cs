/*
 * Format names used to tag drag-and-drop data. The first two are taken from the full,
 * namespace-qualified names of the clipboard data types. The last two are fixed strings.
 */
using Nokia.NokiaPhotos.Controllers;
using System.Windows;
using System.Windows.Interop;

namespace Nokia.NokiaPhotos.Utilities
{
    public static class NPDnDDataFormats
    {
        public static readonly string NPClipBoardData = typeof(NPClipBoardData).FullName;
        public static readonly string NPDeviceClipBoardData = typeof(NPDeviceClipBoardData).FullName;
        public static readonly string NPMousePoint = "NokiaPhotosDnDMousePoint";
        public static readonly string NPAlbumData = "NokiaPhotosAlbumDragSource";
    }
}
