/*
 * Wraps a native geocoding finder that lives in unmanaged memory and forwards forward and reverse
 * geocoding calls to it. The constructor builds the native object from a MapModel's native model.
 * The begin_ methods pass a LocationInfo or GeoCoordinates, plus a FinderListener's native
 * listener pointer, and the cancel_ and poll_ methods act on the same native object. Each method's
 * native result is cast by value to ErrorCode. The native block is released once, by Dispose or
 * the finalizer, after which m_finder is null.
 */
using System;
using System.Runtime.InteropServices;

namespace MapWrapper
{
    public class Finder : IDisposable
    {
        /// <summary>
        /// Owned pointer to an AllocHGlobal block holding the native finder; it is null after
        /// release, so no method may be called after Dispose.
        /// </summary>
        unsafe private ngeo.Finder* m_finder;

        public unsafe Finder(MapModel model)
        {
            var p = (ngeo.Finder*)Marshal.AllocHGlobal(sizeof(ngeo.Finder));
            // If native construction throws, the block is freed and the exception rethrown, and
            // m_finder is assigned only on success, so a failed constructor leaves nothing to
            // release.
            try
            {
                *p = new ngeo.Finder(model.mapModel);
            }
            catch
            {
                Marshal.FreeHGlobal((IntPtr)p);
                throw;
            }
            m_finder = p;
        }

        // オーバーライド エディタを使用して、ファイナライザをオーバーライドします。
        unsafe ~Finder()
        {
            // このコードを変更しないでください。クリーンアップ コードを上の Dispose(bool disposing) に記述します。
            Dispose(false);
        }

        private unsafe void ReleaseNative()
        {
            var p = m_finder;
            if (p != null)
            {
                // The native object is disposed before its memory is freed, and the pointer is
                // nulled so a second release does nothing.
                p->Dispose();
                Marshal.FreeHGlobal((IntPtr)p);
                m_finder = null;
            }
        }

        public unsafe ErrorCode begin_geocoding(LocationInfo location, FinderListener listener)
        {
            return (ErrorCode)m_finder->begin_geocoding(location.locationInfo, (ngeo.FinderListener*)listener.listener);
        }

        public unsafe ErrorCode begin_geocoding(LocationInfo location, GeoCoordinates location_hint, FinderListener listener)
        {
            return (ErrorCode)m_finder->begin_geocoding(location.locationInfo, location_hint.geoCoordinates, (ngeo.FinderListener*)listener.listener);
        }

        public unsafe ErrorCode begin_reverse_geocoding(GeoCoordinates position, FinderListener listener)
        {
            return (ErrorCode)m_finder->begin_reverse_geocoding(position.geoCoordinates, (ngeo.FinderListener*)listener.listener);
        }

        public unsafe ErrorCode cancel_geocoding()
        {
            return (ErrorCode)m_finder->cancel_geocoding();
        }

        public unsafe ErrorCode cancel_reverse_geocoding()
        {
            return (ErrorCode)m_finder->cancel_reverse_geocoding();
        }

        public unsafe ErrorCode poll_geocoding()
        {
            return (ErrorCode)m_finder->poll_geocoding();
        }

        public unsafe ErrorCode poll_reverse_geocoding()
        {
            return (ErrorCode)m_finder->poll_reverse_geocoding();
        }
        #region IDispose

        protected virtual unsafe void Dispose(bool a_disposing)
        {
            if (a_disposing)
            {
                var p = m_finder;
                if (p != null)
                {
                    p->Dispose();
                    Marshal.FreeHGlobal((IntPtr)p);
                    m_finder = null;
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
