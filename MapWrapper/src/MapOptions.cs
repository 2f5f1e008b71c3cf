/*
 * Owns a native map options block and reports its map type. Freeing runs the native Dispose and
 * then releases the block with FreeHGlobal, either from Dispose or from the finalizer.
 */
using System;
using System.Runtime.InteropServices;

namespace MapWrapper {
    public partial class MapOptions : IDisposable {
        /// <summary>
        /// get_map_type casts by number from the native type; the e-prefixed names are aliases
        /// sharing values with the TYPE_ names.
        /// </summary>
        public enum MapType : int {
            TYPE_UNDEFINED = 0,
            TYPE_NORMAL = 1,
            TYPE_SATELLITE = 2,
            TYPE_HYBRID = 3,
            eSingleView = TYPE_NORMAL,
            eSatellite = TYPE_SATELLITE,
            eOverlayLabels = TYPE_HYBRID,
        }

        private unsafe ngeo.MapOptions* m_mapOptions;
        
        /// <summary>
        /// Delegates to the three-argument constructor with TYPE_NORMAL as the map type.
        /// </summary>
        public MapOptions(string font_dir, string res_file_path)
            : this(font_dir, res_file_path, MapType.TYPE_NORMAL) {
        }
        
        private unsafe void finalize() {
            ngeo.MapOptions* _mapOptions = m_mapOptions;
            if (_mapOptions != null) {
                (*_mapOptions).Dispose();
                Marshal.FreeHGlobal((IntPtr)_mapOptions);
            }
        }
        
        private unsafe void real_finalize() {
            ngeo.MapOptions* _mapOptions = m_mapOptions;
            if (_mapOptions != null) {
                (*_mapOptions).Dispose();
                Marshal.FreeHGlobal((IntPtr)_mapOptions);
            }
        }

        public unsafe MapOptions.MapType get_map_type() {
            return (MapOptions.MapType)m_mapOptions->map_type();
        }
        
        public unsafe ngeo.MapOptions* mapOptions {
            get {
                return m_mapOptions;
            }
        }

        protected virtual unsafe void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing) {
            if (disposing) {
                ngeo.MapOptions* _mapOptions = m_mapOptions;
                if (_mapOptions != null) {
                    (*_mapOptions).Dispose();
                    Marshal.FreeHGlobal((IntPtr)_mapOptions);
                    // A second Dispose then finds null and frees nothing.
                    m_mapOptions = null;
                }
            } else {
                real_finalize();
            }
        }
        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        ~MapOptions() {
            Dispose(false);
        }
    }
}
