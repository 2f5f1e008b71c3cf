// Stand-in for the place data of the native map engine ngeo: the finder searches a plain text list,
// MapData/places.txt beside this assembly (the photo program ships it with its map data), one
// "name, country, latitude, longitude" a line, the country as its three-letter ISO code; blank lines
// and lines starting with # are skipped.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace ngeo
{
    internal class Place
    {
        public string Name;
        public string Country;
        public GeoCoordinates Coordinates;
    }

    internal static class Places
    {
        /// <summary>A reverse search names a place only this close to the position.</summary>
        public const double MAX_REVERSE_DISTANCE_METERS = 50000;

        private static List<Place> s_places;

        /// <summary>Read once; a missing list means no places. The folder is the assembly's own, also
        /// when it runs from a shadow copy.</summary>
        private static List<Place> all()
        {
            lock (typeof(Places))
            {
                if (s_places != null)
                    return s_places;
                s_places = new List<Place>();
                string file = Path.Combine(Path.GetDirectoryName(new Uri(typeof(Places).Assembly.CodeBase).LocalPath), "MapData", "places.txt");
                if (File.Exists(file))
                {
                    foreach (string line in File.ReadAllLines(file))
                    {
                        string[] parts = line.Split(',');
                        if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#") || parts.Length < 4)
                            continue;
                        double lat = double.Parse(parts[parts.Length - 2], CultureInfo.InvariantCulture);
                        double lon = double.Parse(parts[parts.Length - 1], CultureInfo.InvariantCulture);
                        string name = string.Join(",", parts, 0, parts.Length - 3).Trim();
                        s_places.Add(new Place { Name = name, Country = parts[parts.Length - 3].Trim(), Coordinates = GeoCoordinates.GeoCoordinatesDegrees(lat, lon, 0) });
                    }
                }
                return s_places;
            }
        }

        /// <summary>The places whose name starts with the text (any case), nearest the hint first
        /// when one is given; an empty text finds none.</summary>
        public static unsafe List<Place> starting_with(string text, GeoCoordinates* hint)
        {
            var found = new List<Place>();
            text = text.Trim();
            if (text.Length == 0)
                return found;
            foreach (var place in all())
            {
                if (place.Name.StartsWith(text, StringComparison.OrdinalIgnoreCase))
                    found.Add(place);
            }
            if (hint != null)
            {
                GeoCoordinates h = *hint;
                found.Sort((a, b) =>
                {
                    GeoCoordinates ca = a.Coordinates, cb = b.Coordinates;
                    return h.distance_meters(&ca).CompareTo(h.distance_meters(&cb));
                });
            }
            return found;
        }

        /// <summary>The country's first listed place, if any; the code matches in any case.</summary>
        public static List<Place> first_in(string country)
        {
            var found = new List<Place>();
            Place first = all().Find(p => p.Country.Equals(country.Trim(), StringComparison.OrdinalIgnoreCase));
            if (first != null)
                found.Add(first);
            return found;
        }

        /// <summary>The nearest place within MAX_REVERSE_DISTANCE_METERS, if any.</summary>
        public static unsafe List<Place> nearest(GeoCoordinates* position)
        {
            var found = new List<Place>();
            double best = MAX_REVERSE_DISTANCE_METERS;
            foreach (var place in all())
            {
                GeoCoordinates c = place.Coordinates;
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

        /// <summary>Records the places as the listener's results: the name as place and city name and
        /// the country code (UTF-16), and the place's coordinates.</summary>
        public static unsafe void report(FinderListener* listener, List<Place> found)
        {
            if (found.Count == 0)
                return;
            listener->m_locations = (LocationInfo*)System.Runtime.InteropServices.Marshal.AllocHGlobal(sizeof(LocationInfo) * found.Count);
            listener->m_coordinates = (GeoCoordinates*)System.Runtime.InteropServices.Marshal.AllocHGlobal(sizeof(GeoCoordinates) * found.Count);
            for (int i = 0; i < found.Count; i++)
            {
                var location = new LocationInfo();
                byte[] name = Encoding.Unicode.GetBytes(found[i].Name);
                location.set(LocationInfo.Field.PLACE_NAME, name);
                location.set(LocationInfo.Field.ADDR_CITY_NAME, name);
                location.set(LocationInfo.Field.ADDR_COUNTRY_CODE, Encoding.Unicode.GetBytes(found[i].Country));
                listener->m_locations[i] = location;
                listener->m_coordinates[i] = found[i].Coordinates;
            }
            listener->m_num_results = found.Count;
        }
    }
}
