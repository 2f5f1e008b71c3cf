/*
 * Builds an XML file list of the selected items whose type is a supported video or image format,
 * then starts the external program at NPUIGlobals.APEPath and passes it the list's path on the
 * command line. LaunchAPE picks a random path under NPUIGlobals.TempPath and stores it in
 * startFilePath before calling WriteAPEXML, which reads that field, so this order must be kept.
 * CheckAPESupport runs the same type test without writing anything, to tell whether any selected
 * item qualifies.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows;

namespace Nokia.NokiaPhotos.Controllers
{
    using Nokia.NokiaPhotos.DataStoreLib;
    using Nokia.MPlatform.MItems;

    public class NPExportDVDBurnController
    {
        /// <summary>
        /// Returns false for an empty selection, or when the launch throws a disposed-object, Win32
        /// or file-not-found exception. Any other exception is rethrown. An empty APEPath skips the
        /// launch but still returns true.
        /// </summary>
        public bool LaunchAPE(List<string> selectedItems)
        {
            if (selectedItems.Count == 0)
            {
                return false;
            }
            try
            {
                if (NPUIGlobals.APEPath.Length > 0)
                {
                    // A random file name under NPUIGlobals.TempPath.
                    startFilePath = NPUIGlobals.TempPath + Path.GetFileName(Path.GetRandomFileName());
                    WriteAPEXML(selectedItems);
                    Process.Start(NPUIGlobals.APEPath, " /SendToCommand \"" + startFilePath + "\"");
                }
            }
            catch (Exception e)
            {
                if (e is ObjectDisposedException || e is System.ComponentModel.Win32Exception || e is System.IO.FileNotFoundException)
                {
                    return false;
                }
                else
                {
                    throw;
                }
            }

            return true;
        }

        /// <summary>
        /// Matches exact strings only, so a different letter case or an added parameter does not
        /// match.
        /// </summary>
        private bool IsAPESupportedType(string mimeType)
        {
            if (mimeType == "video/3gpp" || mimeType == "video/mp4")
            {
                return true;
            }
            if (mimeType == "image/jpeg" || mimeType == "image/gif" || mimeType == "image/bmp" || mimeType == "image/tiff")
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true at the first item with a supported type, and false when the selection is
        /// empty or no item qualifies.
        /// </summary>
        public bool CheckAPESupport(List<string> selection)
        {
            int count = selection.Count;
            if ( count == 0 )
            {
                return false;
            }

            // Only ItemType is requested because only the type test runs here.
            IMEnum items = MDataStoreUtils.PopulateItems(selection, "Item.ItemType", NPUIGlobals.CurrentView.GetDS());
            for ( int i = 0; i < items.Count; i++ )
            {
                IMItem item = (IMItem)items[i];

                string mimeType = (string)((IMEnumProperty)item.Properties)["ItemType", "http://sw.nokia.com/MdE"];
                if ( IsAPESupportedType(mimeType) )
                {
                    return true;
                }
            }

            return false;
        }

        private void WriteAPEXML(List<string> selection)
        {
            // Returns at once if LaunchAPE has not yet set the path.
            if (startFilePath.Length == 0)
            {
                return;
            }

            int count = selection.Count;
            if ( count == 0 )
            {
                return;
            }

            IMEnum items = MDataStoreUtils.PopulateItems(selection, "Item.ItemType,Item.URI", NPUIGlobals.CurrentView.GetDS());
            string xml = "<file-list version='2.0' author='Adobe Photoshop Elements' sendToDVD='true' deleteThisFileAfterProcessing='false' automateToSequence='true'>\r\n";
            bool playlistNeeded = false;
            for ( int i = 0; i < items.Count; i++ )
            {
                IMItem item = (IMItem)items[i];

                string mimeType = (string)((IMEnumProperty)item.Properties)["ItemType", "http://sw.nokia.com/MdE"];
                if ( IsAPESupportedType(mimeType) )
                {
                    playlistNeeded = true;
                    xml += "<file>";
                    // Escaping keeps characters such as & or < in a URI from breaking the XML.
                    xml += System.Security.SecurityElement.Escape((string)((IMEnumProperty)item.Properties)["URI", "http://sw.nokia.com/MdE"]);
                    xml += "</file>\r\n";
                }
            }
            xml += "</file-list>\r\n";
            // The file is written only when at least one item qualified, so a selection of only
            // unsupported types leaves no file on disk.
            if ( playlistNeeded )
            {
                StreamWriter startWriter = File.CreateText(startFilePath);
                startWriter.Write(xml);
                startWriter.Close();
            }
        }

        /// <summary>
        /// Empty until LaunchAPE assigns it, and it keeps the last path between calls.
        /// </summary>
        private string startFilePath = "";
    }
}
