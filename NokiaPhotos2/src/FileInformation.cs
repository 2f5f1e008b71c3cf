/*
 * Wraps one metadata item from the data store and turns its properties into display strings, each
 * paired with a Has flag that tells callers whether the value is present. Every getter first
 * checks KeyExists under the same namespace and falls back to "" or 0 when the key is absent.
 * Nothing is cached: each access reads the item again, and file dates are read from disk at the
 * path that FullPathName gives. Some strings, such as Dimensions and Resolution, are built even
 * when their data is missing, so callers must check the matching Has property first.
 */
using Nokia.MPlatform.MItems;
using Nokia.NokiaPhotos.ClassLibrary;
using Nokia.NokiaPhotos.Controllers;
using System;
using System.IO;

namespace Nokia.NokiaPhotos
{
    public class FileInformation
    {
        /// <summary>
        /// Never null-checked; every getter dereferences it, so the constructor needs a non-null
        /// item.
        /// </summary>
        private IMItem _item;

        public FileInformation(IMItem dbItem)
        {
            _item = dbItem;
        }

        public string FullPathName
        {
            get
            {
                string fullPathName = "";
                // The stored URI is passed to FileInfo, which returns an absolute path; a relative
                // value is resolved against the current directory.
                if (_item.Properties.KeyExists("URI", "http://sw.nokia.com/MdE"))
                {
                    FileInfo fi = new FileInfo((String)(_item.Properties["URI", "http://sw.nokia.com/MdE"]));
                    if (fi != null) { return fi.FullName; }
                }
                return fullPathName;
            }
        }

        public string Filename
        {
            get
            {
                // Both the name and the path are derived from the URI property; without it the
                // result is "".
                string filename = FullPathName;
                if (filename != null && filename.Length > 0)
                {
                    FileInfo fi = new FileInfo(filename);
                    if (fi != null) { return fi.Name; }
                }
                return "";
            }
        }

        public bool HasFile
        {
            // Only checks that a name was derived, not that the file exists, e.g. a URI of
            // "C:\photos\a.jpg" gives true even after the file is deleted.
            get { return Filename.Length > 0; }
        }

        public string Documentkind
        {
            get
            {
                string documentkind = "";
                if (_item.Properties.KeyExists("ItemType", "http://sw.nokia.com/MdE"))
                {
                    // Direct cast, so the stored value must be a string or the getter throws.
                    documentkind = (String)_item.Properties["ItemType", "http://sw.nokia.com/MdE"];
                }
                return documentkind;
            }
        }


        public string DateCreated
        {
            get
            {
                string datecreated = "";
                if (_item.Properties.KeyExists("CreationDate", "http://sw.nokia.com/MdE"))
                {
                    // Formatted with the current culture's general date and time pattern.
                    datecreated = ((DateTime)_item.Properties["CreationDate", "http://sw.nokia.com/MdE"]).ToString();
                }
                return datecreated;
            }
        }

        public string DateCreatedShort
        {
            get
            {
                string datecreated = "";
                if (_item.Properties.KeyExists("CreationDate", "http://sw.nokia.com/MdE"))
                {
                    // "d" is the current culture's short date pattern, without the time.
                    datecreated = ((DateTime)_item.Properties["CreationDate", "http://sw.nokia.com/MdE"]).ToString("d");
                }
                return datecreated;
            }
        }

        public string DateFileCreated
        {
            get
            {
                string filename = FullPathName;
                if (filename != null && filename.Length > 0)
                {
                    FileInfo fi = new FileInfo(filename);
                    // A missing file yields "" rather than the default time that FileInfo reports
                    // for absent files.
                    if (fi.Exists)
                    {
                        DateTime dt = fi.CreationTime;
                        // CreationTime is already local time, so ToLocalTime leaves it unchanged.
                        return dt.ToLocalTime().ToString();
                    }
                }
                return "";
            }
        }

        public string DateFileModified
        {
            get
            {
                string filename = FullPathName;
                if (filename != null && filename.Length > 0)
                {
                    FileInfo fi = new FileInfo(filename);
                    if (fi.Exists)
                    {
                        DateTime dt = fi.LastWriteTime;
                        return dt.ToLocalTime().ToString();
                    }
                }
                return "";
            }
        }

        public string Filesize
        {
            get
            {
                string filesize = "";
                if (_item.Properties.KeyExists("Size", "http://sw.nokia.com/MdE"))
                {
                    // Read as a long through the helper and formatted by ConvertFileSize with the
                    // user's culture.
                    long size = Nokia.NokiaPhotos.DataStoreLib.MDataStoreUtils.GetLongProperty(_item, "Size", "http://sw.nokia.com/MdE");
                    return FileUtilities.ConvertFileSize(size, NPUIGlobals.UserCultureInfo);
                }
                return filesize;
            }
        }

        public bool HasFilesize
        {
            get
            {
                // Built by comparing against the formatted string, so size lookup and formatting
                // run again for each check.
                return Filesize != "";
            }
        }

        private int DimensionX
        {
            get
            {
                // Zero stands for absent, which HasDimensions relies on.
                int valuex = 0;
                if (_item.Properties.KeyExists("Width", "http://sw.nokia.com/MdE"))
                {
                    valuex = Nokia.NokiaPhotos.DataStoreLib.MDataStoreUtils.GetIntProperty(_item, "Width", "http://sw.nokia.com/MdE");
                }
                return valuex;
            }
        }

        private int DimensionY
        {
            get
            {
                int valuey = 0;
                if (_item.Properties.KeyExists("Height", "http://sw.nokia.com/MdE"))
                {
                    valuey = Nokia.NokiaPhotos.DataStoreLib.MDataStoreUtils.GetIntProperty(_item, "Height", "http://sw.nokia.com/MdE");
                }
                return valuey;
            }
        }

        public string Dimensions
        {
            get
            {
                // Always formatted: width 640 and height 480 give "640 x 480 " plus the localized
                // pixel abbreviation, and missing data gives "0 x 0".
                return DimensionX.ToString() + " x " + DimensionY.ToString() + " " + Nokia.NokiaPhotos.NPResources.NPResourceUtilities.GetUIString("IDS_ABBREV_PIXELS");
            }
        }

        public bool HasDimensions
        {
            get
            {
                // A zero width or height counts as missing, even when the key exists.
                return DimensionX > 0 && DimensionY > 0;
            }
        }

        private double ResolutionX
        {
            get
            {
                double valuex = 0.0;
                if (_item.Properties.KeyExists("XResolution", "http://sw.nokia.com/MdE"))
                {
                    // Cast straight to Double, unlike the integer properties that go through the
                    // helper, so a stored value of another type throws.
                    valuex = (Double)_item.Properties["XResolution", "http://sw.nokia.com/MdE"];
                }
                return valuex;
            }
        }

        private double ResolutionY
        {
            get
            {
                double valuey = 0.0;
                if (_item.Properties.KeyExists("YResolution", "http://sw.nokia.com/MdE"))
                {
                    valuey = (Double)_item.Properties["YResolution", "http://sw.nokia.com/MdE"];
                }
                return valuey;
            }
        }

        public string Resolution
        {
            get
            {
                // "F0" rounds to whole numbers, e.g. 71.6 by 71.4 gives "72 x 71" plus the
                // localized DPI suffix.
                return ResolutionX.ToString("F0") + " x " + ResolutionY.ToString("F0") + " " + Nokia.NokiaPhotos.NPResources.NPResourceUtilities.GetUIString("IDS_RESOLUTION_DPI");
            }
        }

        public bool HasResolution
        {
            get
            {
                return ResolutionX > 0 && ResolutionY > 0;
            }
        }



        public string BitDepth
        {
            get
            {
                string bitdepth = "";
                if (_item.Properties.KeyExists("BitsPerSample", "http://sw.nokia.com/MdE"))
                {
                    return Nokia.NokiaPhotos.DataStoreLib.MDataStoreUtils.GetIntProperty(_item, "BitsPerSample", "http://sw.nokia.com/MdE").ToString() + " " + Nokia.NokiaPhotos.NPResources.NPResourceUtilities.GetUIString("IDS_DEPTH_BITS");
                }
                return bitdepth;
            }
        }

        public bool HasBitDepth
        {
            get
            {
                bool hasBitDepth = false;
                // Presence alone decides, so a stored value of 0 still counts as having a bit
                // depth.
                if (_item.Properties.KeyExists("BitsPerSample", "http://sw.nokia.com/MdE"))
                {
                    hasBitDepth = true;
                }
                return hasBitDepth;
            }
        }


        public string ColorMode
        {
            get
            {
                string colormode = "";
                if (_item.Properties.KeyExists("ColourSpace", "http://sw.nokia.com/MdE"))
                {
                    int val = Nokia.NokiaPhotos.DataStoreLib.MDataStoreUtils.GetIntProperty(_item, "ColourSpace", "http://sw.nokia.com/MdE");
                    // Only 1 is shown by name; any other value is returned as its digits, e.g. 2
                    // gives "2".
                    if (val == 1)
                    {
                        return "sRGB";
                    }
                    else
                    {
                        return Nokia.NokiaPhotos.DataStoreLib.MDataStoreUtils.GetIntProperty(_item, "ColourSpace", "http://sw.nokia.com/MdE").ToString();
                    }
                }
                return colormode;
            }
        }

        public bool HasColorMode
        {
            get
            {
                bool hasColorMode = false;
                // Like HasBitDepth, only key presence is checked, so any stored value makes this
                // true.
                if (_item.Properties.KeyExists("ColourSpace", "http://sw.nokia.com/MdE"))
                {
                    hasColorMode = true;
                }
                return hasColorMode;
            }
        }
    }
}
