// Stand-in for the native C++ map engine ngeo: map model, colour scheme, location records and the
// finder (geocoding). The stand-in holds no map data and downloads nothing; the finder searches a
// small place list (Places.cs). State that cannot live in an unmanaged struct sits in a managed
// table keyed by a handle field.
using System.Collections.Generic;

namespace ngeo
{
    internal static class HandleTable<T>
    {
        private static readonly Dictionary<int, T> s_items = new Dictionary<int, T>();
        private static int s_next;

        public static int Add(T item)
        {
            lock (s_items)
            {
                s_items[++s_next] = item;
                return s_next;
            }
        }

        public static T Get(int handle)
        {
            lock (s_items)
                return s_items[handle];
        }

        public static void Remove(int handle)
        {
            lock (s_items)
                s_items.Remove(handle);
        }
    }

    public struct MapModelOptions
    {
        public ulong m_max_cache_byte_size;

        /// <summary>The stand-in reads no map data, so the paths are not kept.</summary>
        public MapModelOptions(string map_data_path, string cache_dir, ulong max_cache_byte_size)
        {
            m_max_cache_byte_size = max_cache_byte_size;
        }

        public ulong max_cache_byte_size() { return m_max_cache_byte_size; }
        public void Dispose() { }
    }

    public struct MapModel
    {
        public bool m_allow_download;

        public unsafe int init(MapModelOptions* options) { return 0; }

        /// <summary>No download source: there is never data to take in.</summary>
        public void poll_map_data() { }

        public bool allow_map_data_download() { return m_allow_download; }
        public void set_allow_map_data_download(bool allow) { m_allow_download = allow; }
        public void Dispose() { }
    }

    /// <summary>Name and a handle to the colour table (8 bytes).</summary>
    public struct MapColorScheme
    {
        public enum Name
        {
            COLORS_UNDEFINED = 0,
            COLORS_DAY = 1,
            COLORS_NIGHT = 2,
            COLORS_DAY_SOFT = 3,
        }

        public enum Feature
        {
            BACKGROUND = 0, WATER, PARK, PARK_OUTLINE, PARK_NAME, WOODLAND, BUILTUP_AREA, BUILTUP_AREA_OUTLINE,
            BUILDING, BUILDING_OUTLINE, CAPITAL_NAME, CAPITAL_NAME_BACKGROUND, CITY_NAME, CITY_NAME_BACKGROUND,
            STREET_NAME, STREET_NAME_ON_ROUTE, STREET0, STREET0_OUTLINE, STREET1, STREET1_OUTLINE, STREET2,
            STREET2_OUTLINE, STREET3, STREET3_OUTLINE, STREET4, STREET4_OUTLINE,
        }

        public Name m_name;
        public int m_colors;

        /// <summary>Background and grid colours per scheme (0xRRGGBBAA); other features start clear.</summary>
        public MapColorScheme(Name name)
        {
            m_name = name;
            var colors = new uint[(int)Feature.STREET4_OUTLINE + 1];
            colors[(int)Feature.BACKGROUND] = name == Name.COLORS_NIGHT ? 0x202830FFu : name == Name.COLORS_DAY_SOFT ? 0xEDEAE4FFu : name == Name.COLORS_DAY ? 0xF2EFE9FFu : 0u;
            colors[(int)Feature.STREET0] = name == Name.COLORS_NIGHT ? 0x505860FFu : name == Name.COLORS_UNDEFINED ? 0u : 0xC8C8C8FFu;
            m_colors = HandleTable<uint[]>.Add(colors);
        }

        /// <summary>Copies the colour table.</summary>
        public MapColorScheme(MapColorScheme other)
        {
            m_name = other.m_name;
            m_colors = HandleTable<uint[]>.Add((uint[])HandleTable<uint[]>.Get(other.m_colors).Clone());
        }

        public Name name() { return m_name; }
        public bool is_valid() { return m_name != Name.COLORS_UNDEFINED; }

        public unsafe bool set_color(Feature feature, Color* color)
        {
            HandleTable<uint[]>.Get(m_colors)[(int)feature] = color->rgba();
            return true;
        }

        public Color color(Feature feature) { return new Color(HandleTable<uint[]>.Get(m_colors)[(int)feature]); }

        public void Dispose() { HandleTable<uint[]>.Remove(m_colors); }
    }

    /// <summary>Address and place fields as UTF-16 bytes, kept in a table keyed by handle.</summary>
    public struct LocationInfo
    {
        public enum Field
        {
            SEARCH_STRING = 0, ADDR_COUNTRY_CODE, ADDR_PROVINCE_NAME, ADDR_COUNTY_NAME, ADDR_CITY_NAME,
            ADDR_DISTRICT_NAME, ADDR_POSTAL_CODE, ADDR_STREET_NAME, ADDR_HOUSE_NUMBER, ADDR_BUILDING_NAME,
            ADDR_BUILDING_FLOOR, ADDR_BUILDING_ROOM, ADDR_BUILDING_ZONE, PLACE_NAME, PLACE_CATEGORY,
            PLACE_DESCRIPTION, PLACE_PHONE_NUMBER, PLACE_URL, PLACE_UID, FIELD_LAST = 20,
        }

        public int m_fields;

        public LocationInfo() { m_fields = HandleTable<byte[][]>.Add(new byte[(int)Field.FIELD_LAST][]); }

        public bool has(Field field) { return get(field).Length > 0; }

        /// <summary>An unset field is empty.</summary>
        public byte[] get(Field field) { return HandleTable<byte[][]>.Get(m_fields)[(int)field] ?? new byte[0]; }

        public void set(Field field, byte[] value) { HandleTable<byte[][]>.Get(m_fields)[(int)field] = (byte[])value.Clone(); }

        public void Dispose() { HandleTable<byte[][]>.Remove(m_fields); }
    }

    /// <summary>Base of the listeners the finder reports to: done flag and the results, one location
    /// and one coordinate per result, in unmanaged arrays.</summary>
    public struct FinderListener
    {
        public bool m_done;
        public int m_num_results;
        public unsafe LocationInfo* m_locations;
        public unsafe GeoCoordinates* m_coordinates;

        public bool done() { return m_done; }
        public int num_results() { return m_num_results; }
        public unsafe LocationInfo* location(int i) { return m_locations + i; }
        public unsafe GeoCoordinates* coordinates(int i) { return m_coordinates + i; }

        public unsafe void reset()
        {
            for (int i = 0; i < m_num_results; i++)
                m_locations[i].Dispose();
            System.Runtime.InteropServices.Marshal.FreeHGlobal((System.IntPtr)m_locations);
            System.Runtime.InteropServices.Marshal.FreeHGlobal((System.IntPtr)m_coordinates);
            m_locations = null;
            m_coordinates = null;
            m_num_results = 0;
            m_done = false;
        }

        public void Dispose() { reset(); }
    }

    /// <summary>One forward and one reverse search at a time; a poll ends the search. A forward
    /// search finds the places whose name starts with the search string (an advanced search: the
    /// city); one that gives only a country code finds that country's first listed place; a reverse
    /// search names the nearest place.</summary>
    public struct Finder
    {
        public unsafe FinderListener* m_geocoding;
        public unsafe FinderListener* m_reverse_geocoding;

        public unsafe Finder(MapModel* model)
        {
            m_geocoding = null;
            m_reverse_geocoding = null;
        }

        public unsafe int begin_geocoding(LocationInfo* location, FinderListener* listener)
        {
            return begin_geocoding(location, null, listener);
        }

        /// <summary>With a hint, the places nearest it come first.</summary>
        public unsafe int begin_geocoding(LocationInfo* location, GeoCoordinates* location_hint, FinderListener* listener)
        {
            listener->reset();
            LocationInfo.Field field = location->has(LocationInfo.Field.SEARCH_STRING) ? LocationInfo.Field.SEARCH_STRING : LocationInfo.Field.ADDR_CITY_NAME;
            if (!location->has(field) && location->has(LocationInfo.Field.ADDR_COUNTRY_CODE))
                Places.report(listener, Places.first_in(System.Text.Encoding.Unicode.GetString(location->get(LocationInfo.Field.ADDR_COUNTRY_CODE))));
            else
                Places.report(listener, Places.starting_with(System.Text.Encoding.Unicode.GetString(location->get(field)), location_hint));
            m_geocoding = listener;
            return 0;
        }

        public unsafe int begin_reverse_geocoding(GeoCoordinates* position, FinderListener* listener)
        {
            listener->reset();
            Places.report(listener, Places.nearest(position));
            m_reverse_geocoding = listener;
            return 0;
        }

        public unsafe int poll_geocoding()
        {
            if (m_geocoding != null)
                m_geocoding->m_done = true;
            m_geocoding = null;
            return 0;
        }

        public unsafe int poll_reverse_geocoding()
        {
            if (m_reverse_geocoding != null)
                m_reverse_geocoding->m_done = true;
            m_reverse_geocoding = null;
            return 0;
        }

        public unsafe int cancel_geocoding() { m_geocoding = null; return 0; }
        public unsafe int cancel_reverse_geocoding() { m_reverse_geocoding = null; return 0; }
        public void Dispose() { }
    }
}
