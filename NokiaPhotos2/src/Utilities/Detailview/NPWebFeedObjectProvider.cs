using System.Collections.ObjectModel;
using Nokia.NokiaPhotos.Data;

namespace Nokia.NokiaPhotos.Utilities.Detailview
{
    /// <summary>
    /// Browses web feed entries. They have no store item, so the entries are taken as they are
    /// from the containers, starting at the first selected one (the organise view passes the
    /// whole feed when one entry is selected).
    /// </summary>
    public class NPWebFeedObjectProvider : NPOrganizeSelectionObjectProvider
    {
        public NPWebFeedObjectProvider(ObservableCollection<NPObjectContainer> entries)
            : base(entries, FirstSelected(entries))
        {
        }

        private static int FirstSelected(ObservableCollection<NPObjectContainer> entries)
        {
            for (int i = 0; i < entries.Count; i++)
            {
                if (entries[i].IsSelected)
                {
                    return i;
                }
            }
            return 0;
        }
    }
}
