/*
 * Exposes a native geographic rectangle through a settable raw pointer. Each corner comes back as
 * a new GeoCoordinates holding its own copy of the native values, and the caller then owns it.
 */
using System;

namespace MapWrapper {
    public partial class GeoRect : IDisposable {
        private unsafe ngeo.GeoRect* m_geoRect;
        
        public unsafe GeoCoordinates get_bottom_right() {
            return new GeoCoordinates(m_geoRect->bottom_right());
        }
        
        public unsafe GeoCoordinates get_top_left() {
            return new GeoCoordinates(m_geoRect->top_left());
        }
        
        public unsafe ngeo.GeoRect* geoRect {
            get {
                return m_geoRect;
            }
            set {
                m_geoRect = value;
            }
        }
        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
