/*
 * Provides drag data for map items. When a drag starts, GetDataObject walks up from the pressed
 * element to its MapItem, packs the item's GUIDs and the pointer offset into a DataObject, and
 * passes that object to DragStarted. EndDrag forwards the final drop effects to DragEnded. The
 * element captured at the start stays readable through SourceUI, and Effects always reports Copy.
 */
using System.Windows;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using Nokia.NokiaPhotos.Utilities;
using Nokia.NokiaPhotos.Controls;

namespace Nokia.NokiaPhotos
{
    public class NPMapItemDragSource : INPDragSource
    {
        public delegate void DragEndedDelegate(System.Windows.DragDropEffects eff);

        private DragEndedDelegate _dragEnded;

        public event DragEndedDelegate DragEnded
        {
            // Synchronized accessors lock on this instance, so concurrent adds and removes cannot
            // lose a handler.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                _dragEnded += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                _dragEnded -= value;
            }
        }

        public delegate void DragStartedDelegate(IDataObject data);

        private DragStartedDelegate _dragStarted;

        public event DragStartedDelegate DragStarted
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                _dragStarted += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                _dragStarted -= value;
            }
        }

        private UIElement _sourceUI;
        private bool _isDraggable;

        /// <summary>
        /// A new source is draggable by default and has no source element until a drag begins.
        /// </summary>
        public NPMapItemDragSource()
        {
            _sourceUI = null;
            _isDraggable = true;
        }

        /// <summary>
        /// INPDragSource.GetDataObject
        /// </summary>
        public DataObject GetDataObject(UIElement draggedUIElem, Point offset)
        {
            DataObject dataObj = null;

            // Initializing
            _sourceUI = draggedUIElem;

            // Locating the dragged map item
            FrameworkElement mapItemUi = (FrameworkElement)ApplicationUtilities.FindParentElement(typeof(MapItem), draggedUIElem);
            // With no MapItem ancestor, dataObj stays null, and that null is both passed to
            // DragStarted and returned.
            if (mapItemUi != null)
            {
                List<string> list = new List<string>();

                // A single marker contributes its GUID, and a grouped marker contributes every
                // GUID it holds, so dragging a cluster of three photos carries three GUIDs.
                if ((mapItemUi as MapItem).Count == 1)
                {
                    list.Add((mapItemUi as MapItem).GUID);
                }
                else
                {
                    list.AddRange((mapItemUi as MapItem).Guids);
                }
                NPClipBoardData data = new NPClipBoardData(list.ToArray());
                dataObj = new DataObject();
                // Stored under the NPClipBoardData format name, with the offset under the
                // mouse-point format so a drop target can place the item relative to the pointer.
                dataObj.SetData(NPClipBoardData.Format.Name, data);
                dataObj.SetData(NPDnDDataFormats.NPMousePoint, offset);
                // Locked items are tagged through Source so drop targets can tell them apart.
                if (!(mapItemUi as MapItem).Unlocked)
                    data.Source = "LockedMapItem";
            }

            // Handlers run synchronously before the data object is returned to the drag code.
            _dragStarted(dataObj);

            return dataObj;
        }

        /// <summary>
        /// INPDragSource.EndDrag
        /// </summary>
        public void EndDrag(UIElement draggedUIElem, DragDropEffects finalEffects)
        {
            // Passes on the effect the drop target reported.
            _dragEnded(finalEffects);
        }

        /// <summary>
        /// INPDragSource.IsDraggable
        /// </summary>
        public bool IsDraggable
        {
            get
            {
                return _isDraggable;
            }
            set
            {
                _isDraggable = value;
            }
        }

        /// <summary>
        /// INPDragSource.SourceUI
        /// </summary>
        public UIElement SourceUI
        {
            get
            {
                return _sourceUI;
            }
            set
            {
                _sourceUI = value;
            }
        }

        public DragDropEffects Effects
        {
            get
            {
                // Copy is reported whatever the item or drop target.
                return DragDropEffects.Copy;
            }
        }
    }
}
