/*
 * Holds a GUID, a latitude and longitude pair, and a count that starts at 1.
 */
namespace Nokia.NokiaPhotos
{
    public class GeoObject
    {
        public GeoObject(string guid, double lat, double lon)
        {
            this.GUID = guid;
            this.latitude = lat;
            this.longitude = lon;
        }

         
        public string GUID;
        public double latitude;
        public double longitude;
        public int count=1;
    }
     
}
