/*
 * Builds drag data from the selected photos in a list, whether the drag starts in the photo list
 * or in a map image viewer. GetDataObject finds the enclosing list, records where the drag began
 * as a Source tag, collects the GUIDs of the selected items and raises DragStarted. EndDrag raises
 * DragEnded with the final effects. The data uses the NPClipBoardData format, which
 * NPOrganizeDropTarget refuses.
 */
using System;
using System.Linq;
using System.Windows;
using System.Collections.Generic;
using System.Windows.Controls;

using Nokia.NokiaPhotos.Utilities;
using Nokia.MPlatform.MItems;
using Nokia.MPlatform.MDataStore;
using Nokia.MPlatform.MRemoteDataStore;
using Nokia.MPlatform.MTransfer;

namespace Nokia.NokiaPhotos
{
    public class NPListDragSource : INPDragSource
    {
        public NPListDragSource()
        {
            _sourceUI = null;
            _isDraggable = false;
        }

        // Constructs a new Data Object.
        public DataObject GetDataObject(System.Windows.UIElement draggedUIElem, Point offset)
        {
            DataObject dataObject = null;
            _sourceUI = draggedUIElem;

            FrameworkElement fe = ApplicationUtilities.FindParentFrameworkElement((FrameworkElement)draggedUIElem, "PhotosList");
            // The default Source assumes the drag came from the photo list; it is overwritten only
            // when no PhotosList ancestor exists.
            String Source = "PhotosList";

            if (fe == null) //we are not in the albumview, try mapview
            {
                Source = "LockedMapItem"; //in location menu
                fe = ApplicationUtilities.FindParentFrameworkElement((FrameworkElement)draggedUIElem, "imageBox");
                // Without an enclosing StackViewer the source stays LockedMapItem; an unlocked
                // viewer changes it to UnlockedmapItem.
                Controls.MapImageViewer stackView = (Controls.MapImageViewer)ApplicationUtilities.FindParentFrameworkElement(fe, "StackViewer");
                if (stackView != null)
                {
                    if (stackView.Unlocked == true)
                    {
                        Source = "UnlockedmapItem"; //in map, unlocked
                    }
                
                }
            
            
            }

            if (fe != null)
            {
                List<string> selectedGUIDs = new List<string>();
                // Every selected item is carried, not just the one under the pointer, and the
                // found element is read as a ListBox.
                foreach (NPObject albumItem in (fe as ListBox).SelectedItems)
                {
                    selectedGUIDs.Add(albumItem.GUID);
                }

                NPClipBoardData npClipboardData = new NPClipBoardData(selectedGUIDs.ToArray());
                npClipboardData.Source = Source;

                dataObject = new DataObject();
                dataObject.SetData(NPClipBoardData.Format.Name, npClipboardData);
                dataObject.SetData(NPDnDDataFormats.NPMousePoint, offset);
            }
            // Subscribers are notified even when no list was found, and in that case they receive
            // null.
            DragStarted(dataObject);
            return dataObject;
        }

        public void EndDrag(System.Windows.UIElement draggedUIElem, DragDropEffects finalEffects)
        {
            DragEnded(finalEffects);
        }

        public DragDropEffects Effects
        {
            get
            {
                return DragDropEffects.Copy;
            }
        }


        public delegate void DragEndedDelegate(DragDropEffects eff);
        public event DragEndedDelegate  DragEnded;

        public delegate void DragStartedDelegate(System.Windows.IDataObject data);
        public event DragStartedDelegate DragStarted;

        private bool _isDraggable;
        public bool IsDraggable
        {
            set { _isDraggable = value; }
            get { return _isDraggable; }
        }

        private System.Windows.UIElement _sourceUI;
        public System.Windows.UIElement SourceUI
        {
            get { return _sourceUI; }
            set { _sourceUI = value; }
        }
    }
}
