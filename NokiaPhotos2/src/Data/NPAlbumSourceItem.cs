using System;
using System.Windows;

using MPlatform = Nokia.MPlatform;
using Nokia.MPlatform.MItems;
using Nokia.NokiaPhotos.NPResources;
using Nokia.NokiaPhotos.Controllers;
using DataStoreFilters = Nokia.NokiaPhotos.Controllers.DataStoreFilters;
using Nokia.NokiaPhotos.ClassLibrary;

namespace Nokia.NokiaPhotos.Data
{
    public abstract class NPAlbumSourceItem : NPSourceItem
    {
        #region Constructors and Destructors

        /// <summary>
        /// Constructor for the class.
        /// </summary>
        public NPAlbumSourceItem(string name, NPSourceItem parent)
        {
            this.m_bUsesDataLayer = true;
            this.m_bCanAddItems = true;

            // Chained assignment: Location and Name both get the same name value.
            this.Location =
            this.Name = name;
            _parent = parent;
        }
        #endregion

        /// <summary>
        /// Renames the current Album. Handles type cast to PC Item Sources
        /// </summary>
        /// <param name="strNewName">New name for the album</param>
        /// <returns>Returns true if successful otherwise false.</returns>
        public override bool Rename(string strNewName)
        {
            if (!this._canRename)
                return false;

            // The as-cast yields null when the parent is not a PC album source, and the next line
            // then throws.
            NPPCAlbumItemSource alb = this._parent as NPPCAlbumItemSource;
            // The requested name may come back changed, for example with a suffix, so the album
            // gets a name no sibling already uses.
            strNewName = alb.GetNextFreeAlbumName(strNewName);

            string oldName = this.ItemGroup.Name;

            //Update database first and then change GUI
            MItem alb1 = new MItemClass();
            alb1.GUID = this.ItemGroup.UniqueId;
            try
            {
                // Only GUID and Title are set on this fresh item, so the store update touches just
                // the title of the existing album.
                alb1.Properties["Title", "http://sw.nokia.com/MdE"] = strNewName;
                // The store is updated before ItemGroup.Name, so if UpdateItem throws, the
                // in-memory name has not moved yet.
                NPUIGlobals.ContentController.UpdateItem(alb1, DataStore);
                this.ItemGroup.Name = strNewName;
                // NameWithCount, CurrentItemSource and SubItems are raised so bound views pick up
                // the new title.
                this.OnPropertyChanged("NameWithCount");
                NPUIGlobals.Sources.OnPropertyChanged("CurrentItemSource");
                this.ParentSource.OnPropertyChanged("SubItems");
                return true;
            }
            catch (Exception ex)
            {
                //Revert: Change back GUI and Database to old values.
                alb1.Properties["Title", "http://sw.nokia.com/MdE"] = oldName;
                // This runs inside the catch and is not guarded, so a second failure here escapes
                // Rename instead of returning false.
                NPUIGlobals.ContentController.UpdateItem(alb1, DataStore);
                this.ItemGroup.Name = oldName;
                var newEx = new Exception("Album rename: DataStore.Update() failed.", ex);
                NPExceptionHelper.ProcessUnhandledCommandHandlerException(newEx);
                return false;
            }
        }

        /// <summary>
        /// Gets a string with the number of images and/or videos in the Album
        /// </summary>
        /// <returns>A string with the number of images or/and videos in the Album</returns>
        public string GetItemCountString()
        {
            // set the where string
            string strWhere = "links from Album as mt where mt.GUID=\"" + this.ItemGroup.UniqueId + "\"";
            return GetItemCountString(strWhere, DataStore);
        }

        /// <summary>
        /// Counts the images and videos the where clause selects in the data store.
        /// </summary>
        internal static string GetItemCountString(string strWhere, MPlatform.MDataStore.IMDataStore DataStore)
        {

            // get the content type count
            int imageCount = NPUIGlobals.ContentController.GetItemCount("Image", strWhere, "", DataStoreFilters.ENPViewTypeFilter.None, DataStore);
            int videoCount = NPUIGlobals.ContentController.GetItemCount("Video", strWhere, "", DataStoreFilters.ENPViewTypeFilter.None, DataStore);

            string strString = "";

            if (imageCount == 1)
                strString = strString + imageCount + " " + NPResourceUtilities.GetUIString("IDS_CONTENT_TYPE_IMAGE_SINGULAR");
            else if (imageCount > 0)
                strString = strString + imageCount + " " + NPResourceUtilities.GetUIString("IDS_CONTENT_TYPE_IMAGE_LOWERCASE");

            if (videoCount > 0)
            {
                // A newline goes between the two counts only when an image line was written first.
                if (strString.Length > 0)
                    strString += "\n";

                if (videoCount == 1)
                    strString = strString + videoCount + " " + NPResourceUtilities.GetUIString("IDS_CONTENT_TYPE_VIDEO_SINGULAR");
                else
                    strString = strString + videoCount + " " + NPResourceUtilities.GetUIString("IDS_CONTENT_TYPE_VIDEO_LOWERCASE");
            }

            // Returns an empty string when the album has no images and no videos.
            return strString;
        }
    }
}
