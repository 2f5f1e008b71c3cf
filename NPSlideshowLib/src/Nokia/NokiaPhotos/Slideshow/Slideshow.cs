/*
 * Wraps a native slideshow view reached through an unmanaged pointer, passing show, focus, idle
 * processing and window destruction to it through its window handle.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;

namespace Nokia.NokiaPhotos.Slideshow
{
    public partial class Slideshow : IDisposable
    {
        private unsafe CLBSlideshowView* pSlideshowView;

        unsafe public void ShowWindow()
        {
            Native.ShowWindow((IntPtr)pSlideshowView->m_hwnd, 5); //SW_SHOW = 5
            // Focus follows showing so keyboard input goes to the slideshow window.
            Native.SetFocus((IntPtr)pSlideshowView->m_hwnd);
        }

        /// <summary>
        /// Returns the result as a single byte, the native one-byte boolean form.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        unsafe public Boolean OnIdle()
        {
            return TASlideshowViewHelper.OnIdle(pSlideshowView);
        }

        unsafe public void Destroy()
        {
            Native.DestroyWindow((IntPtr)pSlideshowView->m_hwnd);
        }

        #region Dispose
        public void Dispose()
        {
            Dispose(true);
            // Keeps the runtime from calling this object's finalizer after explicit disposal.
            GC.SuppressFinalize(this);
        }
        #endregion

    }
}
