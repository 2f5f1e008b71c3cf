using System;
using System.Collections.Generic;
using Nokia.NokiaPhotos.Data;
using System.Windows;
using Nokia.NokiaPhotos.Utilities;

namespace Nokia.NokiaPhotos.Data
{
    /// <summary>
    /// A NPSourceItemDropTarget is a generic INPDropTarget that can be used with
    /// NPSourceItems that accept items by GUID and allows drop operations
    /// of NPClipBoardData.
    /// </summary>
    public class NPSourceItemDropTarget : INPDropTarget
    {
        public NPSourceItemDropTarget()
        {
        }

        virtual public bool IsValidDataObject(IDataObject data)
        {
            // Valid only when the data carries clipboard data in this program's format, and the
            // target source, if any, accepts items.
            bool bIsValid = data.GetDataPresent(NPClipBoardData.Format.Name);

            //Play safe not to have a mull, and root 
            //doesn't support virtual contents
            if (this.TargetUI is FrameworkElement &&
                    ((this.TargetUI as FrameworkElement).Tag is NPSourceItem))
            {
                NPSourceItem item = (this.TargetUI as FrameworkElement).Tag as NPSourceItem;
                if (!item.CanAddItems)
                {
                    bIsValid = false;
                }
            }

            return bIsValid;
        }

        virtual public void OnDropCompleted(IDataObject data, Point dropPoint)
        {
            NPUIGlobals.PageOrganise.EndScrolling();
            // After scrolling stops, the dragged GUIDs are copied and passed to the source under
            // the drop point, and its drag-over highlight is cleared.
            NPClipBoardData dragData = (NPClipBoardData)data.GetData(NPClipBoardData.Format.Name);

            if (dragData == null)
                return;

            List<string> guidList = new List<string>(dragData.Guids);

            if (this.TargetUI is FrameworkElement &&
                    ((this.TargetUI as FrameworkElement).Tag is NPSourceItem))
            {
                NPSourceItem source = (this.TargetUI as FrameworkElement).Tag as NPSourceItem;
                if (source != null)
                {
                    source.AddItemsFromGUIDs(guidList);
                    source.IsDragDropOver = false;
                }
            }
        }

        virtual public UIElement GetVisualFeedback(IDataObject data)
        {
            return null;
        }

        public Point GetOffsetPoint(IDataObject data)
        {
            Point offsetPoint = new Point();
            
            // Without a stored mouse point the offset is (0,0).
            if(data.GetDataPresent(NPDnDDataFormats.NPMousePoint)) 
            {
                offsetPoint = (Point) data.GetData(NPDnDDataFormats.NPMousePoint);
            }

            return offsetPoint;
        }

        public void OnDragEnter(IDataObject data)
        {
            if (this.TargetUI is FrameworkElement &&
                    ((this.TargetUI as FrameworkElement).Tag is NPSourceItem))
            {
                NPSourceItem source = (this.TargetUI as FrameworkElement).Tag as NPSourceItem;
                if (source != null)
                {
                    if (IsValidDataObject(data))
                    {
                        source.IsDragDropOver = true;
                    }

                    // If the mouse is at a user's screen position where the sources tree is about to scroll, 
                    // trigger scrolling

                    // First, get cursor screen position
                    Win32.POINT cursorPosScreen = new Win32.POINT();
                    Win32.GetCursorPos(out cursorPosScreen);

                    // Get cursor position relative to the sources tree container
                    System.Windows.Point cursorPosInTreeCtrl = (System.Windows.Input.Mouse.GetPosition(NPUIGlobals.MainWindow.SourcesTree));
                    // The tree's top screen position is derived from the cursor's screen position
                    // and its position relative to the tree, then compared with the cursor's screen
                    // position to decide whether it is within 50 pixels of the top or bottom edge.
                    double yTopCursorPosScreen = cursorPosScreen.Y - cursorPosInTreeCtrl.Y;
                    
                    if (yTopCursorPosScreen > cursorPosScreen.Y - 50)
                    {
                        // Scroll up
                        NPUIGlobals.PageOrganise.StartScrolling(true);
                    }
                    else
                    {
                        // Adds the scroller's height so the same comparison checks the bottom
                        // edge.
                        yTopCursorPosScreen += NPUIGlobals.PageOrganise.SourcesScroller.ActualHeight;
                        if (yTopCursorPosScreen < cursorPosScreen.Y + 50)
                        {
                            // Scroll down
                            NPUIGlobals.PageOrganise.StartScrolling(false);
                        }
                    }
                }
            }
        }

        public void OnDragLeave()
        {
            // Scrolling only stops when the target has a tag; the highlight is cleared only when
            // that tag is a source item.
            if (this.TargetUI is FrameworkElement &&
                this.TargetUI != null && 
                (this.TargetUI as FrameworkElement).Tag != null)
            {
                // Stop panic-scrolling if it was on
                NPUIGlobals.PageOrganise.EndScrolling();

                NPSourceItem source = (this.TargetUI as FrameworkElement).Tag as NPSourceItem;
                if (source != null)
                {
                    source.IsDragDropOver = false;
                }
            }
        }

        System.Windows.UIElement target;
        public System.Windows.UIElement TargetUI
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
    }
}
