using System.Collections.Generic;
using Nokia.NokiaPhotos.Utilities.Detailview;

// In the map view's namespace, where PageMap creates it.
namespace Nokia.NokiaPhotos
{
    /// <summary>
    /// Browses the items of a map location (or the map's selection) by GUID. The map's items are
    /// read from the program's data store like any other GUID selection, so the view that opened
    /// the browse needs nothing of its own here.
    /// </summary>
    public class NPMapGUIDSelectionObjectProvider : NPGUIDSelectionObjectProvider
    {
        public NPMapGUIDSelectionObjectProvider(List<string> guids, int selectedIndex, INPView view)
            : base(guids, selectedIndex)
        {
        }
    }
}
