/*
 * Holds one named entry in a tree for an import summary: each item carries a display name and a
 * list of child items of the same type, and both can be read or replaced.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Nokia.NokiaPhotos.Dialogs
{
    public class NPImportSummaryDialogItem
    {
        private string _name;
        private List<NPImportSummaryDialogItem> _subitems;

        public NPImportSummaryDialogItem(string name)
        {
            _name = name;
            // Starts with an empty list, so SubItems is not null until a caller assigns null.
            _subitems = new List<NPImportSummaryDialogItem>();
           
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public List<NPImportSummaryDialogItem> SubItems
        {
            get { return _subitems; }
            set { _subitems = value; }
        }
    }
}
