/*
 * Shows a lazily filled folder tree rooted at a "Computer" item and keeps SelectedFolder in step
 * with the tree selection. Each folder item carries its full path in Tag and starts with a null
 * placeholder child; expanding it, CreateNewFolder or SelectPath calls Fill, which swaps the
 * placeholder for the visible subfolders once. Setting SelectedFolder walks the tree with
 * SelectPath, expanding and filling each level, and the resulting selection change feeds back
 * through UpdateSelectedFolder. A double-click on a folder other than the root refreshes
 * SelectedFolder and raises FolderOpenedEvent.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Nokia.PCFramework.UI.Controls
{
    /// <summary>
    /// Folder tree for the folder browser: "Computer" at the root, the ready drives under it and
    /// their folders filled in on expansion. SelectedFolder is "Computer" while the root (or
    /// nothing) is selected. Double-clicking a folder raises FolderOpenedEvent.
    /// </summary>
    public class NExplorerControl : UserControl
    {
        public delegate void FolderOpenedEventHandler();

        public event FolderOpenedEventHandler FolderOpenedEvent;

        private const string ComputerFolder = "Computer";
        private readonly TreeView _tree = new TreeView();
        /// <summary>
        /// Root item; its Tag is the same "Computer" text, so UpdateSelectedFolder maps a selected
        /// root to ComputerFolder without a special case.
        /// </summary>
        private readonly TreeViewItem _computer;
        /// <summary>
        /// Starts as ComputerFolder and is never set to null or empty here: the setter maps both to
        /// ComputerFolder.
        /// </summary>
        private string _selectedFolder = ComputerFolder;

        public NExplorerControl()
        {
            _computer = new TreeViewItem { Header = ComputerFolder, Tag = ComputerFolder };
            // Drives that are not ready, such as an optical drive with no disc, are left out; each
            // ready drive's Tag is its root name, such as "C:\".
            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                if (drive.IsReady)
                    _computer.Items.Add(CreateItem(drive.Name, drive.Name));
            }
            _computer.IsExpanded = true;
            _tree.Items.Add(_computer);
            // Every selection change, including those made by SelectPath, rewrites _selectedFolder
            // from the selected item's Tag.
            _tree.SelectedItemChanged += delegate { UpdateSelectedFolder(); };
            _tree.MouseDoubleClick += Tree_MouseDoubleClick;
            Content = _tree;
        }

        public string SelectedFolder
        {
            get { return _selectedFolder; }
            set
            {
                // SelectPath then selects an item; if that changes the selection, the handler
                // replaces the stored text with the item's Tag, so "C:\Missing" ends up as "C:\",
                // the deepest item that exists.
                _selectedFolder = string.IsNullOrEmpty(value) ? ComputerFolder : value;
                SelectPath(_selectedFolder);
            }
        }

        /// <summary>
        /// Takes SelectedFolder from the item selected in the tree.
        /// </summary>
        public void UpdateSelectedFolder()
        {
            TreeViewItem item = _tree.SelectedItem as TreeViewItem;
            // With nothing selected the value falls back to ComputerFolder.
            _selectedFolder = item == null ? ComputerFolder : (string)item.Tag;
        }

        /// <summary>
        /// Creates "New Folder" (or "New Folder (n)") in the selected folder and selects it.
        /// </summary>
        public void CreateNewFolder()
        {
            TreeViewItem parent = _tree.SelectedItem as TreeViewItem;
            // Nothing is created under the root or without a selection, as neither has a directory
            // path.
            if (parent == null || parent == _computer)
                return;
            string path = Path.Combine((string)parent.Tag, "New Folder");
            // Picks the first free name: with "New Folder" and "New Folder (2)" present, the loop
            // tries (2), then (3), and creates "New Folder (3)". If creation fails, the exception
            // reaches the caller.
            for (int i = 2; Directory.Exists(path); i++)
                path = Path.Combine((string)parent.Tag, "New Folder (" + i + ")");
            Directory.CreateDirectory(path);
            TreeViewItem item = CreateItem(Path.GetFileName(path), path);
            // Fill must run before the Add: it only replaces a lone null placeholder, so once a
            // second child is added the placeholder would never be removed.
            Fill(parent);
            parent.Items.Add(item);
            parent.IsExpanded = true;
            // Selecting the new item raises SelectedItemChanged, so SelectedFolder becomes the new
            // path.
            item.IsSelected = true;
        }

        private TreeViewItem CreateItem(string header, string path)
        {
            TreeViewItem item = new TreeViewItem { Header = header, Tag = path };
            // A placeholder child shows the expander until the folders are read.
            item.Items.Add(null);
            item.Expanded += delegate(object sender, RoutedEventArgs e)
            {
                // Expanded is a routed event that bubbles up from nested items; comparing with
                // OriginalSource fills only the item that was actually expanded.
                if (sender == e.OriginalSource)
                    Fill((TreeViewItem)sender);
            };
            return item;
        }

        private void Fill(TreeViewItem item)
        {
            // Runs only on an unread item, recognised by its single null placeholder; later calls,
            // including after a failed read that left no children, do nothing.
            if (item.Items.Count != 1 || item.Items[0] != null)
                return;
            item.Items.Clear();
            try
            {
                foreach (DirectoryInfo dir in new DirectoryInfo((string)item.Tag).GetDirectories())
                {
                    if ((dir.Attributes & FileAttributes.Hidden) == 0)
                        item.Items.Add(CreateItem(dir.Name, dir.FullName));
                }
            }
            catch (Exception)
            {
                // Folders that cannot be read show no children.
            }
        }

        private void SelectPath(string path)
        {
            TreeViewItem current = _computer;
            if (path != ComputerFolder)
            {
                // Chooses the drive whose root starts the path, ignoring case, so "d:\Music"
                // matches "D:\". If none matches, current stays the root and the root is selected.
                foreach (TreeViewItem child in _computer.Items)
                {
                    if (path.StartsWith((string)child.Tag, StringComparison.OrdinalIgnoreCase))
                        current = child;
                }
                // Descends one level per pass until the item's path equals the target, comparing
                // with trailing slashes trimmed so "C:\" and "C:" count as equal.
                while (current != _computer && !string.Equals(((string)current.Tag).TrimEnd('\\', '/'), path.TrimEnd('\\', '/'), StringComparison.OrdinalIgnoreCase))
                {
                    Fill(current);
                    current.IsExpanded = true;
                    TreeViewItem next = null;
                    foreach (object o in current.Items)
                    {
                        TreeViewItem child = o as TreeViewItem;
                        string tag = child == null ? null : ((string)child.Tag).TrimEnd('\\', '/');
                        // A child counts only if its path is the whole target or is followed by a
                        // separator, so "C:\Music" does not lead into "C:\Musical".
                        if (tag != null && path.StartsWith(tag, StringComparison.OrdinalIgnoreCase)
                            && (path.Length == tag.Length || path[tag.Length] == '\\' || path[tag.Length] == '/'))
                            next = child;
                    }
                    // No matching child (folder missing, hidden or unreadable): stop and select
                    // the deepest item reached.
                    if (next == null)
                        break;
                    current = next;
                }
            }
            current.IsSelected = true;
        }

        private void Tree_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            TreeViewItem item = _tree.SelectedItem as TreeViewItem;
            // Ignores double-clicks on the root and when no handler is attached; SelectedFolder is
            // refreshed first so handlers read the clicked folder.
            if (item != null && item != _computer && FolderOpenedEvent != null)
            {
                UpdateSelectedFolder();
                FolderOpenedEvent();
            }
        }
    }
}
