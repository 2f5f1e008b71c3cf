using MapWrapper;

namespace Nokia.NokiaPhotos.Controls
{
    public partial class MapFinder
    {
        /// <summary>
        /// What the geocoding worker needs: the listener, the finder, the query and the map centre.
        /// </summary>
        private class WorkerParams
        {
            public WorkerParams(FinderListener listener, Finder finder, LocationInfo locationInfo, GeoCoordinates center)
            {
                Listener = listener;
                Finder = finder;
                LocationInfo = locationInfo;
                Center = center;
            }

            public FinderListener Listener { get; private set; }
            public Finder Finder { get; private set; }
            public LocationInfo LocationInfo { get; set; }
            public GeoCoordinates Center { get; set; }
        }
    }
}
