using System.Collections.Generic;
using System.Windows;
using Nokia.NokiaPhotos.Controllers.BrowseRDS;
using Nokia.NokiaPhotos.Utilities;

namespace Nokia.NokiaPhotos.Data
{
    /// <summary>
    /// Drop target of the PC item in the source tree while items of a phone are dragged: the
    /// dropped phone items are copied to the PC, as the Copy to PC command does.
    /// </summary>
    public class NPPCSourceItemDropTarget : NPSourceItemDropTarget
    {
        public override bool IsValidDataObject(IDataObject data)
        {
            return data.GetDataPresent(NPDeviceClipBoardData.Format.Name);
        }

        public override void OnDropCompleted(IDataObject data, Point dropPoint)
        {
            NPUIGlobals.PageOrganise.EndScrolling();
            NPDeviceClipBoardData dragData = (NPDeviceClipBoardData)data.GetData(NPDeviceClipBoardData.Format.Name);
            if (dragData == null || dragData.Guids == null || dragData.DeviceIdentifier == null)
                return;

            NPBrowseRDSController controller = NPBrowseMCControllerFactory.CreateController(dragData.DeviceIdentifier, false);
            controller.CopyToPCAsync(new List<string>(dragData.Guids));

            FrameworkElement target = TargetUI as FrameworkElement;
            if (target != null && target.Tag is NPSourceItem)
                ((NPSourceItem)target.Tag).IsDragDropOver = false;
        }
    }
}
