using System.Collections.Generic;
using System.Windows;
using Nokia.NokiaPhotos.Utilities;
using Nokia.NokiaPhotos.Controllers;

namespace Nokia.NokiaPhotos.Data
{
    /// <summary>
    /// Drop target that adds dragged items to the NPTagData held in the Tag of TargetUI. Data
    /// without the NPClipBoardData format is rejected.
    /// </summary>
    public class NPTagDropTarget : INPDropTarget
    {
        private UIElement target = null;
        public NPTagDropTarget()
        {
        }

        public bool IsValidDataObject(IDataObject data)
        {
            bool ret = data.GetDataPresent(NPClipBoardData.Format.Name);
            return ret;
        }

        public void OnDropCompleted(IDataObject data, Point dropPoint)
        {
            NPClipBoardData draggedItems = (NPClipBoardData)data.GetData(NPClipBoardData.Format.Name);
            // Copies the dragged GUIDs into a new list before passing them to the tag.
            List<string> itemGUIDs = new List<string>(draggedItems.Guids);

            // If TargetUI is not a FrameworkElement, or its Tag is not an NPTagData, the drop does
            // nothing.
            FrameworkElement fe = TargetUI as FrameworkElement;
            if (fe != null)
            {
                if (fe.Tag != null)
                {
                    NPTagData tagData = fe.Tag as NPTagData;
                    if (tagData != null)
                    {
                        tagData.AddItemsFromGUIDs(itemGUIDs);
                        // Clears the hover flag set in OnDragEnter once the items have been added.
                        tagData.IsDragDropOverItem = false;
                    }
                }
            }


        }

        /// <summary>
        /// Visual feedback adorner for drag and drop over the list item. No adorner is shown for tags.
        /// </summary>
        public UIElement GetVisualFeedback(IDataObject data)
        {
            return null;
        }

        /// <summary>
        /// Gets the offset point on the drag element, where the mouse was clicked to start the drag operation.
        /// this info is useful for visual feedback adorner element, so that the adorner is displayed at the
        /// same point where the user intended when starting the drag
        /// </summary>
        public Point GetOffsetPoint(IDataObject data)
        {
            // Stays at (0,0) when the drag carries no mouse point.
            Point mousePoint = new Point();
            if (data.GetDataPresent(NPDnDDataFormats.NPMousePoint))
            {
                mousePoint = (Point)data.GetData(NPDnDDataFormats.NPMousePoint);
            }
            return mousePoint;
        }

        public void OnDragEnter(IDataObject data)
        {
            FrameworkElement fe = TargetUI as FrameworkElement;
            if (fe != null)
            {
                if (fe.Tag != null)
                {
                    NPTagData tagData = fe.Tag as NPTagData;
                    if (tagData != null)
                    {
                        // Set while a drag is over this tag. Cleared again by OnDragLeave or
                        // OnDropCompleted.
                        tagData.IsDragDropOverItem = true;
                    }
                }
            }
        }
        public void OnDragLeave()
        {
            FrameworkElement fe = TargetUI as FrameworkElement;
            if (fe != null)
            {
                if (fe.Tag != null)
                {
                    NPTagData tagData = fe.Tag as NPTagData;
                    if (tagData != null)
                    {
                        tagData.IsDragDropOverItem = false;
                    }
                }
            }
        }


        #region IDropTarget implementation


        public UIElement TargetUI
        {
            get
            {
                return target;
            }
            set
            {
                target = value;
            }
        }

        #endregion

    }
}
