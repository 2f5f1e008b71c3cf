/*
 * Allocates unmanaged memory for the engine's model options and builds them there from the data
 * path, cache folder and cache size. If construction throws, the block is freed before rethrowing.
 */
using System;
using System.Runtime.InteropServices;

namespace MapWrapper
{
    public partial class MapModelOptions
    {
        public unsafe MapModelOptions(string mapDataPath, string cacheDirectory, ulong maxCacheByteSize)
        {
            var p = (ngeo.MapModelOptions*)Marshal.AllocHGlobal(sizeof(ngeo.MapModelOptions));
            try
            {
                *p = new ngeo.MapModelOptions(mapDataPath, cacheDirectory, maxCacheByteSize);
            }
            catch
            {
                Marshal.FreeHGlobal((IntPtr)p);
                throw;
            }
            // Assigned only after success, so the field never points at an unbuilt block.
            m_mapModelOptions = p;
        }
    }
}
