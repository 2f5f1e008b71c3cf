/*
 * Frees the rectangle's native block and nulls the pointer; FreeHGlobal ignores a later zero
 * pointer.
 */
using System;
using System.Runtime.InteropServices;

namespace MapWrapper
{
    public partial class GeoRect
    {
        protected virtual unsafe void Dispose(bool disposing)
        {
            Marshal.FreeHGlobal((IntPtr)m_geoRect);
            m_geoRect = null;
        }
    }
}
