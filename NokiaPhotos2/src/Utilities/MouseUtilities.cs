/*
 * Gets the current cursor position in coordinates relative to a WPF visual. The position is read
 * in screen pixels through the Win32 GetCursorPos call and then mapped into the visual's own
 * coordinate space.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Interop;
namespace Nokia.NokiaPhotos.Utilities
{

    /// <summary>
    /// MouseUtilities
    /// </summary>
    internal class MouseUtilities
    {
        #region Constructors (1)

        // Mouse Position to screen coordinates conversion
        [StructLayout(LayoutKind.Sequential)]
        private struct Win32Point
        {
            /// <summary>
            /// These two sequential 32-bit fields match the layout of the native POINT structure
            /// that GetCursorPos fills in.
            /// </summary>
            public Int32 X;
            public Int32 Y;
        };

        [DllImport("user32.dll")]
        private static extern bool GetCursorPos(ref Win32Point pt);

        [DllImport("user32.dll")]
        private static extern bool ScreenToClient(IntPtr hwnd, ref Win32Point pt);

        /// <summary>
        /// Gets the mouse position.
        /// </summary>
        /// <param name="relativeTo">The relative to.</param>
        /// <returns>mouse position</returns>
        public static Point GetMousePosition(Visual relativeTo)
        {
            Win32Point mouse = new Win32Point();
            GetCursorPos(ref mouse);
            // PointFromScreen throws InvalidOperationException if relativeTo is not connected to a
            // presentation source.
            return relativeTo.PointFromScreen(new Point((double)mouse.X, (double)mouse.Y));
        }
        #endregion Methods        
    }
}
