// Stand-in for the place data of the native map engine ngeo: the finder searches a plain text list,
// MapData/places.txt beside this assembly (the photo program ships it with its map data), one
// "name, latitude, longitude" a line; blank lines and lines starting with # are skipped.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace ngeo
{
    internal static class Places
    {
        /// <summary>A reverse search names a place only this close to the position.</summary>
        public const double MAX_REVERSE_DISTANCE_METERS = 50000;

        private static List<KeyValuePair<string, GeoCoordinates>> s_places;

        /// <summary>Read once; a missing list means no places. The folder is the assembly's own, also
        /// when it runs from a shadow copy.</summary>
        private static List<KeyValuePair<string, GeoCoordinates>> all()
        {
            lock (typeof(Places))
            {
                if (s_places != null)
                    return s_places;
                s_places = new List<KeyValuePair<string, GeoCoordinates>>();
                string file = Path.Combine(Path.GetDirectoryName(new Uri(typeof(Places).Assembly.CodeBase).LocalPath), "MapData", "places.txt");
                if (File.Exists(file))
                {
                    foreach (string line in File.ReadAllLines(file))
                    {
                        string[] parts = line.Split(',');
                        if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#") || parts.Length < 3)
                            continue;
                        double lat = double.Parse(parts[parts.Length - 2], CultureInfo.InvariantCulture);
                        double lon = double.Parse(parts[parts.Length - 1], CultureInfo.InvariantCulture);
                        string name = string.Join(",", parts, 0, parts.Length - 2).Trim();
                        s_places.Add(new KeyValuePair<string, GeoCoordinates>(name, GeoCoordinates.GeoCoordinatesDegrees(lat, lon, 0)));
                    }
                }
                return s_places;
            }
        }

        /// <summary>The places whose name starts with the text (any case), nearest the hint first
        /// when one is given; an empty text finds none.</summary>
        public static unsafe List<KeyValuePair<string, GeoCoordinates>> starting_with(string text, GeoCoordinates* hint)
        {
            var found = new List<KeyValuePair<string, GeoCoordinates>>();
            text = text.Trim();
            if (text.Length == 0)
                return found;
            foreach (var place in all())
            {
                if (place.Key.StartsWith(text, StringComparison.OrdinalIgnoreCase))
                    found.Add(place);
            }
            if (hint != null)
            {
                GeoCoordinates h = *hint;
                found.Sort((a, b) =>
                {
                    GeoCoordinates ca = a.Value, cb = b.Value;
                    return h.distance_meters(&ca).CompareTo(h.distance_meters(&cb));
                });
            }
            return found;
        }

        /// <summary>The nearest place within MAX_REVERSE_DISTANCE_METERS, if any.</summary>
        public static unsafe List<KeyValuePair<string, GeoCoordinates>> nearest(GeoCoordinates* position)
        {
            var found = new List<KeyValuePair<string, GeoCoordinates>>();
            double best = MAX_REVERSE_DISTANCE_METERS;
            foreach (var place in all())
            {
                GeoCoordinates c = place.Value;
                double d = position->distance_meters(&c);
                if (d <= best)
                {
                    best = d;
                    found.Clear();
                    found.Add(place);
                }
            }
            return found;
        }

        /// <summary>Records the places as the listener's results: the name as place and city name
        /// (UTF-16), and the place's coordinates.</summary>
        public static unsafe void report(FinderListener* listener, List<KeyValuePair<string, GeoCoordinates>> found)
        {
            if (found.Count == 0)
                return;
            listener->m_locations = (LocationInfo*)System.Runtime.InteropServices.Marshal.AllocHGlobal(sizeof(LocationInfo) * found.Count);
            listener->m_coordinates = (GeoCoordinates*)System.Runtime.InteropServices.Marshal.AllocHGlobal(sizeof(GeoCoordinates) * found.Count);
            for (int i = 0; i < found.Count; i++)
            {
                var location = new LocationInfo();
                byte[] name = Encoding.Unicode.GetBytes(found[i].Key);
                location.set(LocationInfo.Field.PLACE_NAME, name);
                location.set(LocationInfo.Field.ADDR_CITY_NAME, name);
                listener->m_locations[i] = location;
                listener->m_coordinates[i] = found[i].Value;
            }
            listener->m_num_results = found.Count;
        }
    }
}
