// Stand-in for the native C++ map engine ngeo: the map view, its options and colour scheme, and the
// render buffer it draws into. The projection is real (spherical Web Mercator at a scale in
// centimetres per pixel at the equator, around a centre); drawing is plain: the scheme's background
// with a latitude/longitude grid, north up, no map data.
using System;

namespace ngeo
{
    public struct MapOptions
    {
        public enum MapType
        {
            TYPE_UNDEFINED = 0,
            TYPE_NORMAL = 1,
            TYPE_SATELLITE = 2,
            TYPE_HYBRID = 3,
        }

        public MapType m_map_type;

        /// <summary>The stand-in loads no fonts or resources, so only the type is kept.</summary>
        public MapOptions(string font_dir, string res_file_path, MapType type) { m_map_type = type; }

        public MapType map_type() { return m_map_type; }
        public void Dispose() { }
    }

    public struct RenderBuffer
    {
        public enum PixelFormat
        {
            PIXEL_UNDEFINED = 0,
            PIXEL_RGBA = 1,
            PIXEL_BGRA = 2,
            PIXEL_RGB = 3,
        }

        public unsafe byte* m_pixels;
        public uint m_width;
        public uint m_height;
        public uint m_pitch;
        public PixelFormat m_format;

        public unsafe RenderBuffer(byte* pixels, uint width, uint height, uint pitch, PixelFormat format)
        {
            m_pixels = pixels;
            m_width = width;
            m_height = height;
            m_pitch = pitch;
            m_format = format;
        }

        public uint width() { return m_width; }
        public uint height() { return m_height; }
        public uint pitch() { return m_pitch; }
        public PixelFormat pixel_format() { return m_format; }

        /// <summary>Writes one pixel in the buffer's format.</summary>
        public unsafe void put(int x, int y, Color c)
        {
            byte* p = m_pixels + y * m_pitch + x * (m_format == PixelFormat.PIXEL_RGB ? 3 : 4);
            bool bgr = m_format == PixelFormat.PIXEL_BGRA;
            p[0] = bgr ? c.blue() : c.red();
            p[1] = c.green();
            p[2] = bgr ? c.red() : c.blue();
            if (m_format != PixelFormat.PIXEL_RGB)
                p[3] = c.alpha();
        }
    }

    public struct Map
    {
        public enum MOVEMENT
        {
            ANIMATE = 0,
            NO_ANIMATE = 1,
        }

        public const uint IGNORE_SCALE = 0u;
        public const int IGNORE_ORIENTATION = 32768;
        public const uint MAX_ZOOM_LEVEL = 16;
        /// <summary>Equator length in centimetres (WGS84 semi-major axis).</summary>
        public const double EQUATOR_CM = 2 * Math.PI * 6378137.0 * 100;
        /// <summary>Latitude of the top and bottom edge of the square Mercator world.</summary>
        public const double MAX_LATITUDE = 85.05112878;

        public GeoCoordinates m_center;
        public uint m_scale;
        public int m_orientation;
        public int m_perspective;
        public MapOptions.MapType m_type;
        public MapColorScheme m_scheme;
        public SizeInPixels m_view;
        public PixelCoordinates m_transform_center;
        public bool m_transform_center_set;
        public PixelRect m_overview_rect;
        public bool m_overview;
        public bool m_sun_clock;
        public bool m_invalidated;
        public ulong m_pois;

        public Map()
        {
            m_center = GeoCoordinates.GeoCoordinatesDegrees(0, 0, 1073741824.0);
            m_scale = zoom_level_to_scale(0);
            m_orientation = 0;
            m_perspective = 0;
            m_type = MapOptions.MapType.TYPE_NORMAL;
            m_scheme = new MapColorScheme(MapColorScheme.Name.COLORS_DAY);
            m_view = new SizeInPixels(0, 0);
            m_transform_center = new PixelCoordinates(0, 0);
            m_transform_center_set = false;
            m_overview_rect = new PixelRect();
            m_overview = false;
            m_sun_clock = false;
            m_invalidated = true;
            m_pois = 0;
        }

        public unsafe int init(MapModel* model, MapOptions* options)
        {
            m_type = options->map_type();
            m_invalidated = true;
            return 0;
        }

        public void Dispose() { m_scheme.Dispose(); }

        // ---- projection: x and y are Mercator fractions of the world, 0..1 from west and north ----

        private double world_pixels() { return EQUATOR_CM / m_scale; }

        private static double mercator_x(double longitude) { return (longitude + 180) / 360; }

        private static double mercator_y(double latitude)
        {
            double s = Math.Sin(Math.Max(-MAX_LATITUDE, Math.Min(MAX_LATITUDE, latitude)) * Math.PI / 180);
            return 0.5 - Math.Log((1 + s) / (1 - s)) / (4 * Math.PI);
        }

        private static double longitude_at(double x)
        {
            double lon = (x * 360) % 360;
            return lon < 0 ? lon + 360 - 180 : lon - 180;
        }

        private static double latitude_at(double y)
        {
            y = Math.Max(0, Math.Min(1, y));
            return 90 - 360 * Math.Atan(Math.Exp((y - 0.5) * 2 * Math.PI)) / Math.PI;
        }

        /// <summary>Mercator position of a view pixel; the centre is at (width / 2, height / 2).</summary>
        private double x_at(double px) { return mercator_x(m_center.m_longitude) + (px - m_view.m_width / 2) / world_pixels(); }
        private double y_at(double py) { return mercator_y(m_center.m_latitude) + (py - m_view.m_height / 2) / world_pixels(); }

        /// <summary>The world repeats east and west, so the copy nearest the centre is used.
        /// Latitudes beyond the Mercator edge are drawn on the edge.</summary>
        public unsafe PixelCoordinates to_pixel(GeoCoordinates* geo)
        {
            double dx = mercator_x(geo->m_longitude) - mercator_x(m_center.m_longitude);
            dx -= Math.Floor(dx + 0.5);
            double dy = mercator_y(geo->m_latitude) - mercator_y(m_center.m_latitude);
            return new PixelCoordinates((int)Math.Round(m_view.m_width / 2 + dx * world_pixels()),
                (int)Math.Round(m_view.m_height / 2 + dy * world_pixels()));
        }

        /// <summary>Pixels beyond the north or south edge of the world give the edge latitude.</summary>
        public unsafe GeoCoordinates to_geo(PixelCoordinates* pix)
        {
            return GeoCoordinates.GeoCoordinatesDegrees(latitude_at(y_at(pix->m_y)), longitude_at(x_at(pix->m_x)), 1073741824.0);
        }

        public GeoCoordinates center() { return m_center; }

        public unsafe void move_to(GeoCoordinates* center, MOVEMENT animate, uint scale, int orientation)
        {
            m_center = *center;
            if (scale != IGNORE_SCALE)
                m_scale = scale;
            if (orientation != IGNORE_ORIENTATION)
                m_orientation = orientation;
            m_invalidated = true;
        }

        /// <summary>Moves the centre by the offset in pixels.</summary>
        public unsafe void pan(PixelCoordinates* offset)
        {
            var p = new PixelCoordinates((int)(m_view.m_width / 2) + offset->m_x, (int)(m_view.m_height / 2) + offset->m_y);
            m_center = to_geo(&p);
            m_invalidated = true;
        }

        /// <summary>Keeps the place under the transform centre in place; without one, the centre.</summary>
        public unsafe void set_scale(uint centimeterPerPixel, MOVEMENT animate)
        {
            if (m_transform_center_set)
            {
                PixelCoordinates tc = m_transform_center;
                GeoCoordinates fixedPoint = to_geo(&tc);
                m_scale = centimeterPerPixel;
                PixelCoordinates moved = to_pixel(&fixedPoint);
                var p = new PixelCoordinates((int)(m_view.m_width / 2) + moved.m_x - tc.m_x, (int)(m_view.m_height / 2) + moved.m_y - tc.m_y);
                m_center = to_geo(&p);
            }
            else
            {
                m_scale = centimeterPerPixel;
            }
            m_invalidated = true;
        }

        public uint get_scale() { return m_scale; }

        /// <summary>Level 0 shows the world 256 pixels wide; each level doubles it.</summary>
        public uint zoom_level_to_scale(uint level) { return (uint)Math.Round(EQUATOR_CM / (256.0 * (1u << (int)level))); }

        public uint zoom_scale_to_level(uint scale)
        {
            double level = Math.Round(Math.Log(EQUATOR_CM / (256.0 * scale), 2));
            return (uint)Math.Max(0, Math.Min(MAX_ZOOM_LEVEL, level));
        }

        public uint get_zoom_level() { return zoom_scale_to_level(m_scale); }
        public void set_zoom_level(uint level, MOVEMENT animate) { set_scale(zoom_level_to_scale(level), animate); }

        public unsafe void set_transform_center(PixelCoordinates* p)
        {
            m_transform_center = *p;
            m_transform_center_set = true;
        }

        /// <summary>The stand-in draws north up; the orientation and perspective are only kept.</summary>
        public void set_orientation(int deg, MOVEMENT animate) { m_orientation = deg; m_invalidated = true; }
        public int get_orientation() { return m_orientation; }
        public void set_perspective(int deg, MOVEMENT animate) { m_perspective = deg; m_invalidated = true; }
        public int get_perspective() { return m_perspective; }

        public MapOptions.MapType get_type() { return m_type; }
        public void set_type(MapOptions.MapType type) { m_type = type; m_invalidated = true; }

        public MapColorScheme get_color_scheme() { return new MapColorScheme(m_scheme); }

        public unsafe void set_color_scheme(MapColorScheme* scheme)
        {
            m_scheme.Dispose();
            m_scheme = new MapColorScheme(*scheme);
            m_invalidated = true;
        }

        public void display_overview(bool disp) { m_overview = disp; m_invalidated = true; }
        public bool overview_displayed() { return m_overview; }
        public unsafe void set_overview_rect(PixelRect* rect) { m_overview_rect = *rect; }
        public void display_sun_clock(bool show) { m_sun_clock = show; m_invalidated = true; }
        public bool sun_clock_displayed() { return m_sun_clock; }

        /// <summary>Categories are bit numbers; the stand-in has no places to show.</summary>
        public void display_pois(bool show, int category)
        {
            m_pois = show ? m_pois | 1ul << category : m_pois & ~(1ul << category);
            m_invalidated = true;
        }

        public void invalidate() { m_invalidated = true; }
        public bool is_invalidated() { return m_invalidated; }

        /// <summary>The stand-in has no map data source, so it never waits for data.</summary>
        public bool need_map_data() { return false; }

        /// <summary>No map data is shown, so there is no copyright notice (ANSI text).</summary>
        public byte[] view_copyright() { return new byte[0]; }

        /// <summary>Takes the view size from the buffer, fills it with the scheme's background and
        /// draws a latitude/longitude grid in the STREET0 colour; outside the world stays clear.</summary>
        public unsafe void draw(RenderBuffer* rb)
        {
            m_view = new SizeInPixels(rb->width(), rb->height());
            int w = (int)m_view.m_width, h = (int)m_view.m_height;
            Color background = m_scheme.color(MapColorScheme.Feature.BACKGROUND);
            Color grid = m_scheme.color(MapColorScheme.Feature.STREET0);
            double step = Math.Pow(10, Math.Ceiling(Math.Log10(64 * 360 / world_pixels())));
            var meridian = new bool[w];
            for (int x = 0; x < w; x++)
                meridian[x] = Math.Floor(longitude_at(x_at(x)) / step) != Math.Floor(longitude_at(x_at(x + 1)) / step);
            for (int y = 0; y < h; y++)
            {
                double my = y_at(y);
                bool outside = my < 0 || my > 1;
                bool parallel = Math.Floor(latitude_at(my) / step) != Math.Floor(latitude_at(y_at(y + 1)) / step);
                for (int x = 0; x < w; x++)
                    rb->put(x, y, outside ? new Color(0) : parallel || meridian[x] ? grid : background);
            }
            m_invalidated = false;
        }
    }
}
