using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Nokia.NokiaPhotos.Slideshow
{
    public partial class Slideshow
    {
        /// <summary>
        /// Creates the native view with its window, hidden until ShowWindow.
        /// </summary>
        public unsafe Slideshow()
        {
            var p = (CLBSlideshowView*)Marshal.AllocHGlobal(sizeof(CLBSlideshowView));
            try
            {
                *p = new CLBSlideshowView();
            }
            catch
            {
                Marshal.FreeHGlobal((IntPtr)p);
                throw;
            }
            pSlideshowView = p;
        }

        ~Slideshow()
        {
            Dispose(false);
        }

        /// <summary>
        /// Gives the view the items to play. The connection info names the data store the native
        /// view reads the pictures from; the stand-in view draws nothing, so it is not passed on.
        /// </summary>
        unsafe public void Init(List<string> guids, NPCOMUtilityObjectsLib.INPConnectionInfo connInfo, bool startAtCurrentEvent, string startGuid, bool shuffle)
        {
            pSlideshowView->Init(guids, startAtCurrentEvent, startGuid, shuffle);
        }

        /// <summary>Clears what the view holds (the photo program calls it when its window closes).</summary>
        unsafe public void Clear()
        {
            if (pSlideshowView != null)
                pSlideshowView->Clear();
        }

        protected virtual unsafe void Dispose(bool disposing)
        {
            var p = pSlideshowView;
            if (p != null)
            {
                p->Dispose();
                Marshal.FreeHGlobal((IntPtr)p);
                pSlideshowView = null;
            }
        }
    }
}
