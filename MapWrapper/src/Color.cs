/*
 * Wraps a native color in unmanaged memory that the wrapper either owns or borrows. Both
 * constructors allocate a 4-byte block, build the value in place and own it, while Attach swaps in
 * a caller's pointer and borrows it. Every freeing path checks isAttached, so only owned blocks
 * are released, either by Dispose or by the finalizer when Dispose was skipped.
 */
using System;
using System.Runtime.InteropServices;

namespace MapWrapper {
    public class Color : IDisposable {
        private unsafe ngeo.Color* m_color;

        /// <summary>
        /// False for blocks allocated by the constructors, which this wrapper frees; true once
        /// Attach stores a borrowed pointer.
        /// </summary>
        private bool isAttached;

        public unsafe Color(byte r, byte g, byte b, byte a) {
            ngeo.Color* _color = (ngeo.Color*)0;
            try {
                _color = (ngeo.Color*)global::System.Runtime.InteropServices.Marshal.AllocHGlobal(4);
                if (_color != null) {
                    *_color = new ngeo.Color(r, g, b, a);
                    m_color = _color;
                }
                else {
                    m_color = null;
                }
            }
            catch {
                // If AllocHGlobal itself throws, _color is still zero and freeing zero does
                // nothing, so memory is only released here when building the native value fails
                // after allocation.
                global::System.Runtime.InteropServices.Marshal.FreeHGlobal((global::System.IntPtr)_color);
                throw;
            }
            isAttached = false;
        }

        public unsafe Color(uint rgba) {
            ngeo.Color* _color = (ngeo.Color*)0;
            try {
                _color = (ngeo.Color*)global::System.Runtime.InteropServices.Marshal.AllocHGlobal(4);
                if (_color != null) {
                    *_color = new ngeo.Color(rgba);
                    m_color = _color;
                }
                else {
                    m_color = null;
                }
            }
            catch {
                global::System.Runtime.InteropServices.Marshal.FreeHGlobal((global::System.IntPtr)_color);
                throw;
            }
            isAttached = false;
        }
        
        private unsafe void finalize() {
            if (!isAttached) {
                global::System.Runtime.InteropServices.Marshal.FreeHGlobal((global::System.IntPtr)m_color);
            }
        }
        
        private unsafe void real_finalize() {
            if (!isAttached) {
                Marshal.FreeHGlobal((IntPtr)m_color);
            }
        }

        /// <summary>
        /// Dereferences m_color, so this fails after Dispose has freed and nulled an owned block.
        /// </summary>
        public unsafe byte get_red() {
            return m_color->red();
        }
        
        public unsafe byte get_green() {
            return m_color->green();
        }
        
        public unsafe byte get_blue() {
            return m_color->blue();
        }
        
        public unsafe byte get_alpha() {
            return m_color->alpha();
        }

        public unsafe uint get_rgba() {
            return m_color->rgba();
        }
        
        /// <summary>
        /// A null col is ignored. Otherwise the previous block is freed if this wrapper owns it, and
        /// col is borrowed, not owned. It is marked attached so Dispose leaves it alone, and it must stay valid as long
        /// as this wrapper is used.
        /// </summary>
        public unsafe void Attach(ngeo.Color* col) {
            if (col != null) {
                ngeo.Color* oldColor = m_color;
                if (oldColor != null && !isAttached) {
                    global::System.Runtime.InteropServices.Marshal.FreeHGlobal((global::System.IntPtr)oldColor);
                }
                m_color = col;
                // Nothing in this class clears this flag again, so a later Attach replaces the
                // pointer without freeing the earlier borrowed one.
                isAttached = true;
            }
        }
        
        /// <summary>
        /// Returns the raw pointer without handing over ownership; MapColorScheme.set_color passes
        /// it on to the native scheme.
        /// </summary>
        public unsafe ngeo.Color* color {
            get {
                return m_color;
            }
        }

        protected virtual unsafe void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing) {
            if (disposing) {
                // A borrowed pointer is neither freed nor nulled.
                if (!isAttached) {
                    Marshal.FreeHGlobal((IntPtr)m_color);
                    m_color = null;
                }
            } else {
                real_finalize();
            }
        }
        public void Dispose() {
            Dispose(true);
            // Keeps the finalizer from freeing the block a second time.
            GC.SuppressFinalize(this);
        }
        ~Color() {
            Dispose(false);
        }
    }
}
