/*
 * Decides whether a drag over the photos list may be dropped, and handles the drop. Dropped files
 * go to the file import controller. Dropped item GUIDs have their geo coordinates cleared. Their
 * linked location contexts lose latitude and longitude too. Contexts without cell or network data
 * are then deleted, and the rest are updated. All of this is written to the datastore in one
 * transaction on a background worker. Drag enter and leave switch the list's border highlight on
 * and off, and a GUID drop also switches it off.
 */
#region Using directives

using System.Windows;
using Nokia.NokiaPhotos.Utilities;
using System.Windows.Controls;
using System.Collections.Generic;
using System.IO;
using Nokia.MPlatform.MDataStore;
using Nokia.NokiaPhotos.DataStoreLib;
using Nokia.MPlatform.MItems;
using System.ComponentModel;
using System.Windows.Media;

#endregion

namespace Nokia.NokiaPhotos
{
    /// <summary>
    /// Drop target class for PhotosList UI
    /// </summary>
    /// <threadsafety>Not thread safe</threadsafety>
    public class NPListBoxDropTarget : INPDropTarget
    {   
        /// <summary>
        /// The element this target serves, set through TargetUI; IsValidDataObject starts its
        /// search for the enclosing map page from it.
        /// </summary>
        private UIElement uiElem;

        /// <summary>
        /// Drop Target constructor
        /// </summary>
        public NPListBoxDropTarget()
        {            
        }

        /// <summary>
        /// Gets or sets the Target UI to which this drop target belongs.
        /// </summary>
        public UIElement TargetUI
        {
            get
            {
                return uiElem;
            }
            set
            {
                uiElem = value;
            }
        }
       
        /// <summary>
        /// IsValidDataObject method for drop target
        /// </summary>
        /// <param name="data">IDataObject</param>
        /// <returns>Returns the valid drop target</returns>
        public bool IsValidDataObject(IDataObject data)
        {
            // File drops are accepted as soon as the import controller reports it can import,
            // before any clipboard data is examined.
            if (data.GetDataPresent(DataFormats.FileDrop) && NPUIGlobals.FileImportController.CanImport)
                return true;

            // Apart from files, only the application's own clipboard format can be dropped here;
            // any other data is refused.
            bool hasClipboardData = data.GetDataPresent(NPClipBoardData.Format.Name);

            if (!hasClipboardData)
                return false;

            // Source tells where the drag began; drags from this list itself, from a stack or from
            // a locked map item are refused.
            string source = ((NPClipBoardData)data.GetData(NPClipBoardData.Format.Name)).Source;

            // Not when dragged from the same place
            if (source == "PhotosList")
                return false;

            if (source == "Stack" || source == "LockedMapItem")
                return false;

            // Remaining clipboard drops are accepted only when the ancestor found as "RootPage" is
            // a PageMap; any other page, or none, refuses the drop.
            PageMap pm = ApplicationUtilities.FindParentFrameworkElement(uiElem as FrameworkElement, "RootPage") as PageMap;
            if (pm != null)
                return true;

            return false;
        }

        /// <summary>
        /// OnDropCompleted method for drop target
        /// </summary>
        /// <param name="data">IDataObject</param>
        /// <param name="dropPoint">Point</param>
        public void OnDropCompleted(IDataObject data, Point dropPoint)
        {      
            // If there are files dragged onto the PhotosList Control, then import those files.
            string[] files = (string[])data.GetData(DataFormats.FileDrop);
            // Without file-drop data the cast yields null, so control falls to the GUID branch
            // below.
            if (files != null && files.Length > 0)
            {
                List<string> sl = new List<string>();

                foreach (string str in files)
                {
                    sl.Add(str);
                }

                // Only the first file's folder is checked; if it lies under the temp path, the
                // import runs without interrupting UI. For example, temp "C:\Temp\" trims to
                // "C:\Temp", which prefixes "C:\Temp\drag".
                FileInfo fi = new FileInfo(files[0]);
                DirectoryInfo di = new DirectoryInfo(fi.Directory.ToString());
                EMDataStoreAddFlags flags = EMDataStoreAddFlags.EMDSAddFlagEventHandlerShowUI;
                string s = Path.GetTempPath().TrimEnd('\\');
                if (di.ToString().StartsWith(s))
                {
                    flags = EMDataStoreAddFlags.EMDSAddFlagEventHandlerNoInterrupt;
                }
                // CheckFiles may change the flags through the ref parameter, and the import runs
                // only when it returns false.
                if (!NPUIGlobals.FileImportController.CheckFiles(sl, ref flags))
                {
                    NPUIGlobals.FileImportController.ImportFilesToDataStore(sl, flags);
                }
            }
            else
            {
                // The data gets transferred as a Clipboard GUID from MEnumClass directly
                string[] itemGuids = ((NPClipBoardData)data.GetData(NPClipBoardData.Format.Name)).Guids;

                if (itemGuids.Length > 0)
                {
                    // Each GUID becomes a new item carrying just that GUID with its W3C lat/long
                    // properties set to null, so updating it strips the photo's coordinates; the
                    // list is also asked to show each item.
                    MEnum mEnum = new MEnumClass();
                    foreach (string str in itemGuids)
                    {
                        MItem mitem = new MItemClass();
                        mitem.GUID = str;
                        NPUIGlobals.PageMap.ShowItemInPhotosListCommand(str);
                        mitem.Changed = false;
                        mitem.Properties["lat", "http://www.w3.org/2003/01/geo/wgs84_pos#"] = null;
                        mitem.Properties["long", "http://www.w3.org/2003/01/geo/wgs84_pos#"] = null;
                        mEnum.Add(mitem);	
                    }             

                    // The location contexts linked to the dropped items are fetched from the
                    // current view's datastore before any change is written.
                    IMEnum locationContext = MDataStoreUtils.GetLocationContexts(mEnum, NPUIGlobals.CurrentView.GetDS());

                    MEnum mEnumWithCellId = new MEnumClass();
                    MEnum mEnumWithoutCellId = new MEnumClass();

                    // Only contexts holding both MdE Latitude and Longitude are handled; their
                    // coordinates are nulled. A context with none of the five cell or network keys
                    // goes to the delete list; one with any of them is kept and goes to the update
                    // list.
                    foreach (IMItem item in locationContext)
                    {
                        // First do not delete contexts for image items
                        if (item.Properties.KeyExists("Latitude", "http://sw.nokia.com/MdE"))
                        {
                            if (item.Properties.KeyExists("Longitude", "http://sw.nokia.com/MdE"))
                            {
                                item.Properties["Latitude", "http://sw.nokia.com/MdE"] = null;
                                item.Properties["Longitude", "http://sw.nokia.com/MdE"] = null;

                                if (item.Properties.KeyExists("CellID", "http://sw.nokia.com/MdE") == false &&
                                    item.Properties.KeyExists("Country", "http://sw.nokia.com/MdE") == false &&
                                    item.Properties.KeyExists("CountryCode", "http://sw.nokia.com/MdE") == false &&
                                    item.Properties.KeyExists("LocationAreaCode", "http://sw.nokia.com/MdE") == false &&
                                    item.Properties.KeyExists("NetworkCode", "http://sw.nokia.com/MdE") == false)
                                {
                                    mEnumWithoutCellId.Add(item);
                                }
                                else
                                {
                                    mEnumWithCellId.Add(item);
                                }
                            }
                        }
                    }

                    // The geo display is cleared on the calling thread at once, while the
                    // datastore writes run on the worker.
                    NPUIGlobals.PageMap.InstantlyRemoveGeo(mEnum);

                    BackgroundWorker worker = new BackgroundWorker();
                    worker.DoWork += DoUpdateItems;

                    // The slot order is relied on by DoUpdateItems: 0 holds the items, 1 the
                    // contexts to delete, 2 the contexts to update.
                    object[] pars = new object[3];
                    pars[0] = mEnum;
                    pars[1] = mEnumWithoutCellId;
                    pars[2] = mEnumWithCellId;

                    worker.RunWorkerAsync(pars);
                }
                (NPUIGlobals.PageMap.PhotosList.PhotosList).BorderBrush = null;
            }
        }

        /// <summary>
        /// Runs on the worker thread and writes everything inside one transaction. It deletes links
        /// to doomed contexts, deletes those contexts, updates the kept contexts, updates the
        /// items, and then commits.
        /// </summary>
        private void DoUpdateItems(object sender, DoWorkEventArgs e)
        {
            object[] pars = e.Argument as object[];

            MEnum nonLocationContextsItems = pars[0] as MEnum;
            MEnum locationContextsWithoutCellIdItems = pars[1] as MEnum;
            MEnum locationContextsWithCellIdItems = pars[2] as MEnum;

            NPUIGlobals.CurrentView.GetDS().Transaction.BeginTransaction();

            if (locationContextsWithoutCellIdItems.Count > 0)
            {
                foreach (IMItem contextItem in locationContextsWithoutCellIdItems)
                {
                    // Links pointing at a context are removed before the context itself is
                    // deleted.
                    MDataStoreUtils.DeleteLinksTo(contextItem.GUID, NPUIGlobals.CurrentView.GetDS());
                }
                NPUIGlobals.CurrentView.GetDS().Delete(locationContextsWithoutCellIdItems);
            }

            if (locationContextsWithCellIdItems.Count > 0)
            {
                NPUIGlobals.CurrentView.GetDS().Update(locationContextsWithCellIdItems, 0);
            }

            // The stripped items are updated even when no context was found, so photo coordinates
            // are cleared in every GUID drop.
            NPUIGlobals.CurrentView.GetDS().Update(nonLocationContextsItems, 0);

            NPUIGlobals.CurrentView.GetDS().Transaction.CommitTransaction();
        }



        /// <summary>
        /// Gets the visual feedback out of the drag event.
        /// </summary>
        /// <param name="data">The IDataObject for which to get the feedback.</param>
        /// <returns>The visual feedback.</returns>
        public UIElement GetVisualFeedback(IDataObject data)
        {
            // No drag image is supplied by this target.
            return null;
        }

        /// <summary>
        /// Gets the offset point out of the drag event.
        /// </summary>
        /// <param name="data">The IDataObject for which to get the point.</param>
        /// <returns>The offset point.</returns>
        public Point GetOffsetPoint(IDataObject data)
        {
            // Returns (0,0) when the drag data carries no recorded mouse point.
            Point p = new Point();
            
            if (data.GetDataPresent(NPDnDDataFormats.NPMousePoint))
                p = (Point)data.GetData(NPDnDDataFormats.NPMousePoint);

            return p;
        }      

        private delegate void NoParamDeleg();

        /// <summary>
        /// OnDragEnter method
        /// </summary>
        /// <param name="data">IDataObject</param>
        public void OnDragEnter(IDataObject data)
        {    
            (NPUIGlobals.PageMap.PhotosList.PhotosList).BorderBrush = NPUIGlobals.PageMap.FindResource("ListItemMouseOverFillBrush") as Brush;
        }


        /// <summary>
        /// OnDragLeave method for PhotosList drop target
        /// </summary>
        public void OnDragLeave()
        {           
            (NPUIGlobals.PageMap.PhotosList.PhotosList).BorderBrush = null;
        }

    }
}
