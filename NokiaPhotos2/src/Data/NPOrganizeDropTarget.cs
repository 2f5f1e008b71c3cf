/*
 * Accepts files dragged in from outside the application and passes them to the shared file import
 * controller. IsValidDataObject refuses the application's own clipboard formats, so in-app drags
 * of photos or device items are not taken here. It admits a file drop only while the import
 * controller can import. OnDropCompleted builds the file list and import flags, then asks the
 * controller to check the files and import them.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Nokia.NokiaPhotos.Utilities;
using System.Windows.Controls;

using System.IO;
using Nokia.MPlatform.MDataStore;
using Nokia.MPlatform.MItems;


namespace Nokia.NokiaPhotos.Data
{
    public class NPOrganizeDropTarget : INPDropTarget
    {
        private System.Windows.UIElement target;

        public bool IsValidDataObject(System.Windows.IDataObject data)
        {
            // Metadata types shall not allow use drop items directly in play mode
            if (data.GetDataPresent(NPClipBoardData.Format.Name))
                return false;
            if(data.GetDataPresent(NPDeviceClipBoardData.Format.Name))
                return false;

            if (data.GetDataPresent(DataFormats.FileDrop) &&
                NPUIGlobals.FileImportController.CanImport)
            {
                return true;
            }

            return false;
        }

        public void OnDropCompleted(System.Windows.IDataObject data, System.Windows.Point dropPoint)
        {
            string[] sFileList = (string[])data.GetData(DataFormats.FileDrop);

            if (sFileList != null && sFileList.Length > 0)
            {
                List<String> files = new List<String>();
                foreach (String file in sFileList)
                {
                    files.Add(file);
                }

                // Only the first file's folder is examined, so the flags chosen here apply to the
                // whole dropped set.
                FileInfo fileInfo = new FileInfo(sFileList[0]);
                DirectoryInfo dirInfo = new DirectoryInfo(fileInfo.Directory.ToString());

                // Set the import flags accordingly.
                EMDataStoreAddFlags flags = EMDataStoreAddFlags.E_ADD_COPY |
                    EMDataStoreAddFlags.E_ADD_IMPORT;

                // The trailing backslash is trimmed so files lying directly in the temp folder
                // still match: their directory reads as C:\Temp, which does not start with a temp
                // path of C:\Temp\.
                String tempDirPath = Path.GetTempPath().TrimEnd('\\');
                if(dirInfo.ToString().StartsWith(tempDirPath))
                {
                    // This replaces the copy and import flags rather than adding to them, so files
                    // from the temp folder go in with only duplicate checking disabled.
                    flags = EMDataStoreAddFlags.E_ADD_DISABLE_DUPLICATE_CHECK;
                }


                // CheckFiles may change the flags through ref, and the import runs only when it
                // returns false.
                if(!NPUIGlobals.FileImportController.CheckFiles(files, ref flags))
                {
                    NPUIGlobals.FileImportController.ImportFilesToDataStore(files, flags);
                }
            }

        }

        public System.Windows.UIElement GetVisualFeedback(System.Windows.IDataObject data)
        {
            // No custom drag visual is supplied for this target.
            return null;
        }

        public Point GetOffsetPoint(IDataObject data)
        {
            Point offsetPoint = new Point();
            // Falls back to (0,0) when the drag carries no recorded mouse offset.
            if (data.GetDataPresent(NPDnDDataFormats.NPMousePoint))
            {
                offsetPoint = (Point)(data.GetData(NPDnDDataFormats.NPMousePoint));
            }
            return offsetPoint;
        }
        public void OnDragEnter(IDataObject data)
        {
        }
        public void OnDragLeave()
        {
        }

        public UIElement TargetUI
        {
            get { return target; }
            set { target = value; }
        }
    }
}
