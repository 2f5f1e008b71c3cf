/*
 * Code-behind for a dialog that shows import results as a tree of group headings with file entries
 * under them, bound through Items. The groups come either from a list of ImportItem records,
 * grouped by status and counted, or from a text report in which indentation marks the entries. The
 * delete-originals check box binds to DeleteOriginals, and ShowDeleteCheckBox controls whether it
 * is shown. Tooltips over entries that are file URIs show an image preview.
 */
using Nokia.NokiaPhotos.Controllers;
using Nokia.NokiaPhotos.DataStoreLib;
using Nokia.NokiaPhotos.NPResources;
using System;
using System.Windows;
using System.Collections.Generic;

namespace Nokia.NokiaPhotos.Dialogs
{
    /// <summary>
    /// Interaction logic for NPImportSummaryDialog.xaml
    /// </summary>
    public partial class NPImportSummaryDialog : NPDialogBase
    {
        #region Fields

        private List<NPImportSummaryDialogItem> _items = null;
        private bool _deleteOriginals = false;
        private Visibility _showDeleteCheckBox = Visibility.Hidden;

        #endregion Fields 

        #region Constructors

        public NPImportSummaryDialog()
        {
            InitializeComponent();
            // Both controls bind to this dialog, so their bindings resolve against Items,
            // DeleteOriginals and ShowDeleteCheckBox.
            treeCtrl.DataContext = this;
            checkBoxDelete.DataContext = this;
            _items = new List<NPImportSummaryDialogItem>();
        }

        #endregion Constructors 

        #region Methods

        // Public Methods

        public void PopulateItemsFromList(List<ImportItem> lst)
        {
            // Holds the list's monitor while enumerating. This only excludes other code that also
            // locks the same list.
            lock (lst)
            {
                NPImportSummaryDialogItem duplicates = new NPImportSummaryDialogItem("");
                NPImportSummaryDialogItem failedItems = new NPImportSummaryDialogItem("");
                NPImportSummaryDialogItem importCount = new NPImportSummaryDialogItem("");

                int nDup = 0;
                int nFailed = 0;
                int nImported = 0;

                // Items with any status other than Duplicate, Failed or Imported are not counted
                // or listed.
                foreach (ImportItem importItem in lst)
                {
                    switch (importItem.ItemStatus)
                    {
                        case ENPImportItemStatus.Duplicate:
                            nDup++;
                            duplicates.SubItems.Add(new NPImportSummaryDialogItem(importItem.OriginalUrl));
                            break;

                        case ENPImportItemStatus.Failed:
                            nFailed++;
                            failedItems.SubItems.Add(new NPImportSummaryDialogItem(importItem.OriginalUrl));
                            break;

                        case ENPImportItemStatus.Imported:
                            nImported++;
                            importCount.SubItems.Add(new NPImportSummaryDialogItem(importItem.OriginalUrl));
                            break;
                    }
                }


                string key = NPResourceUtilities.GetUIString("IDS_IMPORT_DUPLICATE_LABEL");
                // The placeholder is turned into "{0:n0}" so counts get the user culture's group
                // separators, for example 1234 shown as "1,234" in English (US).
                key = key.Replace("{0}", "{0:n0}");
                duplicates.Name = string.Format(NPUIGlobals.UserCultureInfo, key, nDup);



                key = NPResourceUtilities.GetUIString("IDS_IMPORT_OLD_DB_REPORT_FAILED_ITEMS");
                key = key.Replace("{0}", "{0:n0}");
                failedItems.Name = string.Format(NPUIGlobals.UserCultureInfo, key, nFailed);


                key = NPResourceUtilities.GetUIString("IDS_IMPORT_SUCCESS_LABEL");
                key = key.Replace("{0}", "{0:n0}");
                importCount.Name = string.Format(NPUIGlobals.UserCultureInfo, key, nImported);

                // Groups are always added in this order, imported, failed and then duplicates,
                // even when a count is zero.
                Items.Add(importCount);
                Items.Add(failedItems);
                Items.Add(duplicates);
            }
        }

        /// <summary>
        /// The first line becomes the first group heading. Lines starting with two spaces become
        /// trimmed entries of the current group, and any other line closes that group and starts a
        /// new one. "Failed\n  a.jpg\nDuplicates\n  c.jpg" gives Failed with a.jpg and Duplicates
        /// with c.jpg.
        /// </summary>
        public void PopulateItemsFromString(string str)
        {
            string[] lines;

            lines = str.Split( new char[] { '\n' } );

            if (lines.Length <= 0)
            {
                return;
            }

            NPImportSummaryDialogItem currentGroup = new NPImportSummaryDialogItem(lines[0]);
            // Removing the first line and every leading newline after it stops the heading, and
            // any blank lines right below it, from being read again as entries.
            str = str.Remove(0, lines[0].Length);
            str = str.TrimStart(new char[] { '\n' });
            lines = str.Split( new char[] { '\n' } );

            foreach (string line in lines)
            {
                if (line.StartsWith("  "))
                {
                    currentGroup.SubItems.Add(new NPImportSummaryDialogItem(line.TrimStart()));
                }
                else
                {
                    Items.Add(currentGroup);
                    currentGroup = new NPImportSummaryDialogItem(line);
                }
            }

            // The last group has no following heading to close it, so it is added here.
            Items.Add(currentGroup);
        }


        // Private Methods

        private void OnClose(object sender, RoutedEventArgs e)
        {
            this.Close();
        }


        /// <summary>
        /// The TextBlock's text is parsed as a URI. For a file URI the tooltip becomes an image of
        /// at most 200 by 200 inside a Viewbox, placed at the mouse and styled with img_tooltip.
        /// </summary>
        void OnOpenToolTip(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Uri aUri;
                System.Windows.Controls.ToolTip toolTip = sender as System.Windows.Controls.ToolTip;

                aUri = new System.Uri((toolTip.PlacementTarget as System.Windows.Controls.TextBlock).Text);

                if (aUri != null && aUri.IsFile)
                {
                    System.Windows.Controls.Viewbox viewbox = new System.Windows.Controls.Viewbox();
                    System.Windows.Controls.Image image = new System.Windows.Controls.Image();

                    image.MaxWidth = 200.0;
                    image.MaxHeight = 200.0;
                    image.Source = new System.Windows.Media.Imaging.BitmapImage(aUri);

                    viewbox.Child = image;
                    toolTip.Placement = System.Windows.Controls.Primitives.PlacementMode.Mouse;
                    toolTip.Content = viewbox;
                    toolTip.Style = this.FindResource("img_tooltip") as System.Windows.Style;
                }
            }
            catch (Exception)
            {
                (sender as System.Windows.Controls.ToolTip).Content = (((sender as System.Windows.Controls.ToolTip).PlacementTarget as System.Windows.Controls.TextBlock).Text);
            }
        }

        #endregion Methods 

        #region Properties

        public bool DeleteOriginals
        {
            get { return _deleteOriginals; }
            set { _deleteOriginals = value; }
        }

        public List<NPImportSummaryDialogItem> Items
        {
            get { return _items; }
            set { _items = value; }
        }

        public Visibility ShowDeleteCheckBox
        {
            get { return _showDeleteCheckBox; }
            // The binding read the value once when the DataContext was set in the constructor,
            // before the caller sets this, so the box is shown or hidden here.
            set { _showDeleteCheckBox = value; checkBoxDelete.Visibility = value; }
        }

        #endregion Properties 
    }
}
