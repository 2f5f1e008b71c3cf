using System.Collections.ObjectModel;
using Nokia.NokiaPhotos.Data;

namespace Nokia.NokiaPhotos.Utilities.Detailview
{
    /// <summary>
    /// Browses web feed entries. They have no store item, so the entries are taken as they are
    /// from the containers, starting at the first one.
    /// </summary>
    public class NPWebFeedObjectProvider : NPOrganizeSelectionObjectProvider
    {
        public NPWebFeedObjectProvider(ObservableCollection<NPObjectContainer> entries)
            : base(entries, 0)
        {
        }
    }
}
