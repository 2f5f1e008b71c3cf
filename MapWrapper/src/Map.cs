/*
 * Wraps a native map object held in unmanaged memory and keeps a managed pixel buffer from which
 * WPF bitmaps are built. Most members forward to the native map, casting enums such as Movement
 * and MapType by value and unwrapping other wrappers to their native pointers. The buffer is
 * either allocated by create_render_buffer or supplied by set_render_buffer. bitmap_source turns
 * it into a frozen Bgra32 image of the recorded width and height. The native object is released
 * once, by Dispose or the finalizer.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace MapWrapper
{
    /// <summary>
    /// ネイティブ ngeo.Map クラスを参照するマネージド ラッパー クラス。
    /// </summary>
    public partial class Map : IDisposable
    {
        public enum ZoomLevel
        {
            MAX_ZOOM = 16,
            MIN_ZOOM = 0,
        }

        /// <summary>
        /// set_orientation, set_perspective, set_scale and set_zoom_level cast this by number to
        /// ngeo.Map.MOVEMENT, so ANIMATE passes 0 and NO_ANIMATE passes 1. eAnimated is an alias of
        /// ANIMATE.
        /// </summary>
        public enum Movement
        {
            NO_ANIMATE = 1,
            ANIMATE = 0,
            eAnimated = ANIMATE,
        }

        public static int PERSPECTIVE_3D_DEFAULT = -1;
        public static UInt32 IGNORE_SCALE = 0u;
        public static int IGNORE_ORIENTATION = 32768;

        private unsafe ngeo.Map* m_map;

        /// <summary>
        /// Width and height of the pixel buffer in pixels, set together with m_pixbuf;
        /// bitmap_source returns null while either is zero.
        /// </summary>
        int m_nHeight;
        int m_nWidth;

        byte[] m_pixbuf;
        int m_BPP;

        public unsafe Map()
        {
            // This must match PixelFormats.Bgra32 in bitmap_source, which uses 4 bytes per
            // pixel.
            m_BPP = 4;
            m_nWidth = 0;
            m_nHeight = 0;

            // Constructs the native map into a block sized for it. The block is freed if
            // construction throws, and m_map is assigned only on success.
            var p = (ngeo.Map*)Marshal.AllocHGlobal(sizeof(ngeo.Map));
            try
            {
                *p = new ngeo.Map();
            }
            catch
            {
                Marshal.FreeHGlobal((IntPtr)p);
                throw;
            }
            m_map = p;
        }

        // オーバーライド エディタを使用して、ファイナライザをオーバーライドします。
        ~Map()
        {
            // このコードを変更しないでください。クリーンアップ コードを上の Dispose(bool disposing) に記述します。
            Dispose(false);
        }

        private unsafe void ReleaseNative()
        {
            var p = m_map;
            if (p != null)
            {
                // Native Dispose runs before the memory is freed, and nulling m_map makes a repeat
                // call a no-op.
                p->Dispose();
                Marshal.FreeHGlobal((IntPtr)p);
                m_map = null;
            }
        }

        public unsafe ErrorCode init(MapModel map_model, MapOptions options)
        {
            return (ErrorCode)m_map->init(map_model.mapModel, options.mapOptions);
        }

        public unsafe void display_overview(bool disp)
        {
            m_map->display_overview(disp);
        }

        public unsafe MapColorScheme color_scheme
        {
            get
            {
                // Each read allocates a fresh unmanaged block and copies the native color scheme
                // into it by value. It then hands the pointer to a new MapColorScheme through
                // Attach, so every get returns a separate wrapper.
                var p = (ngeo.MapColorScheme*)Marshal.AllocHGlobal(sizeof(ngeo.MapColorScheme));
                try
                {
                    *p = m_map->get_color_scheme();
                }
                catch
                {
                    Marshal.FreeHGlobal((IntPtr)p);
                    throw;
                }
                MapColorScheme col = new MapColorScheme();
                col.Attach(p);
                return col;
            }
            // The setter passes the wrapper's native pointer, so value must not be null.
            set { m_map->set_color_scheme(value.mapColorScheme); }
        }

        public unsafe int get_orientation()
        {
            return m_map->get_orientation();
        }

        public unsafe int get_perspective()
        {
            return m_map->get_perspective();
        }

        public unsafe System.UInt32 scale
        {
            get { return m_map->get_scale(); }
        }

        public unsafe MapOptions.MapType type
        {
            get { return (MapOptions.MapType)m_map->get_type(); }
            set { m_map->set_type((ngeo.MapOptions.MapType)value); }
        }

        public unsafe void invalidate()
        {
            m_map->invalidate();
        }

        public unsafe bool is_invalidated()
        {
            return m_map->is_invalidated();
        }

        public unsafe bool need_map_data()
        {
            return m_map->need_map_data();
        }

        public unsafe bool overview_displayed()
        {
            return m_map->overview_displayed();
        }

        public unsafe void pan(PixelCoordinates offset)
        {
            m_map->pan(offset.pixelCoordinates);
        }

        public unsafe void set_orientation(int deg, Movement animate)
        {
            m_map->set_orientation(deg, (ngeo.Map.MOVEMENT)animate);
        }

        public unsafe PixelRect overview_rect
        {
            set { m_map->set_overview_rect(value.pixelRect); }
        }

        public unsafe void set_perspective(int deg, Movement animate)
        {
            m_map->set_perspective(deg, (ngeo.Map.MOVEMENT)animate);
        }

        public unsafe void set_scale(UInt32 centimeterPerPixel, Movement animate)
        {
            m_map->set_scale(centimeterPerPixel, (ngeo.Map.MOVEMENT)animate);
        }

        /// <summary>
        /// The caller's array is stored without copying or checking its length. It must hold at
        /// least 4 * width * height bytes, or bitmap_source fails.
        /// </summary>
        public void set_render_buffer(byte[] pixbuf, UInt32 width, UInt32 height)
        {
            m_nWidth = (int)width;
            m_nHeight = (int)height;
            m_pixbuf = pixbuf;
        }

        public unsafe PixelCoordinates transform_center
        {
            set { m_map->set_transform_center(value.pixelCoordinates); }
        }

        public unsafe void display_sun_clock(bool show)
        {
            m_map->display_sun_clock(show);
        }

        public unsafe bool sun_clock_displayed()
        {
            return m_map->sun_clock_displayed();
        }

        public unsafe System.UInt32 get_zoom_level()
        {
            return m_map->get_zoom_level();
        }

        public unsafe void set_zoom_level(uint level, Movement animate)
        {
            m_map->set_zoom_level(level, (ngeo.Map.MOVEMENT)animate);
        }

        public unsafe System.UInt32 zoom_level_to_scale(uint level)
        {
            return m_map->zoom_level_to_scale(level);
        }

        public unsafe System.UInt32 zoom_scale_to_level(uint scale)
        {
            return m_map->zoom_scale_to_level(scale);
        }

        public void create_render_buffer(UInt32 width, UInt32 height)
        {
            m_nWidth = (int)width;
            m_nHeight = (int)height;
            // Allocates a fresh zeroed array at 4 bytes per pixel, replacing any earlier buffer;
            // for 800 by 600 pixels this is 4 * 800 * 600 = 1,920,000 bytes.
            m_pixbuf = new byte[m_BPP * (int)width * (int)height];
        }

        public BitmapSource bitmap_source
        {
            get
            {
                // A missing buffer, or a zero width or height, yields null rather than an empty
                // image.
                if (m_pixbuf != null && m_nHeight * m_nWidth != 0)
                {
                    // The stride is one row in bytes, m_BPP * m_nWidth, so 4 * 800 = 3200 for an
                    // 800-pixel-wide buffer. At 96 DPI one pixel maps to one device-independent
                    // unit.
                    var image = BitmapSource.Create(m_nWidth, m_nHeight, 96, 96,
                        PixelFormats.Bgra32, null, m_pixbuf, m_BPP * m_nWidth);
                    // Freezing makes the new image read-only so it can be used from other threads.
                    // Each read builds a new image from the buffer's current bytes.
                    image.Freeze();
                    return image;
                }
                else
                {
                    return null;
                }
            }
        }

        #region IDispose

        /// <summary>
        /// Both branches free only the native map; the managed pixel buffer is left to the garbage
        /// collector, and the null check makes repeated disposal harmless.
        /// </summary>
        protected virtual unsafe void Dispose(bool a_disposing)
        {
            if (a_disposing)
            {
                var p = m_map;
                if (p != null)
                {
                    p->Dispose();
                    Marshal.FreeHGlobal((IntPtr)p);
                    m_map = null;
                }
            }
            else
            {
                ReleaseNative();
            }
        }

        // このコードは、破棄可能なパターンを正しく実装できるように追加されました。
        public void Dispose()
        {
            // このコードを変更しないでください。クリーンアップ コードを Dispose(bool disposing) に記述します。
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
