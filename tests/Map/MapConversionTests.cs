using System;
using MapWrapper;
using Xunit;

namespace NokiaPhotos.Tests.Map
{
    /// <summary>
    /// The map page's geo/pixel conversions, through the MapWrapper members PageMap calls.
    /// </summary>
    public class MapConversionTests
    {
        private const double EquatorCm = 2 * Math.PI * 6378137.0 * 100;

        /// <summary>Set up as PageMap.InitializeMapObjects and StartRendering do, on an 800x600 view.</summary>
        private static MapWrapper.Map OpenMap(double lat, double lon, uint scale)
        {
            var model = new MapModel();
            Assert.Equal(ErrorCode.none, model.init("empty.cdt", ".", 32 * 1024 * 1024, "nokia_photos"));
            var map = new MapWrapper.Map();
            Assert.Equal(ErrorCode.none, map.init(model, new MapOptions(".", "resource.db", MapOptions.MapType.eSingleView)));
            map.create_render_buffer(800, 600);
            map.move_to(new GeoCoordinates(lat, lon), MapWrapper.Map.Movement.eAnimated, scale, MapWrapper.Map.IGNORE_ORIENTATION);
            map.draw();
            return map;
        }

        [Theory]
        [InlineData(53.549, 9.962, 1000000u)]
        [InlineData(-33.86, 151.21, 300u)]
        public void PixelAndGeoRoundTripAroundTheCentre(double lat, double lon, uint scale)
        {
            var map = OpenMap(lat, lon, scale);
            Assert.Equal(scale, map.scale);
            Assert.Equal(lat, map.center.latitude, 9);
            PixelCoordinates middle = map.to_pixel(map.center);
            Assert.Equal(400, middle.x);
            Assert.Equal(300, middle.y);

            // 100 px east and 50 px south of the centre: east is a plain share of the world width.
            GeoCoordinates g = map.to_geo(new PixelCoordinates(500, 350));
            Assert.Equal(lon + 100 * scale / EquatorCm * 360, g.longitude, 9);
            Assert.True(g.latitude < lat);
            PixelCoordinates back = map.to_pixel(g);
            Assert.Equal(500, back.x);
            Assert.Equal(350, back.y);
        }

        [Fact]
        public void PointAboveTheWorldFallsOnItsNorthEdge()
        {
            // At 10 km per pixel the world is about 4000 px high; 3000 px above the centre is sky.
            var map = OpenMap(60, 0, 1000000u);
            GeoCoordinates sky = map.to_geo(new PixelCoordinates(400, -3000));
            Assert.Equal(85.0511, sky.latitude, 4);
            Assert.Equal(map.to_pixel(new GeoCoordinates(89.99, 0)).y, map.to_pixel(sky).y);
            Assert.True(map.to_pixel(sky).y > -3000);
        }

        [Fact]
        public void WheelZoomKeepsThePlaceUnderTheCursor()
        {
            var map = OpenMap(48.2, 16.37, 20000u);
            GeoCoordinates underCursor = map.to_geo(new PixelCoordinates(100, 500));
            map.transform_center = new PixelCoordinates(100, 500);
            map.set_scale(5000u, MapWrapper.Map.Movement.eAnimated);
            PixelCoordinates after = map.to_pixel(underCursor);
            Assert.InRange(after.x, 99, 101);
            Assert.InRange(after.y, 499, 501);
            Assert.Equal(5000u, map.scale);
        }
    }
}
