/*
 * Provides an observable, serializable collection of MapVisitedPlace entries that adds no members
 * of its own.
 */
using System;
using System.Collections.ObjectModel;
using Nokia.NokiaPhotos.Utilities;
using Nokia.MPlatform.MItems;
using Nokia.MPlatform.MDataStore;
using Nokia.MPlatform.MRemoteDataStore;

namespace Nokia.NokiaPhotos
{
    [Serializable]
    public class MapVisitedPlaces: ObservableCollection<MapVisitedPlace>
    {
        public MapVisitedPlaces()
            : base()
        {
        }
    }
}
