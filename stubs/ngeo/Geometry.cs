// Stand-in for the value types of the native C++ map engine ngeo (MapWrapper wraps it through
// pointers): colours, geographic and pixel coordinates, rectangles and sizes. Unmanaged structs, so
// the wrapper can size them with sizeof and construct them in AllocHGlobal memory.
using System;

namespace ngeo
{
    /// <summary>One colour packed as 0xRRGGBBAA.</summary>
    public struct Color
    {
        public uint m_rgba;

        public Color(byte r, byte g, byte b, byte a) { m_rgba = (uint)(r << 24 | g << 16 | b << 8 | a); }
        public Color(uint rgba) { m_rgba = rgba; }

        public byte red() { return (byte)(m_rgba >> 24); }
        public byte green() { return (byte)(m_rgba >> 16); }
        public byte blue() { return (byte)(m_rgba >> 8); }
        public byte alpha() { return (byte)m_rgba; }
        public uint rgba() { return m_rgba; }
    }

    /// <summary>WGS84 latitude and longitude in degrees, altitude in metres (24 bytes).</summary>
    public struct GeoCoordinates
    {
        /// <summary>Mean earth radius used for distances.</summary>
        public const double EARTH_RADIUS_METERS = 6371008.8;

        public double m_latitude;
        public double m_longitude;
        public double m_altitude;

        public static GeoCoordinates GeoCoordinatesDegrees(double latitude, double longitude, double altitude)
        {
            GeoCoordinates g;
            g.m_latitude = latitude;
            g.m_longitude = longitude;
            g.m_altitude = altitude;
            return g;
        }

        public double latitude() { return m_latitude; }
        public double longitude() { return m_longitude; }
        public double altitude() { return m_altitude; }
        public double latitude_radians() { return m_latitude * Math.PI / 180; }
        public double longitude_radians() { return m_longitude * Math.PI / 180; }

        public bool is_valid()
        {
            return m_latitude >= -90 && m_latitude <= 90 && m_longitude >= -180 && m_longitude <= 180;
        }

        /// <summary>Great-circle distance (haversine).</summary>
        public unsafe double distance_meters(GeoCoordinates* other)
        {
            double dLat = other->latitude_radians() - latitude_radians();
            double dLon = other->longitude_radians() - longitude_radians();
            double h = Math.Sin(dLat / 2) * Math.Sin(dLat / 2)
                + Math.Cos(latitude_radians()) * Math.Cos(other->latitude_radians()) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            return 2 * EARTH_RADIUS_METERS * Math.Asin(Math.Min(1, Math.Sqrt(h)));
        }
    }

    public struct GeoRect
    {
        public GeoCoordinates m_top_left;
        public GeoCoordinates m_bottom_right;

        public unsafe GeoCoordinates* top_left() { fixed (GeoCoordinates* p = &m_top_left) return p; }
        public unsafe GeoCoordinates* bottom_right() { fixed (GeoCoordinates* p = &m_bottom_right) return p; }
    }

    public struct PixelCoordinates
    {
        public int m_x;
        public int m_y;

        public PixelCoordinates(int x, int y) { m_x = x; m_y = y; }
    }

    public struct SizeInPixels
    {
        public uint m_width;
        public uint m_height;

        public SizeInPixels(uint width, uint height) { m_width = width; m_height = height; }
    }

    /// <summary>Top-left corner and size (16 bytes). The accessors point into the rectangle itself,
    /// which lives in unmanaged memory.</summary>
    public struct PixelRect
    {
        public PixelCoordinates m_top_left;
        public SizeInPixels m_size;

        public PixelRect(int x, int y, uint width, uint height)
        {
            m_top_left = new PixelCoordinates(x, y);
            m_size = new SizeInPixels(width, height);
        }

        public unsafe PixelCoordinates* top_left() { fixed (PixelCoordinates* p = &m_top_left) return p; }
        public unsafe SizeInPixels* size() { fixed (SizeInPixels* p = &m_size) return p; }

        /// <summary>The right and bottom edges are outside.</summary>
        public unsafe bool contains(PixelCoordinates* point)
        {
            return point->m_x >= m_top_left.m_x && point->m_y >= m_top_left.m_y
                && point->m_x - m_top_left.m_x < m_size.m_width && point->m_y - m_top_left.m_y < m_size.m_height;
        }
    }
}
