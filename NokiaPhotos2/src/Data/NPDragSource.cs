/*
 * Builds the drag payload for the current selection and tells listeners when a drag starts and
 * ends. GetDataObject finds the selected source in NPUIGlobals and falls back to the sources tree.
 * It then uses GetMDSData for INPRDSSourceItem sources or GetNPDSData for the rest, and returns
 * null for web feed sources. Each builder stores the clipboard data, the mouse offset and a
 * FileDrop list of paths. DragStarted fires once the payload is built, DragEnded on EndDrag, and
 * SourceUI keeps the element last passed to GetDataObject.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Nokia.NokiaPhotos.Utilities;
using Nokia.MPlatform.MDataStore;
using Nokia.NokiaPhotos.DataStoreLib;
using Nokia.NokiaPhotos.NPSyncLib;

namespace Nokia.NokiaPhotos.Data
{
    /// <summary>
    /// Drag source for the current selection.
    /// 
    /// Builds the DataObject for a drag with the clipboard data of the selected items,
    /// the mouse offset and the list of files that belong to the selected items.
    /// </summary>
    public class NPDragSource : INPDragSource
    {
        public delegate void DragEndedDelegete(IDataObject data);
        public delegate void DragStartedDelegete(IDataObject data);
        /// <summary>
        /// Both delegates are invoked without a null check, so a handler must be attached to each
        /// before GetDataObject or EndDrag runs.
        /// </summary>
        private DragEndedDelegete _DragEnded;
        private DragStartedDelegete _DragStrated;

        /// <summary>
        /// Raised when the drag ends.
        /// </summary>
        public event DragEndedDelegete DragEnded
        {
            add { _DragEnded += value; }
            remove { _DragEnded -= value; }
        }

        public event DragStartedDelegete DragStarted
        {
            add { _DragStrated += value; }
            remove { _DragStrated -= value; }
        }

        /// <summary>
        /// Initializes the drag source with no source element and dragging enabled.
        /// </summary>
        public NPDragSource()
        {
            _sourceUI = null;
            _isDraggable = true;
        }

        /// <summary>
        /// Builds the DataObject for the current selection, depending on the selected source,
        /// and raises DragStarted. Web feeds are not draggable.
        /// </summary>
        public DataObject GetDataObject(UIElement draggedUIElem, Point offset)
        {
            // The panel selection takes priority; the sources tree is consulted only when nothing
            // is selected there.
            object selItem = NPUIGlobals.Sources.SelectedItem;
            if (selItem == null)
                selItem = NPUIGlobals.MainWindow.SourcesTree.SelectedItem;
            DataObject dataObj = null;
            _sourceUI = draggedUIElem;
            // The item is passed through `as NPSourceItem`; if it is not one, GetMDSData receives
            // null and returns null.
            if (selItem != null && selItem is INPRDSSourceItem)
                dataObj = GetMDSData(selItem as NPSourceItem, NPUIGlobals.GetCurrentSelection(), offset);
            else if (selItem is NPWebFeedSourceItem || selItem is NPWebFeedItemSource)
                return null; //we are not supporting drag for webfeed. 
            else
                dataObj = GetNPDSData(NPUIGlobals.GetCurrentSelection(), offset);
            // Fires even when the builder returned null, for example for an empty selection.
            _DragStrated(dataObj);

            return dataObj;
        }

        /// <summary>
        /// Raises DragEnded.
        /// </summary>
        public void EndDrag(UIElement draggedUIElem, DragDropEffects finalEffects)
        {
            // Listeners receive null rather than the dragged data, and the final effects are
            // ignored.
            _DragEnded(null);
        }

        /// <summary>
        /// Whether the source can be dragged.
        /// </summary>
        public bool IsDraggable
        {
            get { return _isDraggable; }
            set { _isDraggable = value; }
        }

        /// <summary>
        /// This implementation returns the UIElement which is being dragged.
        /// </summary>
        public UIElement SourceUI
        {
            get { return _sourceUI; }
            set { _sourceUI = value; }
        }

        public DragDropEffects Effects
        {
            // Drops are always offered as a copy.
            get { return DragDropEffects.Copy; }
        }

        /// <summary>
        /// Builds the DataObject for items of a device source.
        /// </summary>
        private DataObject GetMDSData(NPSourceItem si, List<string> selItems, Point offset)
        {
            INPTransfer ipTransfer = null;
            if (si is INPRDSSourceItem)
                ipTransfer = (si as INPRDSSourceItem).Transfer;
            DataObject dataObj = null;
            if (ipTransfer != null && selItems != null && selItems.Count > 0)
            {
                NPDeviceClipBoardData mdsData = new NPDeviceClipBoardData(selItems.ToArray());
                mdsData.DeviceIdentifier = ipTransfer.TransferID;
                mdsData.DeviceType = ENPSourceItemType.MDSMobile.ToString();
                List<string> fileList = new List<string>();
                ObservableCollection<NPObject> objects = NPUIGlobals.ContentController.GetSelectedNPObjects("Item", (ipTransfer as INPStorage).DataStore as IMDataStore);
                foreach (NPObject obj in objects)
                {
                    fileList.Add(obj.FileInfo.FullPathName);
                }
                dataObj = new DataObject();
                dataObj.SetData(NPDeviceClipBoardData.Format.Name, mdsData);
                dataObj.SetData(NPDnDDataFormats.NPMousePoint, offset);
                dataObj.SetData(DataFormats.FileDrop, fileList.ToArray());
            }
            return dataObj;
        }

        /// <summary>
        /// Looks up the current selection's items in the data store with one GUID IN query. Returns
        /// null unless at least one selected item has a local file that exists.
        /// </summary>
        private DataObject GetNPDSData(List<string> selItems, Point offset)
        {
            DataObject dataObj = null;
            if (selItems != null && selItems.Count > 0)
            {
                NPClipBoardData npData = new NPClipBoardData(selItems.ToArray());

                List<string> guids;
                // The selection is read again here rather than taken from selItems.
                guids = NPUIGlobals.GetCurrentSelection();
                List<string> fileList = new List<string>();

                string query;

                query = "Item.GUID IN " + MDataStoreUtils.GetGuidsForQuery(guids);

                Nokia.MPlatform.MItems.IMEnum objEnum = MDataStoreUtils.DataStore.Get("Item*", query, "");

                // The outer loop over GUIDs keeps the file list in selection order rather than
                // query-result order.
                foreach (string guid in guids)
                {
                    foreach (Nokia.MPlatform.MItems.IMItem value in objEnum)
                    {
                        if (guid == value.GUID)
                        {
                            string filePath;
                            // The local path is stored as an internal data-store property; paths
                            // whose files no longer exist are skipped below.
                            filePath = MDataStoreUtils.GetStringProperty(value, "LocalFilePath", @"http://www.nokia.com/Me2e/ns/datastore#internal");
                            System.IO.FileInfo fileInfo = new FileInfo(filePath);
                            if (fileInfo.Exists)
                            {
                                fileList.Add(filePath);
                            }
                        }
                    }
                }
                if (fileList.Count > 0)
                {
                    dataObj = new DataObject();

                    dataObj.SetData(NPClipBoardData.Format.Name, npData);
                    dataObj.SetData(NPDnDDataFormats.NPMousePoint, offset);
                    dataObj.SetData(DataFormats.FileDrop, fileList.ToArray());
                }
            }
            return dataObj;
        }

        /// <summary>
        /// Last element handed to GetDataObject, exposed through SourceUI.
        /// </summary>
        UIElement _sourceUI;
        bool _isDraggable;
    }
}
