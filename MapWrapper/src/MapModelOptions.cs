/*
 * Owns a native map model options block, which MapModel.init reads through the raw pointer.
 * Disposal runs the native Dispose and then frees the block only once, since the field is nulled
 * afterward.
 */
using System;
using System.Runtime.InteropServices;

namespace MapWrapper {
    public partial class MapModelOptions : IDisposable {
        private unsafe ngeo.MapModelOptions* m_mapModelOptions;
        
        /// <summary>
        /// Delegates to the three-argument constructor with 0 as the last argument.
        /// </summary>
        public MapModelOptions(string mapDataPath, string cacheDirectory)
            : this(mapDataPath, cacheDirectory, 0) {
        }
        
        private unsafe void finalize() {
            ngeo.MapModelOptions* _mapModelOptions = m_mapModelOptions;
            if (_mapModelOptions != null) {
                (*_mapModelOptions).Dispose();
                Marshal.FreeHGlobal((IntPtr)_mapModelOptions);
            }
        }
        
        private unsafe void real_finalize() {
            ngeo.MapModelOptions* _mapModelOptions = m_mapModelOptions;
            if (_mapModelOptions != null) {
                (*_mapModelOptions).Dispose();
                Marshal.FreeHGlobal((IntPtr)_mapModelOptions);
            }
        }

        /// <summary>
        /// Reads from the native options, so it fails if called after Dispose has nulled the
        /// pointer.
        /// </summary>
        public unsafe ulong get_max_cache_byte_size() {
            return m_mapModelOptions->max_cache_byte_size();
        }
        
        /// <summary>
        /// MapModel.init passes this pointer to the native init, so these options must outlive that
        /// call.
        /// </summary>
        public unsafe ngeo.MapModelOptions* mapModelOptions {
            get {
                return m_mapModelOptions;
            }
        }

        protected virtual unsafe void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing) {
            if (disposing) {
                ngeo.MapModelOptions* _mapModelOptions = m_mapModelOptions;
                if (_mapModelOptions != null) {
                    (*_mapModelOptions).Dispose();
                    Marshal.FreeHGlobal((IntPtr)_mapModelOptions);
                    m_mapModelOptions = null;
                }
            } else {
                real_finalize();
            }
        }
        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        ~MapModelOptions() {
            Dispose(false);
        }
    }
}
