/*
 * Wraps a native map model pointer and forwards calls to it: init with a MapModelOptions wrapper's
 * native options, polling of map data, and getting or setting the flag that allows map data
 * download. One constructor adopts a pointer as is, and the other allocates and builds a new
 * model. Either way, Dispose or the finalizer later runs the native Dispose and frees the block
 * with FreeHGlobal.
 */
using System;
using System.Runtime.InteropServices;

namespace MapWrapper {
    public partial class MapModel : IDisposable {
        private unsafe ngeo.MapModel* m_mapModel;

        /// <summary>
        /// Adopts the pointer without copying; it is later passed to FreeHGlobal on disposal, so it
        /// must be an AllocHGlobal block that nothing else frees.
        /// </summary>
        public unsafe MapModel(ngeo.MapModel* mapModel) {
            m_mapModel = mapModel;
        }
        
        public unsafe MapModel() {
            ngeo.MapModel* _mapModel = (ngeo.MapModel*)0;
            try {
                _mapModel = (ngeo.MapModel*)global::System.Runtime.InteropServices.Marshal.AllocHGlobal(4);
                if (_mapModel != null) {
                    *_mapModel = new ngeo.MapModel();
                    m_mapModel = _mapModel;
                }
                else {
                    m_mapModel = null;
                }
            }
            catch {
                global::System.Runtime.InteropServices.Marshal.FreeHGlobal((global::System.IntPtr)_mapModel);
                throw;
            }
        }
        
        private unsafe void finalize() {
            ngeo.MapModel* _mapModel_4 = m_mapModel;
            if (_mapModel_4 != null) {
                (*_mapModel_4).Dispose();
                Marshal.FreeHGlobal((IntPtr)_mapModel_4);
            }
        }
        
        private unsafe void real_finalize() {
            ngeo.MapModel* _mapModel_4 = m_mapModel;
            if (_mapModel_4 != null) {
                (*_mapModel_4).Dispose();
                Marshal.FreeHGlobal((IntPtr)_mapModel_4);
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool allow_map_data_download() {
            return m_mapModel->allow_map_data_download();
        }
        
        public unsafe ErrorCode init(MapModelOptions options) {
            // options must stay undisposed until this returns; the native result is cast to
            // ErrorCode by its number.
            return (ErrorCode)m_mapModel->init(options.mapModelOptions);
        }

        public unsafe void poll_map_data() {
            m_mapModel->poll_map_data();
        }

        public unsafe void set_allow_map_data_download([MarshalAs(UnmanagedType.U1)] bool allow) {
            m_mapModel->set_allow_map_data_download(allow);
        }
        
        public unsafe ngeo.MapModel* mapModel {
            get {
                return m_mapModel;
            }
        }

        protected virtual unsafe void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing) {
            if (disposing) {
                ngeo.MapModel* _mapModel_4 = m_mapModel;
                if (_mapModel_4 != null) {
                    (*_mapModel_4).Dispose();
                    Marshal.FreeHGlobal((IntPtr)_mapModel_4);
                    // Nulling makes a second Dispose do nothing.
                    m_mapModel = null;
                }
            } else {
                real_finalize();
            }
        }
        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        ~MapModel() {
            Dispose(false);
        }
    }
}
