/*
 * Save-file dialog wrapper around an internal FileDialog window. Filter, directory, name, index
 * and title pass through to that window. ShowDialog returns a static result shared across
 * instances. OpenFile creates or truncates the chosen file and hands back a read/write stream.
 */
using System;
using System.Security.Permissions;
using System.IO;
using System.Windows;

namespace Nokia.PCFramework.UI.Windows
{
    public class NSaveFileDialog
    {
        FileDialog objFileDialog;
        /// <summary>
        /// Shared by all instances and null until assembly code sets it; ShowDialog returns
        /// whatever it holds at that moment.
        /// </summary>
        internal static bool? dlgResult = null;
        public string Filter
        {
            get { return objFileDialog.Filter; }
            set { objFileDialog.Filter = value; }
        }
        public string InitialDirectory
        {
            get { return objFileDialog.InitialDirectory; }
            set { objFileDialog.InitialDirectory = value; }
        }

        public string FileName
        {
            get { return objFileDialog.FileName; }
            set { objFileDialog.FileName = value; }
        }
        public int FilterIndex
        {
            get { return objFileDialog.FilterIndex; }
            set { objFileDialog.FilterIndex = value; }
        }

        public bool AddExtension
        {
            get { return false; }
            set { }
        }
        public bool CheckFileExists
        {
            get { return false; }
            set { }
        }
        public bool CheckPathExists
        {
            get { return false; }
            set { }
        }
        public string DefaultExtension
        {
            get { return ""; }
            set { }
        }
        public bool RestoreDirectory
        {
            get { return false; }
            set { }
        }
        public string Title
        {
            get { return objFileDialog.Title; }
            set { objFileDialog.Title = value; }
        }
        public bool ValidateNames
        {
            get { return false; }
            set { }
        }

        public NSaveFileDialog()
        {
            objFileDialog = new FileDialog(false);
            
        }
         
        public bool? ShowDialog()
        {
             objFileDialog.ShowDialog();
            return dlgResult;
        }

        public bool? ShowDialog(Window owner)
        {
            objFileDialog.Owner = owner;
            objFileDialog.ShowDialog();
            return dlgResult;
        }
        public Stream OpenFile()
        {
            string filePath = this.FileName;

            // Checking for an empty FileName first means OpenFile gives a clear error instead of a
            // FileStream failure on an empty path.
            if (String.IsNullOrEmpty(filePath))
                throw new UIFrameworkException(new ArgumentNullException("FileName is Empty"));

            Stream selectedStream = null;
            // This asserts full file access for just this path, so the FileStream creation is not
            // blocked by a code-access demand from callers further up the stack.
            FileIOPermission filePermCheck = new FileIOPermission(FileIOPermissionAccess.AllAccess, filePath);
            filePermCheck.Assert();
            try
            {
                // FileMode.Create overwrites an existing file and creates a missing one;
                // exceptions from FileStream are not wrapped.
                selectedStream = new FileStream(filePath, System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite);
            }
            finally
            {

                // Being in finally, the assert is reverted even when the FileStream constructor
                // throws.
                System.Security.CodeAccessPermission.RevertAssert();
            }


            // The caller owns the returned stream and must dispose it.
            return selectedStream;
        }

    }

}
