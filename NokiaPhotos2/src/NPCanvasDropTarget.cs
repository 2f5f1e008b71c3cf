/*
 * Handles drag-and-drop onto a map canvas. It decides whether dragged data is accepted, and
 * highlights a map item under the pointer while dragging. On drop it either imports files from
 * disk at the drop location or moves existing items to a position chosen from what lies under the
 * pointer. TargetUI must be set before these callbacks run, because each of them searches upward
 * from that element. New coordinates are applied to the map at once, then written to the data
 * store on a BackgroundWorker.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Nokia.NokiaPhotos.Utilities;
using Nokia.NokiaPhotos.Controls;
using Nokia.MPlatform.MItems;
using System.Windows.Media;
using Nokia.PCFramework.UI.Windows;
using Nokia.NokiaPhotos.NPResources;
using Nokia.MPlatform.MDataStore;
using System.IO;

namespace Nokia.NokiaPhotos
{
    public class NPCanvasDropTarget : INPDropTarget
    {
        /// <summary>
        /// Backing field for TargetUI, the element the pointer is over.
        /// </summary>
        private UIElement uiElem;

        private delegate void NoParamDeleg();

        public NPCanvasDropTarget()
        {

        }
      
        /// <summary>
        /// A file drop is accepted only while the import controller allows importing. Otherwise the
        /// data must carry the application's clipboard format, and its Source decides: "PhotosList"
        /// is accepted, "Stack" and "LockedMapItem" are rejected, and any other source needs
        /// TargetUI inside a PageMap.
        /// </summary>
        public bool IsValidDataObject(System.Windows.IDataObject data)
        {
            if (data.GetDataPresent(DataFormats.FileDrop) && NPUIGlobals.FileImportController.CanImport) return true;
            
            if (!data.GetDataPresent(NPClipBoardData.Format.Name)) return false;
            
            string source = (data.GetData(NPClipBoardData.Format.Name) as NPClipBoardData).Source;
            if(source == "PhotosList")
            {
                return true;
            }
            else if(source == "Stack" || source == "LockedMapItem")
            {
                return false;
            }

            // The parent lookup is by the name "RootPage". A parent with that name but of another
            // type casts to null, and the drop is rejected.
            PageMap pageMap = ApplicationUtilities.FindParentFrameworkElement(uiElem as FrameworkElement, "RootPage") as PageMap;
            if (pageMap != null)
            {
                return true;
            }

            return false;
        }

        public virtual void OnDropCompleted(System.Windows.IDataObject data, Point dropPoint)
        {
            
            // Context: drop on external application
            // e.g. Windows Explorer, Other instance of application, Desktop etc.
            string[] files = (string[])data.GetData(DataFormats.FileDrop);
            // Computed before the branch so that a file drop on empty map lands at the pointer. A
            // drop on a map item replaces it with that item's coordinates.
            MapWrapper.GeoCoordinates geoCoorinates = NPUIGlobals.PageMap.ConvertToGeo(dropPoint);

            if (files != null && files.Length > 0)
            {
                MapItem mapItem = NPUIGlobals.PageMap.GetItemFromPoint(dropPoint);
                if (mapItem != null)
                {
                    geoCoorinates = new MapWrapper.GeoCoordinates(mapItem.Latitude, mapItem.Longitude);
                }

                List<string> paths = new List<string>();
                paths.AddRange(files);
                // Only the first file's folder is examined, and the flag chosen from it applies to
                // every dropped file.
                FileInfo fi = new FileInfo(files[0]);
                DirectoryInfo workingDirectory = new DirectoryInfo(fi.Directory.ToString());

                // Files are moved into the store by default, and copied only when they come from
                // the temp folder.
                EMDataStoreAddFlags flags = EMDataStoreAddFlags.EMDSAF_MOVE;

                // The trailing backslash is trimmed so the prefix test matches both the temp
                // folder itself and its subfolders. For example, "C:\Temp\" becomes "C:\Temp",
                // which matches "C:\Temp" and "C:\Temp\sub".
                string tempPath = System.IO.Path.GetTempPath().TrimEnd(new char[] { '\\' });
                if (workingDirectory.ToString().StartsWith(tempPath))
                {
                    flags = EMDataStoreAddFlags.EMDSAF_COPY;
                }

                // The flags are passed by reference, so CheckFiles may change them. Import runs
                // only when it returns false and the list still holds paths.
                if (!NPUIGlobals.FileImportController.CheckFiles(paths, ref flags))
                {
                    if (paths.Count > 0)
                    {
                        NPUIGlobals.FileImportController.ImportFilesToDataStore(paths, flags, geoCoorinates.latitude, geoCoorinates.longitude);
                    }
                }
                // A file drop ends here and never reaches the relocation below.
                return;
            }

            string[] itemIds = (data.GetData(NPClipBoardData.Format.Name) as NPClipBoardData).Guids;
            
            FrameworkElement frameworkElement = null;
            // The target is picked by the first match in this order: an enclosing MapItem, an
            // enclosing MapImageViewer, an image named "MapImage", then a control named
            // "SearchPin". A drop on anything else changes nothing.
            if ((frameworkElement = ApplicationUtilities.FindParentFrameworkElement(TargetUI as FrameworkElement, typeof(MapItem))) != null)
            {
                // move map item with geo coordinates to map item's
                MapItem mapItem = frameworkElement as MapItem;
                geoCoorinates = new MapWrapper.GeoCoordinates(mapItem.Latitude, mapItem.Longitude);
                if (itemIds != null && itemIds.Length > 0)
                {
                    // Records the first dragged item and the target item's geo object on the page
                    // map before the update is applied.
                    NPUIGlobals.PageMap.showOnTop = itemIds[0];
                    NPUIGlobals.PageMap.nextGeoObj = NPUIGlobals.PageMap.itemsManager.GetGeoObj(mapItem.GUID);
                }
            }
            else if ((frameworkElement = ApplicationUtilities.FindParentFrameworkElement(TargetUI as FrameworkElement, typeof(MapImageViewer))) != null)
            {
                // move map item with geo coordinates to map image viewer's
                MapItem mapItem = (frameworkElement as MapImageViewer).DataContext as MapItem;
                if (mapItem != null)
                {
                    geoCoorinates = new MapWrapper.GeoCoordinates(mapItem.Latitude, mapItem.Longitude);
                }
            }
            else if (TargetUI is Image && ((Image)TargetUI).Name == "MapImage")
            {
                // move map item with geo coordinates to virtual map's
                geoCoorinates = NPUIGlobals.PageMap.ConvertToGeo(dropPoint);
            }
            else if (TargetUI is Control && ((Control)TargetUI).Name == "SearchPin")
            {
                geoCoorinates = NPUIGlobals.PageMap.PinLocation;
            }
            else
            {
                return;
            }
            bool warning = false;
            if (geoCoorinates != null && itemIds.Length > 0)
            {
                // The first dragged item's current geo object. Null means it has no location yet,
                // so the items are added below rather than updated.
                GeoObject target = NPUIGlobals.PageMap.itemsManager.GetGeoObj(itemIds[0]);
                MEnum items = new MEnumClass();
                foreach (string itemId in itemIds)
                {
                    GeoObject item = NPUIGlobals.PageMap.itemsManager.GetGeoObj(itemId);
                    if (!warning && target != null && item != null)
                    {
                        // Coordinates are compared after rounding to 8 decimals, so smaller
                        // differences are ignored. For example, 60.123456781 and 60.123456784 both
                        // round to 60.12345678 and count as the same place. Once any item differs
                        // from the first, the warning stays set.
                        if (Math.Round(item.latitude, 8) != Math.Round(target.latitude, 8) || Math.Round(item.longitude, 8) != Math.Round(target.longitude, 8))
                        {
                            warning = true;
                        }
                    }
                    // Each entry carries only the GUID and the new WGS84 latitude and longitude,
                    // all set to the single drop location.
                    IMItem imitem = new MItemClass();
                    imitem.GUID = itemId;
                    imitem.Properties["lat", "http://www.w3.org/2003/01/geo/wgs84_pos#"] = geoCoorinates.latitude;
                    imitem.Properties["long", "http://www.w3.org/2003/01/geo/wgs84_pos#"] = geoCoorinates.longitude;
                    items.Add(imitem);
                }
                
                // Without a position mismatch, the move goes ahead without asking.
                NMessageBoxResult result = NMessageBoxResult.Yes;
                if (warning)
			    {
			        result = NMessageBox.Show (NPUIGlobals.MainWindow,
                                            NPResourceUtilities.GetUIString ("IDS_MSG_MOVE_MAP_STACK_WARNING"),
                                            NPResourceUtilities.GetUIString ("IDS_APPLICATION_NAME"),
                                             NMessageBoxButtons.YesNo,
                                             NMessageBoxIcon.Warning);
				
			    }

                if (result == NMessageBoxResult.Yes)
                {
                    if (target == null)
                    {
                        NPUIGlobals.PageMap.InstantlyAddGeo(items);
                    }
                    else
                    {
                        NPUIGlobals.PageMap.InstantlyUpdateGeo(items);
                    }
                    // Flags the first dragged item's map element as newly located.
                    MapItem updatedItem = NPUIGlobals.PageMap.FindMapItem(itemIds[0]);
                    if (updatedItem != null)
                    {
                        updatedItem.NewLocation = true;
                    }
                    
                    // The map already shows the new positions, so the store write runs off the UI
                    // thread.
                    BackgroundWorker updataThread = new BackgroundWorker();
                    updataThread.DoWork += new System.ComponentModel.DoWorkEventHandler(DoUpdateItems);
                    updataThread.RunWorkerAsync(new object[] { items });
                }
                else
                {
                    // Declining the warning redraws the map items, undoing the visual effect of
                    // the drag.
                    NPUIGlobals.PageMap.RefreshMapItems();
                }
            }
        }

        /// <summary>
        /// Runs on the worker thread. It unpacks the item collection from the one-element array
        /// passed to RunWorkerAsync and hands it to the current view's data store.
        /// </summary>
        private void DoUpdateItems(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            object[] objs = e.Argument as object[];
            MEnum items = objs[0] as MEnum;

            NPUIGlobals.CurrentView.GetDS().Update(items, 0);
        }

        /// <summary>
        /// No custom drag visual is supplied.
        /// </summary>
        public UIElement GetVisualFeedback(System.Windows.IDataObject data)
        {
            return null;
        }

        /// <summary>
        /// Returns the mouse offset stored in the drag data, or (0,0) when the data lacks it.
        /// </summary>
        public Point GetOffsetPoint(System.Windows.IDataObject data)
        {
            
            Point point = new Point();
            if (data.GetDataPresent(NPDnDDataFormats.NPMousePoint))
            {
                point = (System.Windows.Point)data.GetData(NPDnDDataFormats.NPMousePoint);
            }
            return point;
        }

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
        /// Marks the map item under the pointer as a drop target by giving it a green border.
        /// </summary>
        public virtual void OnDragEnter(System.Windows.IDataObject data)
        {
            FrameworkElement frameworkElement = null;
            if ((frameworkElement = ApplicationUtilities.FindParentFrameworkElement(TargetUI as FrameworkElement, typeof(MapItem))) != null)
            {
                MapItem mapItem = frameworkElement as MapItem;
                mapItem.BorderColor = mapItem.FindResource("Green_GradientBrush") as System.Windows.Media.Brush;                
            }
        }

        /// <summary>
        /// Resets the border to white, whatever colour it had before the drag entered.
        /// </summary>
        public virtual void OnDragLeave()
        {
            FrameworkElement frameworkElement = null;
            if ((frameworkElement = ApplicationUtilities.FindParentFrameworkElement(TargetUI as FrameworkElement, typeof(MapItem))) != null)
            {
                MapItem mapItem = frameworkElement as MapItem;
                mapItem.BorderColor = Brushes.White;    
            }
        }
    }
}
