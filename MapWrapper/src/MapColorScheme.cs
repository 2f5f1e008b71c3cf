/*
 * Wraps a native map color scheme held in an 8-byte unmanaged block, built either from a scheme
 * name or by copying another wrapper's scheme. Colors for single map features are set by passing a
 * Color wrapper's raw pointer to the native set_color. Freeing first runs the native value's own
 * Dispose and then releases the block, and Attach does the same to the scheme it replaces, so
 * every block this class holds is treated as owned. The parameterless constructor leaves the
 * pointer null until Attach fills it.
 */
using System;
using System.Runtime.InteropServices;

namespace MapWrapper {
    public class MapColorScheme : IDisposable {
        /// <summary>
        /// set_color casts these straight to the native feature enum, so each number must match the
        /// native value.
        /// </summary>
        public enum Feature : int {
            BACKGROUND = 0,
            WATER = 1,
            PARK = 2,
            PARK_OUTLINE = 3,
            PARK_NAME = 4,
            WOODLAND = 5,
            BUILTUP_AREA = 6,
            BUILTUP_AREA_OUTLINE = 7,
            BUILDING = 8,
            BUILDING_OUTLINE = 9,
            CAPITAL_NAME = 10,
            CAPITAL_NAME_BACKGROUND = 11,
            CITY_NAME = 12,
            CITY_NAME_BACKGROUND = 13,
            STREET_NAME = 14,
            STREET_NAME_ON_ROUTE = 15,
            STREET0 = 16,
            STREET0_OUTLINE = 17,
            STREET1 = 18,
            STREET1_OUTLINE = 19,
            STREET2 = 20,
            STREET2_OUTLINE = 21,
            STREET3 = 22,
            STREET3_OUTLINE = 23,
            STREET4 = 24,
            STREET4_OUTLINE = 25,
        }

        public enum Name : int {
            COLORS_UNDEFINED = 0,
            COLORS_DAY = 1,
            COLORS_NIGHT = 2,
            COLORS_DAY_SOFT = 3,
            /// <summary>
            /// An alias sharing the value 1 with COLORS_DAY.
            /// </summary>
            eDay = COLORS_DAY,
        }        
        
        private unsafe ngeo.MapColorScheme* m_mapColorScheme;

        public unsafe MapColorScheme(MapColorScheme other) {
            ngeo.MapColorScheme* _mapColorScheme = (ngeo.MapColorScheme*)0;
            try {
                _mapColorScheme = (ngeo.MapColorScheme*)global::System.Runtime.InteropServices.Marshal.AllocHGlobal(8);
                if (_mapColorScheme != null) {
                    *_mapColorScheme = new ngeo.MapColorScheme(*other.m_mapColorScheme);
                    m_mapColorScheme = _mapColorScheme;
                }
                else {
                    m_mapColorScheme = null;
                }
            }
            catch {
                global::System.Runtime.InteropServices.Marshal.FreeHGlobal((global::System.IntPtr)_mapColorScheme);
                throw;
            }
        }

        public unsafe MapColorScheme(MapColorScheme.Name name) {
            ngeo.MapColorScheme* _mapColorScheme = (ngeo.MapColorScheme*)0;
            try {
                _mapColorScheme = (ngeo.MapColorScheme*)global::System.Runtime.InteropServices.Marshal.AllocHGlobal(8);
                if (_mapColorScheme != null) {
                    *_mapColorScheme = new ngeo.MapColorScheme((ngeo.MapColorScheme.Name)name);
                    m_mapColorScheme = _mapColorScheme;
                }
                else {
                    m_mapColorScheme = null;
                }
            }
            catch {
                global::System.Runtime.InteropServices.Marshal.FreeHGlobal((global::System.IntPtr)_mapColorScheme);
                throw;
            }
        }

        /// <summary>
        /// Leaves m_mapColorScheme null, so the accessors fail until Attach supplies a scheme,
        /// while Dispose and the finalizer skip the null pointer.
        /// </summary>
        public MapColorScheme() {
        }
        
        private unsafe void finalize() {
            ngeo.MapColorScheme* _mapColorScheme_4 = m_mapColorScheme;
            if (_mapColorScheme_4 != null) {
                (*_mapColorScheme_4).Dispose();
                Marshal.FreeHGlobal((IntPtr)_mapColorScheme_4);
            }
        }

        private unsafe void real_finalize() {
            ngeo.MapColorScheme* _mapColorScheme_4 = m_mapColorScheme;
            if (_mapColorScheme_4 != null) {
                (*_mapColorScheme_4).Dispose();
                Marshal.FreeHGlobal((IntPtr)_mapColorScheme_4);
            }
        }

        public unsafe MapColorScheme.Name get_name() {
            return (MapColorScheme.Name)m_mapColorScheme->name();
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool is_valid() {
            return m_mapColorScheme->is_valid();
        }
        
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool set_color(MapColorScheme.Feature feature, Color color) {
            // Passes the Color wrapper's raw pointer, which must still be live during this call.
            return m_mapColorScheme->set_color((ngeo.MapColorScheme.Feature)feature, color.color);
        }

        /// <summary>
        /// Takes ownership of mcs: the current scheme is disposed and freed first, and mcs is later
        /// freed by Dispose or the finalizer with FreeHGlobal, so it must be an AllocHGlobal block.
        /// A null mcs leaves everything as it was.
        /// </summary>
        public unsafe void Attach(ngeo.MapColorScheme* mcs) {
            if (mcs != null) {
                ngeo.MapColorScheme* oldScheme = m_mapColorScheme;
                if (oldScheme != null) {
                    (*oldScheme).Dispose();
                    Marshal.FreeHGlobal((IntPtr)oldScheme);
                }
                m_mapColorScheme = mcs;
            }
        }
        
        /// <summary>
        /// The raw pointer stays owned by this wrapper.
        /// </summary>
        public unsafe ngeo.MapColorScheme* mapColorScheme {
            get {
                return m_mapColorScheme;
            }
        }

        protected virtual unsafe void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing) {
            if (disposing) {
                ngeo.MapColorScheme* _mapColorScheme_4 = m_mapColorScheme;
                if (_mapColorScheme_4 != null) {
                    (*_mapColorScheme_4).Dispose();
                    Marshal.FreeHGlobal((IntPtr)_mapColorScheme_4);
                    // Nulling the field makes a repeated Dispose skip the block.
                    m_mapColorScheme = null;
                }
            } else {
                real_finalize();
            }
        }
        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        ~MapColorScheme() {
            Dispose(false);
        }
    }
}
