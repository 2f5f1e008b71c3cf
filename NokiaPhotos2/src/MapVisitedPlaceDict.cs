/*
 * Indexes a MapVisitedPlaces collection by each place's Guid; Add throws ArgumentException if two
 * places share one Guid.
 */
using System;
using System.Collections.Generic;

namespace Nokia.NokiaPhotos
{
    using Guid = System.Guid;

    public class MapVisitedPlaceDict : Dictionary<Guid, MapVisitedPlace>
    {
        public MapVisitedPlaceDict(MapVisitedPlaces places)
        {
            foreach (MapVisitedPlace place in places)
            {
                Add(place.Guid, place);
            }
        }
    }
}
