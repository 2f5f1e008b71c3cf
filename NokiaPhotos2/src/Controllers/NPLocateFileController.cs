/*
 * Shows media items in Windows Explorer. Locate turns item GUIDs into local file paths by reading
 * each item's URI property from the data store, checks that the files exist, and then starts
 * explorer.exe either on a folder or with one file preselected. Both OpenExplorer overloads build
 * the executable path from the windir environment variable. From Process.Start they let only
 * FileNotFoundException and Win32Exception escape, and other exceptions are swallowed.
 * LocateFolder skips all data store work and opens the given folder directly.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;

using Nokia.MPlatform.MItems;
using Nokia.NokiaPhotos.ClassLibrary;
using Nokia.NokiaPhotos.Controllers;
using Nokia.NokiaPhotos.DataStoreLib;
using Nokia.NokiaPhotos.Dialogs;
using Nokia.NokiaPhotos.NPResources;
using Nokia.NokiaPhotos.Utilities;

namespace Nokia.NokiaPhotos.Controllers
{
    class NPLocateFileController
    {
        #region PUBLIC INTERFACE
        public void LocateFolder(string strPath)
        {
            OpenExplorer(strPath);
        }

        /// <summary>
        /// Wraps the single GUID in a list so that single and multiple locates go through the same
        /// checks.
        /// </summary>
        public void Locate(string guid)
        {
            System.Collections.Generic.List<string> guids = new System.Collections.Generic.List<string>();
            guids.Add(guid);
            Locate(guids);
        }

        public void Locate(System.Collections.Generic.List<string> guids)
        {
            if (guids.Count == 0)
            {
                return;
            }

            string strDirThatExists = "";
            string strDirectory = "";
            string strFile = "";

            // Loads the items with only the URI property. Items without it, or whose URI has an
            // empty local path, are skipped without any message.
            IMEnum items = MDataStoreUtils.PopulateItems(guids, "Item.URI", MDataStoreUtils.DataStore);
            for (int i = 0; i < items.Count; ++i)
            {
                IMItem refItem = ((IMItem)items[i]);
                if (((Nokia.MPlatform.MItems.IMEnumProperty)(refItem.Properties)).KeyExists("URI", "http://sw.nokia.com/MdE"))
                {
                    Uri uri = new Uri((string)((Nokia.MPlatform.MItems.IMEnumProperty)(refItem.Properties))["URI", "http://sw.nokia.com/MdE"]);
                    string strPath = uri.LocalPath;

                    if (strPath.Length > 0)
                    {
                        bool fileExists = File.Exists(strPath);
                        if (fileExists)
                        {
                            // The first existing file fixes both the folder and the file to
                            // select, and later files in the same folder are passed over. For
                            // C:\p\a.jpg and C:\p\b.jpg, Explorer opens C:\p with a.jpg selected.
                            if (strDirThatExists == "")
                            {
                                strDirThatExists = Path.GetDirectoryName(strPath);
                                strFile = Path.GetFileName(strPath);
                            }
                            else
                            {
                                // A file in another folder ends the call with no Explorer window
                                // at all, even when earlier files were found.
                                if (strDirThatExists != Path.GetDirectoryName(strPath))
                                {
                                    // only selecting one file works colectly in explorer window
                                    return;
                                }
                            }
                        }
                        else
                        {
                            // One missing file stops the whole locate: the user sees its path with
                            // the not-found text, and nothing is opened.
                            string strMsg = strPath + " " + NPResourceUtilities.GetUIString("IDS_CANNOT_BE_FOUND");
                            NPMessageBox.Show(Application.Current.MainWindow, strMsg, NPResourceUtilities.GetUIString("IDS_ERROR"), MessageBoxButton.OK, ENPMessageBoxIcon.IconAlert);
                            return;
                        }
                    }
                }
            }

            // Reached only when every item with a path exists. If no item yields a path, both
            // strings stay empty and nothing opens.
            if (strDirThatExists.Length > 0 && strFile.Length > 0)
            {
                OpenExplorer(strDirThatExists, strFile);
            }
            else
                if(strDirThatExists.Length > 0)
                {
                    OpenExplorer(strDirThatExists);
                }
        }
        #endregion

		#region Windows Explorer manipulation
		private string GetWindowsExplorerPath()
        {
			return Path.Combine(Environment.GetEnvironmentVariable("windir"), "explorer.exe");
        }

        private void OpenExplorer(string folder)
        {
            if (folder.Length == 0)
            {
                return;
            }

            folder = folder.Replace('/', '\\');

            try
            {
                // The folder is wrapped in quotes so that a path with spaces reaches Explorer as
                // one argument.
                Process.Start( GetWindowsExplorerPath(), "\"" + folder + "\"" );
            }
            catch (Exception ex)
            {
                if (ex is FileNotFoundException || ex is System.ComponentModel.Win32Exception)
                {
                    throw;
                }
            }
        }
       
        private void OpenExplorer(string folder, string filename)
        {
            if (folder.Length == 0 || filename.Length == 0)
            {
                return;
            }

            string x = Path.Combine(folder, filename);
            x = x.Replace('/', '\\');

            folder = folder.Replace('/', '\\');

            try
            {
                // The /select switch makes Explorer open the parent folder with this file
                // highlighted, and /n asks for a new window.
                Process.Start(GetWindowsExplorerPath(), "/n, /select,\"" + x + "\"");
            }
            catch (Exception ex)
            {
                if (ex is FileNotFoundException || ex is System.ComponentModel.Win32Exception)
                {
                    throw;
                }
            }
        }
        #endregion
    }
}
