using System;
using System.Runtime.InteropServices;

namespace MapWrapper
{
    public partial class FinderListener
    {
        ~FinderListener()
        {
            Dispose(false);
        }

        /// <summary>
        /// The found locations, or null when the last search found none. They are attached to the
        /// listener's records, so they stay valid until the next Clear or search.
        /// </summary>
        public unsafe LocationInfo[] location
        {
            get
            {
                int n = m_listener->num_results;
                if (n == 0)
                {
                    return null;
                }
                LocationInfo[] result = new LocationInfo[n];
                for (int i = 0; i < n; i++)
                {
                    result[i] = new LocationInfo();
                    result[i].Attach(m_listener->m_base.location(i));
                }
                return result;
            }
        }

        /// <summary>
        /// Copies of the found coordinates, in the order of location, or null when none were found.
        /// </summary>
        public unsafe GeoCoordinates[] coordinates
        {
            get
            {
                int n = m_listener->num_results;
                if (n == 0)
                {
                    return null;
                }
                GeoCoordinates[] result = new GeoCoordinates[n];
                for (int i = 0; i < n; i++)
                {
                    result[i] = new GeoCoordinates(m_listener->m_base.coordinates(i));
                }
                return result;
            }
        }

        protected virtual unsafe void Dispose(bool a_disposing)
        {
            var p = m_listener;
            if (p != null)
            {
                p->Dispose();
                Marshal.FreeHGlobal((IntPtr)p);
                m_listener = null;
            }
        }
    }
}
