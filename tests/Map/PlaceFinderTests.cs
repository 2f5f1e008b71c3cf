using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using MapWrapper;
using Nokia.NokiaPhotos;
using Xunit;

namespace NokiaPhotos.Tests.Map
{
    /// <summary>
    /// The map page's start and its place search: the map data it copies, the finder as MapFinder
    /// (search place) and PageMap.SaveLocation (reverse lookup) call it, read through MapSearchResult.
    /// </summary>
    public class PlaceFinderTests
    {
        [Fact]
        public void MapDataTheMapPageCopiesShipsWithTheProgram()
        {
            // PageMap.InitializeMapObjects copies both from <install dir>/MapData, the program's own
            // folder when no install path is registered (NPUtilities.GetInstallDirectory). The test
            // runner loads assemblies from shadow copies, so the program folder is the base directory.
            string installed = AppDomain.CurrentDomain.BaseDirectory + "/MapData/";
            Assert.True(File.Exists(installed + "empty.cdt"));
            Assert.True(File.Exists(installed + "resource.db"));
        }

        private static Finder OpenFinder()
        {
            var model = new MapModel();
            Assert.Equal(ErrorCode.none, model.init("empty.cdt", ".", 32 * 1024 * 1024, "nokia_photos"));
            return new Finder(model);
        }

        [Fact]
        public void SearchPlaceFindsThePlacesANamePrefixStarts()
        {
            Finder finder = OpenFinder();
            var listener = new FinderListener();
            var search = new LocationInfo();
            search.set(LocationInfo.Field.SEARCH_STRING, "hels");
            listener.Clear();
            // MapFinder's worker: begin with the map centre as hint, poll until done.
            Assert.Equal(ErrorCode.none, finder.begin_geocoding(search, new GeoCoordinates(56.0, 12.0), listener));
            while (!listener.done())
            {
                finder.poll_geocoding();
                Thread.Sleep(50);
            }

            LocationInfo[] found = listener.location;
            GeoCoordinates[] coords = listener.coordinates;
            string[] names = found.Select((li, i) => new MapSearchResult(li, coords[i]).Place_Name).ToArray();
            Assert.Equal(new[] { "Helsingborg", "Helsinki" }, names);   // nearest the map centre first
            Assert.Equal(60.1699, new MapSearchResult(found[1], coords[1]).Latitude, 4);
        }

        [Fact]
        public void FirstStartGeocodesTheRegionsCountryAndDescribesItsPlaceWithTheCode()
        {
            // PageMap with no stored position: the region's three-letter code as eCountryCode.
            Finder finder = OpenFinder();
            var listener = new FinderListener();
            var country = new LocationInfo();
            country.set(LocationInfo.Field.eCountryCode, new RegionInfo("fi-FI").ThreeLetterISORegionName);
            Assert.Equal(ErrorCode.none, finder.begin_geocoding(country, new GeoCoordinates(60.1, 24), listener));
            while (!listener.done())
                finder.poll_geocoding();
            GeoCoordinates start = listener.coordinates[0];
            Assert.Equal(60.1699, start.latitude, 4);

            // SaveLocation / GetLocationDescription above scale 500: city, then ", " and the country code.
            listener.Clear();
            finder.begin_reverse_geocoding(start, listener);
            while (!listener.done())
                finder.poll_reverse_geocoding();
            var res = new MapSearchResult(listener.location[0], start);
            Assert.Equal("Helsinki, FIN", res.Addr_CityName + ", " + res.Addr_CountryCode);
        }

        [Fact]
        public void ReverseLookupNamesTheNearestPlaceWithinReach()
        {
            Finder finder = OpenFinder();
            var listener = new FinderListener();
            // Between Helsinki and Espoo, nearer Espoo: SaveLocation describes it by city above scale 500.
            Assert.Equal(ErrorCode.none, finder.begin_reverse_geocoding(new GeoCoordinates(60.20, 24.75), listener));
            while (!listener.done())
                finder.poll_reverse_geocoding();
            LocationInfo[] found = listener.location;
            Assert.Single(found);
            Assert.Equal("Espoo", new MapSearchResult(found[0], listener.coordinates[0]).Addr_CityName);

            // Mid-Atlantic: nothing near, so the place keeps its coordinates as description.
            listener.Clear();
            finder.begin_reverse_geocoding(new GeoCoordinates(45.0, -35.0), listener);
            while (!listener.done())
                finder.poll_reverse_geocoding();
            Assert.Null(listener.location);
        }
    }
}
