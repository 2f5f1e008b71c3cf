/*
 * Declares user32's GetCursorPos and SetCursorPos, which read and move the mouse pointer in screen
 * coordinates and return false on failure.
 */
namespace Nokia.NokiaPhotos.Utilities
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// The user32 cursor calls the drag-and-drop code uses.
    /// </summary>
    internal static class Win32
    {
        /// <summary>
        /// Sequential layout matches the Win32 POINT of two 32-bit ints.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct POINT
        {
            public int X;
            public int Y;
        }

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetCursorPos(out POINT lpPoint);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetCursorPos(int x, int y);
    }
}
