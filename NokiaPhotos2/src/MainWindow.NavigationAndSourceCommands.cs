/*
 * Handles the main window's routed commands: zoom and stacking sliders, detail-view paging,
 * showing an item on the map, ordering prints, burning a DVD, backup and restore, web feeds,
 * adding and deleting sources, tags, item deletion and timeline scrolling. Each handler reads the
 * active view and its controllers through the static NPUIGlobals, so its effect depends on
 * CurrentViewType and on the active sub-view at the moment it runs. Most handlers wrap their work
 * in try/catch and pass any exception to
 * NPExceptionHelper.ProcessUnhandledCommandHandlerException, so a failing command does not escape
 * the handler. Some handlers do nothing themselves and only forward to the organise page, the
 * timeline handlers or another method here.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Windows.Interop;
using Nokia.NokiaPhotos.Controllers;
using Nokia.NokiaPhotos.Data;
using Nokia.NokiaPhotos.Dialogs;
using Nokia.MPlatform.MItems;
using Nokia.NokiaPhotos.ClassLibrary;
using Nokia.NokiaPhotos.Utilities;
using Nokia.NokiaPhotos.NPResources;
using Nokia.NokiaPhotos.XpressPrint;
using Nokia.NokiaPhotos.Windows;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using System.Collections.ObjectModel;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using Nokia.NokiaPhotos.DataStoreLib;
using System.Printing;
using Nokia.MPlatform.MTransfer;

namespace Nokia.NokiaPhotos
{
    public partial class MainWindow : Window, INPCancelInterface
    {
        #region Command Handlers
        /// <summary>
        /// In map view the map's own slider is moved, unless a detail sub-view is active;
        /// everywhere else zoomingSlider is moved.
        /// </summary>
        private void ZoomInCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // The `is` test also rejects a null sub-view, so a map view with no active
                // sub-view still takes the map branch.
                if (NPUIGlobals.CurrentViewType == ENPViewType.MapView && !(NPUIGlobals.CurrentView.GetActiveSubView() is PageDetailview))
                {
                    // The map slider runs opposite to zoomingSlider: zooming in lowers its value
                    // by one, and no bound is checked here.
                    NPUIGlobals.PageMap.Nav.MapSlider.Value -= 1;
                }
                else if (zoomingSlider.Value < zoomingSlider.Maximum)
                {
                    zoomingSlider.Value += zoomingSlider.SmallChange;
                }
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledCommandHandlerException(ex);
            }
        }

        /// <summary>
        /// Mirror of ZoomInCommandHandler: the map slider goes up by one, or zoomingSlider goes
        /// down by SmallChange while above Minimum.
        /// </summary>
        private void ZoomOutCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                if (NPUIGlobals.CurrentViewType == ENPViewType.MapView && !(NPUIGlobals.CurrentView.GetActiveSubView() is PageDetailview))
                {
                    NPUIGlobals.PageMap.Nav.MapSlider.Value += 1;
                }
                else if (zoomingSlider.Value > zoomingSlider.Minimum)
                {
                    zoomingSlider.Value -= zoomingSlider.SmallChange;
                }
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledCommandHandlerException(ex);
            }
        }

        /// <summary>
        /// Raises stackingSlider by SmallChange only while it is below Maximum; at Maximum the
        /// command does nothing.
        /// </summary>
        private void IncreaseStackingCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                if (stackingSlider.Value < stackingSlider.Maximum)
                {
                    stackingSlider.Value += stackingSlider.SmallChange;
                }
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledCommandHandlerException(ex);
            }
        }
        /// <summary>
        /// Forwards to the detail view's own next-item handler, passing null sender and args. Any
        /// other active sub-view ignores the command. This handler has no try/catch, so an
        /// exception from OnNextCmd leaves the handler.
        /// </summary>
        private void NextCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            if ((NPUIGlobals.CurrentView.GetActiveSubView() != null) && (NPUIGlobals.CurrentView.GetActiveSubView() is PageDetailview))
            {
               ((PageDetailview)NPUIGlobals.CurrentView.GetActiveSubView()).OnNextCmd(null, null);    
            }
        }

        /// <summary>
        /// Same as NextCommandHandler but calls OnPrevCmd on the detail view.
        /// </summary>
        private void PrevCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            if (NPUIGlobals.CurrentView.GetActiveSubView() != null && NPUIGlobals.CurrentView.GetActiveSubView() is PageDetailview)
            {
               ((PageDetailview)NPUIGlobals.CurrentView.GetActiveSubView()).OnPrevCmd(null, null);
            }
        }

        /// <summary>
        /// Browse forward reuses the timeline's forward scroll, so it has an effect only in
        /// timeline view.
        /// </summary>
        private void BrowseForwardCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            this.TimelineForwardsCommandHandler(sender, e);
        }
        /// <summary>
        /// Browse back reuses the timeline's backward scroll, so it too acts only in timeline view.
        /// </summary>
        private void BrowseBackCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            this.TimelineBackwardsCommandHandler(sender, e);
        }

        /// <summary>
        /// Lowers stackingSlider by SmallChange only while it is above Minimum.
        /// </summary>
        private void DecreaseStackingCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                if (stackingSlider.Value > stackingSlider.Minimum)
                {
                    stackingSlider.Value -= stackingSlider.SmallChange;
                }
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledCommandHandlerException(ex);
            }
        }

        /// <summary>
        /// Switches to the map with the item to select. The steps run in a fixed order. First the
        /// item is made to carry its FolderPath property. Next the timeline's previous selection is
        /// recorded, while CurrentViewType is read before MapCommandHandler runs. Then the map page
        /// is initialised. Last, ItemToSelect is set.
        /// </summary>
        public void ShowItemOnTheMap(IMItem item)
        {
            // An item without the FolderPath property is re-read from the data store. The returned
            // object replaces the local reference, so the calls below read the populated item.
            if (!item.Properties.KeyExists("FolderPath", "http://www.nokia.com/Me2e/ns/datastore"))
            {
                item = NPUIGlobals.ContentController.Populate(item, "Item", ENPDataStorePopulateFlags.None, MDataStoreUtils.DataStore);
            }
            UpdateTimelinePrevSelectedItemIfRequired(item);
            MapCommandHandler(null, null);
            NPUIGlobals.PageMap.Init();
            ItemToSelect = item;
        }

        /// <summary>
        /// Acts only in timeline view. With the All filter it expands the tree to the item and
        /// remembers the item's folder as the timeline's previous selection. With any other filter
        /// it clears that selection.
        /// </summary>
        private static void UpdateTimelinePrevSelectedItemIfRequired(IMItem item)
        {
            if (NPUIGlobals.CurrentViewType == ENPViewType.TimelineView)
            {
                if (NPDataLayerController.CurrentFilterType == NPDataLayerController.EFilterType.All)
                {
                    ExpandTree(item);
                    // Convert.ToString turns the property value into the path string used for the
                    // folder lookup.
                    String strFolderPath = Convert.ToString(item.Properties["FolderPath", "http://www.nokia.com/Me2e/ns/datastore"]);
                    SetPrevSelectedItem(strFolderPath, NPUIGlobals.Sources.PCSource.FolderItemSource.SubItems);
                }
                else
                {
                    NPUIGlobals.PageTimeline.PrevSelectedItem = null;
                }
            }
        }

        /// <summary>
        /// Finds the folder source through PCSource.GetFolder by path. When no folder matches,
        /// PrevSelectedItem keeps whatever value it had.
        /// </summary>
        private static void SetPrevSelectedItem(String strFolderPath, ObservableCollection<NPSourceItem> subItems)
        {
            NPSourceItem folderSource = NPUIGlobals.Sources.PCSource.GetFolder(strFolderPath);
            if (folderSource != null)
            {
                NPUIGlobals.PageTimeline.PrevSelectedItem = folderSource;
            }
        }

        /// <summary>
        /// Starts a print order for the selected image items. The process goes in stages. A filter
        /// is built from the image MIME types and used to query the current view's selection. Items
        /// whose URI points to an existing file are gathered. The user is warned or asked to
        /// confirm when files are missing. Last, a new XpressPrintController receives the file
        /// list.
        /// </summary>
        public void OrderSelectedItemPrints()
        {
            try
            {
                // A non-null controller in NPUIGlobals means an order already exists, so only one
                // controller is created at a time through this method.
                if (NPUIGlobals.XpressPrintController != null)
                {
                    return;
                }
                // Builds a filter of the form `Item.ItemType IN ("a", "b") `. e.g. the MIME types
                // image/jpeg and image/png give `Item.ItemType IN ("image/jpeg", "image/png") `.
                String strCondition = "Item.ItemType IN (";

                // The GUID of the image content-type class is the key used to look up the image
                // MIME types.
                string strItemType = typeof(LBContentTypeUILib.LBCTImageClass).GUID.ToString();

                List<String> mimeTypes = NPCTHelper.Instance.GetMimeTypes(strItemType);
                if (mimeTypes != null)
                {
                    foreach (String strMime in mimeTypes)
                    {
                        strCondition += "\"" + strMime + "\", ";
                    }
                }
                // Strips the separator left after the last MIME type; with no MIME types nothing
                // ends in ", " and nothing is removed.
                if (strCondition.EndsWith(", "))
                {
                    strCondition = strCondition.Substring(0, strCondition.Length - ", ".Length);
                }
                strCondition += ") ";
            	ObservableCollection<NPObject> selectedItems = NPUIGlobals.ContentController.GetSelectedNPObjects("Item", strCondition, NPUIGlobals.CurrentView.GetDS());
            	
            	// Set when at least one selected item names a file that is not on disk; it decides
            	// below whether the user must confirm.
            	bool bFilesNotExist = false;
            	{
					List<String> selectedFiles = new List<string>();
					foreach (NPObject item in selectedItems)
					{
						// Items without a URI property are skipped, neither added nor counted as
						// missing.
						if(item.Item.Properties.KeyExists("URI", "http://sw.nokia.com/MdE"))
						{
                			String strTempFile = (String)item.Item.Properties["URI", "http://sw.nokia.com/MdE"];
                			System.IO.FileInfo fi = new System.IO.FileInfo(strTempFile);
                			if (fi.Exists)
                			{
                    			selectedFiles.Add(strTempFile);
                			}
                			else
                			{
                    			bFilesNotExist = true;
                			}
            			}
					}
					// Nothing printable remains, for example every file is missing. The user is
					// told and no controller is created.
					if(selectedFiles.Count == 0)
					{
						NPMessageBox.Show(this,
                                                  NPResourceUtilities.GetUIString("IDS_NO_SUITABLE_ITEMS"),
                                                  NPResourceUtilities.GetUIString("IDS_APPLICATION_NAME"),
                                                  MessageBoxButton.OK,
                                                  ENPMessageBoxIcon.IconExclamation);
                		return;
					}

            		// The Yes/No prompt appears only when some files were missing. Any answer but
            		// Yes stops here. The files that do exist are printed only after Yes.
            		if (bFilesNotExist &&
                		(MessageBoxResult.Yes != 
                 			NPMessageBox.Show(
                         		this, 
                         		NPResourceUtilities.GetUIString("IDS_POST_ILLEGAL_ITEMTYPES"),
                         		NPResourceUtilities.GetUIString("IDS_APPLICATION_NAME"),
                         		MessageBoxButton.YesNo,
                         		ENPMessageBoxIcon.IconExclamation)))
            		{
                		return;
            		}

            		// Count is at least one here, because the empty case already returned above.
            		if (selectedFiles.Count > 0)
            		{
                		// Stored globally, so a later call returns early at the controller check.
                		NPUIGlobals.XpressPrintController = new XpressPrintController();
                		NPUIGlobals.XpressPrintController.MakeNewPrintOrder(selectedFiles);
            		}
				}
			}
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledCommandHandlerException(ex);
            }
        }

        private void OrderPrintsCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
        	OrderSelectedItemPrints();
        }

        /// <summary>
        /// Hands the current selection, as the string list GetCurrentSelection returns, to BurnDVD.
        /// </summary>
        private void BurnDVDCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                List<string> selItems = NPUIGlobals.GetCurrentSelection();
                BurnDVD(selItems);
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledCommandHandlerException(ex);
            }
        }

        /// <summary>
        /// Runs only when IsBackupRestoreInProgress is false. IsBackupInProgress is set for the
        /// duration of Init. The finally block disposes the controller and clears the flag, whether
        /// Init succeeds or throws.
        /// </summary>
        private void BackupCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            if (!NPUIGlobals.IsBackupRestoreInProgress)
            {
                NPUIGlobals.IsBackupInProgress = true;
                NPBackupController backupController = new NPBackupController();
                try
                {
                    backupController.Init();
                }
                catch (Exception ex)
                {
                    NPExceptionHelper.ProcessUnhandledCommandHandlerException(ex);
                }
                finally
                {
                    backupController.Dispose();
                    backupController = null;
                    NPUIGlobals.IsBackupInProgress = false;
                }
            }
        }

        /// <summary>
        /// Like the backup handler, but the finally block also queues a refresh of the views. It
        /// then rereads the web feeds. The refresh is queued even when Init threw, because it sits
        /// in the finally block.
        /// </summary>
        private void RestoreCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            if (!NPUIGlobals.IsBackupRestoreInProgress)
            {
                NPUIGlobals.IsRestoreInProgress = true;
                NPRestoreController restoreController = new NPRestoreController();
                try
                {
                    restoreController.Init();
                }
                catch (Exception ex)
                {
                    NPExceptionHelper.ProcessUnhandledCommandHandlerException(ex);
                }
                finally
                {
                    // Disposal and clearing the flag come before the refresh is queued, so
                    // IsRestoreInProgress is already false when the views rebuild.
                    restoreController.Dispose();
                    restoreController = null;
                    NPUIGlobals.IsRestoreInProgress = false;

                    //refresh the views after the restore
                    Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new NoParamDelegate(delegate
                    {
                        // Queued at ApplicationIdle, this block runs after the handler returns and
                        // the dispatcher is idle. The performance-timer scope ends with the block.
                        using (new NPPerformanceTimer("RestoreCommandHandler(...) restore completed. Refreshing views."))
                        {
                            NPDataLayerController.PopulateTreeView(true);
                        // The tag list is cleared and the view notified before the tag view is
                        // repopulated, so no tag from before the restore is left.
                        if (NPUIGlobals.TagController.Tags != null)
                        {
                            NPUIGlobals.TagController.Tags.Clear();
                            NPUIGlobals.CurrentView.TagsChanged();
                            NPDataLayerController.PopulateTagView(true);
                        }

                        // Sources that use the data layer refresh through the data-layer filter;
                        // any other source only has the organise page's visible items invalidated.
                        if (NPUIGlobals.Sources.SelectedItem.UsesDataLayer)
                        {
                            UpdateDataLayerFilter(true);
                        }
                        else
                        {
                            NPUIGlobals.PageOrganise.InvalidateVisibleItems();
                        }
                    }
                    }));
                }
                // This runs synchronously after the finally block, so the web feeds are reread
                // before the queued view refresh runs.
                NPUIGlobals.Sources.WebFeeds.ReadWebFeeds();
                NPUIGlobals.Sources.WebFeeds.OnPropertyChanged("SubItems");
            }
        }

        /// <summary>
        /// Shows the options dialog modally; the handler returns when it closes.
        /// </summary>
        private void OptionsCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                NPOptionsDialog npOptionsDialog = new NPOptionsDialog();
                npOptionsDialog.ShowDialog();
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledCommandHandlerException(ex);
            }
        }

        /// <summary>
        /// Calls RefreshWebFeed with null rather than a specific feed item.
        /// </summary>
        private void RefreshAllWebFeedsCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                NPUIGlobals.Sources.RefreshWebFeed(null);
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledCommandHandlerException(ex);
            }
        }

        /// <summary>
        /// The command parameter chooses the feed. With no parameter (or no args), the sources
        /// tree's selection is used instead, if it is a web feed. A non-null parameter that is not
        /// a web feed gives no feed, and nothing is refreshed.
        /// </summary>
        private void RefreshWebFeedCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                NPWebFeedSourceItem webFeedItem = e == null ? null : e.Parameter as NPWebFeedSourceItem;
                if (e == null || e.Parameter == null)
                {
                    if (NPUIGlobals.MainWindow.SourcesTree.SelectedItem != null)
                    {
                        webFeedItem = (NPUIGlobals.MainWindow.SourcesTree.SelectedItem as NPWebFeedSourceItem);
                    }
                }
                if (webFeedItem != null)
                {
                    NPUIGlobals.Sources.RefreshWebFeed(webFeedItem);
                }
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledCommandHandlerException(ex);
            }
        }

        /// <summary>
        /// Refreshes the source passed as the parameter when it implements INPRDSSourceItem. In
        /// organise view the visible items are invalidated whether or not a source was refreshed.
        /// </summary>
        private void RefreshMCCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                INPRDSSourceItem PCSourceItem = e == null ? null : e.Parameter as INPRDSSourceItem;
                if (PCSourceItem != null)
                {
                    PCSourceItem.RefreshItems();
                }

                if (NPUIGlobals.CurrentViewType == ENPViewType.OrganizeView)
                {
                    NPUIGlobals.PageOrganise.InvalidateVisibleItems();
                }
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledCommandHandlerException(ex);
            }
        }

        /// <summary>
        /// Shows the item count dialog modally.
        /// </summary>
        private void ItemCountCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                NPItemCountDialog npItemCountDialog = new NPItemCountDialog();
                npItemCountDialog.ShowDialog();
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledCommandHandlerException(ex);
            }
        }

        /// <summary>
        /// Forwards to the organise page's new-album handler with the same sender and args.
        /// </summary>
        private void NewAlbumCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                NPUIGlobals.PageOrganise.OnAddNewPCAlbum(sender, e);
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledCommandHandlerException(ex);
            }
        }

        /// <summary>
        /// Forwards to the organise page's AddNewFolder.
        /// </summary>
        private void NewFolderCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                NPUIGlobals.PageOrganise.AddNewFolder();
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledCommandHandlerException(ex);
            }
        }
        /// <summary>
        /// Opens the add-sources context menu, passing on the sender and args.
        /// </summary>
        private void NewItemSourceCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                ShowAddSourcesContextMenu(sender, e);
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledCommandHandlerException(ex);
            }
        }

        /// <summary>
        /// Used as the name check for the web feed dialog. The only test is whether System.Uri
        /// accepts the string as an absolute URI. On any exception the user sees the rejected text
        /// and false is returned.
        /// </summary>
        public bool VerifyURL(String url)
        {
            try
            {
               Uri myUri = new Uri(url);
            }
            catch (Exception)
            {
                NPMessageBox.Show(this,
                          String.Format(NPResourceUtilities.GetUIString("IDS_WEBFEED_CANNOT_READ"), url),
                          NPResourceUtilities.GetUIString("IDS_ADD_NEW_RSS_FEED"),
                          MessageBoxButton.OK,
                          ENPMessageBoxIcon.IconAlert);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Keeps reopening the add-feed dialog until the user cancels or AddNewWebfeed succeeds.
        /// After a failed add, the dialog reopens holding the text the user typed, so it need not
        /// be retyped. Focus returns to the sources tree on either exit.
        /// </summary>
        private void NewWebFeedCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                VerifyNameCallBack verifyNameCallBack = new VerifyNameCallBack(VerifyURL);
                // The first dialog opens with the scheme prefix already filled in.
                String webFeedURL = "http://";

                while(true)
                {
                    NPSourceItemPropertiesDialog sourcesProperties = new NPSourceItemPropertiesDialog(verifyNameCallBack, true);
                    sourcesProperties.SourceName.Text = webFeedURL;
                    sourcesProperties.Title = NPResourceUtilities.GetUIString("IDS_ADD_NEW_RSS_FEED");
                    sourcesProperties.name_caption.Text = NPResourceUtilities.GetUIString("IDS_BLOG_ADDRESS");
                    sourcesProperties.SetHelpTopic(NPHelpTopicIDs.ID_HELP_ADD_WEBFEED);

                    if (!sourcesProperties.NPShowDialog())
                        break;

                    if (NPUIGlobals.PageOrganise.AddNewWebfeed(sourcesProperties.SourceName.Text, true))
                        break;
                    
                    webFeedURL = sourcesProperties.SourceName.Text;
                }

                SetFocusToSourcesTree();
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledCommandHandlerException(ex);
            }
        }

        /// <summary>
        /// The add-channel dialog opens only when at least one account exists; with none the
        /// command does nothing.
        /// </summary>
        private void NewChannelCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                if (NPUIGlobals.OviController.Accounts.Count > 0)
                {
                    NPAddOviChannelDialog npDialog = new NPAddOviChannelDialog();
                    npDialog.NPShowDialog();
                }
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledCommandHandlerException(ex);
            }
        }

        /// <summary>
        /// Forwards to the organise page's source-properties handler.
        /// </summary>
        private void SourcesPropertiesCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                NPUIGlobals.PageOrganise.OnSourceProperties(sender, e);
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledCommandHandlerException(ex);
            }
        }

        /// <summary>
        /// Removes a source after confirmation. A parameter that is not an NPSourceItem removes the
        /// currently selected source with no prompt. Folders get a prompt with a subfolder check
        /// box; other types get a plain Yes/No prompt.
        /// </summary>
        private void SourcesDeleteCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                NPSourceItem item = e.Parameter as NPSourceItem;
                if (item != null)
                {
                    // The message text depends on the type: folder messages also carry the
                    // folder's location, and unlisted types use a generic message.
                    String strDeleteMessage = "";
                    
                    switch(item.Type)
                    {
                        case ENPSourceItemType.PCFolder:
                        case ENPSourceItemType.PCFolderEmpty:
                            strDeleteMessage = String.Format(NPResourceUtilities.GetUIString("IDS_REMOVE_CONF_FOLDER"), item.Name,
                                                                                              item.Location,
                                                                                              NPResourceUtilities.GetUIString("IDS_APPLICATION_NAME"));
                            break;

                        case ENPSourceItemType.PCAlbum:
                            strDeleteMessage = String.Format(NPResourceUtilities.GetUIString("IDS_REMOVE_CONF_ALBUM"), item.Name, 
                                                                                         NPResourceUtilities.GetUIString("IDS_APPLICATION_NAME"));
                            break;

                        case ENPSourceItemType.WebFeed:
                            strDeleteMessage = String.Format(NPResourceUtilities.GetUIString("IDS_REMOVE_CONF_WEBFEED"), item.Name, 
                                                                                           NPResourceUtilities.GetUIString("IDS_APPLICATION_NAME"));
                            break;
                                                    
                        default:
                            strDeleteMessage = String.Format(NPResourceUtilities.GetUIString("IDS_REMOVE_CONF_GENERIC"), item.Name, 
                                                                                              NPResourceUtilities.GetUIString("IDS_APPLICATION_NAME"));
                            break;
                    }

                    MessageBoxResult result = MessageBoxResult.None;
                    switch(item.Type)
                    {
                        case ENPSourceItemType.PCFolderEmpty:
                        case ENPSourceItemType.PCFolder:
                            // The check box starts from the saved RemoveSubFolders option, and
                            // ShowWithCheckBox returns the user's choice through the ref argument.
                            bool checkboxState = NPUIGlobals.OptionsController.RemoveSubFolders;
                            result = NPMessageBox.ShowWithCheckBox(
                                     this,
                                     strDeleteMessage,
                                     NPResourceUtilities.GetUIString("IDS_DELETION_CONF_TITLE"),
                                     MessageBoxButton.YesNo,
                                     ENPMessageBoxIcon.IconAlert,
                                     NPResourceUtilities.GetUIString("IDS_REMOVE_SUB_FOLDERS"),
                                     ref checkboxState);
                            if (MessageBoxResult.Yes == result)
                            {

                                // With the box ticked, every known folder whose path is this
                                // folder's path or lies beneath it, ignoring case, is removed, the folder itself
                                // included, and watches of those folders are dropped when bit 1 of
                                // their watch type is set.
                                if (checkboxState)
                                {
                                    // Lower-cased once so each folder comparison below ignores
                                    // case.
                                    String strlocation = item.Location.ToLower();
                                    List<NPSourceItem> subFolders = new List<NPSourceItem>();
                                    foreach (NPSourceItem subItem in NPUIGlobals.Sources.PCSource.FolderItemSource.FlatFolderSources.Values)
                                    {
                                        // Only the folder itself or folders beneath it match,
                                        // e.g. "c:\pics" matches "c:\pics\a" but not
                                        // "c:\pics2".
                                        String subLocation = subItem.Location.ToLower();
                                        if (subLocation == strlocation || subLocation.StartsWith(strlocation.TrimEnd('\\') + "\\", StringComparison.Ordinal))
                                        {
                                            if (((int)NPUIGlobals.FolderWatchController.GetWatchType(subItem.Location) & 1) > 0)
                                            {
                                                NPUIGlobals.FolderWatchController.RemoveFolder(subItem.Location);
                                            }
                                            // Matches are gathered and removed together after the
                                            // loop, so the collection being enumerated is not
                                            // changed mid-loop.
                                            subFolders.Add(subItem);
                                        }
                                    }

                                    NPUIGlobals.Sources.PCSource.FolderItemSource.RemoveSourceItems(subFolders);
                                }
                                else
                                {
                                    // With the box unticked only this folder is removed; folders
                                    // beneath it stay.
                                    NPUIGlobals.Sources.RemoveSourceItem(item);
                                }

                                // The check box state is saved as the new default only after Yes;
                                // answering No keeps the previous option.
                                NPUIGlobals.OptionsController.RemoveSubFolders = checkboxState;
                            }
                            break;

                        default:
                         result = NPMessageBox.Show(
                                     this,
                                     strDeleteMessage,
                                     NPResourceUtilities.GetUIString("IDS_DELETION_CONF_TITLE"),
                                     MessageBoxButton.YesNo,
                                     ENPMessageBoxIcon.IconAlert);
                         
                            if (MessageBoxResult.Yes == result)
                            {
                                NPUIGlobals.Sources.RemoveSourceItem(item);
                            }
                            break;
                    }
                }
                else
                {
                    NPUIGlobals.Sources.RemoveSourceItem(NPUIGlobals.Sources.SelectedItem);
                }
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledCommandHandlerException(ex);
            }
        }

        /// <summary>
        /// Opens a fixed web address with the shell's open verb, so the system's default handler
        /// for the address opens it.
        /// </summary>
        private void NokiaPhotosOnTheWebCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("http://photos.example") { UseShellExecute = true, Verb = "open" });
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledCommandHandlerException(ex);
            }
        }

        private void AboutNokiaPhotosCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                NPAboutDialog npAboutNokiaPhotosDialog = new NPAboutDialog();
                npAboutNokiaPhotosDialog.ShowDialog();
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledCommandHandlerException(ex);
            }
        }

        /// <summary>
        /// Opens the main help topic; this handler has no try/catch.
        /// </summary>
        private void HelpCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            WinHelp.ShowNokiaPhotosHelp(NPHelpTopicIDs.ID_HELP_MAIN);
        }

        /// <summary>
        /// Only the first selected tag is renamed when several are selected; with none selected
        /// nothing happens.
        /// </summary>
        private void RenameTagCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                List<NPTagData> selectedTags = TagManager.GetSelectedTags();
                if (selectedTags.Count > 0)
                {
                    NPUIGlobals.TagController.OnRenameTag(selectedTags[0]);
                }
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledCommandHandlerException(ex);
            }
        }

        /// <summary>
        /// The whole selection, even an empty one, is passed to OnRemoveTag.
        /// </summary>
        private void RemoveTagCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                List<NPTagData> selectedTags = TagManager.GetSelectedTags();
                NPUIGlobals.TagController.OnRemoveTag(selectedTags);
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledCommandHandlerException(ex);
            }
        }

        /// <summary>
        /// Stops the current view first. Deletion runs only when the menu is ready and
        /// CanDeleteItems allows it, the same test DeleteItemCmdCanExecute uses. Timeline view runs
        /// its own delete command. Other views delete their selected items through
        /// NPDeleteController, together with the selected source.
        /// </summary>
        private void DeleteItemCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                NPUIGlobals.CurrentView.Stop();
                if (null != NPUIGlobals.CurrentView && MenuController.IsReady && MenuController.CanDeleteItems())
                {
                    if (NPUIGlobals.CurrentViewType == ENPViewType.TimelineView)
                    {
                        NPUIGlobals.CurrentView.OnDeleteCommand();
                    }
                    else
                    {
                        NPDeleteController deleteController = new NPDeleteController();
                        deleteController.DeleteItems(NPUIGlobals.CurrentView.GetSelectedItems(false), Sources.SelectedItem);
                    }
                }
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledCommandHandlerException(ex);
            }
        }
        /// <summary>
        /// CanExecute is set only when a view exists and the menu is ready; otherwise it keeps its
        /// default of false, which disables the command.
        /// </summary>
        private void DeleteItemCmdCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (NPUIGlobals.CurrentView != null && MenuController.IsReady)
            {
                e.CanExecute = MenuController.CanDeleteItems();
            }
        }

        /// <summary>
        /// Stores DateTime.MinValue as the timeline's last date and then reloads the view's
        /// data-layer items, so the reload sees the new date. Handled is set only in timeline view;
        /// in other views the event keeps routing.
        /// </summary>
        private void TimelineBeginCommandHandler(object sender, RoutedEventArgs e)
        {
            try
            {
                if (NPUIGlobals.CurrentViewType == ENPViewType.TimelineView)
                {
                    NPUIGlobals.TimelineController.SaveLastDate(DateTime.MinValue);
                    NPUIGlobals.CurrentView.GetDataLayerItems();
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledCommandHandlerException(ex);
            }
        }

        /// <summary>
        /// As TimelineBeginCommandHandler, but stores DateTime.MaxValue.
        /// </summary>
        private void TimelineEndCommandHandler(object sender, RoutedEventArgs e)
        {
            try
            {
                if (NPUIGlobals.CurrentViewType == ENPViewType.TimelineView)
                {                
                    NPUIGlobals.TimelineController.SaveLastDate(DateTime.MaxValue);
                    NPUIGlobals.CurrentView.GetDataLayerItems();
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledCommandHandlerException(ex);
            }
        }

        /// <summary>
        /// Sets the timeline scroll speed to 1000 and leaves an existing speed of 1000 untouched.
        /// TimelineBackwardsCommandHandler uses -1000, so the sign gives the direction.
        /// </summary>
        private void TimelineForwardsCommandHandler(object sender, RoutedEventArgs e)
        {
            try
            {                
                if (NPUIGlobals.CurrentViewType == ENPViewType.TimelineView)
                {
                    if (NPUIGlobals.TimelineController.GetScrollSpeed() != 1000)
                       NPUIGlobals.TimelineController.SetScrollSpeed(1000);
                }
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledCommandHandlerException(ex);
            }
        }

        /// <summary>
        /// Sets the scroll speed to -1000, skipping the call when that speed is already set.
        /// </summary>
        private void TimelineBackwardsCommandHandler(object sender, RoutedEventArgs e)
        {
            try
            {
                if (NPUIGlobals.CurrentViewType == ENPViewType.TimelineView)
                {
                    if (NPUIGlobals.TimelineController.GetScrollSpeed() != -1000)
                       NPUIGlobals.TimelineController.SetScrollSpeed(-1000);                    
                }
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledCommandHandlerException(ex);
            }
        }

        /// <summary>
        /// Moves the timeline by its client width, one visible screen; e.g. a width of 800 gives
        /// Move(800).
        /// </summary>
        private void TimelineNextCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                if (NPUIGlobals.CurrentViewType == ENPViewType.TimelineView)
                {
                    NPUIGlobals.TimelineController.Move(NPUIGlobals.TimelineController.GetClientWidth());
                }
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledCommandHandlerException(ex);
            }
        }

        /// <summary>
        /// Moves by the negated client width; e.g. a width of 800 gives Move(-800).
        /// </summary>
        private void TimelinePreviousCommandHandler(object sender, ExecutedRoutedEventArgs e)        
        {
            try
            {
                if (NPUIGlobals.CurrentViewType == ENPViewType.TimelineView)
                {
                    NPUIGlobals.TimelineController.Move(-1*NPUIGlobals.TimelineController.GetClientWidth());
                }
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledCommandHandlerException(ex);
            }
        }
        #endregion

        /// <summary>
        /// When the source menu item has its submenu open and a timeline controller exists,
        /// timeline rendering is switched off and the sender is kept in lastMenu.
        /// </summary>
        private void SubmenuLoaded(object sender, RoutedEventArgs e)
        {
            if( ( (MenuItem) e.OriginalSource).IsSubmenuOpen && NPUIGlobals.TimelineController != null )
            {
                NPUIGlobals.TimelineController.CanRender = false; 
                lastMenu = sender;
            }
        }
    }
}
