using System;
using System.IO;
using System.Xml.Serialization;
using LBBackupServiceLib;
using Nokia.MPlatform.MDataStore;
using Nokia.NokiaPhotos.ClassLibrary;
using Nokia.NokiaPhotos.Controllers;
using Nokia.NokiaPhotos.DataStoreLib;
using Nokia.NokiaPhotos.Dialogs;
using Nokia.NokiaPhotos.NPResources;

namespace Nokia.NokiaPhotos
{
    /// <summary>
    /// Puts a backup made by NPBackupController back into the library, then its watched folders
    /// and map places.
    /// </summary>
    public class NPRestoreController : IDisposable
    {
        private LBBackupService restoreService;
        private int m_nResult;

        /// <summary>
        /// Asks for the backup folder and restores it; returns when the restore has finished.
        /// </summary>
        public void Init()
        {
            System.Windows.Forms.FolderBrowserDialog folderDialog = new System.Windows.Forms.FolderBrowserDialog();
            folderDialog.ShowNewFolderButton = false;
            if (folderDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }

            if (!Restore(folderDialog.SelectedPath, MDataStoreUtils.DataStore))
            {
                NPMessageBox.Show(NPUIGlobals.MainWindow,
                                  NPResourceUtilities.GetUIString("IDS_AN_ERROR_OCCURRED"),
                                  NPResourceUtilities.GetUIString("IDS_APPLICATION_NAME"));
                return;
            }

            // Completion: the watched folders and map places saved with the backup come back too.
            if (restoreService.WatchFolders != null)
            {
                XmlSerializer reader = new XmlSerializer(typeof(NPWatchFolders));
                using (StreamReader file = new StreamReader(restoreService.WatchFolders))
                {
                    foreach (NPWatchFolder folder in (NPWatchFolders)reader.Deserialize(file))
                    {
                        NPUIGlobals.FolderWatchController.AddFolder(folder.Path);
                    }
                }
            }
            if (restoreService.MapPlaces != null)
            {
                NPUIGlobals.PageMap.LoadPlaces(restoreService.MapPlaces);
            }
        }

        /// <summary>
        /// Restores the items and files of a backup folder into the data store; false when the
        /// service reports a failure.
        /// </summary>
        public bool Restore(string backupFolder, IMDataStore dataStore)
        {
            m_nResult = -1;
            restoreService = new LBBackupService();
            restoreService.OnEvent += restoreService_OnEvent;
            restoreService.Init(dataStore);
            restoreService.Restore(backupFolder);
            return m_nResult >= 0;
        }

        private void restoreService_OnEvent(object piEvent)
        {
            ILBBackupEvent backupEvt = piEvent as ILBBackupEvent;
            if (backupEvt != null && backupEvt.Type == (int)ILBBackupEventTypes.EventTypeOperationCompleted)
            {
                m_nResult = Convert.ToInt32(backupEvt.Data);
            }
        }

        public void Dispose()
        {
            if (restoreService != null)
            {
                restoreService.OnEvent -= restoreService_OnEvent;
                restoreService = null;
            }
        }
    }
}
