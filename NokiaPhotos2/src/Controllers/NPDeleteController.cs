/*
 * Removes or deletes the selected items by a route chosen from the kind of source they are shown
 * from. The routes are folder deletion behind a confirmation dialog with an optional
 * delete-from-disk flag, removal from a device sync set, or the source's own RDS removal. Folder
 * deletion without the disk flag leaves out items in watched folders, counts them and warns about
 * them afterwards. When a removal happens, DeleteItems updates the current view's selection
 * through NPUIGlobals. Static helpers build the localized confirmation text from one item's title
 * or from the item count.
 */
using System;
using System.Collections.Generic;
using Nokia.NokiaPhotos.Data;
using Nokia.MPlatform.MDataStore;
using Nokia.MPlatform.MItems;
using Nokia.NokiaPhotos.Utilities;
using Nokia.NokiaPhotos.Dialogs;
using System.Windows;
using Nokia.NokiaPhotos.DataStoreLib;
using Nokia.PCFramework.UI.Windows;
using Nokia.NokiaPhotos.NPResources;
using Nokia.NokiaPhotos.NPSyncLib;

namespace Nokia.NokiaPhotos.Controllers
{
    public class NPDeleteController
    {
        public void DeleteItems(List<string> selectedItems, NPSourceItem source)
        {
            bool deleted = true;
            // Called before any removal, while the selection still names the items.
            NPUIGlobals.CurrentView.SaveLastDateFromSelection();
            // The first matching type check wins, so a source matching several of these tests
            // takes the earliest branch.
            if (source is NPPCAlbumSourceItem)
            {
                deleted = RemoveItemsFromFolder(selectedItems);
            }
            else if (source is NPMCToPhoneSourceItem)
            {
                // Sync-set removals go through the parent source's device; these branches leave
                // deleted true, so the view cleanup below runs without any confirmation dialog.
                NPSourceItem parentSource = ((NPMCToPhoneSourceItem)source).ParentSource;
                RemoveItemsFromMC(selectedItems, parentSource as NPMCItemSource);
            }
            else if (source is INPRDSSourceItem)
            {
                deleted = ((INPRDSSourceItem)source).RemoveItemsFromRDS(selectedItems);
            }
            else if (source is NPMCItemSource)
            {
                RemoveItemsFromMC(selectedItems, source as NPMCItemSource);
            }
            else
            {
                deleted = RemoveItemsFromFolder(selectedItems);
            }
            // Only after a removal: the selection is cleared, the next item is selected (except in
            // fullscreen), and the active sub-view is told about the delete.
            if (deleted)
            {
                NPUIGlobals.CurrentView.ClearSelection();
                if (NPUIGlobals.CurrentViewType != ENPViewType.FullscreenView)
                {
                    NPUIGlobals.CurrentView.SelectAfterRemoval();
                }
                if (NPUIGlobals.CurrentView.GetActiveSubView() != null)
                {
                    NPUIGlobals.CurrentView.GetActiveSubView().OnDeleteCommand();
                    // The active sub-view is fetched again after OnDeleteCommand; if none remains,
                    // the selection is emptied and the selection status shown again.
                    if (NPUIGlobals.CurrentView.GetActiveSubView() == null)
                    {
                        NPUIGlobals.CurrentView.SetSelectedItems(new List<string>());
                        NPUIGlobals.MainWindow.ShowSelectionStatus();
                    }
                }
            }
        }

        /// <summary>
        /// Uses the "IDS_REMOVE_FROM_ALBUM" message pair and removes from the album only on Yes;
        /// returns false for a null or empty selection or when the user answers No.
        /// </summary>
        private bool RemoveItemsFromAlbum(List<string> selected, NPPCAlbumSourceItem from)
        {
            bool deleted = false;
            if (selected == null || selected.Count <= 0)
            {
                return false;
            }

            string message = GenerateConfirmMessage(selected, "IDS_REMOVE_FROM_ALBUM");

            if (NMessageBox.Show(NPUIGlobals.MainWindow,
                                message,
                                NPResourceUtilities.GetUIString("IDS_DELETION_CONF_TITLE"),
                                NMessageBoxButtons.YesNo,
                                NMessageBoxIcon.Question,
                                NMessageBoxDefaultButton.Button1) == NMessageBoxResult.Yes)
            {
                // The override cursor is disposed when the using block ends, even if
                // RemoveAlbumItem throws.
                using (new NPOverrideCursor())
                {
                    from.RemoveAlbumItem(selected);
                    deleted = true;
                }
            }

            return deleted;
        }

        private static string GetDeleteMessage(List<string> selectedGuids)
        {
            // Stays null when the single item's title can't be populated; for any other count the
            // number is grouped by culture, e.g. 1234 becomes "1,234" under en-US.
            string message = null;
            int nSelected = selectedGuids.Count;
            if (1 == nSelected)
            {
                IMItem item =
                    MDataStoreUtils.PopulateItem(selectedGuids[0],
                    NPConstants.NPItemPropertyTitle, 
                    NPUIGlobals.CurrentView.GetDS());
                if (null != item)
                {
                    message = string.Format(NPResourceUtilities.GetUIString("IDS_DELETION_ITEM_CONF_ONE"),
                        Convert.ToString(((IMEnumProperty)item.Properties)[NPConstants.PropName_Title, NPConstants.NS_MdE]));
                }
            }
            else
            {
                string messageFormat = NPResourceUtilities.GetUIString("IDS_DELETION_CONF_MANY");
                // Turns the plain {0} placeholder into {0:n0} so the count is formatted with the
                // user culture's digit grouping.
                messageFormat = messageFormat.Replace("{0}", "{0:n0}");
                message = string.Format(NPUIGlobals.UserCultureInfo, messageFormat, nSelected);
            }
            return message;
        }

        public static System.Windows.MessageBoxResult ShowDeleteConfirmationDlg(List<string> selectedGuids)
        {
            // Defaults to No, so a null list counts as a declined confirmation and no dialog is
            // shown.
            System.Windows.MessageBoxResult result = System.Windows.MessageBoxResult.No;
            if (null != selectedGuids)
            {
                result = NPMessageBox.Show(
                    Application.Current.MainWindow,
                    GetDeleteMessage(selectedGuids),
                    NPResourceUtilities.GetUIString("IDS_DELETION_CONF_TITLE"), 
                    MessageBoxButton.YesNo,
                    ENPMessageBoxIcon.IconAlert);
            }
            return result;
        }

        public static System.Windows.MessageBoxResult ShowDeleteConfirmationDlg(List<string> selectedGuids, ref bool bDeleteFromDisk)
        {
            System.Windows.MessageBoxResult result = System.Windows.MessageBoxResult.No;
            if (null != selectedGuids)
            {
                // The checkbox starts from the saved option, and the user's choice is written back
                // only on Yes, so answering No leaves the stored preference unchanged.
                bDeleteFromDisk = NPUIGlobals.OptionsController.DeleteAlsoFromDisk;
                result = NPMessageBox.ShowWithCheckBox(Application.Current.MainWindow,
                                                GetDeleteMessage(selectedGuids),
                                                NPResourceUtilities.GetUIString("IDS_DELETION_CONF_TITLE"),
                                                System.Windows.MessageBoxButton.YesNo,
                                                ENPMessageBoxIcon.IconAlert,
                                                NPResourceUtilities.GetUIString("IDS_DELETE_ALSO_FROM_DISK"),
                                                ref bDeleteFromDisk);
                if (MessageBoxResult.Yes == result)
                {
                    NPUIGlobals.OptionsController.DeleteAlsoFromDisk = bDeleteFromDisk;
                }

            }
            return result;
        }

        public static void ShowWatchedItemWarning(int nWatchedItems)
        {
            // No dialog for a count of zero or less; one item and several items use separate
            // message resources.
            if (nWatchedItems > 0)
            {
                string msg = null;
                if (1 == nWatchedItems)
                {
                    msg = "IDS_REMOVE_FROM_MONITORED_MSG_ONE";
                }
                else
                {
                    msg = "IDS_REMOVE_FROM_MONITORED_MSG_MANY";
                }
                NPMessageBox.Show(Application.Current.MainWindow, NPResourceUtilities.GetUIString(msg),
                                  NPResourceUtilities.GetUIString("IDS_REMOVE_DLG_TITLE"), System.Windows.MessageBoxButton.OK,
                                  ENPMessageBoxIcon.IconAlert);
            }
        }

        public static IMEnum GetItemsToDelete(List<string> selectedGuids, ref int nWatchedItems)
        {
            // Reset first so the count starts at zero even when population fails.
            nWatchedItems = 0;
            NPUIGlobals.FolderWatchController.Refresh();
            IMEnum list = new MEnumClass();
            foreach (string guid in selectedGuids)
            {
                // Items carrying only a GUID are built so that PopulateItems can fill in the GUID
                // and folder path for all of them in one call.
                IMItem newItem = new MItemClass();
                newItem.GUID = guid;
                list.Add(newItem);
            }
            list = MDataStoreUtils.PopulateItems(list,
                        NPConstants.NPItemPropertyGuid + "," + NPConstants.NPProperties_FileFolderPath,
                        NPUIGlobals.CurrentView.GetDS());
            if (null != list)
            {
                IMEnum _selectedItems = new MEnumClass();
                foreach (IMItem item in list)
                {
                    // Items without a folder path are kept; items whose folder has any watch type
                    // are left out and counted. For example, five selected items with two in
                    // watched folders give three items and nWatchedItems = 2.
                    string folderPath = ((IMEnumProperty)item.Properties)[NPConstants.NPProperties_PlainFileFolderPath, "http://www.nokia.com/Me2e/ns/datastore"] as string;
                    if (null == folderPath || 0 == folderPath.Length)
                    {
                        _selectedItems.Add(item, item.GUID);
                    }
                    else
                    {
                        NPWatchFolderType wt = NPUIGlobals.FolderWatchController.GetWatchType(folderPath);
                        if (NPWatchFolderType.None == wt)
                        {
                            _selectedItems.Add(item, item.GUID);
                        }
                        else
                        {
                            ++nWatchedItems;
                        }
                    }
                }
                return _selectedItems;
            }
            // Null means population failed, which RemoveItemsFromFolder treats the same as having
            // nothing to delete.
            return null;
        }

        private bool RemoveItemsFromFolder(List<string> selection)
        {
            // Works on a copy, so the list passed in is not the one handed on to the removal
            // calls.
            List<string> selected = new List<string>();
            selected.AddRange(selection);
            bool deleted = false;
            if (selected == null || selected.Count <= 0)
            {
                return deleted;
            }

            foreach (string guid in selected)
            {
                // A selection containing the empty GUID in braced form ends the deletion before
                // any dialog is shown.
                if (guid == Guid.Empty.ToString("B"))
                {
                    return deleted;
                }
            }

            bool bDeleteFromDisc = false;
            if (System.Windows.MessageBoxResult.Yes == ShowDeleteConfirmationDlg(selected, ref bDeleteFromDisc))
            {
                // With delete-from-disk, the whole selection goes to RemoveItems; without it,
                // watched-folder items are excluded first.
                if (bDeleteFromDisc)
                {
                    NPUIGlobals.ContentController.RemoveItems(selected, NPUIGlobals.CurrentView.GetDS(), bDeleteFromDisc);
                    deleted = true;
                }
                else
                {
                    int nWatchedItems = 0;
                    IMEnum selectedItems = GetItemsToDelete(selected, ref nWatchedItems);
                    if (null != selectedItems && selectedItems.Count > 0)
                    {
                        NPUIGlobals.ContentController.RemoveItemsWithoutPopulate(selectedItems, NPUIGlobals.CurrentView.GetDS(), false);

                        deleted = true;
                    }
                    else
                    {
                        deleted = false;
                    }

                    // Shown even when nothing else was removed, using the count gathered by
                    // GetItemsToDelete.
                    ShowWatchedItemWarning(nWatchedItems);
                }
            }
            return deleted;
        }

        public string GenerateConfirmMessage(List<string> selected, string message)
        {
            // For one item, the "_ONE" resource gets the title as {0} and the URI as {1}; any
            // other count, including zero, goes to the "_MANY" resource. If the single item can't
            // be populated, the message stays empty.
            string confirmmessage = "";
            if (selected != null && selected.Count == 1)
            {
                string prop = NPConstants.NPItemPropertyTitle;
                prop += ", Item.URI";
                IMItem copyItem = MDataStoreUtils.PopulateItem(selected[0],
                                                                prop,
                                                                NPUIGlobals.CurrentView.GetDS());
                if (null != copyItem)
                {
                    string title = (string)((IMEnumProperty)copyItem.Properties)[NPConstants.PropName_Title, NPConstants.NS_MdE];
                    string path = (string)((IMEnumProperty)copyItem.Properties)["URI", NPConstants.NS_MdE];

                    confirmmessage = string.Format(NPResourceUtilities.GetUIString(message + "_ONE"), title, path);
                }
            }
            else
            {
                confirmmessage = string.Format(NPResourceUtilities.GetUIString(message + "_MANY"), selected.Count);
            }

            return confirmmessage;
        }

        private void RemoveItemsFromMC(List<string> selected, NPMCItemSource from)
        {
            // No confirmation is asked here; the GUIDs are removed from the device's sync set
            // directly.
            from.SyncController.RemoveItemsFromSyncSet(from.Device, selected);
        }
    }
}
