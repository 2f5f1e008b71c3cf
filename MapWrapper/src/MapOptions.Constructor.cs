/*
 * Allocates unmanaged memory for the engine's map options and builds them there. If construction
 * throws, the block is freed and the exception rethrown.
 */
using System;
using System.Runtime.InteropServices;

namespace MapWrapper
{
    public partial class MapOptions
    {
        public unsafe MapOptions(string font_dir, string res_file_path, MapType type)
        {
            var p = (ngeo.MapOptions*)Marshal.AllocHGlobal(sizeof(ngeo.MapOptions));
            try
            {
                *p = new ngeo.MapOptions(font_dir, res_file_path, (ngeo.MapOptions.MapType)type);
            }
            catch
            {
                Marshal.FreeHGlobal((IntPtr)p);
                throw;
            }
            // Set only after construction succeeds, never to an unbuilt block.
            m_mapOptions = p;
        }
    }
}
