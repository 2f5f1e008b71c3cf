/*
 * Configures WPF menus before they open and decides which commands can run. ConfigureMenus and
 * ConfigurePopupMenu first rebuild the submenus whose entries depend on albums, devices, the
 * current view and the registry's Open With programs. They then walk the item tree recursively,
 * setting each command item's parameter, enabled state and visibility. The enabled state comes
 * from IsCommandEnabled, which reads the shared globals (selection, selected source, view type) at
 * each call. FillSubMenus has to run before ConfigureItems so that the entries it creates are
 * enabled or hidden too. The two command handlers find the item's file through GetItemFile and
 * start an external program.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using Nokia.MPlatform.MDataStore;
using Nokia.MPlatform.MItems;
using Nokia.NokiaPhotos.Data;
using Nokia.NokiaPhotos.DataStoreLib;
using Nokia.NokiaPhotos.NPResources;
using Nokia.NokiaPhotos.NPSyncLib;

namespace Nokia.NokiaPhotos.Controllers
{
    /// <summary>
    /// Configures the main menu and the context menus (by their names, MenuConstants) and tells
    /// whether a command can run on the current selection, source and view.
    /// </summary>
    public class NPMenuController
    {
        /// <summary>
        /// Set once the main window has loaded; until then the window does not ask.
        /// </summary>
        public bool IsReady { get; set; }

        /// <summary>
        /// Check state of the "also show empty days" item.
        /// </summary>
        public bool ShowEmptyDays { get; set; }

        /// <summary>
        /// Enables the items of the menu (only those under openedItem when given) and hides the
        /// timeline-only ones outside the timeline.
        /// </summary>
        public void ConfigureMenus(ItemsControl menu, bool timeline, MenuItem openedItem, string guid)
        {
            // When a submenu is being opened, only that submenu's direct entries are filled and
            // its subtree configured; otherwise the whole menu is processed.
            FillSubMenus(openedItem != null ? (ItemsControl)openedItem : menu, guid);
            // Disabled items are hidden in every menu not named MenuConstants.Mainmenu, so a
            // context menu lists only what can run, while the main menu shows disabled items
            // grayed out.
            ConfigureItems(openedItem != null ? (ItemsControl)openedItem : menu, timeline, guid, menu.Name != MenuConstants.Mainmenu);
        }

        /// <summary>
        /// Configures a context menu for the item under the pointer (guid) or the selection.
        /// </summary>
        public void ConfigurePopupMenu(ContextMenu menu, object currentlyPlaying, string guid)
        {
            if (menu == null)
            {
                return;
            }
            FillSubMenus(menu, guid);
            // Popup menus always hide disabled items, and the timeline flag comes from the current
            // view type rather than from the caller.
            ConfigureItems(menu, NPUIGlobals.CurrentViewType == ENPViewType.TimelineView, guid, true);
        }

        /// <summary>
        /// For each MenuItem with a RoutedCommand, sets its parameter, enabled state and
        /// visibility, then recurses into its children. Recursing first is what lets a plain parent
        /// in a hiding menu be shown only when some child stayed visible.
        /// </summary>
        private void ConfigureItems(ItemsControl parent, bool timeline, string guid, bool hideDisabled)
        {
            foreach (object o in parent.Items)
            {
                MenuItem item = o as MenuItem;
                if (item == null)
                {
                    continue;
                }
                RoutedCommand command = item.Command as RoutedCommand;
                if (command != null)
                {
                    if (command == MainWindow.RemoveFromCopyToPhoneCommand)
                    {
                        // The handler takes the phone whose to-phone album is the selected source.
                        NPMCToPhoneSourceItem toPhone = NPUIGlobals.Sources.SelectedItem as NPMCToPhoneSourceItem;
                        // A null parameter, when the selected source is not a to-phone album,
                        // makes IsCommandEnabled return false for this command.
                        item.CommandParameter = toPhone == null ? null : ((NPMCItemSource)toPhone.ParentSource).Device;
                    }
                    if (command == MainWindow.SyncCommand)
                    {
                        // The handler takes the device of the selected source or of the device
                        // source above it, as the source tree's sync button does.
                        NPSourceItem syncSource = NPUIGlobals.Sources.SelectedItem;
                        while (syncSource != null && !(syncSource is INPSynchronizationSourceItem)) syncSource = syncSource.ParentSource;
                        item.CommandParameter = syncSource == null ? null : ((INPSynchronizationSourceItem)syncSource).Device;
                    }
                    // The guid is used only as a fallback. A parameter the MenuItem already holds,
                    // including one set the last time this same menu opened, is kept.
                    if (item.CommandParameter == null && !String.IsNullOrEmpty(guid))
                    {
                        item.CommandParameter = guid;
                    }
                    // The third argument is not read by IsCommandEnabled.
                    bool enabled = IsCommandEnabled(command, item.CommandParameter, false);
                    item.IsEnabled = enabled;
                    // Timeline-only items are shown or hidden by view alone, even in the main
                    // menu. Other items are hidden only when disabled and only in menus that hide
                    // disabled items.
                    if (IsTimelineOnly(command))
                    {
                        item.Visibility = timeline ? Visibility.Visible : Visibility.Collapsed;
                    }
                    else if (hideDisabled)
                    {
                        item.Visibility = enabled ? Visibility.Visible : Visibility.Collapsed;
                    }
                    if (command == MainWindow.AlsoShowEmptyDaysCommand)
                    {
                        // The check mark is set from ShowEmptyDays each time the menu is
                        // configured.
                        item.IsCheckable = true;
                        item.IsChecked = ShowEmptyDays;
                    }
                }
                if (item.Items.Count > 0)
                {
                    ConfigureItems(item, timeline, guid, hideDisabled);
                    // Only parents without a command take their visibility from their children; a
                    // parent with a command keeps the visibility set above.
                    if (hideDisabled && command == null)
                    {
                        item.Visibility = HasVisibleItem(item) ? Visibility.Visible : Visibility.Collapsed;
                    }
                }
            }
        }

        /// <summary>
        /// Looks only at direct children. Deeper levels have already been collapsed into their
        /// parents' visibility by the recursion in ConfigureItems.
        /// </summary>
        private static bool HasVisibleItem(ItemsControl parent)
        {
            foreach (object o in parent.Items)
            {
                MenuItem item = o as MenuItem;
                if (item != null && item.Visibility == Visibility.Visible)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Fills the submenus whose entries depend on the albums, devices, views and programs.
        /// </summary>
        private void FillSubMenus(ItemsControl menu, string guid)
        {
            foreach (object o in menu.Items)
            {
                MenuItem item = o as MenuItem;
                if (item == null)
                {
                    continue;
                }
                // Entries are matched by name, and only the direct items of the given control are
                // examined. A nested submenu is therefore filled when its parent is opened,
                // through ConfigureMenus with openedItem.
                switch (item.Name)
                {
                    case "AddToAlbumMenu":
                        // The list is cleared and rebuilt so that albums added or removed since
                        // the last opening show up. CanAddToAlbum leaves out albums that take no
                        // items and the album currently shown.
                        item.Items.Clear();
                        foreach (NPSourceItem album in NPUIGlobals.Sources.PCSource.Albums)
                        {
                            if (album is NPPCAlbumSourceItem && CanAddToAlbum((NPPCAlbumSourceItem)album))
                            {
                                item.Items.Add(NewItem(album.Name, MainWindow.AddToAlbumCommand, album));
                            }
                        }
                        break;
                    case "RemoveFromAlbumMenu":
                        // The selected source becomes the parameter that IsCommandEnabled tests
                        // for RemoveFromAlbumCommand.
                        item.CommandParameter = NPUIGlobals.Sources.SelectedItem;
                        break;
                    case "SelectToPhone":
                        item.Items.Clear();
                        // Without a device controller the list stays empty, so the entry is
                        // disabled.
                        if (NPDeviceController.Instance != null)
                        {
                            foreach (INPTransfer device in NPDeviceController.Instance.Devices.Values)
                            {
                                // Only storage or sync devices are offered. Each entry is later
                                // enabled by IsCommandEnabled, which requires a selection from a
                                // data-layer source.
                                if (device is INPStorage || device is INPSyncDevice)
                                {
                                    item.Items.Add(NewItem(device.Name, MainWindow.SelectToBeCopiedToPhoneCommand, device));
                                }
                            }
                        }
                        item.IsEnabled = item.Items.Count > 0;
                        break;
                    case "ShowItemInViewMenu":
                    case "ShowItemInViewMenu2":
                        {
                            // The two entries name the two views other than the current one.
                            List<string> labels = new List<string>();
                            // Leaves out the current view. For example, in the organize view the
                            // list is [Timeline, Map], so ShowItemInViewMenu reads Timeline and
                            // ShowItemInViewMenu2 reads Map.
                            if (NPUIGlobals.CurrentViewType != ENPViewType.TimelineView) labels.Add(NPResourceUtilities.GetUIString("IDS_GEN_TIMELINE_LABEL"));
                            if (NPUIGlobals.CurrentViewType != ENPViewType.OrganizeView) labels.Add(NPResourceUtilities.GetUIString("IDS_GEN_ORGANISE_LABEL"));
                            if (NPUIGlobals.CurrentViewType != ENPViewType.MapView) labels.Add(NPResourceUtilities.GetUIString("IDS_GEN_MAP_LABEL"));
                            int index = item.Name == "ShowItemInViewMenu" ? 0 : 1;
                            if (index < labels.Count)
                            {
                                item.Header = labels[index];
                                // The localized label is also the command parameter, so the
                                // handler receives the visible text.
                                item.CommandParameter = labels[index];
                            }
                        }
                        break;
                    case "OpenWithSubMenu":
                        item.Items.Clear();
                        // Uses the file of the item under the pointer, or of the first selected
                        // item. When no file exists on disk, only the "..." entry is added.
                        string file = GetItemFile(guid);
                        if (file != null)
                        {
                            foreach (string program in GetOpenWithPrograms(Path.GetExtension(file)))
                            {
                                // The header is the program's file name without extension, and the
                                // parameter is the full path that OpenWithCommandHandler starts.
                                item.Items.Add(NewItem(Path.GetFileNameWithoutExtension(program), MainWindow.OpenWithCommand, program));
                            }
                        }
                        // Always added. It carries the pointer guid, which may be empty;
                        // ChooseProgramCommandHandler then falls back to the first selected item.
                        item.Items.Add(NewItem("...", MainWindow.ChooseProgramCommand, guid));
                        break;
                }
            }
        }

        private static MenuItem NewItem(string header, RoutedCommand command, object parameter)
        {
            MenuItem item = new MenuItem();
            item.Header = header;
            item.Command = command;
            item.CommandParameter = parameter;
            return item;
        }

        private static bool IsTimelineOnly(RoutedCommand command)
        {
            // These commands are collapsed outside the timeline by ConfigureItems and enabled only
            // in the timeline view by IsCommandEnabled.
            return command == MainWindow.TimelineBeginCommand || command == MainWindow.TimelineEndCommand
                || command == MainWindow.TimelineForwardsCommand || command == MainWindow.TimelineBackwardsCommand
                || command == MainWindow.TimelineNextCommand || command == MainWindow.TimelinePreviousCommand
                || command == MainWindow.IncreaseStackingCommand || command == MainWindow.DecreaseStackingCommand
                || command == MainWindow.ExpandStackCommand || command == MainWindow.CollapseStackCommand
                || command == MainWindow.AlsoShowEmptyDaysCommand || command == MainWindow.AddTextNoteCommand;
        }

        /// <summary>
        /// Whether the command can run now on the selection, the selected source and the view.
        /// </summary>
        public bool IsCommandEnabled(RoutedCommand command, object parameter, bool bIgnored)
        {
            // The checks run in order and the first match decides. A command that has its own rule
            // and is also a selection command, such as BurnDVD, follows its own rule. Any command
            // not listed is enabled.
            if (command == null)
            {
                return false;
            }
            List<string> selection = NPUIGlobals.GetCurrentSelection();
            bool hasSelection = selection != null && selection.Count > 0;
            // The source is null when no source list exists or nothing is selected in it.
            NPSourceItem source = NPUIGlobals.Sources != null ? NPUIGlobals.Sources.SelectedItem : null;
            ENPViewType view = NPUIGlobals.CurrentViewType;

            if (command == ApplicationCommands.Delete)
                return CanDeleteItems();
            if (command == MainWindow.SendByEmailCommand)
                return CanEmail();
            if (command == MainWindow.RemoveFromAlbumCommand)
                return hasSelection && (parameter ?? source) is NPPCAlbumSourceItem;
            if (command == MainWindow.AddToAlbumCommand)
                return hasSelection && (!(parameter is NPPCAlbumSourceItem) || CanAddToAlbum((NPPCAlbumSourceItem)parameter));
            if (command == MainWindow.CopyToPCCommand)
                return hasSelection && source is INPRDSSourceItem;
            if (command == MainWindow.RemoveFromCopyToPhoneCommand)
                return hasSelection && source != null && source.Type == ENPSourceItemType.MCToPhone && parameter is INPSyncDevice;
            if (command == MainWindow.SelectToBeCopiedToPhoneCommand)
                return hasSelection && source != null && source.UsesDataLayer && parameter is INPTransfer;
            if (command == MainWindow.SyncCommand)
                return parameter is INPSyncDevice && !((INPSyncDevice)parameter).IsSynchronizing;
            if (command == MainWindow.ViewItemsFromNetworkAreaCommand)
                return hasSelection && NPUIGlobals.CurrentView != null && HasNetworkArea(selection, NPUIGlobals.CurrentView.GetDS());
            if (command == MainWindow.BurnDVDCommand)
                return hasSelection && NPUIGlobals.IsAPEInstalled();
            if (command == MainWindow.RefreshMCCommand)
                return (parameter ?? source) is INPRDSSourceItem;
            if (command == MainWindow.RefreshWebFeedCommand)
                return source is NPWebFeedSourceItem;
            if (command == MainWindow.RefreshAllWebFeedsCommand)
                return NPUIGlobals.Sources.HasWebFeeds();
            if (command == MainWindow.SourcesDeleteCommand)
            {
                // A source passed as the parameter takes precedence over the selected source.
                NPSourceItem item = (parameter as NPSourceItem) ?? source;
                return item != null && item.CanDelete;
            }
            if (command == MainWindow.SourcesPropertiesCommand)
            {
                NPSourceItem item = (parameter as NPSourceItem) ?? source;
                return item != null && item.CanRename;
            }
            if (command == MainWindow.NextCommand || command == MainWindow.PrevCommand)
                return NPUIGlobals.CurrentView != null && NPUIGlobals.CurrentView.GetActiveSubView() != null;
            if (IsTimelineOnly(command) || command == MainWindow.GotoDateCommand || command == MainWindow.GotoTodayCommand)
                return view == ENPViewType.TimelineView && (!IsSelectionCommand(command) || hasSelection);
            if (command == MainWindow.ViewItemsByCaptureTimeCommand || command == MainWindow.ViewItemsByImportTimeCommand)
                return view == ENPViewType.OrganizeView || view == ENPViewType.TimelineView;
            // The timeline loads by capture or import time, always ascending.
            if (command == MainWindow.ViewItemsByDescriptionCommand || command == MainWindow.ViewItemsSortAscendingCommand
                || command == MainWindow.ViewItemsSortDescendingCommand)
                return view == ENPViewType.OrganizeView;
            if (command == MainWindow.SaveLocationCommand)
                return view == ENPViewType.MapView;
            // Reached only by selection commands that no earlier rule claimed.
            if (IsSelectionCommand(command))
                return hasSelection;
            // Unlisted commands are always enabled.
            return true;
        }

        /// <summary>
        /// Serves both as the final fallback in IsCommandEnabled and as an extra condition on
        /// timeline commands.
        /// </summary>
        private static bool IsSelectionCommand(RoutedCommand command)
        {
            return command == MainWindow.OpenItemCommand || command == MainWindow.OpenInItemViewCommand
                || command == MainWindow.OpenItemFullScreenCommand || command == MainWindow.RotateLeftCommand
                || command == MainWindow.RotateRightCommand || command == MainWindow.MakeItemFavouriteCommand
                || command == MainWindow.AttachContentTagCommand || command == MainWindow.AttachLocationTagCommand
                || command == MainWindow.ViewItemsFromNetworkAreaCommand || command == MainWindow.PropertiesCommand
                || command == MainWindow.ExpandStackCommand || command == MainWindow.CollapseStackCommand
                || command == MainWindow.OpenStackInSingleItemViewCommand || command == MainWindow.LocateOnHardDiskCommand
                || command == MainWindow.LocateOnHardDiskFromTimelineCommand || command == MainWindow.OpenWithCommand
                || command == MainWindow.ChooseProgramCommand || command == MainWindow.ExportCommand
                || command == MainWindow.ResizeImagesCommand
                || command == MainWindow.EditImageCommand || command == MainWindow.FlipItemCommand
                || command == MainWindow.MakeTalmedorCommand || command == MainWindow.BatchEditDateTimeCommand
                || command == MainWindow.BatchEditItemDescriptionCommand || command == MainWindow.BatchEditLocationTagsCommand
                || command == MainWindow.BatchEditContentTagsCommand || command == MainWindow.PostToWebCommand
                || command == MainWindow.PrintImagesCommand || command == MainWindow.AddDuplicateItemCommand
                || command == MainWindow.ShowItemInViewCommand || command == MainWindow.OrderPrintsCommand
                || command == MainWindow.BurnDVDCommand;
        }

        /// <summary>
        /// Whether the selection links to a location context with network codes: the network-area
        /// filter (030 NPFilterController.GetQueryForNetworkArea) matches those of the first one.
        /// </summary>
        public static bool HasNetworkArea(List<string> selection, IMDataStore ds)
        {
            // Finds the LocationContext items that the selected items link to. Only the first
            // context is inspected, and one of the four network keys is enough.
            IMEnum contexts = ds.Get("LocationContext", "LINKS FROM Item AS selectedItem WHERE selectedItem.GUID IN " + MDataStoreUtils.GetGuidsForQuery(selection), "");
            if (contexts == null || contexts.Count == 0)
            {
                return false;
            }
            IMEnumProperty props = (IMEnumProperty)((IMItem)contexts[0]).Properties;
            foreach (string code in new string[] { "CellID", "LocationAreaCode", "CountryCode", "NetworkCode" })
            {
                if (props.KeyExists(code, MDSConstants.M_MDE_NS))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Items can be deleted when some are selected.
        /// </summary>
        public bool CanDeleteItems()
        {
            List<string> selection = NPUIGlobals.GetCurrentSelection();
            // Also requires a selected source, not just selected items.
            return selection != null && selection.Count > 0 && NPUIGlobals.Sources.SelectedItem != null;
        }

        /// <summary>
        /// Items can be e-mailed when some are selected from a source on the PC.
        /// </summary>
        public bool CanEmail()
        {
            List<string> selection = NPUIGlobals.GetCurrentSelection();
            NPSourceItem source = NPUIGlobals.Sources.SelectedItem;
            // UsesDataLayer limits e-mailing to sources whose items come from the data layer.
            return selection != null && selection.Count > 0 && source != null && source.UsesDataLayer;
        }

        /// <summary>
        /// The selection can go to an album that takes items and is not the one being shown.
        /// </summary>
        public bool CanAddToAlbum(NPPCAlbumSourceItem album)
        {
            // The album is compared by reference to the selected source, so the album being shown
            // is never offered as a target.
            return album != null && album.CanAddItems && album != NPUIGlobals.Sources.SelectedItem;
        }

        /// <summary>
        /// Opens the selected item's file with the program given as the command parameter.
        /// </summary>
        public void OpenWithCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            string program = e.Parameter as string;
            // The file always comes from the first selected item, because the Open With entries
            // carry only the program.
            string file = GetItemFile(null);
            if (!String.IsNullOrEmpty(program) && file != null)
            {
                // The file path is quoted so that a path with spaces reaches the program as one
                // argument.
                Process.Start(program, "\"" + file + "\"");
            }
        }

        /// <summary>
        /// Lets the user pick the program for the selected item's file (the shell's Open With).
        /// </summary>
        public void ChooseProgramCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            // The guid from the "..." entry selects the item under the pointer; when it is empty,
            // the first selected item is used.
            string file = GetItemFile(e.Parameter as string);
            if (file != null)
            {
                // rundll32 runs shell32's OpenAs_RunDLL entry point, which shows the Windows
                // dialog for picking a program for the file.
                Process.Start("rundll32.exe", "shell32.dll,OpenAs_RunDLL " + file);
            }
        }

        /// <summary>
        /// The file of the given item, or of the first selected item; null when it has none.
        /// </summary>
        private static string GetItemFile(string guid)
        {
            List<string> guids = new List<string>();
            // The guid is wrapped in a one-element list so that the same PopulateItems call serves
            // both the pointer case and the selection case.
            if (!String.IsNullOrEmpty(guid))
            {
                guids.Add(guid);
            }
            else
            {
                List<string> selection = NPUIGlobals.GetCurrentSelection();
                if (selection == null || selection.Count == 0)
                {
                    return null;
                }
                guids.Add(selection[0]);
            }
            // Loads only the Item.URI property of the one item.
            IMEnum items = MDataStoreUtils.PopulateItems(guids, "Item.URI", MDataStoreUtils.DataStore);
            if (items == null || items.Count == 0)
            {
                return null;
            }
            IMEnumProperty props = (IMEnumProperty)((IMItem)items[0]).Properties;
            if (!props.KeyExists("URI", "http://sw.nokia.com/MdE"))
            {
                return null;
            }
            string path = new Uri((string)props["URI", "http://sw.nokia.com/MdE"]).LocalPath;
            return File.Exists(path) ? path : null;
        }

        /// <summary>
        /// The programs registered to open files of this extension.
        /// </summary>
        private static List<string> GetOpenWithPrograms(string extension)
        {
            List<string> programs = new List<string>();
            // Each subkey of HKEY_CLASSES_ROOT\<extension>\OpenWithList names an executable. Its
            // command line is the default value under Applications\<exe>\shell\open\command.
            using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(extension + @"\OpenWithList"))
            {
                if (key == null)
                {
                    return programs;
                }
                foreach (string exe in key.GetSubKeyNames())
                {
                    using (RegistryKey command = Registry.ClassesRoot.OpenSubKey(@"Applications\" + exe + @"\shell\open\command"))
                    {
                        string line = command != null ? command.GetValue("") as string : null;
                        if (String.IsNullOrEmpty(line))
                        {
                            continue;
                        }
                        // The command line starts with the program, quoted when it has spaces.
                        string program = line.StartsWith("\"") ? line.Substring(1, line.IndexOf('"', 1) - 1) : line.Split(' ')[0];
                        programs.Add(program);
                    }
                }
            }
            return programs;
        }
    }
}
