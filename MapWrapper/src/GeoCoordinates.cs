/*
 * Holds one native geographic coordinate in a 24-byte unmanaged block that the wrapper always
 * owns. Each constructor builds a fresh block from degrees. The degrees are given directly, given
 * with a fixed default altitude, or copied out of another native coordinate, so no pointer passed
 * in is kept. The accessors read through the stored pointer, and Dispose or the finalizer frees it
 * and nulls the field, after which they must not be called. distance_meters also disposes its
 * argument, so the caller gives up that wrapper.
 */
using System;
using System.Runtime.InteropServices;

namespace MapWrapper {
    public class GeoCoordinates : IDisposable {
        private unsafe ngeo.GeoCoordinates* m_geoCoordinates;

        public unsafe GeoCoordinates(double latitudeDegrees, double longitudeDegrees, double altitudeMeters) {
            ngeo.GeoCoordinates* _geoCoordinates = (ngeo.GeoCoordinates*)0;
            try {
                _geoCoordinates = (ngeo.GeoCoordinates*)global::System.Runtime.InteropServices.Marshal.AllocHGlobal(24);
                if (_geoCoordinates != null) {
                    *_geoCoordinates = ngeo.GeoCoordinates.GeoCoordinatesDegrees(latitudeDegrees, longitudeDegrees, altitudeMeters);
                    m_geoCoordinates = _geoCoordinates;
                }
                else {
                    m_geoCoordinates = null;
                }
            }
            catch {
                // If AllocHGlobal itself threw, the pointer is still zero and freeing it does
                // nothing; otherwise the block allocated above is released before rethrowing.
                global::System.Runtime.InteropServices.Marshal.FreeHGlobal((global::System.IntPtr)_geoCoordinates);
                throw;
            }
        }

        public unsafe GeoCoordinates(double latitudeDegrees, double longitudeDegrees) {
            ngeo.GeoCoordinates* _geoCoordinates = (ngeo.GeoCoordinates*)0;
            try {
                _geoCoordinates = (ngeo.GeoCoordinates*)global::System.Runtime.InteropServices.Marshal.AllocHGlobal(24);
                if (_geoCoordinates != null) {
                    *_geoCoordinates = ngeo.GeoCoordinates.GeoCoordinatesDegrees(latitudeDegrees, longitudeDegrees, 1073741824.0);
                    m_geoCoordinates = _geoCoordinates;
                }
                else {
                    m_geoCoordinates = null;
                }
            }
            catch {
                global::System.Runtime.InteropServices.Marshal.FreeHGlobal((global::System.IntPtr)_geoCoordinates);
                throw;
            }
        }

        /// <summary>
        /// Copies the values of geo into a new owned block, so geo stays owned by the caller and
        /// may be freed after this returns.
        /// </summary>
        public unsafe GeoCoordinates(ngeo.GeoCoordinates* geo) {
            ngeo.GeoCoordinates* _geoCoordinates = (ngeo.GeoCoordinates*)0;
            try {
                _geoCoordinates = (ngeo.GeoCoordinates*)global::System.Runtime.InteropServices.Marshal.AllocHGlobal(24);
                if (_geoCoordinates != null) {
                    *_geoCoordinates = ngeo.GeoCoordinates.GeoCoordinatesDegrees(geo->latitude(), geo->longitude(), geo->altitude());
                    m_geoCoordinates = _geoCoordinates;
                }
                else {
                    m_geoCoordinates = null;
                }
            }
            catch {
                global::System.Runtime.InteropServices.Marshal.FreeHGlobal((global::System.IntPtr)_geoCoordinates);
                throw;
            }
        }

        private unsafe void finalize() {
            global::System.Runtime.InteropServices.Marshal.FreeHGlobal((global::System.IntPtr)m_geoCoordinates);
        }
        
        private unsafe void real_finalize() {
            Marshal.FreeHGlobal((IntPtr)m_geoCoordinates);
        }

        /// <summary>
        /// Computes the native distance from this point to other, then disposes other on both the
        /// success and the failure path, so other must not be used after the call. The success path
        /// calls Dispose(true) and suppresses other's finalizer, the same steps the public Dispose
        /// takes.
        /// </summary>
        public unsafe double distance_meters(GeoCoordinates other) {
            double result;
            try {
                ngeo.GeoCoordinates* pGeo = other.m_geoCoordinates;
                result = m_geoCoordinates->distance_meters(pGeo);
            }
            catch {
                if (other != null) {
                    other.Dispose();
                }
                throw;
            }
            if (other != null) {
                other.Dispose(true);
                GC.SuppressFinalize(other);
            }
            return result;
        }
        
        public unsafe double altitude {
            get { return m_geoCoordinates->altitude(); }
        }
        
        public unsafe double latitude {
            get { return m_geoCoordinates->latitude(); }
        }
        
        public unsafe double get_latitude_radians() {
            return m_geoCoordinates->latitude_radians();
        }
        
        public unsafe double longitude {
            get { return m_geoCoordinates->longitude(); }
        }
        
        public unsafe double get_longitude_radians() {
            return m_geoCoordinates->longitude_radians();
        }
        
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool isValid() {
            return m_geoCoordinates->is_valid();
        }
        
        /// <summary>
        /// Returns the raw owned pointer; it becomes invalid once this wrapper is disposed.
        /// </summary>
        public unsafe ngeo.GeoCoordinates* geoCoordinates {
            get {
                return m_geoCoordinates;
            }
        }
        protected virtual unsafe void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing) {
            if (disposing) {
                Marshal.FreeHGlobal((IntPtr)m_geoCoordinates);
            } else {
                real_finalize();
            }
            // Nulling after either path makes a second Dispose free a zero pointer, which does
            // nothing.
            m_geoCoordinates = null;
        }
        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        ~GeoCoordinates() {
            Dispose(false);
        }
    }
}
