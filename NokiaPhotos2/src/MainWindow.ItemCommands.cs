/*
 * Runs the main window's item commands: most handlers read the current selection or view from
 * NPUIGlobals and pass it to a controller, dialog or page. Most handlers wrap their work in
 * try/catch and send any exception to NPExceptionHelper.ProcessUnhandledCommandHandlerException.
 * The post, print and sort handlers first check the routed command itself, and the post and print
 * handlers also ask MenuController whether it is enabled. MakeTalmedorOnSelectedItems builds an
 * argument string from the selected media files and starts the external tool. It then starts a
 * one-second DispatcherTimer whose HideLaunchTalmedorDialog callback closes the progress note; the
 * note and the timer are shared through two window fields. SortItemsCommandHandler merges the
 * chosen sort key or direction into the stored order flags and reloads the view only when the
 * flags change.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Nokia.NokiaPhotos.Controllers;
using Nokia.NokiaPhotos.Dialogs;
using Nokia.NokiaPhotos.ClassLibrary;
using Nokia.NokiaPhotos.Data;
using Nokia.NokiaPhotos.NPSyncLib;
using Nokia.NokiaPhotos.Controllers.BrowseRDS;
using System.Collections.Generic;
using Nokia.NokiaPhotos.Utilities;

using Nokia.NokiaPhotos.DataStoreLib;
using Nokia.MPlatform.MDataStore;
using Nokia.MPlatform.MItems;
using System.Diagnostics;
using Nokia.NokiaPhotos.NPResources;

using System.Windows.Threading;


namespace Nokia.NokiaPhotos
{
    /// <summary>
    /// Class MainWindow.
    /// </summary>
    public partial class MainWindow : Window, INPCancelInterface
    {
        #region Command Handlers

        #region Collapse  command handler
        /// <summary>
        /// Collapse expanded Timeline stacks
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">ExecutedRoutedEventArgs</param>
        private void CollapseStackCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // Acts only on the stacks the timeline currently has selected; stacks that are
                // expanded but not selected stay as they are.
                NPUIGlobals.TimelineController.Timeline.CloseSelectedStacks();
            }
            catch (Exception ex)
            {
                // Reporting the exception here keeps it from propagating out of the routed-command
                // invocation.
                NPExceptionHelper.ProcessUnhandledCommandHandlerException(ex);
            }
        }
        #endregion

        #region Open item command handler

        /// <summary>
        /// Opening a stack in single-item view reuses the open-item handler with the same sender
        /// and event data, so both commands behave the same.
        /// </summary>
        private void OpenStackInSingleItemViewCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            OpenItemCommandHandler(sender, e);
        }

        #endregion
       
        #region Locate on hard disk command handler

        /// <summary>
        /// Locate on hard disk command handler
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event data</param>
        private void LocateOnHardDiskCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // A new locate controller is created on each call; no controller state is kept
                // between commands.
                NPLocateFileController controller = new NPLocateFileController();
                // find the earliest item that is selected and locate it
                var selection = NPUIGlobals.GetCurrentSelection();
                // Only one file is located even when several items are selected: the earliest of
                // the selected objects, as resolved against the current view's data store.
                IMItem item = MDataStoreUtils.GetEarliestObject(selection, NPUIGlobals.CurrentView.GetDS());
                
                // The located item is identified by its GUID alone, so the controller resolves the
                // file on disk itself.
                controller.Locate(item.GUID);
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledCommandHandlerException(ex);
            }
        }

        /// <summary>
        /// Locate on hard disk command handler
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event data</param>
        private void LocateOnHardDiskFromTimelineCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                NPLocateFileController controller = new NPLocateFileController();
                // The command parameter is read as a GUID string; a parameter of any other type
                // becomes null here.
                string guid = e.Parameter as string;
                List<string> selection = NPUIGlobals.GetCurrentSelection();
                // A GUID passed as the parameter takes priority over the selection. For example, a
                // parameter of "abc" locates "abc" even when three other items are selected; with
                // no parameter, the first selected GUID is used.
                if (!String.IsNullOrEmpty(guid))
                {
                    controller.Locate(guid);
                }
                else
                {
                    // With neither a parameter nor a selection, the handler does nothing and shows
                    // no message.
                    if (selection.Count > 0)
                    { controller.Locate(selection[0]); }
                }
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledCommandHandlerException(ex);
            }
        }

        #endregion

        #region Add to album command handler
        /// <summary>
        /// Add to album command handler
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event data</param>
        private void AddToAlbumCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            // The command parameter is the target album source item; all selected GUIDs are handed
            // to it in a single AddItemsFromGUIDs call.
            try
            {
                (e.Parameter as NPPCAlbumSourceItem).AddItemsFromGUIDs(NPUIGlobals.GetCurrentSelection());
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledCommandHandlerException(ex);
            }
        }
        #endregion

        #region Delete from album command handler
        /// <summary>
        /// Delete from album command handler
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event data</param>
        private void RemoveFromAlbumCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // The delete controller is used here only to build the confirmation text; the
                // removal itself goes through the album source item.
                NPDeleteController controller = new NPDeleteController();
                NPPCAlbumSourceItem sourceItem = e.Parameter as NPPCAlbumSourceItem;
                List<string> albumGuids = new List<string>();
                // A favourites source can stand for several albums, so all of its album GUIDs are
                // collected; any other album source contributes only its own database GUID.
                if (e.Parameter is NPPCFavouriteSourceItem)
                {
                    albumGuids.AddRange(((NPPCFavouriteSourceItem)e.Parameter).AlbumGuids);
                }
                else
                {
                    albumGuids.Add( sourceItem.DatabaseItem.GUID );
                }

                // The album GUIDs and the current selection are passed together with the source's
                // data store, and the returned list is what both the confirmation message and the
                // removal work on.
                List<string> albumItems = MDataStoreUtils.GetItemsLinkedToAlbums(albumGuids,
                                                                                            NPUIGlobals.GetCurrentSelection(),
                                                                                            sourceItem.DataStore);

                // The confirmation text is generated from the found items and the
                // remove-from-album resource key.
                String question = controller.GenerateConfirmMessage(albumItems, "IDS_REMOVE_FROM_ALBUM");
                MessageBoxResult result = NPMessageBox.Show(this, question, NPResourceUtilities.GetUIString("IDS_DELETION_CONF_TITLE"), MessageBoxButton.YesNo, ENPMessageBoxIcon.IconAlert);

                // Only an explicit Yes removes anything; after removal the organise page redraws
                // its visible items so removed entries disappear.
                if (result == MessageBoxResult.Yes)
                {
                    ((NPPCAlbumSourceItem)e.Parameter).RemoveAlbumItem(albumItems);
                    NPUIGlobals.PageOrganise.InvalidateVisibleItems();
                }

            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledCommandHandlerException(ex);
            }
        }
        #endregion       

        #region Open with command handlers
        /// <summary>
        /// Open with command handler
        /// <param name="sender">Sender</param>
        /// <param name="e">ExecutedRoutedEventArgs</param>
        private void OpenWithCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                NPMenuController controller = new NPMenuController();
                // The original sender and event data are forwarded unchanged, so the menu
                // controller reads the command parameter itself.
                controller.OpenWithCommandHandler(sender, e);
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledCommandHandlerException(ex);
            }
        }

        /// <summary>
        /// Command Handler which opens the currently selected images with default browser
        /// as slideshow
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">ExecutedRoutedEventArgs</param>
        private void OpenWithDefaultBrowserCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // The organise page builds and opens the browser slideshow from its own selection
                // state; nothing is passed from here.
                NPUIGlobals.PageOrganise.OpenWithDefaultBrowser();
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledCommandHandlerException(ex);
            }
        }

        /// <summary>
        /// Choose program command handler
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">ExecutedRoutedEventArgs</param>
        private void ChooseProgramCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                NPMenuController controller = new NPMenuController();
                // Program selection is delegated to a fresh menu controller, in the same way as
                // the open-with handler.
                controller.ChooseProgramCommandHandler(sender, e);
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledCommandHandlerException(ex);
            }
        }
        #endregion

        #region Copy to phone command handlers

        /// <summary>
        /// Select Copy to Phone command handler
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event data</param>
        private void SelectToBeCopiedToPhoneCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // A storage parameter is dispatched on its transfer type; any other parameter is
                // treated as a sync device.
                if (e.Parameter is INPStorage)
                {
                    switch (((INPStorage)e.Parameter).TransferType)
                    {
                        // MDS and File transfers share one path: a browse controller is created
                        // for the storage's transfer ID and CopyToMCAsync is given the selection.
                        case (ENPTransferType.MDS):  
                        case (ENPTransferType.File):
                            // confirm dialog
                            INPStorage storage = (e.Parameter as INPStorage);
                            // The as-cast can only be null if the parameter stopped being a
                            // storage object, since the type was checked just above.
                            if (storage != null)
                            {
                                NPBrowseRDSController controller = NPBrowseMCControllerFactory.CreateController(storage.TransferID, false);
                                controller.CopyToMCAsync(NPUIGlobals.GetCurrentSelection());
                            }
                            break;
                        // Lifeblog storages go through the sync controller's sync set instead of a
                        // direct copy; transfer types not listed in the switch do nothing.
                        case (ENPTransferType.Lifeblog):
                            NPUIGlobals.SyncController.AddItemsToSyncSet(e.Parameter as INPSyncDevice, NPUIGlobals.GetCurrentSelection());
                            break;
                    }
                }
                else
                {
                    // When the parameter is not an INPSyncDevice, the as-cast passes null to the
                    // sync controller.
                    NPUIGlobals.SyncController.AddItemsToSyncSet(e.Parameter as INPSyncDevice, NPUIGlobals.GetCurrentSelection());
                }
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledCommandHandlerException(ex);
            }
        }
        #endregion

        #region Copy to PC command handlers

        /// <summary>
        /// Copy to PC command handler
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">ExecutedRoutedEventArgs</param>
        private void CopyToPCCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            // The override cursor is held for the whole handler and disposed by the using block
            // even when an exception is caught.
            using (NPOverrideCursor cursor = new NPOverrideCursor())
            {
                try
                {
                    INPStorage selectedStorage = null;

                    // get the DevStorage of the item the selection comes from
                    INPRDSSourceItem instructedSource = NPUIGlobals.Sources.SelectedItem as INPRDSSourceItem;
                    // Sources that are not RDS sources, or whose transfer is not an INPStorage,
                    // leave selectedStorage null, and nothing is copied.
                    if (instructedSource != null)
                    {
                        selectedStorage = instructedSource.Transfer as NPSyncLib.INPStorage;
                    }

                    // start the transfer
                    if (selectedStorage != null)
                    {
                        NPBrowseRDSController controller = NPBrowseMCControllerFactory.CreateController(selectedStorage.TransferID, false);
                        // CopyToPCAsync is given the selection; after this call the using block
                        // ends and the cursor override is released.
                        controller.CopyToPCAsync(NPUIGlobals.GetCurrentSelection());
                    }
                }
                catch (Exception ex)
                {
                    NPExceptionHelper.ProcessUnhandledCommandHandlerException(ex);
                }
            }
        }

        #endregion

        #region Remove from copy to phone command handler

        /// <summary>
        /// Remove from Copy to Phone command handler
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">ExecutedRoutedEventArgs</param>
        private void RemoveFromCopyToPhoneCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            using (NPOverrideCursor cursor = new NPOverrideCursor())
            {
                try
                {
                    // The selection is read before the view's selection is cleared, and that list
                    // is what is removed from the device's sync set.
                    List<string> guids = NPUIGlobals.GetCurrentSelection();
                    NPUIGlobals.CurrentView.ClearSelection();
                    // The parameter is cast to the sync device whose set is changed; a parameter
                    // of another type passes null.
                    NPUIGlobals.SyncController.RemoveItemsFromSyncSet(e.Parameter as INPSyncDevice, guids);
                }
                catch (Exception ex)
                {
                    NPExceptionHelper.ProcessUnhandledCommandHandlerException(ex);
                }
            }
        }

        #endregion

        #region Export command handler
        /// <summary>
        /// Export command handler.
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event data</param>
        private void ExportCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
           
            try
            {
               
                // The shared export controller is reinitialised with the data store and the
                // current selection on every run, so each export uses fresh items.
                NPUIGlobals.ExportController.Init(MDataStoreUtils.DataStore);
                NPUIGlobals.ExportController.Items = NPUIGlobals.GetCurrentSelection();

                NPExportDialog export = new NPExportDialog();
                // The dialog is bound to the same shared controller, so the settings chosen in the
                // dialog end up on the controller that StartExport runs.
                export.Init(NPUIGlobals.ExportController);
                // ShowDialog blocks until the dialog closes; its return value is ignored, and
                // ExportFiles decides instead.
                export.ShowDialog();

                // check if the user chose to start the export process
                if (export.ExportFiles)
                {
                    NPUIGlobals.ExportController.StartExport();
                }
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledCommandHandlerException(ex);
            }         
        }

        /// <summary>
        /// Resize images: the dialog's folder and quality go to an export controller of their own
        /// (so the quality does not stay set for a later export), which copies the selection there
        /// with images scaled to that quality.
        /// </summary>
        private void ResizeImagesCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                NPResizeImageDialog resize = new NPResizeImageDialog();
                // ShowDialog returns a nullable bool, so cancelling (false) or closing without a
                // result (null) both skip the resize.
                if (resize.ShowDialog() == true)
                {
                    NPExportController controller = new NPExportController();
                    controller.Init(MDataStoreUtils.DataStore);
                    controller.Items = NPUIGlobals.GetCurrentSelection();
                    // The folder and quality come from the dialog; the items are the selection
                    // read after the dialog closed.
                    controller.ExportPath = resize.Folder;
                    controller.ImageQuality = resize.ImageQuality;
                    controller.StartExport();
                }
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledCommandHandlerException(ex);
            }
        }
        #endregion

        #region Edit Image command handler

        private void EditImageCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {            
            try
            {
                // When no sub-view is open, the detailed view is opened first, and editing then
                // starts in the detail view of the page that matches the current view type.
                if (NPUIGlobals.CurrentView.GetActiveSubView() == null)
                {
                    NPUIGlobals.CurrentView.OpenSubView(ENPViewType.DetailedView);
                }
                // View types other than organise, timeline and map open the sub-view but never
                // start editing.
                if (NPUIGlobals.CurrentViewType == ENPViewType.OrganizeView)
                {
                    NPUIGlobals.PageOrganise.DetailView.StartEditing();
                }
                else if (NPUIGlobals.CurrentViewType == ENPViewType.TimelineView)
                {
                    NPUIGlobals.PageTimeline.DetailView.StartEditing();
                }
                else if (NPUIGlobals.CurrentViewType == ENPViewType.MapView)
                {
                    NPUIGlobals.PageMap.DetailView.StartEditing();
                }
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledCommandHandlerException(ex);
            }
        }

        #endregion

        #region Flip item command handler
        /// <summary>
        /// Command Handler for flip command
        /// </summary>
        private void FlipItemCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // An empty selection returns before any view is touched.
                if (NPUIGlobals.GetCurrentSelection().Count == 0)
                { return; }

                // Only the organise and timeline views flip; in any other view type the command
                // does nothing.
                if (NPUIGlobals.CurrentViewType == ENPViewType.OrganizeView)
                {
                    NPUIGlobals.PageOrganise.FlipSelected();
                }
                else if (NPUIGlobals.CurrentViewType == ENPViewType.TimelineView)
                {
                    NPUIGlobals.TimelineController.FlipSelected();
                }

            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledCommandHandlerException(ex);
            }
        }
        #endregion

        #region Batch Edit Command Handlers
        /// <summary>
        /// Command Handler for date and time batch edit command.
        /// </summary>
        private void BatchEditDateTimeCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // The batch edit controller is not given the selection here; the four batch edit
                // handlers each call one controller method and nothing more.
                NPUIGlobals.BatchEditController.BatchEditDateTime();
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledCommandHandlerException(ex);
            }
        }

        /// <summary>
        /// Command Handler for batch editing item descriptions.
        /// </summary>
        private void BatchEditItemDescriptionCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // Same pattern as the date and time handler, for item descriptions.
                NPUIGlobals.BatchEditController.BatchEditDescription();
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledCommandHandlerException(ex);
            }
        }

        /// <summary>
        /// Command Handler for batch editing location tags.
        /// </summary>
        private void BatchEditLocationTagsCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // Same pattern, for location tags.
                NPUIGlobals.BatchEditController.BatchEditLocationTags();
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledCommandHandlerException(ex);
            }
        }

        /// <summary>
        /// Command Handler for batch editing content tags.
        /// </summary>
        private void BatchEditContentTagsCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // Same pattern, for content tags.
                NPUIGlobals.BatchEditController.BatchEditContentTags();
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledCommandHandlerException(ex);
            }
        }
        #endregion

        #region Send by email command handler

        /// <summary>
        /// Command Handler for email command
        /// </summary>
        private void SendByEmailCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // Mail is sent only when something is selected, the selected source works through
                // the data layer, and the menu controller reports that email is available;
                // otherwise the command does nothing.
                if (NPUIGlobals.GetCurrentSelection().Count > 0 && NPUIGlobals.Sources.SelectedItem.UsesDataLayer)
                {
                    NPMenuController controller = new NPMenuController();
                    if (controller.CanEmail())
                        MailItems(NPUIGlobals.GetCurrentSelection());
                }
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledCommandHandlerException(ex);
            }
        }
        #endregion


        #region MakeTalmedor
        /// <summary>
        /// Reads the selected items from the data store, collects the local paths of supported
        /// image and video files in selection order, and starts ElteVia.exe with them as arguments.
        /// If no usable file is found it shows a message and stops. If unsupported or missing files
        /// were seen it asks the user before continuing. Long argument lists are passed through a
        /// temporary file, and after launch a progress note stays up until HideLaunchTalmedorDialog
        /// closes it.
        /// </summary>
        public void MakeTalmedorOnSelectedItems()
        {
            try
            {
                // Get the corresponding imitems
                List<string> selection = NPUIGlobals.GetCurrentSelection();
                
                // The GUID list is turned into a query clause, so one data store call fetches
                // every selected item.
                String additionalQuery = "Item.GUID IN " + MDataStoreUtils.GetGuidsForQuery(selection);
                IMEnum enumerator = MDataStoreUtils.DataStore.Get("Item*", additionalQuery, "");

                // Generate the input file from the mediaitems
                String executingPath = System.Reflection.Assembly.GetExecutingAssembly().Location;
                // All tool and skin paths are resolved relative to the folder of the running
                // assembly, not the working directory.
                String npFolder = System.IO.Path.GetDirectoryName(executingPath);
                String talmedorExe = System.IO.Path.Combine(npFolder, "Talmedor\\ElteVia.exe");
                talmedorExe = System.IO.Path.GetFullPath(talmedorExe);
                // The tool is looked for first in a "Talmedor" subfolder next to this assembly and
                // then in the assembly folder itself. If neither exists, the path from the second
                // step is still used and Process.Start fails later.
                if (!File.Exists(talmedorExe))
                {
                    talmedorExe = System.IO.Path.Combine(npFolder, @"ElteVia.exe");
                    talmedorExe = System.IO.Path.GetFullPath(talmedorExe);
                }

                // Copying the skin is best effort: the inner catch swallows every failure, so a
                // locked or read-only folder never stops the launch.
                try
                {
                    // Check for the skins in the path of Talmedor, where FE is looking for
                    String skinlLib = System.IO.Path.Combine(npFolder, @"Skins\OviSkinsPink.dll");
                    // The skin library is expected next to whichever executable path was chosen
                    // above.
                    String talmedorSkinLib = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(talmedorExe), "OviSkinsPink.dll");

                    // Copy skin, if required
                    if (!System.IO.File.Exists(talmedorSkinLib) && System.IO.File.Exists(skinlLib))
                    {
                        // The copy runs only when the target is missing and the source exists, so
                        // an existing skin next to the tool is never overwritten.
                        System.IO.File.Copy(skinlLib, talmedorSkinLib);
                    }
                }
                catch (Exception)
                {
                    // Ignore all errors - Let Talmedor handle the proper skins loading
                }

                // Generate the argument
                Boolean ok = true;
                // Each accepted file appends one "/file:" entry to this string; an empty result
                // after the loops means nothing usable was found.
                String argMedia = "";
                
                // Generate file in order of timeline
                foreach (String guid in selection)
                {
                    // For each GUID the whole enumerator is walked, and only the item whose GUID
                    // matches is appended.
                    foreach (IMItem mItem in enumerator)
                    {
                        String itemType = MDataStoreUtils.GetStringProperty(mItem, "ItemType", "http://sw.nokia.com/MdE");
                        String localFile = MDataStoreUtils.GetStringProperty(mItem, "LocalFilePath", "http://www.nokia.com/Me2e/ns/datastore#internal");

                        // Only these five MIME types are accepted. Any other type, or an accepted
                        // type whose file is missing, clears ok, whichever GUID the outer loop is
                        // on.
                        if (itemType == "image/jpeg" ||
                            itemType == "video/3gpp" ||
                            itemType == "video/mp4" ||
                            itemType == "video/avi" ||
                            itemType == "video/x-ms-wmv")
                        {
                            // Media file exists?
                            if (File.Exists(localFile))
                            {
                                // Type and file checks run on every item, but an entry is added
                                // only for the item that matches the current GUID.
                                if (mItem.GUID == guid)
                                {
                                    // The five appends produce, for example, ` /file:"C:\p\a.jpg"`
                                    // followed by a carriage return, a line feed and a space for a
                                    // file at C:\p\a.jpg.
                                    argMedia += (char)32; // add fileinfo space
                                    argMedia += (char)47; // add fileinfo /
                                    argMedia += "file:" + (char)34 + localFile + (char)34;
                                    argMedia += (char)13; // carriage return
                                    argMedia += (char)10; // new line
                                    argMedia += (char)32; // trailing space
                                }
                            }
                            else
                            {
                                ok = false;
                            }
                        }
                        else
                        {
                            ok = false;
                        }
                    }
                }

                // Check if empty
                if (argMedia.Length == 0)
                {
                    // The singular or plural message is chosen from the number of selected items,
                    // not from how many were rejected; the method then returns without launching
                    // anything.
                    if (selection.Count == 1)
                    {
                        NPMessageBox.Show(this, NPResourceUtilities.GetUIString("IDS_TALMEDOR_NOT_FILE_FOUND"), NPResourceUtilities.GetUIString("IDS_APPLICATION_NAME"), MessageBoxButton.OK, ENPMessageBoxIcon.IconAlert);
                    }
                    else
                    {
                        NPMessageBox.Show(this, NPResourceUtilities.GetUIString("IDS_TALMEDOR_NOT_FILES_FOUND"), NPResourceUtilities.GetUIString("IDS_APPLICATION_NAME"), MessageBoxButton.OK, ENPMessageBoxIcon.IconAlert);
                    }
                    return;
                }


                // Ask user for content issues
                if (ok == false)
                {
                    // Answering Yes sets ok back to true and the launch goes ahead with the
                    // accepted files only; No leaves ok false, so the launch block below is
                    // skipped.
                    MessageBoxResult msgRes = NPMessageBox.Show(this, NPResourceUtilities.GetUIString("IDS_TALMEDOR_ILLEGAL_ITEMTYPES"), NPResourceUtilities.GetUIString("IDS_APPLICATION_NAME"), MessageBoxButton.YesNo, ENPMessageBoxIcon.IconExclamation);
                    if (msgRes == MessageBoxResult.Yes) { ok = true; }
                }


                // Check for temp file
                if (argMedia.Length > 2000)
                {
                    // Strings over 2000 characters are written to a new temporary file. For
                    // example, 30 entries of about 80 characters each (2400) are replaced by `
                    // /temp:"<tmp path>" ` as the only argument.
                    String tmpFile = System.IO.Path.GetTempFileName();
                    TextWriter txt = System.IO.File.CreateText(tmpFile);
                    txt.Write(argMedia);
                    // The writer is closed before launch so the text is flushed to the file the
                    // tool will read.
                    txt.Close();

                    argMedia = " /temp:" + (char)34 + tmpFile + (char)34  + " ";
                }

                if (ok)
                {
                    // The chosen path is used even if the fallback executable does not exist;
                    // Process.Start then throws and the outer catch reports it.
                    ProcessStartInfo proc = new ProcessStartInfo();
                    proc.FileName = talmedorExe;
                    proc.Arguments = argMedia;
                    proc.UseShellExecute = true; // Use shell in order to support maximized window
                    proc.Verb = "open";

                    try
                    {
                        // A note or timer left over from an earlier launch is closed and stopped
                        // first, so only one timer polls at a time; errors while closing are
                        // ignored.
                        if(_progressNote != null)
                        {
                            _progressNote.CloseDialog();
                            _progressNote = null;
                        }
                        if (_dispatcherTimer != null)
                        {
                            _dispatcherTimer.Stop();
                            _dispatcherTimer = null;
                        }
                    }
                    catch (Exception)
                    {
                    }
                    
                    // The started process is stored in the timer's Tag so the tick handler can
                    // check it without another field.
                    _dispatcherTimer = new DispatcherTimer();
                    // Process.Start may return null when no new process is started; the tick
                    // handler allows for that.
                    _dispatcherTimer.Tag = Process.Start(proc);
                    _dispatcherTimer.Tick += new EventHandler(HideLaunchTalmedorDialog);
                    // The timer ticks once per second; HideLaunchTalmedorDialog closes the note
                    // once the process is ready or after a fixed number of ticks.
                    _dispatcherTimer.Interval = new TimeSpan(0, 0, 1);
                    _dispatcherTimer.Start();

                    _progressNote = NPProgressNote.ShowWithoutFade(this, NPResourceUtilities.GetUIString("IDS_PREPARING_TO_CREATE_TALMEDOR"), false);
                    // The note's Tag is the tick counter that HideLaunchTalmedorDialog increments;
                    // it starts at zero here.
                    _progressNote.Tag = 0;
                }
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledCommandHandlerException(ex);
            }
        }

        /// <summary>
        /// Timer callback for MakeTalmedorOnSelectedItems: on each tick it bumps the counter kept
        /// in the progress note's Tag and polls the launched process. It closes the note and stops
        /// the timer when the process is ready, when polling throws, or after the sixth tick, which
        /// is about six seconds.
        /// </summary>
        private void HideLaunchTalmedorDialog(object sender, EventArgs e)
        {
            if (_dispatcherTimer != null)
            {
                Boolean ready = false;
                try
                {
                    // The counter is raised before the process check, so the time limit counts
                    // every tick, including ticks where the check throws.
                    _progressNote.Tag = (int)_progressNote.Tag + 1;
                    Process process = (Process)_dispatcherTimer.Tag;
                    if (process != null)
                    {
                        // A zero timeout makes WaitForInputIdle return at once, so the UI thread
                        // is never blocked while waiting for the tool.
                        if (process.WaitForInputIdle(0))
                        {
                            ready = true;
                        }
                    }
                }
                catch (Exception)
                {
                    // Any exception, for example when the process has exited or has no message
                    // loop, counts as ready so the note does not stay up.
                    ready = true;
                }

                // With Tag starting at 0, the sixth tick raises it to 6, which is greater than 5,
                // and the note closes even if the tool never reports input idle.
                if (ready || (int)_progressNote.Tag > 5)
                {
                    _progressNote.CloseDialog();
                    _progressNote = null;
                    _dispatcherTimer.Stop();
                    _dispatcherTimer = null;
                }
            }
        }

        public void CancelOperation()
        {

        }
        

        /// <summary>
        /// Playback in the current view is stopped before the tool is launched; this handler has no
        /// try/catch of its own and relies on the one inside MakeTalmedorOnSelectedItems.
        /// </summary>
        private void MakeTalmedorCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            if (NPUIGlobals.CurrentView != null)
            {
                NPUIGlobals.CurrentView.Stop();
            }
            MakeTalmedorOnSelectedItems();
        }
        #endregion

        #region Post to web command handlers

        /// <summary>
        /// Post selected items to web.
        /// </summary>
        public void PostSelectedToWeb()
        {
            // Playback is stopped outside the try block, so an exception from Stop is not passed
            // to the exception helper here.
            if (NPUIGlobals.CurrentView != null)
            {
                NPUIGlobals.CurrentView.Stop();
            }

            try
            {
                NPWeblogController controller = new NPWeblogController();
                // The weblog controller is initialised with two null arguments and then posts
                // whatever PostSelection reads from the current selection.
                controller.Init(null, null);
                controller.PostSelection();
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledCommandHandlerException(ex);
            }          
        }

        /// <summary>
        /// Post to web command handler.
        /// </summary>
        /// <param name="sender">Command sender.</param>
        /// <param name="e">Event arguments.</param>
        private void PostToWebCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            RoutedCommand command = e.Command as RoutedCommand;

            // Posting runs only when the menu controller is ready and reports the command as
            // enabled for this parameter; otherwise the command is silently ignored.
            if (command != null && MenuController.IsReady && MenuController.IsCommandEnabled(command, e.Parameter, false))
            {
                this.PostSelectedToWeb();
            }
        }        

        #endregion

        #region Print images Command handlers

        /// <summary>
        /// Print images command handler.
        /// </summary>
        /// <param name="sender">Sender of the command.</param>
        /// <param name="e">Event arguments.</param>
        private void PrintImagesCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            RoutedCommand command = e.Command as RoutedCommand;
            // The same readiness and enabled check as for posting; a disabled command returns
            // before anything is printed.
            if (command == null || !MenuController.IsReady || !MenuController.IsCommandEnabled(command, e.Parameter, false))
            { return; }

            try
            {
                PrintItems(NPUIGlobals.GetCurrentSelection());
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledCommandHandlerException(ex);
            }
        }

        #endregion

        #region Add Duplicate Item command handler

        /// <summary>
        /// Add duplicate item.
        /// </summary>
        /// <param name="sender">Sender of the command.</param>
        /// <param name="e">Event arguments.</param>
        private void AddDuplicateItemCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                List<string> selection = NPUIGlobals.GetCurrentSelection();

                // Duplication is done only for exactly one selected item; none or several do
                // nothing.
                if (selection == null || selection.Count != 1)
                { return; }

                NPDuplicationController duplicator = new NPDuplicationController(selection[0]);
                duplicator.Duplicate();
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledCommandHandlerException(ex);
            }
        }

        #endregion

        #region Organize Command Handler

        /// <summary>
        /// Organise command handler.
        /// </summary>
        /// <param name="sender">Sender of the command.</param>
        /// <param name="e">Event arguments.</param>
        private void OrganizeViewCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // The tab is found by comparing its header with the localised label, so a tab
                // whose header is not that exact string is never selected; if several match, the
                // last one wins.
                foreach (TabItem item in TabControl.Items)
                {
                    if ((string)item.Header == NPResourceUtilities.GetUIString("IDS_GEN_ORGANISE_LABEL"))
                    { TabControl.SelectedItem = item; }
                }
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledCommandHandlerException(ex);
            }
        }

        #endregion

        #region Timeline Command Handler

        /// <summary>
        /// Timeline view command handler.
        /// </summary>
        /// <param name="sender">Sender of the command.</param>
        /// <param name="e">Event arguments.</param>
        private void TimelineCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // Same header lookup as the organise handler, for the timeline label.
                foreach (TabItem item in TabControl.Items)
                {
                    if ((string)item.Header == NPResourceUtilities.GetUIString("IDS_GEN_TIMELINE_LABEL"))
                    { TabControl.SelectedItem = item; }
                }
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledCommandHandlerException(ex);
            }
        }

        #endregion

        #region Map Command Handler

        /// <summary>
        /// Map view command handler.
        /// </summary>
        /// <param name="sender">Sender of the command.</param>
        /// <param name="e">Event arguments.</param>
        private void MapCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // Same header lookup, for the map label.
                foreach (TabItem item in TabControl.Items)
                {
                    if ((string)item.Header == NPResourceUtilities.GetUIString("IDS_GEN_MAP_LABEL"))
                    { TabControl.SelectedItem = item; }
                }
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledCommandHandlerException(ex);
            }
        }

        #endregion

        #region Tag manager commands

        /// <summary>
        /// Shows the /hides the tag manager according to the current setting value.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">ExecutedRoutedEventArgs.</param>
        private void OpenTagsWindowCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // A floating tag manager only has its window shown or hidden, and the stored
                // setting follows the new visibility.
                if (TagManager.IsFloating)
                {
                    if(FloatingTagWnd.Visibility == Visibility.Visible)
                    {
                        FloatingTagWnd.Visibility = Visibility.Hidden;
                        NPUIGlobals.WindowSettings.TagManagerVisible = false;
                    }
                    else
                    {
                        FloatingTagWnd.Visibility = Visibility.Visible;
                        NPUIGlobals.WindowSettings.TagManagerVisible = true;
                    }
                }
                else
                {
                    // swap the setting.
                    NPUIGlobals.WindowSettings.TagManagerVisible = !NPUIGlobals.WindowSettings.TagManagerVisible;

                    // For the docked tag manager, the flipped setting is then overwritten with
                    // false or true depending on IsTagManagerVisible.
                    if (!IsTagManagerVisible())
                    {
                        // don't let the tag panel to be opened.
                        NPUIGlobals.WindowSettings.TagManagerVisible = false;
                    }
                    else
                    {
                        NPUIGlobals.WindowSettings.TagManagerVisible = true;
                    }

                    // The side bar is expanded or collapsed to match IsTagManagerVisible, and the
                    // setting is assigned from it once more afterwards, so the stored value
                    // matches the panel's state after the change.
                    ExpandTagSideBar(IsTagManagerVisible());

                    // if the tag panel was locked, it's not opened, set the setting (NPUIGlobals.WindowSettings.TagManagerVisible) to false. 
                    NPUIGlobals.WindowSettings.TagManagerVisible = IsTagManagerVisible();
                }

                // In both branches the toolbar toggle is set from the main window's expanded state
                // instead of from the setting.
                btnTags.IsChecked = NPUIGlobals.MainWindow.IsTagWindowExpanded;
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledCommandHandlerException(ex);
            }           
        }

        #endregion

        #region Play/Stop command handlers

        /// <summary>
        /// Play command handler.
        /// </summary>
        /// <param name="sender">Sender of the command.</param>
        /// <param name="e">Event arguments.</param>
        private void PlayCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // Stopping before playing makes Play restart from a stopped state even when the
                // view is already playing.
                NPUIGlobals.CurrentView.Stop();
                NPUIGlobals.CurrentView.Play();
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledCommandHandlerException(ex);
            }
        }

        /// <summary>
        /// Stop playing command handler.
        /// </summary>
        /// <param name="sender">Sender of the command.</param>
        /// <param name="e">Event arguments.</param>
        private void StopCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // Stop is called on the current view without a null check, so a missing view ends
                // up in the exception helper.
                NPUIGlobals.CurrentView.Stop();
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledCommandHandlerException(ex);
            }
        }

        #endregion

        #region Hide Item Types command handler
        /// <summary>
        /// Hide item types command handler
        /// </summary>
        private void HideItemTypesCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            // The item types are shown and hidden with the check boxes of the show/hide selector.
            ShowHideCombo.IsDropDownOpen = true;
        }
        #endregion

        #region Also Show Empty Days
        /// <summary>
        /// Also show empty days command handler
        /// </summary>
        private void AlsoShowEmptyDaysCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // The timeline controller switches empty-day display itself; no view type check is
                // made here.
                NPUIGlobals.TimelineController.OnViewAlsoEmptyDays();
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledCommandHandlerException(ex);
            }
        }
        #endregion

        #region Sort Items Command Handler

        /// <summary>
        /// Turns a sort command into new order flags for the organise or timeline view. The
        /// comparison bits and the descending bit are kept from the stored order, and the command
        /// replaces either the comparison or the direction. The view reloads only when the result
        /// differs from the stored flags. Map view and unknown commands return without change.
        /// </summary>
        private void SortItemsCommandHandler(object sender, ExecutedRoutedEventArgs e)        
        {
            RoutedCommand command = e.Command as RoutedCommand;
            if (command == null)
                return;

            // Organise and timeline views keep separate stored orders, so sorting one view does
            // not change the other.
            ENPGetObjectFlags oldOrder = ENPGetObjectFlags.Unknown;
            if (NPUIGlobals.CurrentViewType == ENPViewType.OrganizeView)
            {
                oldOrder = NPUIGlobals.OrganiseViewOrder;
            }
            else if (NPUIGlobals.CurrentViewType == ENPViewType.TimelineView)
            {
                oldOrder = NPUIGlobals.ViewOrder;
            }
            else
            {
                //Map view
                return;
            }

            //create comparison mask on existing one
            ENPGetObjectFlags comparison = oldOrder & (ENPGetObjectFlags.CompareLastModifiedDate | ENPGetObjectFlags.CompareImportDate | ENPGetObjectFlags.CompareDescription);
            //create ascend/descend order mask
            ENPGetObjectFlags order = oldOrder & ENPGetObjectFlags.OrderDescending;
            // The command is matched by its Name string, so renaming a command without updating
            // these cases makes it fall to the default branch and do nothing.
            switch (command.Name)
            {
                case "ViewItemsByCaptureTimeCommand": 
                    comparison = ENPGetObjectFlags.CompareLastModifiedDate;
                    break;
                case "ViewItemsByImportTimeCommand": 
                    comparison = ENPGetObjectFlags.CompareImportDate;
                    break;
                case "ViewItemsByDescriptionCommand":
                    comparison = ENPGetObjectFlags.CompareDescription;
                    break;
                case "ViewItemsSortAscendingCommand":
                    order = ENPGetObjectFlags.OrderAscending;
                    break;
                case "ViewItemsSortDescendingCommand": 
                    order = ENPGetObjectFlags.OrderDescending;
                    break;
                default:
                    //Unknown command
                    return;
            }
            // Example: a stored CompareImportDate | OrderDescending with
            // ViewItemsByCaptureTimeCommand gives CompareLastModifiedDate | OrderDescending, which
            // differs, so the order is saved and the view reloads.
            ENPGetObjectFlags newOrder = comparison | order;
            if (newOrder != oldOrder)
            {
                if (NPUIGlobals.CurrentViewType == ENPViewType.OrganizeView)
                {
                    NPUIGlobals.OrganiseViewOrder = newOrder;
                    // The organise page reloads the current folder or album with the new order.
                    NPUIGlobals.PageOrganise.ReloadCurrentFolderOrAlbum();
                }
                else if (NPUIGlobals.CurrentViewType == ENPViewType.TimelineView)
                {
                    NPUIGlobals.ViewOrder = newOrder;
                    // The timeline fetches its items from the data layer again with the new order.
                    NPUIGlobals.CurrentView.GetDataLayerItems();
                }
            }
        }

        #endregion
        #endregion Command Handlers
    }
}
