/*
 * Represents the favourites album in the PC source tree, where adding or removing items also
 * updates each item's favourite state in the data store. Adding items delegates to the base album
 * logic and then marks them as favourites. Removing items deletes the link records between them
 * and the album's GUIDs and then clears the flag. The display name comes from a UI string
 * resource, and the item cannot be deleted or renamed.
 */
using System;
using System.Collections.Generic;
using Nokia.MPlatform.MDataStore;
using Nokia.NokiaPhotos.ClassLibrary;
using Nokia.NokiaPhotos.DataStoreLib;

namespace Nokia.NokiaPhotos.Data
{
    /// <summary>
    /// Multi source album item
    /// </summary>
    public class NPPCFavouriteSourceItem : NPPCAlbumMultiSourceItem
    {
        #region Constructor
        public NPPCFavouriteSourceItem(NPSourceItem parent)
            : base(NPResources.NPResourceUtilities.GetUIString("IDS_MAIN_TAB_FAVOURITES"), parent)
        {
            m_bCanAddItems = true;
            m_bCanDelete = false;
            _canRename = false;
            m_eType = ENPSourceItemType.PCAlbumFavourites;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Ignores the base result and always returns true; an empty list skips the favourite
        /// update.
        /// </summary>
        public override bool AddItemsFromGUIDs(List<string> GUIDs)
        {
            base.AddItemsFromGUIDs(GUIDs);

            if (GUIDs.Count > 0)
            {
                SetItemsFavouriteProperty(GUIDs, true);
            }
            
            return true;
        }
        public override void RemoveAlbumItem(List<string> GUIDs)
        {
            // Links for every item and album pair are gathered into one enumeration so they are
            // deleted in a single call.
            Nokia.MPlatform.MItems.IMEnum LinkEnum = new Nokia.MPlatform.MItems.MEnumClass();
            foreach (string sGUID in GUIDs)
            {
                foreach (string albumGuid in AlbumGuids)
                {
                    Nokia.MPlatform.MItems.IMEnum links = DataStoreLib.MDataStoreUtils.GetLinks(albumGuid, sGUID, DataStore);
                    LinkEnum.AddAll((Nokia.MPlatform.MItems.MEnum)links);
                }
            }
            if (LinkEnum.Count > 0)
            {
                DataStore.Delete(LinkEnum);
                OnPropertyChanged("NameWithCount");
            }

            // The favourite flag is cleared for all the given GUIDs even when no links were found.
            if (GUIDs.Count > 0)
            {
                SetItemsFavouriteProperty(GUIDs, false);
            }
        }

        private void SetItemsFavouriteProperty(List<string> GUIDs, bool value)
        {
            NPLoggingHelper.WriteLogEntry(NPLoggingHelper.ENPLoggingLevel.INFO, "Setting favourite status for {0} items...", GUIDs.Count);
            MDataStoreUtils.SetNPItemFavoriteState(GUIDs, false, value);
        }
        #endregion

        #region Protected methods
        protected override String _name
        {
            get
            {
                return m_name;
            }
            set
            {
                m_name = value;
            }
        }
        #endregion      
    }
}
