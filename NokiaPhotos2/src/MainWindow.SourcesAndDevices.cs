/*
 * Keeps the main window's source panel in step with the UI and with connected devices. Tree node
 * expand states are saved into the window settings, and the selected source's objects are handed
 * to the thumbnail controller with duplicates removed. The full sources tree or its compact tab
 * panel is shown, hidden and focused here. Device collection events add, remove, clear or update
 * entries in the current view's source list. A two-step first-run flow shares the frc field: the
 * first part creates the controller, and the second may import the user's Pictures folder and then
 * clears it. Font size properties are derived from the system message font.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using Nokia.NokiaPhotos.Controls;
using Nokia.NokiaPhotos.NPResources;
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using Nokia.NokiaPhotos.Utilities;
using Nokia.NokiaPhotos.NPSyncLib;
using Nokia.NokiaPhotos.ClassLibrary;
using Nokia.NokiaPhotos.Dialogs;
using Nokia.NokiaPhotos.Controllers;
using Nokia.NokiaPhotos.Data;
using System.Windows.Interop;
using Nokia.MPlatform.MDataStore;
using Nokia.NokiaPhotos.NPSearchLib;

namespace Nokia.NokiaPhotos
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, INPCancelInterface
    {
        /// <summary>
        /// Save page settings from UI.
        /// </summary>
        public void SavePageSettings()
        {
            // save PC folder and album expand settings
            List<DependencyObject> treeViewItems = new List<DependencyObject>();
            // Fills the list with the TreeViewItem containers found under SourcesTree, and the
            // loop below reads them as TreeViewItems.
            ApplicationUtilities.FindChildItems(typeof(TreeViewItem), SourcesTree, ref treeViewItems);
            // Each container's DataContext is cast to NPSourceItem, so a container bound to any
            // other type would throw InvalidCastException here.
            foreach (TreeViewItem treeItem in treeViewItems)
                if (((NPSourceItem)treeItem.DataContext).Type == ENPSourceItemType.PCItem)
                {
                    NPUIGlobals.WindowSettings.IsPCExpanded = treeItem.IsExpanded;
                    List<DependencyObject> treeItems = new List<DependencyObject>();
                    // The search is limited to the PC item's own subtree, so the album and folder
                    // flags come only from nodes under the PC node.
                    ApplicationUtilities.FindChildItems(typeof(TreeViewItem), treeItem, ref treeItems);
                    foreach (TreeViewItem subItem in treeItems)
                        if (((NPSourceItem)subItem.DataContext).Type == ENPSourceItemType.PCParentAlbum)
                        {
                            NPUIGlobals.WindowSettings.IsAlbumsExpanded = subItem.IsExpanded;
                        }
                        else if (((NPSourceItem)subItem.DataContext).Type == ENPSourceItemType.PCParentFolder)
                        {
                            NPUIGlobals.WindowSettings.IsFoldersExpanded = subItem.IsExpanded;
                            // The inner loop stops at the first PCParentFolder node, so an album
                            // node that comes after it in the list is never read.
                            break;
                        }
                }
                else if (((NPSourceItem)treeItem.DataContext).Type == ENPSourceItemType.WebFeedMainItem)
                {
                    NPUIGlobals.WindowSettings.IsFeedsExpanded = treeItem.IsExpanded;
                }
                else if (((NPSourceItem)treeItem.DataContext).Type == ENPSourceItemType.OVIMainItem)
                {
                    NPUIGlobals.WindowSettings.IsOviExpanded = treeItem.IsExpanded;
                }
        }

        /// <summary>
        /// Get/request thumbnails for the new/selected source.
        /// </summary>
        public void GetThumbnails()
        {
            // Keying by GUID removes duplicates: when two containers wrap objects with the same
            // GUID, only the first one is requested.
            Dictionary<string, NPObject> requestObjects = new Dictionary<string, NPObject>();
            if (Sources.SelectedItem.Objects != null)
            {
                foreach (NPObjectContainer obj in Sources.SelectedItem.Objects)
                {
                    if (!requestObjects.ContainsKey(obj.Object.GUID))
                    {
                        requestObjects.Add(obj.Object.GUID, obj.Object);
                    }
                }
            }
            // This is still called when the selected source has no Objects, and then it receives
            // an empty dictionary.
            NPThumbnailController.SetObjects(requestObjects);
        }

        /// <summary>
        /// Show Source Tree Panel (possibly the more compact panel)
        /// This will trigger the source populating if we're transitioning from the compact source, which does not populate
        /// It will also hide whichever view should be hidden
        /// </summary>
        public void ShowSourceTree()
        {
            // Population runs only when the settings do not mark the tree as collapsed, because
            // the compact panel does not populate itself.
            if (!NPUIGlobals.WindowSettings.SourcesTreeCollapsed)
            {
                NPDataLayerController.PopulateTreeView();
            }

            // The layout switch comes after any population, so the tree is already filled when it
            // becomes visible.
            NPUIGlobals.LayoutController.ShowHideSourceTree(true);
        }

        /// <summary>
        /// Hide the Source Tree Panel (possibly the more compact panel)
        /// It will also show whichever view should be shown
        /// </summary>
        public void HideSourceTree()
        {
            NPUIGlobals.LayoutController.ShowHideSourceTree(false);
        }

        /// <summary>
        /// Set focus to the sources tree view (whichever one is shown)
        /// </summary>
        public void SetFocusToSourcesTree()
        {
            // A visible TreeExpander means the full tree is shown; otherwise the compact
            // TabControl stands in for it.
            if (TreeExpander.Visibility == Visibility.Visible)
            {
                // In WPF, Focus() fails on an element that is not focusable, so Focusable is set
                // first.
                SourcesTree.Focusable = true;
                SourcesTree.Focus();
            }
            else
            {
                TabControl.Focusable = true;
                TabControl.Focus();
            }
        }

        // "Hot swapped" devices has changed
        private void Devices_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Items removed below are also disposed, because this list holds them.
            ObservableCollection<NPSourceItem> items = NPUIGlobals.CurrentView.SourceItems;

            switch (e.Action)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove: // Uninstalled or connection closed
                    if (e != null && e.OldItems != null)
                    {
                        // Each action sends a different item type: Remove sends transfer ID
                        // strings, Add sends INPTransfer objects and Replace sends INPSyncDevice
                        // objects.
                        foreach (string transferID in e.OldItems)
                        {
                            for (int i = 0; i < items.Count; i++)
                            {
                                bool match = false;
                                NPSourceItem item = items[i];

                                // Only LifeblogMobile, MDSMobile and FileTransfer entries are
                                // compared; every other source type never matches.
                                switch (item.Type)
                                {
                                    case ENPSourceItemType.LifeblogMobile:
                                    case ENPSourceItemType.MDSMobile:
                                        if (((NPMCItemSource)item).Device.TransferID == transferID)
                                        {
                                            match = true;
                                        }

                                        break;
                                    case ENPSourceItemType.FileTransfer:
                                        if (((NPFileTransferSourceItem)item).BrowseMC.Storage.TransferID == transferID)
                                        {
                                            match = true;
                                        }

                                        break;
                                }

                                if (match)
                                {
                                    // Decrementing i makes the loop's i++ visit the same index
                                    // again, which now holds the next item. For example, removing
                                    // index 2 of 5 sets i to 1, then to 2, which is the former
                                    // index 3, so no item is skipped.
                                    items.RemoveAt(i--);
                                    item.Dispose();
                                }
                            }
                        }
                    }

                    break;

                case System.Collections.Specialized.NotifyCollectionChangedAction.Add: // New devices installed (or Nokia Suite started)
                    if (e != null && e.NewItems != null)
                    {
                        foreach (INPTransfer transfer in e.NewItems)
                        {
                            // New transfers go through the same path as any other added transfer,
                            // which picks the source type and inserts it.
                            NPUIGlobals.MainWindow.AddNewTransfer(transfer);
                        }
                    }

                    break;

                case System.Collections.Specialized.NotifyCollectionChangedAction.Reset: // Explicit call to remove all devices
                    // Reset ignores transfer IDs and removes every NPMCItemSource entry; entries
                    // of other types stay in the list.
                    for (int i = 0; i < items.Count; i++)
                    {
                        NPSourceItem item = items[i];

                        // remove Mobile Content device item
                        if (item is NPMCItemSource)
                        {
                            // Uses the same index step-back as the Remove case, so neighbouring
                            // device items are not skipped.
                            items.RemoveAt(i--);
                            item.Dispose();
                        }
                    }

                    break;
                

                case System.Collections.Specialized.NotifyCollectionChangedAction.Replace: // Replace a device, because of updated information
                    if (e != null && e.NewItems != null)
                    {
                        foreach (INPSyncDevice device in e.NewItems)
                        {
                            for (int i = 0; i < items.Count; i++)
                            {
                                NPSourceItem item = items[i];
                                // Replace updates the matching item in place, keeping its position
                                // in the list; every entry with that transfer ID gets the new
                                // device.
                                if (item is NPMCItemSource && ((NPMCItemSource)item).Device.TransferID == device.TransferID)
                                {
                                    ((NPMCItemSource)item).Device = device;
                                }
                            }
                        }
                    }

                    break;
            }
        }

        /// <summary>
        /// Add New Transfer to Source
        /// </summary>
        /// <param name="dev"></param>
        public void AddNewTransfer(INPTransfer dev)
        {
            ObservableCollection<NPSourceItem> items = NPUIGlobals.CurrentView.SourceItems;
            // If the current view has no source list, the transfer is dropped and no source item
            // is created.
            if (items == null)
            {
                return;
            }

            // find the transfer source type
            NPSourceItem newSource = null;
            // Each transfer type maps to its own source class. An unlisted type leaves newSource
            // null, so nothing is inserted.
            switch (dev.TransferType)
            {
                case ENPTransferType.MDS:
                    // The as cast passes null to the constructor when the transfer does not
                    // implement INPSyncDevice.
                    newSource = new NPMCMDSItemSource(NPUIGlobals.SyncController, dev as INPSyncDevice);
                    break;
                case ENPTransferType.Lifeblog:
                    newSource = new NP2xItemSource(NPUIGlobals.SyncController, dev as INPSyncDevice);
                    break;
                case ENPTransferType.File:
                    newSource = new NPFileTransferSourceItem(dev as INPFileStorage, NPUIGlobals.SyncController);
                    break;
            }

            // Inserting at index 0 puts the newest device at the top of the source list.
            if (newSource != null)
            {
                // insert the device in source
                items.Insert(0, newSource);
            }
        }

        // populate the tags database when first launching 
        // which means no items in data store
        private void FirstRunFirstPart()
        {
            try
            {
                // The timer is disposed when this block ends, so it measures both the construction
                // and Init of the controller.
                using (new NPPerformanceTimer("MainWindow.FirstRunFirstPart() Create first run ctrl"))
                {
                    // frc is the state shared with FirstRunSecondPart, which reads its
                    // StartedOnceNoLB flag.
                    frc = new NPFirstRunController();
                    frc.Init();
                }
            }
            catch (Exception e)
            {
                // Failures are only logged, so first-run setup never stops the window from
                // starting.
                NPExceptionHelper.ProcessUnhandledExceptionLogOnly(e);
            }
        }
        /// <summary>
        /// Acts only when the first part left a controller whose StartedOnceNoLB is true. It then
        /// asks the user with a Yes/No box, and a Yes answer starts an asynchronous import of the
        /// My Pictures folder.
        /// </summary>
        private void FirstRunSecondPart()
        {
            try
            {
                if (frc != null && frc.StartedOnceNoLB)
                {
                    if (NPMessageBox.Show(this, NPResourceUtilities.GetUIString("dia_first_import_text"), NPResourceUtilities.GetUIString("IDS_APPLICATION_NAME"), MessageBoxButton.YesNo, ENPMessageBoxIcon.IconExclamation) == MessageBoxResult.Yes)
                    {
                        string myPicturesURL = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);

                        List<string> filesAndFoldersToImport = new List<string>();

                        filesAndFoldersToImport.Add(myPicturesURL);

                        // The import request is issued only after this initialization has run.
                        InitializeNonUICriticals();

                        NPUIGlobals.FileImportController.ImportFilesToDataStore(filesAndFoldersToImport, EMDataStoreAddFlags.EMDataStoreAddFlagGenerateAsynchronous);
                    }
                }

                // On the normal path frc is cleared whether or not the user said Yes, so a later
                // call does nothing until the first part creates a new controller.
                frc = null;
            }
            catch (Exception e)
            {
                NPExceptionHelper.ProcessUnhandledExceptionLogOnly(e);
            }
        }

        /// <summary>
        /// Small/tiny size of the message font.
        /// </summary>
        public double SmallFontSize
        {
            get 
            { 
                // The font properties are fixed offsets from the system message font size: -1, 0,
                // +1, +2 and +3. For example, a message font of 12 gives 11, 12, 13, 14 and 15.
                return SystemFonts.MessageFontSize - 1d; 
            }
        }

        /// <summary>
        /// Normal size of the message font.
        /// </summary>
        public double NormalFontSize
        {
            get 
            { 
                return SystemFonts.MessageFontSize; 
            }
        }

        /// <summary>
        /// Large size of the message font.
        /// </summary>
        public double LargeFontSize
        {
            get 
            { 
                return SystemFonts.MessageFontSize + 1d; 
            }
        }

        /// <summary>
        /// Extra large size of the message font.
        /// </summary>
        public double ExtraLargeFontSize
        {
            get 
            { 
                return SystemFonts.MessageFontSize + 2d; 
            }
        }

        /// <summary>
        /// Size used for tab headers
        /// </summary>
        public double TabFontSize
        {
            get
            {
                // The tab header size is the largest of these offsets, three points above the
                // system message font.
                return SystemFonts.MessageFontSize + 3d;
            }
        }
    }
}
