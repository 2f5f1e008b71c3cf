/*
 * Wraps a native render buffer pointer and reads its width, height, pitch and pixel format through
 * it. Dispose or the finalizer passes the stored pointer to FreeHGlobal and then nulls it.
 */
using System;
using System.Runtime.InteropServices;

namespace MapWrapper {
    public class RenderBuffer : IDisposable {
        /// <summary>
        /// A public static field rather than a constant, so any code can change this shared value.
        /// </summary>
        public static uint BUFFER_DEFAULT_PITCH = 0;

        public enum PixelFormat : int {
            PIXEL_UNDEFINED = 0,
            PIXEL_RGBA = 1,
            PIXEL_BGRA = 2,
            PIXEL_RGB = 3,
        }

        private unsafe ngeo.RenderBuffer* m_renderBuffer;

        private unsafe void finalize() {
            Marshal.FreeHGlobal((IntPtr)m_renderBuffer);
        }

        public unsafe uint get_height() {
            return m_renderBuffer->height();
        }
        
        public unsafe uint get_pitch() {
            return m_renderBuffer->pitch();
        }
        
        public unsafe RenderBuffer.PixelFormat get_pixel_format() {
            // The native format is cast by number, so PixelFormat values must match the native
            // enum.
            return (RenderBuffer.PixelFormat)m_renderBuffer->pixel_format();
        }
        
        public unsafe uint get_width() {
            return m_renderBuffer->width();
        }
        
        public unsafe ngeo.RenderBuffer* renderBuffer {
            get {
                return m_renderBuffer;
            }
        }
        
        private unsafe void real_finalize() {
            Marshal.FreeHGlobal((IntPtr)m_renderBuffer);
        }

        protected virtual unsafe void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing) {
            if (disposing) {
                Marshal.FreeHGlobal((IntPtr)m_renderBuffer);
            } else {
                real_finalize();
            }
            // After nulling, a second Dispose frees zero and does nothing.
            m_renderBuffer = null;
        }
        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        ~RenderBuffer() {
            Dispose(false);
        }
    }
}
