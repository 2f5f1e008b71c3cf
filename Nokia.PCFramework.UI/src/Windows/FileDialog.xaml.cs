/*
 * Provides a WPF open/save file dialog that lists a folder's subfolders and the files matching the
 * chosen type filter, with a "look in" combo of places and ancestor folders, back and up
 * navigation, and create, rename and delete actions. Almost every navigation runs through
 * ShowDirectory, the central method shared by the other handlers. For a folder it refills the item
 * collection, then updates m_CurrentDir, the FileSystemWatcher, the combo and the back history.
 * For an existing file with items selected it records the chosen paths and closes. The watcher's
 * handlers run off the UI thread and edit the shared item collection under its SyncRoot lock. The
 * outcome is reported through the static dlgResult of the open or save wrapper and through
 * FileNames.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.IO;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Nokia.PCFramework.UI.Controls;
using Image = System.Windows.Controls.Image;

namespace Nokia.PCFramework.UI.Windows
{
    /// <summary>
    /// Interaction logic for FileDialog.xaml
    /// </summary>

    internal partial class FileDialog : NDialog
    {
        #region Member declaration

        /// <summary>
        /// Setting a new filter rebuilds the file type combo and then relists the current folder,
        /// so the shown files match the new patterns at once.
        /// </summary>
        public string Filter
        {
            set
            {
                m_strFilter = value;
                SetFileTypes();
                ShowDirectory(m_CurrentDir);

            }

            get
            {
                return m_strFilter;
            }
        }

        public int FilterIndex
        {
            set
            {
                // Out-of-range indexes are ignored. m_iFilterIndex is not written here; it changes
                // when setting SelectedIndex raises FileTypeCombo_SelectionChanged.
                if(value < this.FileTypeCombo.Items.Count && value >= 0)
                {
                    this.FileTypeCombo.SelectedIndex = value;
                }
            }

            get
            {
                return m_iFilterIndex;
            }
        }

        public string InitialDirectory
        {
            set
            {
                // The value is applied only while no file names are recorded. After a selection
                // has been accepted, the folder of that selection is kept unless
                // ClearPrevLaunchData runs first.
                if (String.IsNullOrEmpty(this.FileName))
                {
                    ShowDirectory(value);
                }
            }
            get
            {
                return m_CurrentDir;
            }
        }

        public string[] FileNames
        {
            get
            {
                // Copies the recorded paths into a new string array, so callers cannot change the
                // dialog's list through the result.
                return (string[])m_strFileNames.ToArray(typeof(string));
            }
        }

        public string FileName
        {
            get
            {
                string[] arrfile = this.FileNames;

                // The most recently added path is treated as the file name; with nothing recorded
                // the result is an empty string.
                if (arrfile.Length > 0)
                {
                    return arrfile[arrfile.Length - 1];
                }

                return "";
            }
            set
            {
                string fileName = value;
                // Example: "C:\Data\a.txt" has its last backslash at index 7, so the folder
                // "C:\Data" is shown and "a.txt" goes in the box; "a.txt" gives -1, and
                // Substring(0) keeps the whole name.
                int index = fileName.LastIndexOf('\\');
                // The directory is the part before the last backslash; a plain name keeps the
                // folder that is shown.
                if (index >= 0)
                {
                    string initDir = fileName.Substring(0, index);
                    ShowDirectory(initDir);
                }
                // The name itself goes in the file name box, as a chosen file's name does.
                this.FileNameItem.Content = fileName.Substring(index + 1);
                this.FileNameCombo.SelectedItem = this.FileNameItem;
                return;
            }
        }

        #endregion

        #region Variable Globals

        /// <summary>
        /// True for an open dialog and false for a save dialog; it decides which wrapper's
        /// dlgResult is set on close.
        /// </summary>
        private bool m_bOpenFileDlg = true;
        /// <summary>
        /// Either a real folder path or the pseudo-path "Computer", which ShowDirectory treats as
        /// the drive list.
        /// </summary>
        private String m_CurrentDir = Environment.CurrentDirectory;
        private String m_strDesktopPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
        private String m_strDocumentsPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        private String m_strRecentPath = Environment.GetFolderPath(Environment.SpecialFolder.Recent);
        private String m_strFilter = Nokia.PCFramework.UI.Resources.FileDialog.IDS_ALL_FILES_FILTER;
        /// <summary>
        /// Full paths chosen when the dialog was accepted. They persist across launches until
        /// ClearPrevLaunchData empties them.
        /// </summary>
        private ArrayList m_strFileNames = new ArrayList();
        /// <summary>
        /// Watches only m_CurrentDir. ShowDirectory repoints it on each folder change and turns it
        /// off for the "Computer" view.
        /// </summary>
        private FileSystemWatcher m_DirMonitor = new FileSystemWatcher();
        /// <summary>
        /// Paths of ancestor folders inserted into the look-in combo for the current folder;
        /// ClearExplorerTree removes exactly these entries before the next update.
        /// </summary>
        private List<string> m_explorerAddList;
        /// <summary>
        /// True while m_explorerAddList entries are present in the combo, so UpdateExplorerTree
        /// knows to clear them first.
        /// </summary>
        private bool m_bIsTreePopulated = false;
        private int m_iFilterIndex = 0;
        /// <summary>
        /// Back history in visit order. A revisited folder is moved to the end rather than added
        /// twice, and the last entry is the folder on screen.
        /// </summary>
        StringCollection m_FolderHistory = null;
        /// <summary>
        /// Items shown by listView1. It is bound to the list view's dispatcher because the watcher
        /// handlers change it from other threads.
        /// </summary>
        FileDialogItemCol m_itemCol;
        /// <summary>
        /// Shared context menu handed to every item added to m_itemCol.
        /// </summary>
        internal ContextMenu m_fileDialogCM;
        #endregion

        #region Main Methods

        public FileDialog(bool bIsOpenFile)
        {
            InitializeComponent();

            // Single selection, so Ctrl+A and the multi-item delete prompt only take effect if the
            // mode is changed elsewhere.
            listView1.SelectionMode = SelectionMode.Single;

            // The collection must exist before ShowDirectory or any watcher event can add to or
            // remove from it.
            m_itemCol = new FileDialogItemCol(listView1.Dispatcher);
            listView1.ItemsSource = m_itemCol;

            listView1.KeyUp += new KeyEventHandler(listView1_KeyUp);

            if (bIsOpenFile == false)
            {
                OpenSaveButton.Content = Title = Nokia.PCFramework.UI.Resources.FileDialog.IDS_SAVE_CAPTION;
                m_bOpenFileDlg = false;
            }

            // Watcher events arrive on thread-pool threads; the handlers below lock the collection
            // or marshal to the UI thread.
            m_DirMonitor.Created += new FileSystemEventHandler(DirMonitor_Created);
            m_DirMonitor.Deleted += new FileSystemEventHandler(DirMonitor_Deleted);
            m_DirMonitor.Renamed += new RenamedEventHandler(DirMonitor_Renamed);

            m_DirMonitor.Path = m_CurrentDir;
            m_DirMonitor.EnableRaisingEvents = true;

            m_explorerAddList = new List<string>();
            this.Back_Button.Source = IconReader.GetBitmapFromResource(Nokia.PCFramework.UI.Properties.Resources.back_button);
            this.Up_Button.Source = IconReader.GetBitmapFromResource(Nokia.PCFramework.UI.Properties.Resources.up_button);
            this.New_Folder_Button.Source = IconReader.GetBitmapFromResource(Nokia.PCFramework.UI.Properties.Resources.folder_button);
            this.Toggle_View.Source = IconReader.GetBitmapFromResource(Nokia.PCFramework.UI.Properties.Resources.view);
            this.DesktopImg.Source = IconReader.GetBitmapFromResource(Nokia.PCFramework.UI.Properties.Resources.desktop);
            this.DocumentsImg.Source = IconReader.GetBitmapFromResource(Nokia.PCFramework.UI.Properties.Resources.documents);
            this.ComputerImg.Source = IconReader.GetBitmapFromResource(Nokia.PCFramework.UI.Properties.Resources.computer);
            // Looked up once from the grid's resources and reused for all items.
            m_fileDialogCM = (ContextMenu)this.myGrid.FindResource("FileDialogContextMenu");

            //Set File Types
            SetFileTypes();

            //Populate Explorer tree
            PopulateExplorerTree();

            //Event Handlers
            this.FileTypeCombo.SelectionChanged += new SelectionChangedEventHandler(FileTypeCombo_SelectionChanged);
            // SetFileTypes runs before the SelectionChanged handler is attached, so selecting the
            // initial filter does not trigger a listing. PopulateExplorerTree fills the combo
            // first, so the ShowDirectory below can match the current folder against its entries
            // and start the back history.
            this.FileNameCombo.KeyUp += new KeyEventHandler(FileNameCombo_KeyUp);

            //Show Current Directory Content
            ShowDirectory(m_CurrentDir);
            if (Application.Current.MainWindow != null)
            {
                this.Owner = Application.Current.MainWindow;
            }
        }
               
        private void listView1_KeyUp(object sender, KeyEventArgs e)
        {
            // Ctrl+A selects everything only when the list allows more than one selected item.
            if (e.Key == Key.A && Keyboard.Modifiers == ModifierKeys.Control)
            {
                if (this.listView1.SelectionMode == SelectionMode.Extended || this.listView1.SelectionMode == SelectionMode.Multiple)
                {
                    this.listView1.SelectAll();
                }
            }
        }

        //Context menu item clicked
        private void ItemMenuItemClick(object sender, RoutedEventArgs e)
        {
            // Menu items are told apart by their Name. "Select" reuses the Open button path, which
            // opens a folder or accepts a file.
            if (((MenuItem)sender).Name == "Select")
            {
                Open_Click(this, new RoutedEventArgs());
            }
            else if (((MenuItem)sender).Name == "Copy")
            {
            }
            else if (((MenuItem)sender).Name == "Delete")
            {
                DeleteCurrentItem();
            }
            else if (((MenuItem)sender).Name == "Rename")
            {
                int index = listView1.SelectedIndex;
            }
        }

        //Delete Current Item
        private void DeleteCurrentItem()
        {
            // One confirmation covers the whole selection. With several items selected a single
            // count-based prompt is shown, otherwise the prompt names the item. bSingleConfirm
            // then stops later items from asking again, and result carries the answer forward.
            bool bSingleConfirm = false;
            NMessageBoxResult result = NMessageBoxResult.NONE;
            int count = listView1.SelectedItems.Count;
            int i = 0;

            while (i < count)
            {
                FileDialogItem item = (FileDialogItem)this.listView1.SelectedItems[i];
                string strDelPath = m_CurrentDir + "\\" + item.ItemName;

                try
                {
                    if (listView1.SelectedItems.Count > 1 && bSingleConfirm == false)
                    {
                        result = NMessageBox.Show(Nokia.PCFramework.UI.Resources.FileDialog.IDS_DELETE_CONFIRMATION_START
                                                 + " " + Nokia.PCFramework.UI.Resources.FileDialog.IDS_TXT_SEND + " "
                                                 + Nokia.PCFramework.UI.Resources.FileDialog.IDS_TXT_THESE + " "
                                                 + count + " " + Nokia.PCFramework.UI.Resources.FileDialog.IDS_TXT_ITEMS + " " 
                                                 + Nokia.PCFramework.UI.Resources.FileDialog.IDS_DELETE_CONFIRMATION_END, 
                                                 Nokia.PCFramework.UI.Resources.FileDialog.IDS_CAPTION_DELETE, 
                                                 NMessageBoxButtons.YESNO);

                        bSingleConfirm = true;
                    }

                    // Folders are deleted recursively with their contents. The watcher's Deleted
                    // event, not this method, takes the entry out of the list.
                    if (Directory.Exists(strDelPath))
                    {
                        if (bSingleConfirm == false)
                        {
                            result = NMessageBox.Show(Nokia.PCFramework.UI.Resources.FileDialog.IDS_DELETE_CONFIRMATION_START + " " + Nokia.PCFramework.UI.Resources.FileDialog.IDS_TXT_REMOVE + " '" + item.ItemName + "' " + Nokia.PCFramework.UI.Resources.FileDialog.IDS_TXT_MOVE_CONTENTS + " " + Nokia.PCFramework.UI.Resources.FileDialog.IDS_DELETE_CONFIRMATION_END, Nokia.PCFramework.UI.Resources.FileDialog.IDS_CAPTION_DELETE, NMessageBoxButtons.YESNO);
                            bSingleConfirm = true;
                        }

                        // Any answer other than Yes stops the loop without deleting further items.
                        if (result == NMessageBoxResult.YES)
                        {
                            Directory.Delete(strDelPath, true);
                            --count;
                        }
                        else
                        {
                            break;
                        }
                    }
                    else if (File.Exists(strDelPath))
                    {
                        if (bSingleConfirm == false)
                        {
                            result = NMessageBox.Show(Nokia.PCFramework.UI.Resources.FileDialog.IDS_DELETE_CONFIRMATION_START + " " + Nokia.PCFramework.UI.Resources.FileDialog.IDS_TXT_SEND + " '" + item.ItemName + "' " + Nokia.PCFramework.UI.Resources.FileDialog.IDS_DELETE_CONFIRMATION_END, Nokia.PCFramework.UI.Resources.FileDialog.IDS_CAPTION_DELETE, NMessageBoxButtons.YESNO);
                            bSingleConfirm = true;
                        }

                        if (result == NMessageBoxResult.YES)
                        {
                            File.Delete(strDelPath);
                            --count;
                        }
                        else
                        {
                            break;
                        }
                    }
                    else
                    {
                        break;
                    }
                }

                catch (Exception ex)
                {
                    // A failing delete shows the exception text and stops, leaving any remaining
                    // items in place.
                    NMessageBox.Show(ex.Message);
                    break;
                }
            }

        }

        //Item Renamed
        private void ItemRenamed(object sender, string strNewName)
        {
            // The old name comes from the item bound to the edit box; the new name is trimmed of
            // surrounding spaces before the paths are built.
            string strOldPath = m_CurrentDir + "\\" + ((FileDialogItem)((EditBox)sender).DataContext).ItemName;
            string strNewPath = m_CurrentDir + "\\" + strNewName.Trim();

            // Folders and files are told apart by comparing the item's type text with the folder
            // type string, because they need Directory.Move and File.Move respectively.
            if (((FileDialogItem)((EditBox)sender).DataContext).ItemType == Nokia.PCFramework.UI.Resources.FileDialog.IDS_TYPE_FILE_FOLDER)
            {
                try
                {
                    if (strOldPath != strNewPath)
                    {
                        Directory.Move(strOldPath, strNewPath);
                    }
                }
                catch (Exception Ex)
                {
                    // On failure the folder is relisted so the item shows its real name again,
                    // then the error is shown as a warning.
                    ShowDirectory(m_CurrentDir);
                    NMessageBox.Show(Ex.Message, "", NMessageBoxButtons.OK, NMessageBoxIcon.IconWarning);

                }
            }
            else
            {
                try
                {
                    if (strOldPath != strNewPath)
                    {
                        File.Move(strOldPath, strNewPath);
                    }
                }
                catch (Exception Ex)
                {
                    ShowDirectory(m_CurrentDir);
                    NMessageBox.Show(Ex.Message, "", NMessageBoxButtons.OK, NMessageBoxIcon.IconWarning);
                }
            }
        }

        #endregion

        #region Event Handlers

        internal void ClearPrevLaunchData()
        {
            // Empties the recorded names and the selection, so a reused dialog starts with an
            // empty FileName and InitialDirectory applies again.
            m_strFileNames.Clear();
            listView1.SelectedIndex = -1;
        }

        private delegate void ShowDirectoryMethodDelegate(string strName);
        private void ShowDirectoryMethod(string strName)
        {
            if (this.Dispatcher.CheckAccess())
            {
                return;
            }
            
            // Queues ShowDirectory on the dialog's dispatcher at Send priority, so a watcher
            // thread never touches WPF controls directly.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Send, new ShowDirectoryMethodDelegate(ShowDirectory), strName);
        }

        //Invoked when changed in Dir
        private void DirMonitor_Renamed(object sender, RenamedEventArgs e)
        {
            // Runs on a watcher thread. The lock on SyncRoot serialises it with the other watcher
            // handlers; only the first item with the old name is renamed in place.
            lock (m_itemCol.SyncRoot)
            {
                foreach (FileDialogItem item in m_itemCol)
                {
                    // The watcher does not include subfolders, so e.OldName and e.Name are plain
                    // entry names comparable with ItemName.
                    if (item.ItemName == e.OldName)
                    {
                        item.ItemName = e.Name;
                        break;
                    }
                }
            }
        }

        private void DirMonitor_Deleted(object sender, FileSystemEventArgs e)
        {
            lock (m_itemCol.SyncRoot)
            {
                // Removes at most one matching item; the break also avoids continuing to enumerate
                // a collection that has just been changed.
                foreach (FileDialogItem item in m_itemCol)
                {
                    if (item.ItemName == e.Name)
                    {
                        m_itemCol.Remove(item);
                        break;
                    }
                }
            }
        }

        private void DirMonitor_Created(object sender, FileSystemEventArgs e)
        {
            // A new entry is not added directly. The folder that holds it, the text before the
            // last backslash of FullPath, is relisted instead so filter and icons apply as usual.
            ShowDirectoryMethod(e.FullPath.Substring(0, e.FullPath.LastIndexOf('\\')));
        }

        //Populate the whole Explorer Tree for the first time
        private void PopulateExplorerTree()
        {
            // Builds the fixed look-in list in display order. Recent and Desktop sit at level 0;
            // Documents, Computer, Network and the desktop subfolders at level 1; the drives are
            // indented 36 pixels, the same as level 2. Tags hold either a real path or the
            // pseudo-paths "Computer" and "Network".
            CreateExplorerTreeItem(Nokia.PCFramework.UI.Resources.FileDialog.IDS_LOOKIN_COMBO_RECENT, 0, m_strRecentPath, -1);
            CreateExplorerTreeItem(Nokia.PCFramework.UI.Resources.FileDialog.IDS_LOOKIN_COMBO_DESKTOP, 0, m_strDesktopPath, -1);
            CreateExplorerTreeItem(Nokia.PCFramework.UI.Resources.FileDialog.IDS_LOOKIN_COMBO_DOCUMENTS, 1, m_strDocumentsPath, -1);
            CreateExplorerTreeItem(Nokia.PCFramework.UI.Resources.FileDialog.IDS_LOOKIN_COMBO_COMPUTER, 1, "Computer", -1);

            //Get All Drives
            DriveInfo[] drives = DriveInfo.GetDrives();
            foreach (DriveInfo drive in drives)
            {
                // Drives that are not ready, such as an empty optical drive, are left out because
                // their volume label cannot be read.
                if (drive.IsReady == true)
                {
                    // drive.Name ends with a backslash; removing the last character gives "C:" for
                    // "C:\", shown as "Label(C:)". The tag keeps the full "C:\" so it can be
                    // passed to ShowDirectory.
                    string strDriveRoot = drive.Name.Remove(drive.Name.Length - 1);
                    ComboBoxItem driveItem = new ComboBoxItem();

                    StackPanel smallSP = new StackPanel();
                    smallSP.Orientation = Orientation.Horizontal;

                    Image imgFolder = new Image();
                    imgFolder.Width = 16;
                    imgFolder.Height = 16;
                    imgFolder.Margin = new Thickness(-2, -1, 3, 1);
                    imgFolder.Source = IconReader.GetBitmapFromResource(Nokia.PCFramework.UI.Properties.Resources._32_disk_drive_256);
                    smallSP.Children.Add(imgFolder);

                    TextBlock txtBlock = new TextBlock();
                    txtBlock.Text = drive.VolumeLabel + "(" + strDriveRoot + ")";
                    smallSP.Children.Add(txtBlock);
                    driveItem.Content = smallSP;
                    driveItem.Margin = new Thickness(36, 0, 0, 0);
                    driveItem.Tag = drive.Name;

                    this.ExplorerTreeCombo.Items.Add(driveItem);
                }

            }

            CreateExplorerTreeItem(Nokia.PCFramework.UI.Resources.FileDialog.IDS_LOOKIN_COMBO_NETWORK_PLACES, 1, "Network", -1);

            //Get Folders in Desktop
            DirectoryInfo desktopDir = new DirectoryInfo(m_strDesktopPath);
            // Every subfolder of the desktop gets its own level-1 entry tagged with its full path.
            foreach (DirectoryInfo dis in desktopDir.GetDirectories())
            {
                CreateExplorerTreeItem(dis.Name, 1, m_strDesktopPath + "\\" + dis.Name, -1);
            }

        }

        //Populate a single item in Tree
        private void CreateExplorerTreeItem(string itemName, double Level, string tagName, int iIndex)
        {
            // Builds one look-in entry with a small icon and a caption, tags it with the path that
            // ShowDirectory receives, and indents it 18 pixels per level.
            ComboBoxItem item = new ComboBoxItem();

            StackPanel smallSP = new StackPanel();
            smallSP.Orientation = Orientation.Horizontal;

            Image imgFolder = new Image();
            imgFolder.Width = 16;
            imgFolder.Height = 16;
            imgFolder.Margin = new Thickness(-2, -1, 3, 1);

            IconReader.FolderType type = IconReader.FolderType.Closed;

            // A substring test, so the current folder and all its ancestors get the open-folder
            // icon. For example, with "C:\Users\Me" current, "C:\Users" is shown open.
            if (m_CurrentDir.Contains(tagName))
                type = IconReader.FolderType.Open;

            // Places and pseudo-paths get named icons by caption; ordinary folders get the generic
            // folder icon.
            if (tagName == "Computer" || tagName == m_strRecentPath || tagName == m_strDesktopPath || tagName == m_strDocumentsPath || tagName == "Network")
                imgFolder.Source = IconReader.GetBasicIcons(itemName, IconReader.IconSize.Small);
            else
                imgFolder.Source = IconReader.GetFolderIcon(IconReader.IconSize.Small, type);

            smallSP.Children.Add(imgFolder);

            TextBlock txtBlock = new TextBlock();
            txtBlock.Text = itemName;
            smallSP.Children.Add(txtBlock);

            item.Content = smallSP;
            item.Tag = tagName;

            item.Margin = new Thickness(Level * 18, 0, 0, 0);

            // -1 appends; any other value inserts at that position, which is how ancestor folders
            // are slotted below their parent.
            if (iIndex == -1)
                ExplorerTreeCombo.Items.Add(item);
            else
                ExplorerTreeCombo.Items.Insert(iIndex, item);
        }

        //File Type Combo changed
        void FileTypeCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The check skips the event raised while SetFileTypes clears the combo. An item whose
            // Tag (its pattern) is empty does not trigger a relist.
            if (FileTypeCombo.Items.Count != 0)
            {
                m_iFilterIndex = ((ComboBox)sender).SelectedIndex;

                if (((ComboBoxItem)FileTypeCombo.SelectedItem).Tag.ToString() != "")
                {
                    ShowDirectory(m_CurrentDir);
                }
            }    
        }

        //Fill File Type Combo
        private void SetFileTypes()
        {
            // The filter is pairs of "description|patterns", for example "Text
            // (*.txt)|*.txt|All|*.*", which splits into 4 parts and gives two items: Content "Text
            // (*.txt)" with Tag "*.txt", and "All" with "*.*".
            if (!String.IsNullOrEmpty(m_strFilter))
            {
                string[] strTypes = m_strFilter.Split(new char[] { '|' });
                // An odd number of parts leaves no pattern for the last description, so a warning
                // is shown and the existing combo items are kept.
                if (strTypes.Length % 2 != 0)
                {
                    NMessageBox.Show(Nokia.PCFramework.UI.Resources.FileDialog.IDS_TXT_INVALID_FILTER_STRING, Nokia.PCFramework.UI.Resources.FileDialog.IDS_TXT_ERROR, NMessageBoxButtons.OK, NMessageBoxIcon.IconWarning);
                    return;
                }
                else
                {
                    if (FileTypeCombo.Items.Count != 0)
                    {
                        FileTypeCombo.Items.Clear();
                    }

                    for (int i = 0; i < strTypes.Length; ++i)
                    {
                        ComboBoxItem item = new ComboBoxItem();
                        item.Content = strTypes[i];
                        // The pre-increment consumes the pattern part, so each loop pass reads one
                        // description/pattern pair.
                        item.Tag = strTypes[++i];
                        FileTypeCombo.Items.Add(item);
                    }
                }

                // Reselects the remembered index; after the constructor this raises
                // SelectionChanged, which relists the folder.
                FileTypeCombo.SelectedIndex = m_iFilterIndex;
                return;
            }

            // Reached only when the filter is null or empty.
            throw new UIFrameworkException(new Exception("FilterType String is Empty"));
        }

        //List View : Selected Index Changed
        private void listView1_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // Only real files are copied into the name box; selecting a folder leaves the typed
            // name alone.
            if (listView1.SelectedIndex != -1 && File.Exists(m_CurrentDir + "\\" + ((FileDialogItem)listView1.SelectedItem).ItemName))
            {
                //Changing the SelectedItem Text in FileNameCombo
                this.FileNameItem.Content = ((FileDialogItem)listView1.SelectedItem).ItemName;
                this.FileNameCombo.SelectedItem = this.FileNameItem;
            }
        }


        private void listView1_ItemActivate(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Only a double click navigates. The clicked EditBox's Value is appended to the
            // current folder, adding a separator only when the path does not already end with one.
            if (e.ClickCount == 2)
            {
                string currentPath = m_CurrentDir;

                switch (currentPath)
                {
                    case "Network": break;
                    // In the drive view the item's TagName holds the drive root such as "C:\",
                    // which replaces the pseudo-path.
                    case "Computer": currentPath = ((FileDialogItem)listView1.SelectedItem).TagName;
                        break;
                    default: if (currentPath.EndsWith("\\"))
                            currentPath += ((EditBox)sender).Value;
                        else
                            currentPath += "\\" + ((EditBox)sender).Value;
                        break;
                }

                // ShowDirectory opens a folder, or accepts the selection when the built path is an
                // existing file.
                ShowDirectory(currentPath);
            }
        }

        private void Cancel_Click(object o, RoutedEventArgs e)
        {
            if (m_bOpenFileDlg)
            {
                // The result is written to the static field of the wrapper matching the dialog
                // mode before the window closes.
                NOpenFileDialog.dlgResult = false;
            }
            else
            {
                NSaveFileDialog.dlgResult = false;
            }
            Close();

        }

        private void Open_Click(object o, RoutedEventArgs e)
        {
            if (listView1.SelectedItems.Count != 0)
            {
                // Routes through ShowDirectory so one button both enters a selected folder and
                // accepts a selected file.
                ShowDirectory(m_CurrentDir + "\\" + ((FileDialogItem)listView1.SelectedItem).ItemName);
            }
        }

        private void Desktop_Click(object o, RoutedEventArgs e)
        {
            ShowDirectory(m_strDesktopPath);
        }

        private void Documents_Click(object o, RoutedEventArgs e)
        {
            ShowDirectory(m_strDocumentsPath);
        }

        private void Computer_Click(object o, RoutedEventArgs e)
        {
            ShowDirectory("Computer");
        }

        private void Back_Click(object o, RoutedEventArgs e)
        {
            // The last history entry is the folder on screen, so it is dropped and the new last
            // entry is shown. ShowDirectory moves that entry to the end again, so for [A, B, C]
            // the history becomes [A, B] with B shown.
            if (m_FolderHistory.Count > 1)
            {
                m_FolderHistory.RemoveAt(m_FolderHistory.Count - 1);
                ShowDirectory(m_FolderHistory[m_FolderHistory.Count - 1]);
            }

            // With one entry left there is nothing earlier to go back to.
            if (m_FolderHistory.Count == 1)
            {
                BackButton.IsEnabled = false;
            }
        }

        private void Up_Click(object o, RoutedEventArgs e)
        {
            string strUpperDir = m_CurrentDir;
            int iCount = 0;

            // Trailing backslashes are stripped first. "C:\Users\Me\" becomes "C:\Users\Me", then
            // the cut below keeps everything up to and including the last backslash, giving
            // "C:\Users\".
            while (strUpperDir.LastIndexOf('\\') == strUpperDir.Length - 1)
            {
                strUpperDir = strUpperDir.Substring(0, (strUpperDir.Length - 1));
                ++iCount;
            }

            if (strUpperDir.LastIndexOf('\\') != -1)
            {
                strUpperDir = strUpperDir.Substring(0, strUpperDir.LastIndexOf('\\') + 1);
            }
            else
            {
                // A path with no backslash left is a bare drive such as "C:" (from "C:\") or a
                // pseudo-path. Drives go up to "Computer", and "Computer" or "Network" go up to
                // the desktop.
                if (strUpperDir == "Computer" || strUpperDir == "Network")
                {
                    strUpperDir = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                else
                    strUpperDir = "Computer";
            }

            ShowDirectory(strUpperDir);
        }

        private void New_Folder(object sender, RoutedEventArgs e)
        {
            if (m_CurrentDir != "Computer")
            {
                string str = "";

                // Uses the plain "New Folder" name when it is free; otherwise it tries " (2)", "
                // (3)" and so on until a name is unused. The watcher's Created event then makes
                // the folder appear in the list.
                if (!Directory.Exists(m_CurrentDir + "\\" + Nokia.PCFramework.UI.Resources.FileDialog.IDS_TXT_NEW_FOLDER))
                {
                    Directory.CreateDirectory(m_CurrentDir + "\\" + Nokia.PCFramework.UI.Resources.FileDialog.IDS_TXT_NEW_FOLDER);
                    return;
                }
                else
                {
                    for (int i = 2; ; ++i)
                    {
                        str = "\\" + Nokia.PCFramework.UI.Resources.FileDialog.IDS_TXT_NEW_FOLDER + " (" + i.ToString() + ")";
                        if (!Directory.Exists(m_CurrentDir + str))
                        {
                            Directory.CreateDirectory(m_CurrentDir + str);
                            break;
                        }
                    }
                }
            }
        }

        private void New_File(object o, RoutedEventArgs e)
        {
            if (m_CurrentDir != "Computer")
            {
                string str = "";

                if (!File.Exists(m_CurrentDir + "\\" + Nokia.PCFramework.UI.Resources.FileDialog.IDS_TXT_NEW_FILE))
                {
                    // File.Create returns an open stream, which is disposed at once so the empty
                    // file is not left locked.
                    File.Create(m_CurrentDir + "\\" + Nokia.PCFramework.UI.Resources.FileDialog.IDS_TXT_NEW_FILE).Dispose();
                    return;
                }
                else
                {
                    // Same numbering as for folders: the first free "name (n)" from n = 2 upward
                    // is created.
                    for (int i = 2; ; ++i)
                    {
                        str = "\\" + Nokia.PCFramework.UI.Resources.FileDialog.IDS_TXT_NEW_FILE + " (" + i.ToString() + ")";
                        if (!File.Exists(m_CurrentDir + str))
                        {
                            File.Create(m_CurrentDir + str).Dispose();
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Depth-first search of the visual tree that returns the first descendant of type T, or
        /// null when there is none.
        /// </summary>
        private T FindVisualChild<T>(DependencyObject obj) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                if (child != null && child is T)
                    return (T)child;
                else
                {
                    T childOfChild = FindVisualChild<T>(child);
                    if (childOfChild != null)
                        return childOfChild;
                }
            }
            return null;
        }

        private void View_Click(object o, RoutedEventArgs e)
        {
        }

        private void ExplorerTree_SelChanged(object o, SelectionChangedEventArgs e)
        {
            if (((ComboBox)o).SelectedIndex != -1)
            {
                // The selected entry's Tag is a real path or a pseudo-path. Reselecting the
                // current folder, which UpdateExplorerTree does, does not trigger a reload.
                string strPath = ((ComboBoxItem)((ComboBox)o).SelectedItem).Tag.ToString();

                if (strPath != m_CurrentDir)
                {
                    ShowDirectory(strPath);
                }
            }
        }

        //Show Current Directory
        private void ShowDirectory(string strPath)
        {
            switch (strPath)
            {
                case "Network":
                    {
                        break;
                    }

                case "Computer":
                    {
                        // The drive view watches nothing, since "Computer" is not a real folder.
                        m_CurrentDir = "Computer";

                        m_DirMonitor.EnableRaisingEvents = false;
                        UpdateExplorerTree();

                        // History keeps each location once: an existing entry is moved to the end.
                        // The back button is enabled once there are at least two entries.
                        if (m_FolderHistory == null)
                        {
                            m_FolderHistory = new StringCollection();
                            m_FolderHistory.Add(m_CurrentDir);
                        }
                        else
                        {
                            if (m_FolderHistory.Contains(m_CurrentDir))
                            {
                                m_FolderHistory.Remove(m_CurrentDir);
                            }
                            m_FolderHistory.Add(m_CurrentDir);

                            if (BackButton.IsEnabled == false && m_FolderHistory.Count > 1)
                            {
                                BackButton.IsEnabled = true;
                            }
                        }

                        m_itemCol.RemoveAll();

                        //Get All Drives
                        DriveInfo[] drives = DriveInfo.GetDrives();
                        foreach (DriveInfo drive in drives)
                        {
                            if (drive.IsReady == true)
                            {
                                string strDriveRoot = drive.Name.Remove(drive.Name.Length - 1);
                                    BitmapSource thumb = IconReader.GetBitmapFromResource(Nokia.PCFramework.UI.Properties.Resources._32_disk_drive_256);
                                    // Each ready drive becomes an item captioned like the look-in
                                    // combo, with the drive root as its tag so double-clicking
                                    // opens it.
                                    m_itemCol.AddCustomItem(drive.VolumeLabel + "(" + strDriveRoot + ")", Nokia.PCFramework.UI.Resources.FileDialog.IDS_TYPE_DRIVE, thumb, null, drive.Name, m_fileDialogCM);
                                
                            }
                        }

                        break;
                    }

                default:
                    {
                        if (Directory.Exists(strPath))
                        {
                            // A bare drive such as "C:" gets a trailing backslash, since without
                            // one .NET resolves it against that drive's current directory rather
                            // than its root.
                            if (!strPath.Contains("\\"))
                            {
                                strPath += "\\";
                            }

                            // The list is cleared before the listing is attempted, so on failure
                            // the recursive call below refills it.
                            m_itemCol.RemoveAll();
                            DirectoryInfo di = new DirectoryInfo(strPath);

                            try
                            {
                                //Get Folders in the current Dir
                                foreach (DirectoryInfo dis in di.GetDirectories())
                                {
                                    ImageSource SimpleIcon = IconReader.GetFolderIcon(IconReader.IconSize.Small, IconReader.FolderType.Closed);
                                    m_itemCol.AddFolderItem(dis, SimpleIcon, null, "", m_fileDialogCM);
                                }

                                //Get Item having specific extensions in current Dir
                                string strFilter = ((ComboBoxItem)FileTypeCombo.SelectedItem).Tag.ToString();
                                // Several patterns in one filter are separated by ';':
                                // "*.jpg;*.png" lists the .jpg files and then the .png files.
                                // Shortcut files with the .lnk extension are left out.
                                foreach (string str in strFilter.Split(new Char[] { ';' }))
                                {
                                    foreach (FileInfo fil in di.GetFiles(str))
                                    {
                                        if (fil.Extension != ".lnk")
                                        {
                                            m_itemCol.AddFileItem(fil, IconReader.GetFileIcon(fil.FullName, IconReader.IconSize.Small, false), null, "", m_fileDialogCM);
                                        }
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                // m_CurrentDir still holds the previously shown folder, so state
                                // is only changed after a listing has succeeded.
                                NMessageBox.Show(e.Message);
                                // After a listing failure the dialog reloads the directory it was
                                // already showing. m_CurrentDir has not been changed yet at this
                                // point, so the previous folder is restored; when that folder is
                                // the one that failed, it is not reloaded again.
                                if (strPath != m_CurrentDir)
                                {
                                    ShowDirectory(m_CurrentDir);
                                }
                                return;
                            }

                            // From here the new folder is committed: the watcher is repointed, the
                            // look-in combo is synced and the path is moved to the end of the
                            // history.
                            m_CurrentDir = strPath;

                            m_DirMonitor.Path = m_CurrentDir;
                            m_DirMonitor.EnableRaisingEvents = true;

                            UpdateExplorerTree();

                            if (m_FolderHistory == null)
                            {
                                m_FolderHistory = new StringCollection();
                                m_FolderHistory.Add(m_CurrentDir);
                            }
                            else
                            {
                                if (m_FolderHistory.Contains(m_CurrentDir))
                                {
                                    m_FolderHistory.Remove(m_CurrentDir);
                                }
                                m_FolderHistory.Add(m_CurrentDir);

                                if (BackButton.IsEnabled == false && m_FolderHistory.Count > 1)
                                {
                                    BackButton.IsEnabled = true;
                                }
                            }
                        }
                        else if (listView1.SelectedItems.Count != 0 && File.Exists(strPath))
                        {
                            // The folder part of the given file's path is combined with each
                            // selected non-folder item, so every selected file is recorded, not
                            // only the one passed in.
                            string SelPath = strPath.Substring(0, strPath.LastIndexOf('\\'));

                            foreach (FileDialogItem item in listView1.SelectedItems)
                            {
                                if (item.ItemType != Nokia.PCFramework.UI.Resources.FileDialog.IDS_TYPE_FILE_FOLDER)
                                {
                                    m_strFileNames.Add(SelPath + "\\" + item.ItemName);
                                }
                            }

                            if (m_bOpenFileDlg)
                            {
                                NOpenFileDialog.dlgResult = true;
                            }
                            else
                            {
                                NSaveFileDialog.dlgResult = true;
                            }
                            // The recorded names are read afterwards through FileNames and
                            // FileName.
                            Close();
                        }

                        break;
                    }
            }
        }

        //Update Explorer Tree
        private void UpdateExplorerTree()
        {
            // Entries added for the previous folder are removed first, so only one ancestor chain
            // is ever inserted into the combo.
            if (m_bIsTreePopulated == true)
            {
                ClearExplorerTree();
            }

            bool bFoundInTree = false;

            foreach (ComboBoxItem item in ExplorerTreeCombo.Items)
            {
                // Matching ignores case and allows for a trailing backslash, so the tag "C:\Data"
                // matches the current folder "C:\Data\".
                if (item.Tag.ToString().ToLower() == m_CurrentDir.ToLower() || (item.Tag.ToString().ToLower() + "\\") == m_CurrentDir.ToLower())
                {
                    ExplorerTreeCombo.SelectedItem = item;
                    bFoundInTree = true;
                    break;
                }
            }

            if (bFoundInTree == false)
            {
                // A folder not already listed is inserted with its missing ancestors under the
                // nearest listed one.
                AddItemToExplorer(m_CurrentDir);
            }
        }

        private void AddItemToExplorer(string strTag)
        {
            int iComboSelectionIndex = 0;
            bool bFoundInTree = false;
            int iCount = 0;

            //Remove '\\' to find position of item to add
            while (strTag.LastIndexOf('\\') == strTag.Length - 1)
            {
                strTag = strTag.Substring(0, (strTag.Length - 1));
                ++iCount;
            }

            int index = strTag.LastIndexOf('\\');
            // A bare drive that is not in the tree, such as one made ready after the tree was
            // built, has no backslash left; its entry goes below "Computer".
            string strTempTag = index < 0 ? "Computer" : strTag.Substring(0, index);

            //Adding the item to list for clearing it during the next selection change
            m_explorerAddList.Add(strTag);

            foreach (ComboBoxItem item in ExplorerTreeCombo.Items)
            {
                // The parent matches with or without a trailing backslash either way, so "C:"
                // matches the drive entry tagged "C:\".
                if (item.Tag.ToString().ToLower() == strTempTag.ToLower() || (item.Tag.ToString().ToLower() + "\\") == strTempTag.ToLower() || (strTempTag.ToLower() + "\\") == item.Tag.ToString().ToLower())
                {
                    iComboSelectionIndex = ExplorerTreeCombo.Items.IndexOf(item);
                    bFoundInTree = true;

                    // Each path is inserted directly below the parent, so later inserts push
                    // earlier ones down. j counts down, giving deeper folders a larger indent.
                    // Example: for "C:\Users\Me\Docs" under the "C:\" entry at index 5 (margin 36,
                    // level 2), Docs is inserted at level 5, then Me at level 4, then Users at
                    // level 3, ending as C:\, Users, Me, Docs, with index 5 + 3 = 8 selected.
                    for (int i = 0, j = m_explorerAddList.Count; i <= m_explorerAddList.Count - 1; ++i, --j)
                    {
                        CreateExplorerTreeItem(m_explorerAddList[i].Substring(m_explorerAddList[i].LastIndexOf('\\') + 1), item.Margin.Left / 18 + j, m_explorerAddList[i], iComboSelectionIndex + 1);
                    }
                    ExplorerTreeCombo.SelectedIndex = (iComboSelectionIndex + m_explorerAddList.Count);
                    m_bIsTreePopulated = true;
                    break;
                }
            }

            if (bFoundInTree == false)
            {
                // When the parent is also missing, the search climbs one level and the list keeps
                // growing until a listed ancestor is found.
                AddItemToExplorer(strTempTag);
            }
        }

        private void ClearExplorerTree()
        {
            // The selection is cleared first, so removing the selected entry does not leave a
            // stale selection.
            ExplorerTreeCombo.SelectedIndex = -1;

            for (int i = 0; i < ExplorerTreeCombo.Items.Count; ++i)
            {
                if (m_explorerAddList.Contains(((ComboBoxItem)ExplorerTreeCombo.Items[i]).Tag.ToString()))
                {
                    ExplorerTreeCombo.Items.RemoveAt(i);
                    // Stepping the index back after RemoveAt stops the entry that moved into this
                    // slot from being skipped.
                    --i;
                }
            }

            m_bIsTreePopulated = false;
            m_explorerAddList.Clear();
        }

        private GridViewColumnHeader m_lastHeaderClicked = null;
        private ListSortDirection m_lastDirection = ListSortDirection.Ascending;
        private void GridViewColumnHeaderClickedHandler(object sender, RoutedEventArgs e)
        {

            GridViewColumnHeader headerClicked = e.OriginalSource as GridViewColumnHeader;
            if (headerClicked != null)
            {
                ListSortDirection direction;
                // The direction flips on every header click, whichever column was clicked last.
                if (m_lastDirection == ListSortDirection.Ascending)
                {
                    direction = ListSortDirection.Descending;
                }
                else
                {
                    direction = ListSortDirection.Ascending;
                }
                string header = headerClicked.Column.Header as string;
                Sort(header, direction);

                m_lastHeaderClicked = headerClicked;
                m_lastDirection = direction;
            }

        }
        private void Sort(string sortBy, ListSortDirection direction)
        {
            // Earlier sort keys are cleared, so only the clicked column's keys apply.
            listView1.Items.SortDescriptions.Clear();

            if (sortBy == Nokia.PCFramework.UI.Resources.FileDialog.IDS_COLUMN_NAME)
            {
                // Type is the primary key and the clicked column the secondary one, so folders and
                // files stay grouped. Both keys use the same direction, so a descending sort also
                // reverses the group order.
                SortDescription sdName = new SortDescription("ItemName", direction);
                SortDescription sdType = new SortDescription("ItemType", direction);
                
                listView1.Items.SortDescriptions.Add(sdType);
                listView1.Items.SortDescriptions.Add(sdName);

            }
            else if (sortBy == Nokia.PCFramework.UI.Resources.FileDialog.IDS_COLUMN_TYPE)
            {
                SortDescription sdType = new SortDescription("ItemType", direction);
                    listView1.Items.SortDescriptions.Add(sdType);
            }
            else if (sortBy == Nokia.PCFramework.UI.Resources.FileDialog.IDS_COLUMN_DATE_MODIFIED)
            {
                SortDescription sdModifiedDate = new SortDescription("DateModified", direction);
                SortDescription sdType = new SortDescription("ItemType", direction);

                listView1.Items.SortDescriptions.Add(sdType);
                listView1.Items.SortDescriptions.Add(sdModifiedDate);
                
            }
            else if (sortBy == Nokia.PCFramework.UI.Resources.FileDialog.IDS_COLUMN_SIZE)
            {
                // Sorts by the ItemSizeInt property, not the displayed size text.
                SortDescription sdSize = new SortDescription("ItemSizeInt", direction);
                SortDescription sdType = new SortDescription("ItemType", direction);
                listView1.Items.SortDescriptions.Add(sdType);
                listView1.Items.SortDescriptions.Add(sdSize);
            }

        }

        private void FileNameCombo_KeyUp(object sender, KeyEventArgs e)
        {
            // Selects the list item whose name exactly equals the typed text, case-sensitively.
            // With no match the index stays -1 and the selection is cleared. IndexOf uses the list
            // view's sorted order, not the collection order.
            int matchIndex = -1;
            foreach (FileDialogItem item in m_itemCol)
            {
                if (item.ItemName == this.FileNameCombo.Text)
                {
                    matchIndex = listView1.Items.IndexOf(item);
                    break;
                }
            }

            this.listView1.SelectedIndex = matchIndex;
        }
        #endregion
    }
}
