/*
 * Holds a connection info, a resource loader and a database mapper, and each property getter
 * creates its object on first access if no value has been supplied. The mapper and loader getters
 * both read ConnectionInfo. A connection passed to Init or the setter before their first access is
 * therefore the one they are initialized with. Otherwise a default connection is built from paths
 * under the user's documents folder and from an install directory read from the registry. Setting
 * ConnectionInfo later does not reinitialize a mapper or loader that already exists. Dispose nulls
 * all three, so the next getter access rebuilds defaults rather than failing.
 */
using System;

namespace Nokia.LifeblogLegacyLib
{
    public class LBDatabaseController : IDisposable
    {
        private LBDomainObjectsLib.LBConnectionInfo m_connectionInfo = null;
        private LBResourceLib.LBResourceLoaderClass m_resourceLoader = null;
        private LBDatabaseMapperLib.LBDatabaseMapperClass m_dbMapper = null;
        /// <summary>
        /// Set only when ConnectionInfo builds its defaults: it holds the registry INSTALLDIR
        /// value, or a fixed fallback when that value is missing.
        /// </summary>
        private string m_strLBInstDir;

        #region PUBLIC_INTERFACE

        public void Dispose()
        {
            DatabaseMapper = null;
            ConnectionInfo = null;
            ResourceLoader = null;
        }

        /// <summary>
        /// Null arguments are ignored, which leaves the existing value, or the lazy default, in
        /// place.
        /// </summary>
        public void Init(LBDomainObjectsLib.LBConnectionInfo connection,
                         LBResourceLib.LBResourceLoaderClass resource)
        {
            if (connection != null)
            {
                ConnectionInfo = connection;
            }
            if (resource != null)
            {
                ResourceLoader = resource;
            }
        }


        #region PUBLIC_PROPERTIES

        public LBDatabaseMapperLib.LBDatabaseMapperClass DatabaseMapper
        {
            set { m_dbMapper = value; }
            get
            {
                if (m_dbMapper == null)
                {
                    // Reading ConnectionInfo here may first trigger the building of the default
                    // connection.
                    m_dbMapper = new LBDatabaseMapperLib.LBDatabaseMapperClass();
                    m_dbMapper.Init(ConnectionInfo, 0);
                }
                return m_dbMapper;
            }
        }

        public LBDomainObjectsLib.LBConnectionInfo ConnectionInfo
        {
            set { m_connectionInfo = value; }
            get
            {
                if (m_connectionInfo == null)
                {
                    m_connectionInfo = new LBDomainObjectsLib.LBConnectionInfoClass();


                    // Environment.SpecialFolder.Personal is the user's documents folder; the
                    // database, data store and thumbnail paths below are fixed subpaths of it.
                    string appDataDir = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    m_connectionInfo.DatabasePath = appDataDir + "\\NokiaLifeblogData\\DataBase_2\\NokiaLifeblogDataBase.db3";


                    m_connectionInfo.DataStorePath = appDataDir + "\\NokiaLifeblogData\\DataStore";
                    m_connectionInfo.ThumbnailDBPath = appDataDir + "\\NokiaLifeblogData\\Thumbnails_2\\NokiaLifeblogThumbnails.db3";
                    m_connectionInfo.TempPath = System.IO.Path.GetTempPath();

                    string imageDir = "C:\\Program Files\\Nokia\\Nokia Lifeblog\\Images";
                    string languageDLLPath =
                        "C:\\Program Files\\Nokia\\Nokia Lifeblog\\Languages\\LBStringsEN-GB.dll";

                    Microsoft.Win32.RegistryKey HKLM = Microsoft.Win32.Registry.LocalMachine;
                    // OpenSubKey opens the key read-only and returns null if it is absent.
                    Microsoft.Win32.RegistryKey key =
                        HKLM.OpenSubKey("SOFTWARE\\Nokia\\Lifeblog", false);
                    // Falls back to the fixed directory when either the key or its INSTALLDIR
                    // value is missing.
                    if (key != null && key.GetValue("INSTALLDIR") != null)
                    {
                        m_strLBInstDir = (string)key.GetValue("INSTALLDIR");
                    }
                    else
                    {
                        m_strLBInstDir = "C:\\Program Files\\Nokia\\Nokia Lifeblog";
                    }

                    // Path.Combine adds the separator, so an install directory of C:\App gives
                    // C:\App\Images and C:\App\Languages\LBStringsEN-GB.dll; these values replace
                    // the literals assigned above.
                    imageDir = System.IO.Path.Combine(m_strLBInstDir, "Images");
                    languageDLLPath = System.IO.Path.Combine(m_strLBInstDir, "Languages\\LBStringsEN-GB.dll");

                    m_connectionInfo.ImageResourcePath = imageDir;
                    m_connectionInfo.LanguageDLL = languageDLLPath;
                }
                return m_connectionInfo;
            }
        }

        public LBResourceLib.LBResourceLoaderClass ResourceLoader
        {
            set { m_resourceLoader = value; }
            get
            {
                if (m_resourceLoader == null)
                {
                    m_resourceLoader = new LBResourceLib.LBResourceLoaderClass();
                    m_resourceLoader.Init(ConnectionInfo);
                }
                return m_resourceLoader;
            }
        }

        private LBEnumLib.ILBObjectEnum GetObjects(DateTime dtStart, DateTime dtEnd)
        {
            // An empty range returns null instead of an enumeration, so callers must check for
            // null before using the result.
            if (dtStart == dtEnd)
            {
                return null;
            }
            return (LBEnumLib.ILBObjectEnum)(
                DatabaseMapper.GetLBObjects(1,
                dtStart,
                dtEnd,
                Int32.MinValue,
                Int32.MinValue,
                4,
                0,
                null,
                null,
                false,
                null,
                false));
        }

        /// <summary>
        /// Runs the same mapper query as GetObjects, but over a fixed wide date range, and it has
        /// no empty-range check.
        /// </summary>
        private LBEnumLib.ILBObjectEnum GetAllObjects()
        {
            DateTime dtStart = new DateTime(1900, 1, 1);
            DateTime dtEnd = new DateTime(2099, 1, 1);

            return (LBEnumLib.ILBObjectEnum)(
                DatabaseMapper.GetLBObjects(1,
                dtStart,
                dtEnd,
                Int32.MinValue,
                Int32.MinValue,
                4,
                0,
                null,
                null,
                false,
                null,
                false));
        }
        #endregion // PUBLIC_PROPERTIES
        #endregion // PUBLIC_INTERFACE
    }
}
