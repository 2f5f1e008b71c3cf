/*
 * Holds the process-wide updater configuration, initialized on first access, and maps a download
 * path to a file in a local folder.
 */
using System.IO;
using Nokia.MILEDEX.UpdateLib.Config;

namespace Nokia.MILEDEX.UpdateLib
{
    public abstract class UpdateManagerGlobals
    {
        private static UpdateManagerConfig m_Configuration = new UpdateManagerConfig();

        public static UpdateManagerConfig Configuration
        {
            get
            {
                if (!m_Configuration.IsInitialized)
                {
                    m_Configuration.Initialize();
                }
                return m_Configuration;
            }
        }

        /// <summary>
        /// Only the last path segment is kept, so "pkg/v2/setup.exe" with folder "C:\Temp" gives
        /// "C:\Temp\setup.exe".
        /// </summary>
        public static string MakeLocalPath(
          string strDownLoadFolder,
          string strEndPath)
        {
            string strFileName = Path.GetFileName(strEndPath);
            return Path.Combine(strDownLoadFolder, strFileName);
        }
    }
}
