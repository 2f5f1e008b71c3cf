/*
 * Wraps a native location record that is either owned, when allocated in the constructor, or
 * borrowed through Attach. The isAttached flag decides which: while it is false, Dispose and the
 * finalizer call the native Dispose and free the block, and once Attach has run neither frees
 * anything. Finder.begin_geocoding reads the native pointer through the locationInfo property, and
 * has asks the native record whether a field is set.
 */
using System;
using System.Runtime.InteropServices;

namespace MapWrapper
{
    public partial class LocationInfo : IDisposable
    {
        /// <summary>
        /// has casts these by number to ngeo.LocationInfo.Field, so each must equal its native
        /// counterpart. The later members are aliases: CITY, LOCATION_INFO_CITY and ADDR_CITY_NAME
        /// all pass 4.
        /// </summary>
        public enum Field
        {
            FIELD_LAST = 20,
            PLACE_UID = 18,
            PLACE_URL = 17,
            PLACE_PHONE_NUMBER = 16,
            PLACE_DESCRIPTION = 15,
            PLACE_CATEGORY = 14,
            PLACE_NAME = 13,
            ADDR_BUILDING_ZONE = 12,
            ADDR_BUILDING_ROOM = 11,
            ADDR_BUILDING_FLOOR = 10,
            ADDR_BUILDING_NAME = 9,
            ADDR_HOUSE_NUMBER = 8,
            ADDR_STREET_NAME = 7,
            ADDR_POSTAL_CODE = 6,
            ADDR_DISTRICT_NAME = 5,
            ADDR_CITY_NAME = 4,
            ADDR_COUNTY_NAME = 3,
            ADDR_PROVINCE_NAME = 2,
            ADDR_COUNTRY_CODE = 1,
            SEARCH_STRING = 0,
            COUNTRY = ADDR_COUNTRY_CODE,
            eCountryCode = ADDR_COUNTRY_CODE,
            CITY = ADDR_CITY_NAME,
            STREET = ADDR_STREET_NAME,
            HOUSE_NUMBER = ADDR_HOUSE_NUMBER,
            STREET_NUMBER = ADDR_HOUSE_NUMBER,
            LOCATION_INFO_COUNTRY_CODE = ADDR_COUNTRY_CODE,
            LOCATION_INFO_PROVINCE = ADDR_PROVINCE_NAME,
            LOCATION_INFO_COUNTY = ADDR_COUNTY_NAME,
            LOCATION_INFO_CITY = ADDR_CITY_NAME,
            LOCATION_INFO_DISTRICT = ADDR_DISTRICT_NAME,
            LOCATION_INFO_POSTAL_CODE = ADDR_POSTAL_CODE,
            LOCATION_INFO_STREET = ADDR_STREET_NAME,
            LOCATION_INFO_HOUSE_NUMBER = ADDR_HOUSE_NUMBER,
            LOCATION_INFO_BUILDING_NAME = ADDR_BUILDING_NAME,
            LOCATION_INFO_BUILDING_FLOOR = ADDR_BUILDING_FLOOR,
            LOCATION_INFO_BUILDING_ROOM = ADDR_BUILDING_ROOM,
            LOCATION_INFO_BUILDING_ZONE = ADDR_BUILDING_ZONE,
            LOCATION_INFO_PLACE_NAME = PLACE_NAME,
            LOCATION_INFO_PLACE_CATEGORY = PLACE_CATEGORY,
            LOCATION_INFO_PLACE_DESCRIPTION = PLACE_DESCRIPTION,
            LOCATION_INFO_PLACE_PHONE = PLACE_PHONE_NUMBER,
            LOCATION_INFO_PLACE_URL = PLACE_URL,
            LOCATION_INFO_PLACE_UID = PLACE_UID,
        }

        /// <summary>
        /// Points either to a block this object allocated or to an attached one it must not free;
        /// isAttached records which.
        /// </summary>
        unsafe private ngeo.LocationInfo* m_locationInfo;
        /// <summary>
        /// It is public and writable, so setting it true by hand also stops this object from
        /// freeing its own block.
        /// </summary>
        public bool isAttached = false;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public unsafe LocationInfo()
        {
            // Allocates unmanaged memory sized for the native struct and constructs into it. On
            // failure the block is freed and the exception rethrown, and m_locationInfo is never
            // assigned.
            var p = (ngeo.LocationInfo*)Marshal.AllocHGlobal(sizeof(ngeo.LocationInfo));
            try
            {
                *p = new ngeo.LocationInfo();
            }
            catch
            {
                Marshal.FreeHGlobal((IntPtr)p);
                throw;
            }
            m_locationInfo = p;
        }

        // オーバーライド エディタを使用して、ファイナライザをオーバーライドします。
        unsafe ~LocationInfo()
        {
            // このコードを変更しないでください。クリーンアップ コードを上の Dispose(bool disposing) に記述します。
            Dispose(false);
        }

        private unsafe void ReleaseNative()
        {
            // Borrowed pointers are skipped here, so an attached record is never disposed or freed
            // by this wrapper.
            if (!isAttached)
            {
                var p = m_locationInfo;
                if (p != null)
                {
                    p->Dispose();
                    Marshal.FreeHGlobal((IntPtr)p);
                    m_locationInfo = null;
                }
            }
        }

        public unsafe bool has(Field field)
        {
            return m_locationInfo->has((ngeo.LocationInfo.Field)field);
        }

        /// <summary>
        /// The current block, if owned, is freed before li is taken. A null li leaves the pointer and
        /// the flag unchanged.
        /// </summary>
        public unsafe void Attach(ngeo.LocationInfo* li)
        {
            if (li != null)
            {
                {
                    var p = m_locationInfo;
                    // Only an owned block is released before it is replaced. After a first Attach
                    // the flag is true, so a second Attach frees neither pointer.
                    if (p != null && !isAttached)
                    {
                        p->Dispose();
                        Marshal.FreeHGlobal((IntPtr)p);
                    }
                }
                m_locationInfo = li;
                // The flag is never cleared in this class, so from here on this object frees no
                // memory, even after a later Attach.
                isAttached = true;
            }
        }

        public unsafe ngeo.LocationInfo* locationInfo
        {
            get
            {
                return m_locationInfo;
            }
        }

        #region IDispose

        /// <summary>
        /// Both branches release only an owned block; the disposing branch repeats ReleaseNative
        /// inline, and nulling the pointer makes a second Dispose do nothing.
        /// </summary>
        protected virtual unsafe void Dispose(bool a_disposing)
        {
            if (a_disposing)
            {
                if (!isAttached)
                {
                    var p = m_locationInfo;
                    if (p != null)
                    {
                        p->Dispose();
                        Marshal.FreeHGlobal((IntPtr)p);
                        m_locationInfo = null;
                    }
                }
            }
            else
            {
                ReleaseNative();
            }
        }

        // このコードは、破棄可能なパターンを正しく実装できるように追加されました。
        public void Dispose()
        {
            // このコードを変更しないでください。クリーンアップ コードを Dispose(bool disposing) に記述します。
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
