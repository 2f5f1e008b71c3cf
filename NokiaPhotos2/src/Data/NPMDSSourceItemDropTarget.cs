/*
 * Accepts drops of photo or album clipboard data onto a source item, taken from the Tag of
 * TargetUI, and adds the carried GUIDs to it. IsValidDataObject rejects items whose CanAddItems is
 * false. OnDropCompleted reads the photo format first and falls back to album data.
 */
using System.Windows;
using Nokia.NokiaPhotos.Controls;
using Nokia.NokiaPhotos.NPSyncLib;
using Nokia.NokiaPhotos.Utilities;
using System.Collections.Generic;

namespace Nokia.NokiaPhotos.Data
{
    //! Handles Drag'n'Drop within surfaces and cross-application.
    public class NPMDSSourceItemDropTarget : NPSourceItemDropTarget
    {
        public override bool IsValidDataObject( IDataObject data )
        {
            // Either format is enough. A missing Tag, or a Tag that is not an NPSourceItem, leaves
            // this format result unchanged.
            bool valid = data.GetDataPresent( NPClipBoardData.Format.Name );
            valid |= data.GetDataPresent( NPDnDDataFormats.NPAlbumData );
            FrameworkElement targetElement = TargetUI as FrameworkElement;
            if ( targetElement != null && targetElement.Tag != null )
            {
                NPSourceItem target = targetElement.Tag as NPSourceItem;
                if ( target != null && target.CanAddItems == false )
                {
                    valid = false;
                }
            }

            return valid;
        }

        public override void OnDropCompleted( IDataObject data, Point dropPoint )
        {
			// Organise-page scrolling stops first, even when the data holds no photos.
			NPUIGlobals.PageOrganise.EndScrolling();
            NPClipBoardData photos = null;
            if ( data.GetDataPresent( NPClipBoardData.Format.Name ) == true )
            {
                photos = (NPClipBoardData) data.GetData( NPClipBoardData.Format.Name );
            }
            else if ( data.GetDataPresent( NPDnDDataFormats.NPAlbumData ) == true )
            {
                photos = (NPClipBoardData)data.GetData(NPDnDDataFormats.NPAlbumData);
            }
            if ( photos != null )
            {
				List<string> photosGUID = new List<string>(photos.Guids);
                FrameworkElement targetElement = TargetUI as FrameworkElement;
                if ( targetElement != null && targetElement.Tag != null )
                {
                    NPSourceItem target = targetElement.Tag as NPSourceItem;
                    if ( target != null )
                    {						
                        target.AddItemsFromGUIDs( photosGUID );
                        // Clearing IsDragDropOver happens only after a successful add path. It
                        // does not happen when no source item is found.
                        target.IsDragDropOver = false;
                    }
                }
            }
        }

        public override UIElement  GetVisualFeedback(IDataObject data)
        {
           // Null supplies no custom drag visual.
           return null;
        }
    }
}
