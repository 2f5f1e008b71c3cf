// Stand-in for what the MPlatform data store server reads from a local file when it is added
// (see DataStoreEngine.cs): the MIME type from the file's extension, the schema type, title, size,
// file times, the EXIF date taken of a JPEG and the pixel size of a picture.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Nokia.MPlatform.MItems;

namespace MDataStoreEngine
{
    public static class FileMetadata
    {
        /// <summary>The MIME type of each file extension the store knows.</summary>
        public static readonly Dictionary<string, string> MimeTypes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { ".jpg", "image/jpeg" }, { ".jpeg", "image/jpeg" }, { ".png", "image/png" }, { ".gif", "image/gif" },
            { ".bmp", "image/bmp" }, { ".mp4", "video/mp4" }, { ".3gp", "video/3gpp" }, { ".avi", "video/avi" },
            { ".mp3", "audio/mpeg" }, { ".aac", "audio/aac" }, { ".txt", "text/plain" },
            // the other files the photo program imports (NPFileImportController)
            { ".jif", "image/jpeg" }, { ".tif", "image/tiff" }, { ".tiff", "image/tiff" }, { ".3gpp", "video/3gpp" },
            { ".wmv", "video/x-ms-wmv" }, { ".mpg", "video/mpeg" }, { ".mpeg", "video/mpeg" }, { ".mpe", "video/mpeg" },
            { ".amr", "audio/amr" },
        };

        public static string MimeOf(string file)
        {
            string mime;
            return MimeTypes.TryGetValue(Path.GetExtension(file), out mime) ? mime : "application/octet-stream";
        }

        /// <summary>Image, Video or Audio by the MIME type, else File.</summary>
        public static string SchemaOf(string mime)
        {
            if (mime.StartsWith("image/")) return "Image";
            if (mime.StartsWith("video/")) return "Video";
            if (mime.StartsWith("audio/")) return "Audio";
            return "File";
        }

        /// <summary>The file's metadata as an item (no GUID).</summary>
        public static MItemClass Read(string path)
        {
            FileInfo fi = new FileInfo(path);
            string mime = MimeOf(path);
            MItemClass item = new MItemClass();
            item.SchemaType = SchemaOf(mime);
            item.Properties["URI", DataStoreEngine.MdeNs] = fi.FullName;
            item.Properties["ItemType", DataStoreEngine.MdeNs] = mime;
            item.Properties["Title", DataStoreEngine.MdeNs] = Path.GetFileNameWithoutExtension(fi.Name);
            item.Properties["Size", DataStoreEngine.MdeNs] = fi.Length;
            item.Properties["CreationDate", DataStoreEngine.MdeNs] = (mime == "image/jpeg" ? DateTaken(path) : null) ?? (fi.CreationTime < fi.LastWriteTime ? fi.CreationTime : fi.LastWriteTime);
            item.Properties["LastModifiedDate", DataStoreEngine.MdeNs] = fi.LastWriteTime;
            item.Properties["FolderPath", DataStoreEngine.DatastoreNs] = fi.DirectoryName;
            if (item.SchemaType == "Image")
            {
                try
                {
                    using (FileStream f = File.OpenRead(path))
                    using (System.Drawing.Image image = System.Drawing.Image.FromStream(f, false, false))
                    {
                        item.Properties["Width", DataStoreEngine.MdeNs] = image.Width;
                        item.Properties["Height", DataStoreEngine.MdeNs] = image.Height;
                    }
                }
                catch (ArgumentException)
                {
                    // what System.Drawing throws for a file that is not a picture
                }
            }
            return item;
        }

        /// <summary>The EXIF DateTimeOriginal (tag 0x9003 of the Exif IFD) of a JPEG file, or null.</summary>
        private static DateTime? DateTaken(string path)
        {
            // The EXIF segment comes first in the file, within its first 64 KB.
            byte[] b = new byte[65536 + 4];
            using (FileStream f = File.OpenRead(path))
                Array.Resize(ref b, f.Read(b, 0, b.Length));
            if (b.Length < 4 || b[0] != 0xFF || b[1] != 0xD8)
                return null;
            for (int p = 2; p + 4 <= b.Length && b[p] == 0xFF; )
            {
                int len = (b[p + 2] << 8) | b[p + 3];
                if (b[p + 1] == 0xE1 && p + 10 + 8 <= b.Length && Encoding.ASCII.GetString(b, p + 4, 4) == "Exif")
                {
                    int tiff = p + 10;
                    bool le = b[tiff] == 'I';
                    Func<int, int, int> num = (at, size) =>
                    {
                        int v = 0;
                        for (int i = 0; i < size; i++)
                            v |= b[at + i] << (8 * (le ? i : size - 1 - i));
                        return v;
                    };
                    int exifIfd = FindTag(b, tiff + num(tiff + 4, 4), 0x8769, num);
                    int date = exifIfd < 0 ? -1 : FindTag(b, tiff + num(exifIfd, 4), 0x9003, num);
                    DateTime taken;
                    if (date >= 0 && tiff + num(date, 4) + 19 <= b.Length &&
                        DateTime.TryParseExact(Encoding.ASCII.GetString(b, tiff + num(date, 4), 19), "yyyy:MM:dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out taken))
                        return taken;
                    return null;
                }
                p += 2 + len;
            }
            return null;
        }

        /// <summary>The position of the value field of a tag in an IFD, or -1.</summary>
        private static int FindTag(byte[] b, int ifd, int tag, Func<int, int, int> num)
        {
            if (ifd < 0 || ifd + 2 > b.Length)
                return -1;
            int count = num(ifd, 2);
            for (int e = ifd + 2; e < ifd + 2 + 12 * count && e + 12 <= b.Length; e += 12)
            {
                if (num(e, 2) == tag)
                    return e + 8;
            }
            return -1;
        }
    }
}
