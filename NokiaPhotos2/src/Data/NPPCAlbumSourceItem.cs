/*
 * An album whose membership is stored as link items between the album's group and each member
 * item. AddItemsFromGUIDs skips GUIDs that are already linked and reports them through
 * ShowExistingItemNote. It then writes all new links in one DataStore.Add. RemoveAlbumItem
 * collects the links for every GUID and deletes them in one call. Both raise a NameWithCount
 * change only when something was written, so the displayed count refreshes. The album's location
 * is simply its name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using Nokia.MPlatform.MItems;
using Nokia.MPlatform.MDataStore;
using Nokia.NokiaPhotos.Utilities;
using Nokia.NokiaPhotos.Dialogs;
using Nokia.NokiaPhotos.DataStoreLib;
using Nokia.NokiaPhotos.NPResources;

namespace Nokia.NokiaPhotos.Data
{
    public class NPPCAlbumSourceItem : NPAlbumSourceItem
    {
        public NPPCAlbumSourceItem(string name, NPSourceItem parent)
            : base(name, parent)
        {
            // PC albums can be renamed and deleted; SetTypeProperty then tags the item as PCAlbum
            // and notifies bindings of the new type.
            _canRename = true;
            m_bCanDelete = true;
            SetTypeProperty();
        }

        /// <summary>
        /// The location mirrors Name, so assigning a location renames the album.
        /// </summary>
        protected override string _location
        {
            get
            {
                return Name;
            }
            set
            {
                Name = value;
            }
        }

        #region Public
        public override bool AddItemsFromGUIDs(List<string> GUIDs)
        {
            // The override cursor lasts for the whole using block and is disposed even if the
            // store throws.
            using (NPOverrideCursor cursor = new NPOverrideCursor())
            {
                // The existing links are read once before the loop, so each GUID is checked
                // against the album's membership as it was at the start of the call.
                List<string> existingLinks = MDataStoreUtils.GetLinksFrom(ItemGroup.UniqueId);
                List<string> alreadyExists = new List<string>();
                IMEnum newLinks = new MEnumClass();
                foreach (string guid in GUIDs)
                {
                    if (existingLinks.Contains(guid))
                    {
                        alreadyExists.Add(guid);
                    }
                    else
                    {
                        // AddItemToAlbum only builds the link item here; nothing is stored until
                        // the single DataStore.Add below.
                        newLinks.Add(MDataStoreUtils.AddItemToAlbum(guid, ItemGroup.UniqueId), System.Type.Missing);
                    }
                }
                // This is called even when nothing was skipped; the note method does nothing for
                // an empty list.
                ShowExistingItemNote(alreadyExists);
                if (newLinks.Count > 0)
                {
                    DataStore.Add(newLinks, 0);
                    OnPropertyChanged("NameWithCount");
                }
            }
            // The result is true whether or not any link was added.
            return true;
        }
        
        /// <summary>
        /// Removes the selected items with the passed guids from the PCAlbum
        /// </summary>
        /// <param name="GUIDs">Guids of the items to remove</param>
        public virtual void RemoveAlbumItem(List<string> GUIDs)
        {
            IMEnum links = new MEnumClass();
            foreach (string guid in GUIDs)
            {
                // Each GUID may map to several links; all of them are gathered so that the item is
                // fully removed from this album.
                IMEnum itemLinks = MDataStoreUtils.GetLinks(ItemGroup.UniqueId, guid, DataStore);
                links.AddAll((MEnum)itemLinks);
            }
            // When no links were found, no delete is issued and no count change is raised.
            if (links.Count > 0)
            {
                DataStore.Delete(links);
                OnPropertyChanged("NameWithCount");
            }
        }

        #endregion
        #region Private
        /// <summary>
        /// Warn user if duplicated items are found in the image transfer results
        /// </summary>
        /// <param name="AlreadyExists"></param>
        protected void ShowExistingItemNote(List<string> AlreadyExists)
        {
            if (AlreadyExists != null && AlreadyExists.Count > 0)
            {
                string message = NPResourceUtilities.GetUIString("IDS_FILE_EXISTS_ALREADY_IN_ALBUM");
                // Only the Title property is fetched, for the skipped GUIDs only, to build a list
                // of names under the localized message.
                string query = MDataStoreUtils.GetItemGuidsInQuery(AlreadyExists);
                IMEnum items = DataStore.Get("Item.Title", query, "");
                foreach (IMItem item in items)
                {
                    // Items without a title are left out of the list, but the note is still shown
                    // with whatever titles were found.
                    if (item.Properties.KeyExists("Title", "http://sw.nokia.com/MdE"))
                    {
                        string title = (string)item.Properties["Title", "http://sw.nokia.com/MdE"];
                        message = message + "\n" + title;
                    }
                }
                if (AlreadyExists.Count > 0)
                {
                    NPUIGlobals.MainWindow.ShowInformationNote(message);
                }
            }
        }

        /// <summary>
        /// A new item carrying only the group's GUID is built on each read, so changes to it are
        /// not kept between reads.
        /// </summary>
        public override IMItem DatabaseItem
        {
            get
            {
                IMItem item = new MItemClass();
                item.GUID = ItemGroup.UniqueId;
                return item;
            }
        }

        private void SetTypeProperty()
        {
            m_eType = ENPSourceItemType.PCAlbum;
            OnPropertyChanged("Type");
        }

        #endregion
    }
}
