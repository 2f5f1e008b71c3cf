using System;
using System.Collections.Generic;
using System.Windows;
using System.ComponentModel;
using System.Collections.ObjectModel;

namespace Nokia.NokiaPhotos.Controllers
{
    using Nokia.NokiaPhotos.DataStoreLib;
    using Nokia.MPlatform.MItems;
    using Nokia.NokiaPhotos.NPResources;
    using Nokia.NokiaPhotos.Dialogs;
    using Nokia.PCFramework.UI.Windows;
    using System.Windows.Input;
    using System.Windows.Forms;
    using Nokia.NokiaPhotos.ClassLibrary;
    /// <summary>
    // Handles the business logic specific to the Batch edit mode
    /// </summary>
    public class NPBatchEditController
    {
        // Converts string to integer. If the string is null or empty, zero is returned
        private static int GetNumber(string strNumber)
        {
            // Returns zero for a null or empty string, so a blank day, hour or minute box
            // contributes nothing to the shift. Any other text goes straight to int.Parse, which
            // throws on non-numeric input; the caller's catch turns that into the "cannot move"
            // message.
            int iValue = 0;
            if (null != strNumber && strNumber.Length > 0)
            {
                iValue = int.Parse(strNumber);
            }
            return iValue;
        }
        // Method to save date/time for selected items
        // "selItems" holds the currently selected items
        // "bSetToTime" denotes "Set to" radiobutton is selected. If this is true then only date and time part are considered. For other options corresponding values are used
        // "strSetToDate" denote the date value in "Set to" text box
        // "strSetToTime" denote the time value in "Set to" text box
        // "bMoveFwd" denotes "Move forward" radiobutton is selected. If this is true then "Move forward" option is used.
        // "strMoveFwdDays" denotes the days in "Move forward" text box
        // "strMoveFwdHours" denotes the hours in "Move forward" text box
        // "strMoveFwdMins" denotes the minutes in "Move forward" text box
        // "bMoveBack" denotes "Move backward" radiobutton is selected. If this is true then "Move backward" option is used.
        // "strMoveBackDays" denotes the days in "Move backward" text box
        // "strMoveBackHours" denotes the hours in "Move backward" text box
        // "strMoveBackMins" denotes the minutes in "Move backward" text box
        // "strTitle" denotes title of the dialog
        public static void SaveItemDateTime(ObservableCollection<NPObject> selItems,
                            bool bSetToTime, string strSetToDate, string strSetToTime,
                            bool bMoveFwd, string strMoveFwdDays, string strMoveFwdHours, string strMoveFwdMins,
                            bool bMoveBack, string strMoveBackDays, string strMoveBackHours, string strMoveBackMins,
                            string strTitle)
        {
            // The wait cursor is cleared on both the success path and in the catch below. Any new
            // exit path must also reset Mouse.OverrideCursor, or the cursor stays busy.
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            // Collects the item of every edited object so the data store can be updated in a
            // single UpdateItems call at the end.
            IMEnum mEnum = new MEnumClass();
            try
            {
                // "Set to" takes priority over the move options. Each selected item gets the same
                // absolute date and time, whatever its previous value was.
                if (true == bSetToTime)
                {
                    // Change the date only. Do not move forward
                    string strFullDateTime = strSetToDate + " " + strSetToTime;
                    try
                    {
                        DateTime tempDateTime;
                        // TryParse uses the current culture, which matches the "d" and "T" formats
                        // the dialog was filled with. A failed parse assigns nothing, so no item
                        // is half-updated.
                        bool   bParse = DateTime.TryParse(strFullDateTime, out tempDateTime);
                        if( true == bParse )
                        {
                            foreach (NPObject npo in selItems)
                            {
                                npo.CreationDate = tempDateTime;
                                mEnum.Add(npo.Item);
                            }
                        }
                        else
                        {
                            // This throw is caught by the catch below and rethrown with the same
                            // message, so both an invalid string and a failure while assigning
                            // show the same warning.
                            throw new Exception(string.Format(NPResourceUtilities.GetUIString("IDS_BATCH_EDIT_INVALID_DATE_TIME"), strFullDateTime));
                        }
                        // Show the photo on the timeline that now has a new date.
                        if ( ENPViewType.TimelineView == NPUIGlobals.CurrentViewType)
                        {
                            (NPUIGlobals.CurrentView as PageTimeline).CurrentDate = tempDateTime;
                        }
                    }
                    catch (Exception)
                    {
                        // Rethrows a localized message in place of the original exception. The
                        // outer catch then shows it in a message box instead of letting it escape.
                        throw new Exception(string.Format(NPResourceUtilities.GetUIString("IDS_BATCH_EDIT_INVALID_DATE_TIME"), strFullDateTime));
                    }
                    
                }
                else
                {
                    // The delta stays zero if neither move option is checked. Every item is then
                    // re-saved with its date unchanged.
                    TimeSpan delta;
                    try
                    {
                        // Use move forward or backward logic
                        delta = new TimeSpan(0, 0, 0, 0);
                        if (true == bMoveFwd)
                        {
                            // The TimeSpan is built as (days, hours, minutes, seconds). For
                            // example, 1 day, 2 hours and 30 minutes adds 26:30 to every selected
                            // date.
                            delta +=  new TimeSpan( GetNumber(strMoveFwdDays), GetNumber(strMoveFwdHours),
                                                GetNumber(strMoveFwdMins), 0);
                        }
                        else if (true == bMoveBack)
                        {
                            // Subtracting the entered span moves every item back by the same
                            // amount, so the relative order of the photos is kept.
                            delta -= new TimeSpan(GetNumber(strMoveBackDays), GetNumber(strMoveBackHours),
                                                GetNumber(strMoveBackMins), 0);
                        }
                        foreach (NPObject npo in selItems)
                        {
                            // DateTime addition throws when the result falls outside the DateTime
                            // range. That is what the "cannot move" messages below report. Items
                            // earlier in the loop may already have been shifted when it throws.
                            npo.CreationDate += delta;
                            mEnum.Add(npo.Item);
                        }

                        // Show the current photo on the timeline that now has a new date.
                        if (ENPViewType.TimelineView == NPUIGlobals.CurrentViewType)
                        {
                            (NPUIGlobals.CurrentView as PageTimeline).CurrentDate += delta;
                        }
                    }
                    catch (Exception)
                    {
                        // The direction of the failed shift picks the message. A failure with
                        // neither option checked reports "backward".
                        if (true == bMoveFwd)
                        {
                            throw new Exception(NPResourceUtilities.GetUIString("IDS_BATCH_EDIT_CANNOT_MOVE_FORWARD"));
                        }
                        else
                        {
                            throw new Exception(NPResourceUtilities.GetUIString("IDS_BATCH_EDIT_CANNOT_MOVE_BACKWARD"));
                        }
                    }
                }
                // Check for "back in time" date
                DateTime TimeOrigin = new DateTime(1900, 1, 1, 0, 0, 1);
                // Clamps any date earlier than 1900-01-01 00:00:01 up to that value. This runs
                // after both branches, so a large backward move ends at this floor instead of
                // failing.
                foreach (NPObject npo in selItems)
                {
                    // The clamp runs after the items were already added to mEnum. This only works
                    // because mEnum is committed later, at UpdateItems.
                    if (npo.CreationDate < TimeOrigin)
                    {
                        npo.CreationDate = TimeOrigin;
                    }
                }
                // Commits every changed item to the current view's data store in one call. It is
                // skipped if any step above threw.
                NPUIGlobals.ContentController.UpdateItems(mEnum, NPUIGlobals.CurrentView.GetDS());
                Mouse.OverrideCursor = null;
            }
            catch (Exception e)
            {
                Mouse.OverrideCursor = null;
                // The dialog title is reused as the caption, so the warning names the batch edit
                // the user ran.
                NMessageBox.Show(NPUIGlobals.MainWindow, e.Message, strTitle, NMessageBoxButtons.OK, NMessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Method to invoke Date/Time dialog
        /// </summary>
        public void BatchEditDateTime()
        {
            // The selection count is shown in the dialog title. Items are fetched separately from
            // the current view's data store.
            int currentlyselectedcount = NPUIGlobals.GetCurrentSelection().Count;
            NPCommonDateAndTimeDialog dateandtimedialog = new NPCommonDateAndTimeDialog();
            dateandtimedialog.Title = string.Format(NPResourceUtilities.GetUIString("IDS_COMMON_DATEANDTIME_DLG_TITLE"), currentlyselectedcount);

            ObservableCollection<NPObject> selItems;

            selItems = NPUIGlobals.ContentController.GetSelectedNPObjects("Item", NPUIGlobals.CurrentView.GetDS());
            if (selItems.Count > 0)
            {
                // Fills the "Set to" fields with the earliest date among the selected items. With
                // no selection the fields keep their defaults.
                DateTime minDate = selItems[0].CreationDate;
                foreach (NPObject item in selItems)
                {
                    if (item.CreationDate < minDate)
                    {
                        minDate = item.CreationDate;
                    }
                }

                // "d" and "T" are the culture's short date and long time patterns.
                // SaveItemDateTime parses them back with the same culture.
                dateandtimedialog.set_to_date.Text = minDate.ToString("d");
                dateandtimedialog.set_to_time.Text = minDate.ToString("T");
            }

            // ShowDialog returns a nullable bool, so comparing with true treats both a cancel and
            // a null result as "do nothing".
            if (true == dateandtimedialog.ShowDialog())
            {
                // The casts on IsChecked throw if any of the radio buttons is in the indeterminate
                // (null) state.
                SaveItemDateTime(selItems,
                                (bool)dateandtimedialog.set_to.IsChecked,
                                dateandtimedialog.set_to_date.Text,
                                dateandtimedialog.set_to_time.Text,
                                (bool)dateandtimedialog.move_forward.IsChecked,
                                dateandtimedialog.move_forward_days.Text,
                                dateandtimedialog.move_forward_hours.Text,
                                dateandtimedialog.move_forward_minutes.Text,
                                (bool)dateandtimedialog.move_backward.IsChecked,
                                dateandtimedialog.move_back_days.Text,
                                dateandtimedialog.move_back_hours.Text,
                                dateandtimedialog.move_back_minutes.Text,
                                dateandtimedialog.Title);
            }
        }
        /// <summary>
        // Method to invoke Description dialog and set/remove description for selected objects
        /// </summary>
        public void BatchEditDescription()
        {
            int currentlyselectedcount = NPUIGlobals.GetCurrentSelection().Count;
            NPCommonDescriptionDialog desDialog = new NPCommonDescriptionDialog();

            desDialog.Title = string.Format(NPResourceUtilities.GetUIString("IDS_LABEL_TITLE"), currentlyselectedcount);
     
            // Nothing changes unless the dialog is confirmed. An empty description box sets every
            // selected item's title to an empty string.
            if (true == desDialog.ShowDialog())
            {
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                IMEnum ds_items = new MEnumClass();
                ObservableCollection<NPObject> selItems;
                selItems = NPUIGlobals.ContentController.GetSelectedNPObjects("Item", NPUIGlobals.CurrentView.GetDS());
               
                foreach (NPObject item in selItems)
                {
                    // The same text replaces the title of every selected item, whatever each one
                    // had before.
                    item.Title = desDialog.description.Text;
                    ds_items.Add(item.Item);
                }
                NPUIGlobals.ContentController.UpdateItems(ds_items, NPUIGlobals.CurrentView.GetDS());
                Mouse.OverrideCursor = null;
            }
        }
        /// <summary>
        // Method to invoke location Tag dialog and attach location tags to selected objects
        /// </summary>
        public void BatchEditLocationTags()
        {
            // The true argument makes this the location-tag variant of the shared tags dialog. The
            // content-tag method passes false.
            NPCommonTagsDialog locationtagsDialog = new NPCommonTagsDialog(true);
            int currentlyselectedcount = NPUIGlobals.GetCurrentSelection().Count;
            locationtagsDialog.Title = string.Format(NPResourceUtilities.GetUIString("IDS_COMMON_LOCATION_TAG_DLG_TITLE"),  currentlyselectedcount);

            List<NPTagData> existingTags = new List<NPTagData>();
            string strTagData = "";
            ObservableCollection<NPObject> selItems = NPUIGlobals.ContentController.GetSelectedNPObjects("Item", NPUIGlobals.CurrentView.GetDS());
            // First pass: gathers the union of location tags over all selected items, without
            // duplicates. The Contains checks rely on NPTagData equality.
            foreach (NPObject npobject in selItems)
            {
                List<NPTagData> resultList = NPUIGlobals.TagController.GetLocationTagsLinkedToObject(npobject.GUID);

                foreach (NPTagData tag in resultList)
                {
                    if (existingTags.Contains(tag) == false)
                    {
                        existingTags.Add(tag);                      
                    }
                }
            }

            // Find which tags are linked to all the items

            foreach (NPObject npobject in selItems)
            {
                // Get the list of tags linked
                List<NPTagData> resultList = NPUIGlobals.TagController.GetLocationTagsLinkedToObject(npobject.GUID);

                // Second pass: keeps only the tags linked to every selected item. The dialog
                // therefore shows only the tags common to the whole selection.
                List<NPTagData> removalTags = new List<NPTagData>();
                foreach (NPTagData tag in existingTags)
                {
                    if (resultList.Contains(tag) == false)
                    {
                        removalTags.Add(tag);                  
                    }
                }

                // remove all the tags which are no longer valid
                foreach (NPTagData tag in removalTags)
                {
                    // Removal happens after the scan because changing existingTags inside its own
                    // foreach would throw.
                    existingTags.Remove(tag);
                }
            }

            foreach (NPTagData npTagData in existingTags)
            {
                // Joins the common titles into a comma-separated list. The trailing comma is
                // trimmed below, and an empty intersection gives an empty box.
                strTagData = strTagData + npTagData.Title + ",";
            }
            locationtagsDialog.tag_list.Text = (strTagData.TrimEnd(','));

            // Unlike the content-tag method, this uses NPShowDialog's return value to decide
            // whether to apply the changes.
            if (true == locationtagsDialog.NPShowDialog())
            {
                strTagData = locationtagsDialog.tag_list.Text;


                List<string> itemsToTag = new List<string>();
                foreach (NPObject npObject in selItems)
                {
                    itemsToTag.Add(npObject.GUID);
                }

                // Parse the string into seperate tag titles and attach them to the objects, while
                // removing remembered tags from the other list.
                List<string> tagTitles = StringUtilities.StringToList(strTagData);
                // Each title in the edited list is attached to all selected items. Matching common
                // tags are struck from existingTags, so only the tags the user deleted remain.
                foreach (string tagTitle in tagTitles)
                {
                    NPUIGlobals.TagController.AttachLocationTagToItems(tagTitle, itemsToTag);

                    List<NPTagData> toRemove = new List<NPTagData>();
                    foreach (NPTagData npTagData in existingTags)
                    {
                        if (npTagData.Title == tagTitle)
                        {
                            toRemove.Add(npTagData);
                            // Only the first tag with a matching title is struck. Any other common
                            // tag with the same title is still unlinked below.
                            break;
                        }
                    }
                    foreach (NPTagData npTagData in toRemove)
                    {
                        existingTags.Remove(npTagData);
                    }
                }

                // Remove tags.
                foreach (NPTagData npTagData in existingTags)
                {
                    // Unlinks the common tags the user removed from the list. Tags that were on
                    // only some of the items were never shown, so they stay untouched.
                    npTagData.RemoveItemsFromGUIDs(itemsToTag);
                }               
            }
        }

        /// <summary>
        // Method to invoke content tag dialog and attach content tags to selected objects
        /// </summary>
        public void BatchEditContentTags()
        {
            // The false argument selects the content-tag variant of the shared tags dialog.
            NPCommonTagsDialog contenttagsDialog = new NPCommonTagsDialog(false);
            int currentlyselectedcount = NPUIGlobals.GetCurrentSelection().Count;
            contenttagsDialog.Title = string.Format(NPResourceUtilities.GetUIString("IDS_COMMON_CONTENT_TAG_DLG_TITLE"), currentlyselectedcount);
          
            List<NPTagData> existingTags = new List<NPTagData>();
            string strTagData = "";
            ObservableCollection<NPObject> selItems = NPUIGlobals.ContentController.GetSelectedNPObjects("Item", NPUIGlobals.CurrentView.GetDS());
            // Same intersection logic as the location tags: only the tags shared by every selected
            // item are offered for editing.
            foreach (NPObject npobject in selItems)
            {
                List<NPTagData> resultList = NPUIGlobals.TagController.GetContentTagsLinkedToObject(npobject.GUID);
                foreach (NPTagData tag in resultList)
                {
                    if (existingTags.Contains(tag) == false)
                    {
                        existingTags.Add(tag);
                    }
                }
            }

            // Find which tags are linked to all the items

            foreach (NPObject npobject in selItems)
            {
                // Get the list of tags linked
                List<NPTagData> resultList = NPUIGlobals.TagController.GetContentTagsLinkedToObject(npobject.GUID);

                List<NPTagData> removalTags = new List<NPTagData>();
                foreach (NPTagData tag in existingTags)
                {
                    if (resultList.Contains(tag) == false)
                    {
                        removalTags.Add(tag);
                    }
                }

                // remove all the tags which are no longer valid
                foreach (NPTagData tag in removalTags)
                {
                    existingTags.Remove(tag);
                }
            }

            foreach (NPTagData npTagData in existingTags)
            {
                strTagData = strTagData + npTagData.Title + ",";
            }
            contenttagsDialog.tag_list.Text = (strTagData.TrimEnd(','));           

            // Here the outcome is read from NPDialogResult, not from ShowDialog's return value.
            contenttagsDialog.ShowDialog();

            if (contenttagsDialog.NPDialogResult == System.Windows.Forms.DialogResult.OK)
            {
                strTagData = contenttagsDialog.tag_list.Text;

                List<string> itemsToTag = new List<string>();
                foreach (NPObject npObject in selItems)
                {
                    itemsToTag.Add(npObject.GUID);
                }

                // Parse the string into seperate tag titles and attach them to the objects, while
                // removing remembered tags from the other list.
                List<string> tagTitles = StringUtilities.StringToList(strTagData);
                // Attaches each listed title to all selected items and strikes it from the common
                // set. What remains in existingTags is unlinked below.
                foreach (string tagTitle in tagTitles)
                {
                    NPUIGlobals.TagController.AttachContentTagToItems(tagTitle, itemsToTag);
                   
                    List<NPTagData> toRemove = new List<NPTagData>();
                    foreach (NPTagData npTagData in existingTags)
                    {
                        if (npTagData.Title == tagTitle)
                        {
                            toRemove.Add(npTagData);
                            break;
                        }
                    }
                    foreach (NPTagData npTagData in toRemove)
                    {
                        existingTags.Remove(npTagData);
                    }
                }

                // Remove tags.
                foreach (NPTagData npTagData in existingTags)
                {
                    // Removes the selected items from the common tags the user deleted. Tags on
                    // only part of the selection are kept.
                    npTagData.RemoveItemsFromGUIDs(itemsToTag);
                }
            }
        }


    }
}
