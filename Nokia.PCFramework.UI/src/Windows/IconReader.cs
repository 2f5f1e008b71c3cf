/*
 * Turns icons into frozen WPF images for the file dialog. Bitmaps from the resources are
 * re-encoded as PNG and decoded again. Shell icons are fetched with SHGetFileInfo and copied out
 * of their icon handle. GetFolderIcon and GetFileIcon choose the flags and file attribute and pass
 * them with a path to GetShellIcon, which adds the icon and size flags, copies the icon and
 * destroys the handle. GetBasicIcons matches a label against the look-in names and otherwise falls
 * back to the closed folder icon.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Nokia.PCFramework.UI.Windows
{
    /// <summary>
    /// Icons for the file dialog: the shell's file and folder icons (SHGetFileInfo) and the
    /// dialog's own bitmaps.
    /// </summary>
    public static class IconReader
    {
        public enum IconSize
        {
            Small,
            Large
        }

        public enum FolderType
        {
            Open,
            Closed
        }

        /// <summary>
        /// OnLoad makes EndInit decode the whole stream at once, so the image still works after the
        /// using block disposes the stream. Freeze makes it usable from any thread.
        /// </summary>
        public static BitmapSource GetBitmapFromResource(System.Drawing.Bitmap bitmap)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                // Save leaves the position at the end, and without this rewind BitmapImage would
                // find nothing to read.
                stream.Position = 0;
                BitmapImage image = new BitmapImage();
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = stream;
                image.EndInit();
                image.Freeze();
                return image;
            }
        }

        public static ImageSource GetFolderIcon(IconSize size, FolderType folderType)
        {
            // With SHGFI_USEFILEATTRIBUTES the shell takes the attribute passed in rather than
            // looking at the disk, and SHGFI_OPENICON asks for the open-folder picture.
            uint flags = SHGFI_USEFILEATTRIBUTES | (folderType == FolderType.Open ? SHGFI_OPENICON : 0);
            // The system folder path only serves as a directory name, and the directory attribute
            // decides which icon comes back.
            return GetShellIcon(Environment.GetFolderPath(Environment.SpecialFolder.System), FILE_ATTRIBUTE_DIRECTORY, flags, size);
        }

        public static ImageSource GetFileIcon(string name, IconSize size, bool linkOverlay)
        {
            uint flags = SHGFI_USEFILEATTRIBUTES | (linkOverlay ? SHGFI_LINKOVERLAY : 0);
            // The shell picks the icon from the name's extension with the normal-file attribute,
            // so the file need not exist.
            return GetShellIcon(name, FILE_ATTRIBUTE_NORMAL, flags, size);
        }

        /// <summary>
        /// Icons of the places in the look-in list; the name is the place's label.
        /// </summary>
        public static ImageSource GetBasicIcons(string name, IconSize size)
        {
            // These are exact, case-sensitive matches with the dialog's resource strings. The
            // three resource bitmaps come at their own size whatever size is asked for.
            if (name == Nokia.PCFramework.UI.Resources.FileDialog.IDS_LOOKIN_COMBO_DESKTOP)
                return GetBitmapFromResource(Nokia.PCFramework.UI.Properties.Resources.desktop);
            if (name == Nokia.PCFramework.UI.Resources.FileDialog.IDS_LOOKIN_COMBO_DOCUMENTS)
                return GetBitmapFromResource(Nokia.PCFramework.UI.Properties.Resources.documents);
            if (name == Nokia.PCFramework.UI.Resources.FileDialog.IDS_LOOKIN_COMBO_COMPUTER)
                return GetBitmapFromResource(Nokia.PCFramework.UI.Properties.Resources.computer);
            return GetFolderIcon(size, FolderType.Closed);
        }

        private static ImageSource GetShellIcon(string path, uint attributes, uint flags, IconSize size)
        {
            SHFILEINFO info = new SHFILEINFO();
            // SHGFI_LARGEICON is 0, so Large adds nothing and Small sets bit 0x1.
            flags |= SHGFI_ICON | (size == IconSize.Small ? SHGFI_SMALLICON : SHGFI_LARGEICON);
            // Returns null when the call fails or yields no icon handle. Marshal.SizeOf gives the
            // marshalled size, including both fixed string buffers.
            if (SHGetFileInfo(path, attributes, ref info, (uint)Marshal.SizeOf(info), flags) == IntPtr.Zero || info.hIcon == IntPtr.Zero)
                return null;
            try
            {
                // Copies the pixels, so the handle can be destroyed afterwards.
                BitmapSource source = Imaging.CreateBitmapSourceFromHIcon(info.hIcon, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                source.Freeze();
                return source;
            }
            finally
            {
                // The icon handle from SHGFI_ICON belongs to the caller, and the finally block
                // releases it even when the conversion throws.
                DestroyIcon(info.hIcon);
            }
        }

        private const uint SHGFI_ICON = 0x100;
        private const uint SHGFI_LARGEICON = 0x0;
        private const uint SHGFI_SMALLICON = 0x1;
        private const uint SHGFI_OPENICON = 0x2;
        private const uint SHGFI_LINKOVERLAY = 0x8000;
        private const uint SHGFI_USEFILEATTRIBUTES = 0x10;
        private const uint FILE_ATTRIBUTE_DIRECTORY = 0x10;
        private const uint FILE_ATTRIBUTE_NORMAL = 0x80;

        /// <summary>
        /// The Unicode layout with 260- and 80-character buffers matches the wide SHFILEINFO that
        /// the Unicode DllImport calls.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct SHFILEINFO
        {
            public IntPtr hIcon;
            public int iIcon;
            public uint dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbFileInfo, uint uFlags);

        [DllImport("user32.dll")]
        private static extern bool DestroyIcon(IntPtr hIcon);
    }
}
