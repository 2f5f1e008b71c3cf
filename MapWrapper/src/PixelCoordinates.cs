/*
 * Keeps one x,y pixel position in an 8-byte unmanaged block that the wrapper always owns. Each
 * constructor copies its input into a fresh block, so no pointer passed in is kept. The x and y
 * properties read and write the block directly. op_Equality and op_Addition are declared as
 * ordinary instance methods, not C# operators, so == on two wrappers still compares references.
 * Dispose or the finalizer frees the block and nulls the field.
 */
using System;
using System.Runtime.InteropServices;

namespace MapWrapper {
    public class PixelCoordinates: IDisposable {
        private unsafe ngeo.PixelCoordinates* m_pixelCoordinates;

        /// <summary>
        /// Copies pix's values rather than sharing its block, so the two wrappers can be disposed
        /// independently.
        /// </summary>
        public unsafe PixelCoordinates(PixelCoordinates pix) {
            ngeo.PixelCoordinates* _pixelCoordinates = (ngeo.PixelCoordinates*)0;
            try {
                _pixelCoordinates = (ngeo.PixelCoordinates*)global::System.Runtime.InteropServices.Marshal.AllocHGlobal(8);
                if (_pixelCoordinates != null) {
                    _pixelCoordinates->m_x = pix.m_pixelCoordinates->m_x;
                    _pixelCoordinates->m_y = pix.m_pixelCoordinates->m_y;
                    m_pixelCoordinates = _pixelCoordinates;
                }
                else {
                    m_pixelCoordinates = null;
                }
            }
            catch {
                // If AllocHGlobal itself threw, the pointer is still zero and freeing it does
                // nothing.
                global::System.Runtime.InteropServices.Marshal.FreeHGlobal((global::System.IntPtr)_pixelCoordinates);
                throw;
            }
        }

        public unsafe PixelCoordinates(int x, int y) {
            ngeo.PixelCoordinates* _pixelCoordinates = (ngeo.PixelCoordinates*)0;
            try {
                _pixelCoordinates = (ngeo.PixelCoordinates*)global::System.Runtime.InteropServices.Marshal.AllocHGlobal(8);
                if (_pixelCoordinates != null) {
                    _pixelCoordinates->m_x = x;
                    _pixelCoordinates->m_y = y;
                    m_pixelCoordinates = _pixelCoordinates;
                }
                else {
                    m_pixelCoordinates = null;
                }
            }
            catch {
                global::System.Runtime.InteropServices.Marshal.FreeHGlobal((global::System.IntPtr)_pixelCoordinates);
                throw;
            }
        }

        /// <summary>
        /// Copies p's fields; p stays owned by the caller.
        /// </summary>
        public unsafe PixelCoordinates(ngeo.PixelCoordinates* p) {
            ngeo.PixelCoordinates* _pixelCoordinates = (ngeo.PixelCoordinates*)0;
            try {
                _pixelCoordinates = (ngeo.PixelCoordinates*)global::System.Runtime.InteropServices.Marshal.AllocHGlobal(8);
                if (_pixelCoordinates != null) {
                    _pixelCoordinates->m_x = p->m_x;
                    _pixelCoordinates->m_y = p->m_y;
                    m_pixelCoordinates = _pixelCoordinates;
                }
                else {
                    m_pixelCoordinates = null;
                }
            }
            catch {
                global::System.Runtime.InteropServices.Marshal.FreeHGlobal((global::System.IntPtr)_pixelCoordinates);
                throw;
            }
        }

        private unsafe void finalize() {
            global::System.Runtime.InteropServices.Marshal.FreeHGlobal((global::System.IntPtr)m_pixelCoordinates);
        }

        private unsafe void real_finalize() {
            Marshal.FreeHGlobal((IntPtr)m_pixelCoordinates);
        }

        public unsafe ngeo.PixelCoordinates* pixelCoordinates {
            get {
                return m_pixelCoordinates; 
            }
        }

        public unsafe int x {
            get {
                return m_pixelCoordinates->m_x;
            }
            set {
                // Writes straight into the unmanaged block, so native code holding the
                // pixelCoordinates pointer sees the change.
                m_pixelCoordinates->m_x = value;
            }
        }

        public unsafe int y {
            get {
                return m_pixelCoordinates->m_y;
            }
            set {
                m_pixelCoordinates->m_y = value;
            }
        }
        
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool op_Equality(PixelCoordinates pixelCoord) {
            return m_pixelCoordinates->m_x == pixelCoord.m_pixelCoordinates->m_x && m_pixelCoordinates->m_y == pixelCoord.m_pixelCoordinates->m_y;
        }
        
        /// <summary>
        /// Returns a new owned wrapper moved by size, for example (10, 20) plus width 5 and height
        /// 3 gives (15, 23); the caller owns the result.
        /// </summary>
        public unsafe PixelCoordinates op_Addition(SizeInPixels size) {
            return new PixelCoordinates(size.m_width + m_pixelCoordinates->m_x, size.m_height + m_pixelCoordinates->m_y);
        }
        protected virtual unsafe void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing) {
            if (disposing) {
                Marshal.FreeHGlobal((IntPtr)m_pixelCoordinates);
            } else {
                real_finalize();
            }
            // Nulling makes a second Dispose free zero, which does nothing.
            m_pixelCoordinates = null;
        }
        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        ~PixelCoordinates() {
            Dispose(false);
        }
    }
}
