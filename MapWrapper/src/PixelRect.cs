/*
 * Holds a native pixel rectangle in a 16-byte unmanaged block that is built from a position and
 * size, copied from another native rectangle, or default-constructed. Reads go through the native
 * value and come back as new wrappers. The top-left corner becomes a PixelCoordinates that owns a
 * copy, and the size becomes a plain SizeInPixels. Dispose or the finalizer frees whatever the
 * pixelRect field points at and nulls it.
 */
using System;
using System.Runtime.InteropServices;

namespace MapWrapper {
    public class PixelRect : IDisposable {
        private unsafe ngeo.PixelRect* m_pixelRect;

        public unsafe PixelRect(int x, int y, uint width, uint height) {
            ngeo.PixelRect* _pixelRect = (ngeo.PixelRect*)0;
            try {
                _pixelRect = (ngeo.PixelRect*)global::System.Runtime.InteropServices.Marshal.AllocHGlobal(16);
                if (_pixelRect != null) {
                    *_pixelRect = new ngeo.PixelRect(x, y, width, height);
                    m_pixelRect = _pixelRect;
                }
                else {
                    m_pixelRect = null;
                }
            }
            catch {
                global::System.Runtime.InteropServices.Marshal.FreeHGlobal((global::System.IntPtr)_pixelRect);
                throw;
            }
        }

        public unsafe PixelRect(ngeo.PixelRect* r) {
            ngeo.PixelRect* _pixelRect = (ngeo.PixelRect*)0;
            try {
                _pixelRect = (ngeo.PixelRect*)global::System.Runtime.InteropServices.Marshal.AllocHGlobal(16);
                if (_pixelRect != null) {
                    *_pixelRect = new ngeo.PixelRect(r->top_left()->m_x, r->top_left()->m_y, r->size()->m_width, r->size()->m_height);
                    m_pixelRect = _pixelRect;
                }
                else {
                    m_pixelRect = null;
                }
            }
            catch {
                global::System.Runtime.InteropServices.Marshal.FreeHGlobal((global::System.IntPtr)_pixelRect);
                throw;
            }
        }

        public unsafe PixelRect() {
            ngeo.PixelRect* _pixelRect = (ngeo.PixelRect*)0;
            try {
                _pixelRect = (ngeo.PixelRect*)global::System.Runtime.InteropServices.Marshal.AllocHGlobal(16);
                if (_pixelRect != null) {
                    *_pixelRect = new ngeo.PixelRect();
                    m_pixelRect = _pixelRect;
                }
                else {
                    m_pixelRect = null;
                }
            }
            catch {
                global::System.Runtime.InteropServices.Marshal.FreeHGlobal((global::System.IntPtr)_pixelRect);
                throw;
            }
        }

        private unsafe void finalize() {
            global::System.Runtime.InteropServices.Marshal.FreeHGlobal((global::System.IntPtr)m_pixelRect);
        }
        
        private unsafe void real_finalize() {
            Marshal.FreeHGlobal((IntPtr)m_pixelRect);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool contains(PixelCoordinates point) {
            // Passes point's raw pointer, so point must not be disposed before this call.
            return m_pixelRect->contains(point.pixelCoordinates);
        }
        
        public unsafe SizeInPixels get_size() {
            // Copies the native size into a managed SizeInPixels, which needs no disposal.
            return new SizeInPixels(m_pixelRect->size());
        }

        public unsafe PixelCoordinates get_top_left() {
            // Copies the corner into a new owned PixelCoordinates, which the caller should
            // dispose.
            return new PixelCoordinates(m_pixelRect->top_left());
        }
        
        public unsafe ngeo.PixelRect* pixelRect {
            get {
                return m_pixelRect;
            }
            set {
                // Replaces the pointer without freeing the old block, and the new block is the one
                // Dispose later passes to FreeHGlobal, so it must come from AllocHGlobal.
                m_pixelRect = value;
            }
        }

        protected virtual unsafe void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing) {
            if (disposing) {
                Marshal.FreeHGlobal((IntPtr)m_pixelRect);
            } else {
                real_finalize();
            }
            // A second Dispose then frees zero, which does nothing.
            m_pixelRect = null;
        }
        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        ~PixelRect() {
            Dispose(false);
        }
    }
}
