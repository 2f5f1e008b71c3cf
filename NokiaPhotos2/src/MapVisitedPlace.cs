using System;
using System.ComponentModel;
using MapWrapper;

namespace Nokia.NokiaPhotos
{
    /// <summary>
    /// A saved map place ("favourite"): a description with the position and scale to show it at.
    /// Kept in MapVisitedPlaces.xml through XmlSerializer, so every stored value is a public
    /// read/write property. Guid identifies a place across files; LastModifiedTime decides which
    /// copy wins when a places file is merged in (PageMap.LoadPlaces).
    /// </summary>
    [Serializable]
    public class MapVisitedPlace : INotifyPropertyChanged
    {
        /// <summary>
        /// The scale MapFinder moves to for a search result, used for places saved from one.
        /// </summary>
        internal const uint SEARCH_RESULT_SCALE = 300;

        private string _description = "";

        public MapVisitedPlace()
        {
            Guid = Guid.NewGuid();
        }

        public MapVisitedPlace(MapSearchResult result, DateTime time)
            : this()
        {
            _description = result.FormattedAddress;
            Latitude = result.Latitude;
            Longitude = result.Longitude;
            Altitude = result.Altitude;
            Scale = SEARCH_RESULT_SCALE;
            LastModifiedTime = time;
        }

        public MapVisitedPlace(string description, GeoCoordinates center, uint scale, DateTime time)
            : this()
        {
            _description = description;
            Latitude = center.latitude;
            Longitude = center.longitude;
            Altitude = center.altitude;
            Scale = scale;
            LastModifiedTime = time;
        }

        public Guid Guid { get; set; }

        /// <summary>
        /// Renaming a place (MapFinder edits it in place) makes it the newer copy.
        /// </summary>
        public string Description
        {
            get { return _description; }
            set
            {
                if (_description != value)
                {
                    _description = value;
                    LastModifiedTime = DateTime.Now;
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs("Description"));
                    }
                }
            }
        }

        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Altitude { get; set; }
        public uint Scale { get; set; }
        public DateTime LastModifiedTime { get; set; }

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
