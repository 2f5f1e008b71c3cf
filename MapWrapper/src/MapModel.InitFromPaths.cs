namespace MapWrapper
{
    public partial class MapModel
    {
        /// <summary>
        /// Builds the options from the map data file, cache folder and cache size. The client name
        /// is not passed on: the engine's options have no field for it.
        /// </summary>
        public ErrorCode init(string mapDataPath, string cacheDirectory, int maxCacheByteSize, string clientName)
        {
            using (MapModelOptions options = new MapModelOptions(mapDataPath, cacheDirectory, (ulong)maxCacheByteSize))
            {
                return init(options);
            }
        }
    }
}
