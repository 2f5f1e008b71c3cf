namespace Nokia.NokiaPhotos.Controllers
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using Nokia.NokiaPhotos.Data;

    /// <summary>
    /// Keeps the range of items the organize view shows and has the thumbnails of those items
    /// loaded when the range changes.
    /// </summary>
    public class NPOrganizeViewVisibleItemController
    {
        private int _first = -1;
        private int _last = -1;

        /// <summary>
        /// -1, -1 means nothing is shown (the list is being rebuilt).
        /// </summary>
        public void SetVisibleItemIndex(int first, int last)
        {
            if (first == _first && last == _last)
            {
                return;
            }
            _first = first;
            _last = last;
            LoadVisibleThumbnails();
        }

        /// <summary>
        /// Loads the thumbnails of the current range again, e.g. after the same source was selected.
        /// </summary>
        public void ForceVisibilityChange()
        {
            LoadVisibleThumbnails();
        }

        private void LoadVisibleThumbnails()
        {
            if (_first < 0 || _last < _first || NPUIGlobals.Sources == null || NPUIGlobals.Sources.SelectedItem == null)
            {
                return;
            }
            ObservableCollection<NPObjectContainer> objects = NPUIGlobals.Sources.SelectedItem.Objects;
            if (objects == null)
            {
                return;
            }
            List<NPObject> missing = new List<NPObject>();
            for (int i = _first; i <= _last && i < objects.Count; i++)
            {
                NPObject obj = objects[i].Object;
                if (obj != null && obj.Thumbnail == null && !obj.IsThumbnailLoadingInProgress)
                {
                    missing.Add(obj);
                }
            }
            if (missing.Count > 0)
            {
                NPThumbnailController.PopulateThumbnails(missing);
            }
        }
    }
}
