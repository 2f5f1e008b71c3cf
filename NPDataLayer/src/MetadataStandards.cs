namespace Nokia.Photos
{
    /// <summary>
    /// Schema namespaces and item MIME types of the data store (consts, as they are case labels).
    /// </summary>
    public static class MetadataStandards
    {
        public const string me2eSchema = "http://sw.nokia.com/MdE";
        public const string w3geoSchema = "http://www.w3.org/2003/01/geo/wgs84_pos#";
        public const string mtsAlbum = "application/vnd.nokia.mde.album";
        public const string mtsTag = "application/vnd.nokia.mde.tag";
        public const string mtsLocationTag = "application/vnd.nokia.nokiaphotos.locationtag";
        public const string mtsLocationContext = "application/vnd.nokia.mde.locationcontext";
    }
}
