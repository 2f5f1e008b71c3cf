// Stand-in for the LBContentTypeUILib COM server: the legacy-store content types (one class per
// kind of item, the class GUID being the CLSID under which the kind is registered in
// HKLM <RegistryKey>\ContentTypes), their resource object and enums. The image content type turns
// the item's file (System.Drawing) and exports scaled copies; the others answer capabilities.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using LBContentTypeLib;
using Nokia.MPlatform.MItems;

namespace LBContentTypeUILib
{
    public enum ELBDisplayMode
    {
        ELBDISPLAYMODE_THUMBNAIL = 0,
        ELBDISPLAYMODE_DETAIL = 1
    }

    public enum ELBImageAssets
    {
        ELBIMAGEASSETS_AUDIO = 2
    }

    public class LBCTResourceClass
    {
        private readonly object[] _icons = new object[8];

        public int ResourceID { get; set; }
        public int IconPlacement { get; set; }

        public void set_Icons(int index, object path)
        {
            _icons[index] = path;
        }

        public object get_Icons(int index)
        {
            return _icons[index];
        }
    }

    /// <summary>
    /// What every content type does: holds the item and connection info and answers the
    /// capabilities (numbered as the program's ELBCTCapability) of its kind.
    /// </summary>
    public abstract class LBCTBase : INPContentType
    {
        protected const string NS_MdE = "http://sw.nokia.com/MdE";

        private readonly int[] _capabilities;
        private readonly string _typeName;

        protected LBCTBase(string typeName, params int[] capabilities)
        {
            _typeName = typeName;
            _capabilities = capabilities;
        }

        public object ConnectionInfo { get; set; }
        public int DisplayMode { get; set; }
        public virtual object MItem { get; set; }
        public object ResourceLoader { get; set; }
        public object Thumbnail { get; set; }
        public object Resource { get { return null; } }
        public object Keywords { get { return null; } }
        public string DescriptiveName { get { return _typeName; } }
        public string TypeName { get { return _typeName; } }

        public bool QueryCapability(int cap)
        {
            return Array.IndexOf(_capabilities, cap) >= 0;
        }

        public void ForceUnload()
        {
        }

        public object ImportableExtensions(object varSupportedExtensions)
        {
            return null;
        }

        public object PopulateMetaData(int nFlags)
        {
            return null;
        }

        /// <summary>
        /// 0 when the item's file exists, 2 (file not found) otherwise.
        /// </summary>
        public int ValidateObject(bool bRepopulate)
        {
            string file = FilePath;
            return file != null && File.Exists(file) ? (int)ELBCTValidate.ELBCTVALIDATE_OK : (int)ELBCTValidate.ELBCTVALIDATE_ERROR_FILE_NOT_FOUND;
        }

        protected string FilePath
        {
            get
            {
                IMItem item = MItem as IMItem;
                return item != null ? item.Properties["URI", NS_MdE] as string : null;
            }
        }

        public string GetSingleFileForExport()
        {
            return FilePath;
        }

        public string GetDropFile()
        {
            return FilePath;
        }
    }

    /// <summary>
    /// Images: turns the file itself (RotateType 1) and scales exported copies.
    /// </summary>
    [Guid("C1B6DBC4-C3C6-446b-A8D4-1A88E5B8645D")]
    public class LBCTImageClass : LBCTBase, ILBCTRotate, ILBCTExport, ILBCTDragAndDrop
    {
        private const int OrientationTag = 0x0112;

        public LBCTImageClass()
            : base("images", 0, 1, 3, 4, 5, 7, 8, 9, 10, 14, 16)
        {
        }

        public int RotateType()
        {
            return 1;
        }

        /// <summary>
        /// Turns the picture in the file by the given counter-clockwise quarter turns, keeping its
        /// format and metadata; the EXIF orientation, now applied, becomes upright (1).
        /// </summary>
        public void Rotate(int nAntiClockwiseSteps)
        {
            int steps = ((nAntiClockwiseSteps % 4) + 4) % 4;
            string file = FilePath;
            if (steps == 0 || file == null)
            {
                return;
            }
            RotateFlipType turn = steps == 1 ? RotateFlipType.Rotate270FlipNone
                : steps == 2 ? RotateFlipType.Rotate180FlipNone : RotateFlipType.Rotate90FlipNone;
            Rewrite(file, image =>
            {
                image.RotateFlip(turn);
                SetOrientationUpright(image);
                return image;
            });
        }

        /// <summary>
        /// Factors in [1, 10] leave the file; below 1 the long side goes from 640 pixels (0) to its
        /// own size (1); above 10 the factor is the long side in pixels. Smaller images keep their size.
        /// </summary>
        public void UpdateExportedFile(string strFile, double dScaleFactor)
        {
            if (dScaleFactor >= 1.0 && dScaleFactor <= 10.0)
            {
                return;
            }
            const int maxPix = 640;
            Rewrite(strFile, image =>
            {
                int longSide = Math.Max(image.Width, image.Height);
                int limit = dScaleFactor < 1.0 ? maxPix : (int)dScaleFactor;
                if (longSide <= limit)
                {
                    return image;
                }
                int newLong = dScaleFactor < 1.0 ? (int)((longSide - maxPix) * dScaleFactor) + maxPix : (int)dScaleFactor;
                double ratio = (double)newLong / longSide;
                Bitmap scaled = new Bitmap(Math.Max(1, (int)(image.Width * ratio)), Math.Max(1, (int)(image.Height * ratio)));
                using (Graphics g = Graphics.FromImage(scaled))
                {
                    g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    g.DrawImage(image, 0, 0, scaled.Width, scaled.Height);
                }
                foreach (PropertyItem pi in image.PropertyItems)
                {
                    scaled.SetPropertyItem(pi);
                }
                return scaled;
            });
        }

        private static void SetOrientationUpright(Image image)
        {
            if (Array.IndexOf(image.PropertyIdList, OrientationTag) >= 0)
            {
                PropertyItem pi = image.GetPropertyItem(OrientationTag);
                pi.Value = new byte[] { 1, 0 };
                pi.Len = 2;
                image.SetPropertyItem(pi);
            }
        }

        /// <summary>
        /// Reads the file into memory (so it is not locked), lets change make the new picture and
        /// writes it back in the file's own format.
        /// </summary>
        private static void Rewrite(string file, Func<Image, Image> change)
        {
            byte[] data = File.ReadAllBytes(file);
            using (MemoryStream ms = new MemoryStream(data))
            using (Image image = Image.FromStream(ms))
            {
                ImageFormat format = image.RawFormat;
                Image result = change(image);
                try
                {
                    ImageCodecInfo codec = Array.Find(ImageCodecInfo.GetImageEncoders(), c => c.FormatID == format.Guid);
                    if (codec != null && format.Guid == ImageFormat.Jpeg.Guid)
                    {
                        EncoderParameters ep = new EncoderParameters(1);
                        ep.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, 95L);
                        result.Save(file, codec, ep);
                    }
                    else
                    {
                        result.Save(file, codec != null ? format : ImageFormat.Png);
                    }
                }
                finally
                {
                    if (!ReferenceEquals(result, image))
                    {
                        result.Dispose();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Media that plays: the stand-in keeps the playing state only (there is no player here).
    /// </summary>
    public abstract class LBCTPlayBase : LBCTBase, ILBCTPlay
    {
        protected LBCTPlayBase(string typeName, params int[] capabilities)
            : base(typeName, capabilities)
        {
        }

        public bool IsPlaying { get; private set; }

        public void Play()
        {
            IsPlaying = true;
        }

        public void Stop()
        {
            IsPlaying = false;
        }
    }

    [Guid("7F088518-940D-4314-AFAF-11FAAA992FC2")]
    public class LBCTVideoClass : LBCTPlayBase, ILBCTExport, ILBCTDragAndDrop
    {
        public LBCTVideoClass()
            : base("videos", 1, 3, 4, 5, 7, 8, 11, 12)
        {
        }

        /// <summary>
        /// Videos are exported as they are.
        /// </summary>
        public void UpdateExportedFile(string strFile, double dScaleFactor)
        {
        }
    }

    [Guid("99DD40BF-5F4C-4598-B503-F475835949CD")]
    public class LBCTAudioClass : LBCTPlayBase, ILBCTDragAndDrop
    {
        public LBCTAudioClass()
            : base("Audio", 3, 4, 5, 7, 8, 11)
        {
        }
    }

    [Guid("26EA8756-7D2B-43e3-8813-3A7017EC7F83")]
    public class LBCTNoteClass : LBCTBase
    {
        public LBCTNoteClass()
            : base("note", 2, 3, 4, 5, 7, 8, 10, 13, 14)
        {
        }
    }

    [Guid("64641BCA-D9A8-4f0f-8567-BB128D91DE66")]
    public class LBCTSMSClass : LBCTBase
    {
        public LBCTSMSClass()
            : base("SMS", 2, 3, 5, 6, 8, 10)
        {
        }
    }

    [Guid("5656A651-62A2-400f-928D-7A0D00C94C05")]
    public class LBCTMMSClass : LBCTBase
    {
        public LBCTMMSClass()
            : base("MMS", 2, 3, 5, 6, 8, 10)
        {
        }
    }

    [Guid("72F550A3-E8F3-4209-A84C-FC5E3E3DA178")]
    public class LBCTBlogPostClass : LBCTBase
    {
        public LBCTBlogPostClass()
            : base("blogpost", 4)
        {
        }
    }
}
