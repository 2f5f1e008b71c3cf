/*
 * Turns a dragged source-list entry into drag data, but only when the entry is a PC album.
 * GetDataObject climbs from the dragged element to the enclosing border named Bd, whose Tag holds
 * the source item. For an album it packs that album's GUID and the mouse offset into a data
 * object; any other item type yields null. Drags are offered as copies, and the source always
 * reports itself draggable.
 */
using System.Windows;
using System.Windows.Controls;
using Nokia.MPlatform.MItems;
using Nokia.NokiaPhotos.Utilities;

namespace Nokia.NokiaPhotos.Data
{
    public class NPSourceItemDragSource : INPDragSource
    {
        public NPSourceItemDragSource()
        {
            sourceUI = null;
        }
        public System.Windows.DataObject GetDataObject(System.Windows.UIElement draggedUIElem, System.Windows.Point offset)
        {
            Border bodyBorder = (Border)(ApplicationUtilities.FindParentFrameworkElement((draggedUIElem as FrameworkElement), "Bd"));
            NPSourceItem item = bodyBorder.Tag as NPSourceItem;

            switch (item.Type)
            {
                case ENPSourceItemType.PCAlbum:
                    {
                        NPClipBoardData npClipboardData = new NPClipBoardData();
                        npClipboardData.Guids = new string[] { item.DatabaseItem.GUID };

                        DataObject dataObject = new DataObject();
                        dataObject.SetData(NPDnDDataFormats.NPAlbumData, npClipboardData);
                        dataObject.SetData(NPDnDDataFormats.NPMousePoint, offset);
                        return dataObject;
                    }
                default:
                    {
                        // Other source types return no data object, so nothing is dragged from
                        // them.
                        return null;
                    }
            }
        }

        public void EndDrag(System.Windows.UIElement draggedUIElem, System.Windows.DragDropEffects finalEffects)
        {
        }

        #region Privates
        private System.Windows.UIElement sourceUI;
        #endregion


        #region Publics

        /// <summary>
        /// Gets or Sets if the source is draggable
        /// </summary>
        public bool IsDraggable
        {
            // The setter ignores its value, and the getter always returns true.
            set { }
            get { return true; }
        }        
        /// <summary>
        /// Gets or Sets the source UI that is draggable from
        /// </summary>
        public UIElement SourceUI
        {
            get { return sourceUI; }
            set { sourceUI = value; }
        }
      
        /// <summary>
        /// the effects of the source
        /// </summary>
        public DragDropEffects Effects
        {
            get
            {
                return DragDropEffects.Copy;
            }
        }
        #endregion
    }
}
