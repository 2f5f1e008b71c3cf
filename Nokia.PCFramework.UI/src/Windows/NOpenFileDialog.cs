using System.Windows;

namespace Nokia.PCFramework.UI.Windows
{
    /// <summary>
    /// Wraps the library's own FileDialog window in an open-file style API; the result is the
    /// static dlgResult that the window sets.
    /// </summary>
    public class NOpenFileDialog
    {
        FileDialog objFileDialog;
        internal static bool? dlgResult = null;

        public NOpenFileDialog()
        {
            objFileDialog = new FileDialog(true);
        }

        public string Filter
        {
            get { return objFileDialog.Filter; }
            set { objFileDialog.Filter = value; }
        }

        public string FileName
        {
            get { return objFileDialog.FileName; }
        }

        public bool? ShowDialog(Window owner)
        {
            dlgResult = null;
            objFileDialog.Owner = owner;
            objFileDialog.ShowDialog();
            return dlgResult;
        }
    }
}
