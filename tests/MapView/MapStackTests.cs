using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Xml.Serialization;
using MapWrapper;
using Nokia.NokiaPhotos;
using Xunit;

namespace NokiaPhotos.Tests.MapView
{
    /// <summary>
    /// The map page's pins: GeoObjectsManager groups the geo items into stacks at the current
    /// view (PageMap.Render hands it the view, UpdateMapItemsList makes one MapItem per visible
    /// head), and the saved places file.
    /// </summary>
    public class MapStackTests
    {
        /// <summary>An 800x600 view at 10 m per pixel, as PageMap.Render passes it on.</summary>
        private static GeoObjectsManager Manager(out MapWrapper.Map map)
        {
            var model = new MapModel();
            Assert.Equal(ErrorCode.none, model.init("empty.cdt", ".", 32 * 1024 * 1024, "nokia_photos"));
            map = new MapWrapper.Map();
            Assert.Equal(ErrorCode.none, map.init(model, new MapOptions(".", "resource.db", MapOptions.MapType.eSingleView)));
            map.create_render_buffer(800, 600);
            map.move_to(new GeoCoordinates(60.0, 25.0), MapWrapper.Map.Movement.eAnimated, 1000u, MapWrapper.Map.IGNORE_ORIENTATION);
            map.draw();
            var manager = new GeoObjectsManager();
            manager.UpdateMapRelatedData(map, new Size(800, 600), new Size(80, 80));
            return manager;
        }

        [Fact]
        public void ItemsUnderOnePinStackUnderTheFirstAndADroppedItemGoesOnTop()
        {
            MapWrapper.Map map;
            GeoObjectsManager manager = Manager(out map);
            manager.AddGeoObj(new GeoObject("a", 60.0, 25.0));
            manager.AddGeoObj(new GeoObject("b", 60.0001, 25.0002));   // about 11 m away
            manager.AddGeoObj(new GeoObject("c", 60.1, 25.0));         // 11 km north: off the view

            List<GeoObject> visible = manager.GetVisibleGeoObjs();
            Assert.Single(visible);
            Assert.Equal("a", visible[0].GUID);
            Assert.Equal(2, visible[0].count);
            Assert.Equal(new[] { "a", "b" }, manager.GetStackGUIDs("a"));
            Assert.Same(manager.GetGeoObj("a"), manager.GetParent(manager.GetGeoObj("b")));
            Assert.Empty(manager.GetStackGUIDs("b"));
            Assert.Equal(3, manager.GeoObjsCount);

            // NPCanvasDropTarget drops "d" on pin "a": the page puts it before a, so it heads the stack.
            manager.AddGeoObjBefore(new GeoObject("d", 60.0, 25.0), manager.GetGeoObj("a"));
            visible = manager.GetVisibleGeoObjs();
            Assert.Equal("d", visible[0].GUID);
            Assert.Equal(new[] { "d", "a", "b" }, manager.GetStackGUIDs("d"));

            // Panning north brings "c" in as its own pin.
            map.move_to(new GeoCoordinates(60.1, 25.0), MapWrapper.Map.Movement.eAnimated, 1000u, MapWrapper.Map.IGNORE_ORIENTATION);
            map.draw();
            manager.UpdateMapRelatedData(map, new Size(800, 600), new Size(80, 80));
            visible = manager.GetVisibleGeoObjs();
            Assert.Single(visible);
            Assert.Equal("c", visible[0].GUID);
        }

        [Fact]
        public void MovedOrRemovedHeadsRegroupTheStack()
        {
            MapWrapper.Map map;
            GeoObjectsManager manager = Manager(out map);
            manager.AddGeoObj(new GeoObject("a", 60.0, 25.0));
            manager.AddGeoObj(new GeoObject("b", 60.0, 25.0));
            manager.AddGeoObj(new GeoObject("c", 60.0, 25.0));

            // The page moves an item by setting its coordinates (OnUpdatedGeoItemsImpl).
            manager.GetGeoObj("a").latitude = 60.01;   // about 1.1 km, 110 px: its own pin
            List<GeoObject> visible = manager.GetVisibleGeoObjs();
            Assert.Equal(2, visible.Count);
            Assert.Equal(new[] { "b", "c" }, manager.GetStackGUIDs("b"));

            manager.RemoveGeoObj("b");
            manager.RemoveGeoObj(manager.GetGeoObj("a"));
            visible = manager.GetVisibleGeoObjs();
            Assert.Single(visible);
            Assert.Equal("c", visible[0].GUID);
            Assert.Equal(1, visible[0].count);
            Assert.Null(manager.GetGeoObj("a"));
        }

        [Fact]
        public void SavedPlacesKeepIdentityAndTimeThroughTheFile()
        {
            // As PageMap.SavePlaces writes MapVisitedPlaces.xml and GetPlaces reads it back.
            var when = new DateTime(2009, 5, 1, 12, 0, 0);
            var places = new MapVisitedPlaces();
            places.Add(new MapVisitedPlace("Harbour", new GeoCoordinates(60.16, 24.95, 0), 500u, when));
            var serializer = new XmlSerializer(typeof(MapVisitedPlaces));
            var text = new StringWriter();
            serializer.Serialize(text, places);

            var loaded = (MapVisitedPlaces)serializer.Deserialize(new StringReader(text.ToString()));
            MapVisitedPlace place = loaded[0];
            Assert.Equal(places[0].Guid, place.Guid);
            Assert.Equal("Harbour", place.Description);
            Assert.Equal(when, place.LastModifiedTime);   // reading the name back is no edit
            Assert.Equal(500u, place.Scale);
            Assert.Equal(60.16, place.Latitude, 9);

            // Renaming in MapFinder makes the place the newer copy when files are merged.
            place.Description = "Old harbour";
            Assert.True(place.LastModifiedTime > when);
        }
    }
}
