/*
 * Wraps one metadata-store item and exposes its EXIF-style tags as values ready for display. Each
 * property reads the item's property bag live, keyed by a tag name inside one fixed namespace URI,
 * so nothing is cached and every read reflects the item's current state. Most tags come in pairs:
 * a getter that converts or formats the raw value, often adding localized unit or label text from
 * the resource utilities, and a Has… check for presence. A missing tag yields an empty string,
 * null or zero depending on the getter. IsValid combines six formatted getters to decide whether
 * there is anything to show.
 */
using System;
using Nokia.NokiaPhotos.DataStoreLib;
using Nokia.MPlatform.MItems;
using Nokia.NokiaPhotos.NPResources;

namespace Nokia.NokiaPhotos
{
    /// <summary>
    /// This class holds EXIF info of a media file. 
    /// </summary>
    public class EXIFInformation
    {
        /// <summary>
        /// Instance of DataBase Item  
        /// </summary>
        IMItem _item;
        /// <summary>
        /// Initializes the class by setting DataBase Item 
        /// </summary>
        /// <param name="dbItem"></param>
        public EXIFInformation(IMItem dbItem)
        {
            // No null check is made here, so a null item fails with a null reference only when a
            // property is first read.
            _item = dbItem;
        }
        
        /// <summary>
        /// Check for EXIF validation
        /// </summary>
        public bool IsValid
        {
            get
            {
                // Each operand runs a full getter, so one read can do up to six key lookups plus
                // resource lookups, and evaluation stops at the first true operand. The sentinels
                // differ: the pixel, exposure-time and F-number getters return an empty string
                // when missing, while Model and Make return null. Comparing either group with the
                // other sentinel would always count it as present. ExposureTime also returns empty
                // for a stored zero, so a zero exposure alone does not make the item valid.
                return ((PixelXDimension != "") ||
                        (PixelYDimension != "") ||
                        (Model != null) ||
                        (Make != null) ||
                        (ExposureTime != "") ||
                        (FNumber != ""));
            }
        }

        #region Pixel Dimension

        public string PixelXDimension
        {
            get
            {
                if (_item.Properties.KeyExists("PixelXDimension", "http://sw.nokia.com/MdE"))
                {
                    // Reads the value through the store's integer helper, then appends a space and
                    // the localized pixel abbreviation. For example, a stored 1920 becomes "1920 "
                    // followed by that text. A missing key gives the empty string that IsValid
                    // tests for.
                    return 
                        MDataStoreUtils.GetIntProperty(_item, "PixelXDimension", "http://sw.nokia.com/MdE").ToString() + " " +
                        NPResourceUtilities.GetUIString("IDS_ABBREV_PIXELS");
                }
                else
                    return "";
            }
        }

        /// <summary>
        /// This check, like most Has… properties, tests only that the key exists. The exposure
        /// time, exposure bias, shutter speed and 35 mm focal length checks also inspect the stored
        /// value.
        /// </summary>
        public bool HasPixelXDimension
        {
            get { return _item.Properties.KeyExists("PixelXDimension", "http://sw.nokia.com/MdE"); }
        }

        public string PixelYDimension
        {
            get
            {
                if (_item.Properties.KeyExists("PixelYDimension", "http://sw.nokia.com/MdE"))
                {
                    // Formatted the same way as the width: the integer, a space, then the pixel
                    // abbreviation.
                    return 
                        MDataStoreUtils.GetIntProperty(_item, "PixelYDimension", "http://sw.nokia.com/MdE").ToString() + " " +
                        NPResourceUtilities.GetUIString("IDS_ABBREV_PIXELS");
                }
                else
                    return "";
            }

        }

        public bool HasPixelYDimension
        {
            get { return _item.Properties.KeyExists("PixelYDimension", "http://sw.nokia.com/MdE"); }
        }

        public string PixelFormat
        {
            get
            {
                if (_item.Properties.KeyExists("PixelFormat", "http://sw.nokia.com/MdE"))
                {
                    // Returned as stored; a missing key gives null rather than an empty string,
                    // and this value takes no part in IsValid.
                    return MDataStoreUtils.GetStringProperty(_item, "PixelFormat", "http://sw.nokia.com/MdE");
                }
                else
                    return null;
            }
        }

        public bool HasPixelFormat
        {
            get { return _item.Properties.KeyExists("PixelFormat", "http://sw.nokia.com/MdE"); }
        }

        #endregion

        #region Model
        /// <summary>
        /// Get Camera model
        /// </summary>
        public string Model
        {
            get
            {
                if (_item.Properties.KeyExists("Model", "http://sw.nokia.com/MdE"))
                {
                    // Null, not an empty string, marks a missing model, which is the sentinel
                    // IsValid compares against.
                    return MDataStoreUtils.GetStringProperty(_item, "Model", "http://sw.nokia.com/MdE");
                }
                else
                    return null;
            }
        }

        /// <summary>
        /// Indicates if Model exists
        /// </summary>
        public bool HasModel
        {
            get { return _item.Properties.KeyExists("Model", "http://sw.nokia.com/MdE"); }
        }
        #endregion

        #region Make
        /// <summary>
        /// Gets camera makes
        /// </summary>
        public string Make
        {
            get
            {
                if (_item.Properties.KeyExists("Make", "http://sw.nokia.com/MdE"))
                {
                    // Null marks a missing make, matching the null test in IsValid.
                    return MDataStoreUtils.GetStringProperty(_item, "Make", "http://sw.nokia.com/MdE");
                }
                else
                    return null;
            }
        }

        /// <summary>
        /// Indicates if Make exists
        /// </summary>
        public bool HasMake
        {
            get { return _item.Properties.KeyExists("Make", "http://sw.nokia.com/MdE"); }
        }
        #endregion

        #region Focal Plane Resolution Unit
        /// <summary>
        /// Gets Focal Plane Resolution Unit
        /// </summary>
        public int FocalPlaneResolutionUnit
        {
            get
            {
                if (_item.Properties.KeyExists("FocalPlaneResolutionUnit", "http://sw.nokia.com/MdE"))
                {
                    // Zero is returned both for a missing tag and for a stored zero; only
                    // HasFocalPlaneResolutionUnit tells them apart.
                    return MDataStoreUtils.GetIntProperty(_item, "FocalPlaneResolutionUnit", "http://sw.nokia.com/MdE");
                }
                else
                    return 0;
            }
        }

        /// <summary>
        /// Indicates if Focal Plane Resolution Unit exists
        /// </summary>
        public bool HasFocalPlaneResolutionUnit
        {
            get { return _item.Properties.KeyExists("FocalPlaneResolutionUnit", "http://sw.nokia.com/MdE"); }
        }
        #endregion

        #region Focal Plane X Resolution
        /// <summary>
        /// Gets Focal Plane X resolution
        /// </summary>
        public double FocalPlaneXResolution
        {
            get
            {
                if (_item.Properties.KeyExists("FocalPlaneXResolution", "http://sw.nokia.com/MdE"))
                {
                    // Unboxes the raw property directly, so the stored object must be a boxed
                    // double. Any other boxed numeric type, such as an integer, throws
                    // InvalidCastException instead of converting.
                    return (double)_item.Properties["FocalPlaneXResolution", "http://sw.nokia.com/MdE"];
                }
                else
                    return 0;
            }
        }

        /// <summary>
        /// Indicates if Focal Plane X resolution exists
        /// </summary>
        public bool HasFocalPlaneXResolution
        {
            get { return _item.Properties.KeyExists("FocalPlaneXResolution", "http://sw.nokia.com/MdE"); }
        }
        #endregion

        #region Focal Plane Y Resolution
        /// <summary>
        /// Gets Focal Plane Y Resolution
        /// </summary>
        public double FocalPlaneYResolution
        {
            get
            {
                if (_item.Properties.KeyExists("FocalPlaneYResolution", "http://sw.nokia.com/MdE"))
                {
                    // Same direct unbox as the X resolution. The 0 returned when the tag is
                    // missing cannot be told apart from a stored zero without the Has check.
                    return (double)_item.Properties["FocalPlaneYResolution", "http://sw.nokia.com/MdE"];
                }
                else
                    return 0;
            }
        }

        /// <summary>
        /// Indicates if Focal Plane Y Resolution exists
        /// </summary>
        public bool HasFocalPlaneYResolution
        {
            get { return _item.Properties.KeyExists("FocalPlaneYResolution", "http://sw.nokia.com/MdE"); }
        }
        #endregion

        #region Exposure Time
        /// <summary>
        /// Gets Exposure Time
        /// </summary>
        public string ExposureTime
        {
            get
            {
                if (_item.Properties.KeyExists("ExposureTime", "http://sw.nokia.com/MdE"))
                {
                    // Direct unbox, so the stored value must be a boxed double or the cast throws.
                    double ExposureTimeValue = (double)_item.Properties["ExposureTime", "http://sw.nokia.com/MdE"];
                    string sExposureTime = "";

                    // A stored zero is treated like a missing tag, so HasExposureTime and IsValid
                    // both see it as absent.
                    if (ExposureTimeValue == 0.0)
                    {
                        return "";
                    }
                    else
                    {
                        if (ExposureTimeValue < 1.0)
                        {
                            // Sub-second times are shown as a reciprocal with no decimals. For
                            // example, 0.004 gives 1/0.004 = 250, shown as "1/250". A value of
                            // 0.0166 gives about 60.24, which rounds to "1/60".
                            sExposureTime = "1/" + (1.0 / ExposureTimeValue).ToString("F0");
                        }
                        else
                        {
                            // Times of one second or more use the default fixed-point format. For
                            // example, 2.5 becomes "2.50" under a culture with two default
                            // decimals, and the current culture decides the separator.
                            sExposureTime = ExposureTimeValue.ToString("F");
                        }
                    }
                    // Both branches get a space and the localized seconds abbreviation appended.
                    sExposureTime = sExposureTime + " " + NPResourceUtilities.GetUIString("IDS_ABBREV_SECOND");
                    return sExposureTime;
                }
                else
                    return "";
            }
        }

        /// <summary>
        /// Indicates if Exposure Time exists
        /// </summary>
        public bool HasExposureTime
        {
            get
            {
                if (_item.Properties.KeyExists("ExposureTime", "http://sw.nokia.com/MdE"))
                {
                    // Mirrors the getter's zero rule, so this is true only when the key exists and
                    // the stored double is nonzero. It throws like the getter if the value is not
                    // a boxed double.
                    double ExposureTimeValue = (double)_item.Properties["ExposureTime", "http://sw.nokia.com/MdE"];
                    return ExposureTimeValue != 0.0;
                }
                return false;
            }
        }
        #endregion

        #region Exposure Bias Value
        /// <summary>
        /// Gets Exposure Bias Value
        /// </summary>
        public string ExposureBiasValue
        {
            get
            {
                if (_item.Properties.KeyExists("ExposureBiasValue", "http://sw.nokia.com/MdE"))
                {
                    double value = (double)_item.Properties["ExposureBiasValue", "http://sw.nokia.com/MdE"];
                    // Whole numbers print without decimals and others with two: -1 gives "-1" and
                    // 0.333 gives "0.33". No unit is appended, and a stored zero still formats as
                    // "0" here.
                    return value.ToString(Math.Floor(value) == value ? "F0" : "F2");
                }
                else
                    return "";
            }
        }

        /// <summary>
        /// Indicates if Exposure Bias Value
        /// </summary>
        public bool HasExposureBiasValue
        {
            get
            {
                bool result = _item.Properties.KeyExists("ExposureBiasValue", "http://sw.nokia.com/MdE");
                // The && short-circuits, so the value is unboxed only when the key exists. A zero
                // bias counts as absent here, even though the getter would return "0".
                if (result && ((double)_item.Properties["ExposureBiasValue", "http://sw.nokia.com/MdE"] == 0.0))
                {
                    result = false;
                }
                return result;
            }
        }
        #endregion

        #region Exposure Program
        /// <summary>
        /// Gets Exposure Program
        /// </summary>
        public string ExposureProgram
        {
            get
            {
                if (_item.Properties.KeyExists("ExposureProgram", "http://sw.nokia.com/MdE"))
                {
                    // The stored code selects an entry by position: code 1 picks the first key and
                    // code 8 the last. For example, 3 selects the aperture key at index 2.
                    int program = MDataStoreUtils.GetIntProperty(_item, "ExposureProgram", "http://sw.nokia.com/MdE");
                    // The array is rebuilt on every read, and its order is the mapping, so
                    // reordering or inserting entries changes which text each stored code shows.
                    String[] programs = {
                    "IDS_EXPOSURE_PROGRAM_MANUAL",
                    "IDS_EXPOSURE_PROGRAM_NORMAL",
                    "IDS_EXPOSURE_PROGRAM_APERTURE",
                    "IDS_EXPOSURE_PROGRAM_SHUTTER",
                    "IDS_EXPOSURE_PROGRAM_CREATIVE",
                    "IDS_EXPOSURE_PROGRAM_ACTION",
                    "IDS_EXPOSURE_PROGRAM_PORTRAIT",
                    "IDS_EXPOSURE_PROGRAM_LANDSCAPE"
                    };
                    string exposureProgram = "";
                    // Codes below 1 or above the array length of 8, such as 0 or 9, return the
                    // empty string instead of indexing out of range.
                    if ((program < 1) || (program > programs.Length))
                    {
                        return exposureProgram;
                    }
                    // The resource key is resolved to localized text only after the range check
                    // has passed.
                    return NPResourceUtilities.GetUIString(programs[program - 1]);
                }
                else
                    return "";
            }
        }

        /// <summary>
        /// Indicates if Exposure Program
        /// </summary>
        public bool HasExposureProgram
        {
            get { return _item.Properties.KeyExists("ExposureProgram", "http://sw.nokia.com/MdE"); }
        }
        #endregion

        #region FNumber
        /// <summary>
        /// Gets F-Number
        /// </summary>
        public string FNumber
        {
            get
            {
                if (_item.Properties.KeyExists("FNumber", "http://sw.nokia.com/MdE"))
                {
                    double value = (double)_item.Properties["FNumber", "http://sw.nokia.com/MdE"];
                    // Whole values use the general format and lose any trailing ".0", so 4.0 gives
                    // "F/4". Other values keep one decimal, so 2.8 gives "F/2.8" and 2.83 also
                    // gives "F/2.8".
                    return "F/" + (Math.Floor(value) == value ? value.ToString("G") : value.ToString("F1"));
                }
                else
                    return "";
            }
        }

        /// <summary>
        /// Indicates if F-Number
        /// </summary>
        public bool HasFNumber
        {
            // Unlike HasExposureTime, a stored zero still counts as present here, and the getter
            // would then show "F/0".
            get { return _item.Properties.KeyExists("FNumber", "http://sw.nokia.com/MdE"); }
        }
        #endregion

        #region FocalLength
        /// <summary>
        /// Gets Actual lens focal length of the camera.
        /// </summary>
        public string FocalLength
        {
            get
            {
                if (_item.Properties.KeyExists("FocalLength", "http://sw.nokia.com/MdE"))
                {
                    String format = "F2";
                    double value = (double)_item.Properties["FocalLength", "http://sw.nokia.com/MdE"];
                    // A whole value drops its decimals, so 4.0 gives "4". A value such as 5.4
                    // keeps the two-decimal default and gives "5.40". Either is followed by a
                    // space and the millimetre abbreviation.
                    if (Math.Floor(value) == value)
                    {
                        format = "F0";
                    }
                    return value.ToString(format) + " " + NPResourceUtilities.GetUIString("IDS_ABBREV_MILLIMETRE");
                }
                else
                    return "";
            }
        }

        /// <summary>
        /// Indicates if Actual lens focal length of the camera exists
        /// </summary>
        public bool HasFocalLength
        {
            get { return _item.Properties.KeyExists("FocalLength", "http://sw.nokia.com/MdE"); }
        }
        #endregion

        #region FocalLengthIn35mmFilm
        /// <summary>
        /// Gets focal length 35mm
        /// </summary>
        public string FocalLengthIn35mmFilm
        {
            get
            {
                if (_item.Properties.KeyExists("FocalLengthIn35mmFilm", "http://sw.nokia.com/MdE"))
                {
                    // The integer is shown with no range check, so 28 gives "28" plus the
                    // millimetre abbreviation. Only the Has check below applies limits.
                    return MDataStoreUtils.GetIntProperty(_item, "FocalLengthIn35mmFilm", "http://sw.nokia.com/MdE").ToString() +
                        " " + NPResourceUtilities.GetUIString("IDS_ABBREV_MILLIMETRE");
                }
                else
                    return "";
            }
        }

        /// <summary>
        /// Gets if focal length 35mm exists
        /// </summary>
        public bool HasFocalLengthIn35mmFilm
        {
            get
            {
                if (_item.Properties.KeyExists("FocalLengthIn35mmFilm", "http://sw.nokia.com/MdE"))
                {
                    Int64 value = MDataStoreUtils.GetIntProperty(_item, "FocalLengthIn35mmFilm", "http://sw.nokia.com/MdE");
                    // Presence alone is not enough: the value must also lie between 0 and 4000
                    // inclusive. A stored -1 or 5000 therefore reports false, while the getter
                    // would still format it.
                    if ((value >= 0) && (value <= 4000))
                    {
                        return true;
                    }
                }
                return false;
            }
        }
        #endregion

        #region ApertureValue
        /// <summary>
        /// Gets Aperture value
        /// </summary>
        public string ApertureValue
        {
            get
            {
                if (_item.Properties.KeyExists("ApertureValue", "http://sw.nokia.com/MdE"))
                {
                    // Converts the stored value v to an f-number with 2^(v/2), rounded to one
                    // decimal. For example, v = 3 gives 2^1.5 ≈ 2.828, shown as "F/2.8", and v = 4
                    // gives exactly 4, shown as "F/4".
                    double value = Math.Round(Math.Pow(2, (double)_item.Properties["ApertureValue", "http://sw.nokia.com/MdE"] / 2), 1);
                    return "F/" + (Math.Floor(value) == value ? value.ToString("G") : value.ToString("F1"));
                }
                else
                    return "";
            }
        }

        /// <summary>
        /// Gets if Aperture value exists
        /// </summary>
        public bool HasApertureValue
        {
            get { return _item.Properties.KeyExists("ApertureValue", "http://sw.nokia.com/MdE"); }
        }
        #endregion

        #region MaxAperture
        /// <summary>
        /// Max Aperture value
        /// </summary>
        public string MaxAperture
        {
            get
            {
                if (_item.Properties.KeyExists("MaxAperture", "http://sw.nokia.com/MdE"))
                {
                    // Same conversion and formatting as ApertureValue; for example, v = 2 gives
                    // 2^1 = 2 and "F/2".
                    double value = Math.Round(Math.Pow(2, (double)_item.Properties["MaxAperture", "http://sw.nokia.com/MdE"] / 2), 1);
                    return "F/" + (Math.Floor(value) == value ? value.ToString("G") : value.ToString("F1"));
                }
                else
                    return "";
            }
        }

        /// <summary>
        /// Indicates if Max Aperture value exists
        /// </summary>
        public bool HasMaxAperture
        {
            get { return _item.Properties.KeyExists("MaxAperture", "http://sw.nokia.com/MdE"); }
        }
        #endregion

        #region ShutterSpeedValue
        /// <summary>
        /// Gets exposure time 
        /// </summary>
        public string ShutterSpeedValue
        {
            get
            {
                if (_item.Properties.KeyExists("ShutterSpeedValue", "http://sw.nokia.com/MdE"))
                {
                    double value = (double)_item.Properties["ShutterSpeedValue", "http://sw.nokia.com/MdE"];
                    // The stored value v becomes 2^v rounded to a whole number. A positive v is
                    // shown as a reciprocal, so v = 8 gives 256 and "1/256" plus the seconds
                    // abbreviation. A non-positive v gets no "1/" prefix, so v = 0 gives "1".
                    return (value > 0 ? "1/" : "") +
                        Math.Round(Math.Pow(2, value), 0).ToString("G") +
                        " " + NPResourceUtilities.GetUIString("IDS_ABBREV_SECOND");
                }
                else
                    return "";
            }
        }

        /// <summary>
        /// Indicates exposure time exist
        /// </summary>
        public bool HasShutterSpeedValue
        {
            get
            {
                if (_item.Properties.KeyExists("ShutterSpeedValue", "http://sw.nokia.com/MdE"))
                {
                    double value = (double)_item.Properties["ShutterSpeedValue", "http://sw.nokia.com/MdE"];
                    // A stored zero counts as absent, although the getter would format it as "1"
                    // plus the seconds text.
                    return value != 0.0;
                }
                return false;
            }
        }
        #endregion

        #region ISOSpeedRatings
        /// <summary>
        /// Gets Iso speed ratings
        /// </summary>
        public int ISOSpeedRatings
        {
            get
            {
                if (_item.Properties.KeyExists("ISOSpeedRatings", "http://sw.nokia.com/MdE"))
                {
                    // Zero also stands for a missing tag; use HasISOSpeedRatings to tell it from a
                    // stored zero.
                    return MDataStoreUtils.GetIntProperty(_item, "ISOSpeedRatings", "http://sw.nokia.com/MdE");
                }
                else
                    return 0;
            }
        }

        /// <summary>
        /// Indicates Iso speed ratings exist
        /// </summary>
        public bool HasISOSpeedRatings
        {
            get { return _item.Properties.KeyExists("ISOSpeedRatings", "http://sw.nokia.com/MdE"); }
        }
        #endregion

        #region MeteringMode
        /// <summary>
        /// Gets Metering mode
        /// </summary>
        public string MeteringMode
        {
            get
            {
                if (_item.Properties.KeyExists("MeteringMode", "http://sw.nokia.com/MdE"))
                {
                    int mode = MDataStoreUtils.GetIntProperty(_item, "MeteringMode", "http://sw.nokia.com/MdE");
                    // The code maps by position, with 1 selecting the first key and 6 the last.
                    // For example, 3 selects the spot key at index 2.
                    String[] meteringModes = {
                        "IDS_METERING_MODE_AVERAGE",
                        "IDS_METERING_MODE_CENTER",
                        "IDS_METERING_MODE_SPOT",
                        "IDS_METERING_MODE_MULTISPOT",
                        "IDS_METERING_MODE_PATTERN",
                        "IDS_METERING_MODE_PARTIAL"
                    };
                    string meteringMode = "";
                    // Codes outside 1 to 6, such as 0 or 7, return the empty string rather than
                    // causing an index error.
                    if ((mode < 1)
                        || (mode > meteringModes.Length))
                    {
                        return meteringMode;
                    }
                    return NPResourceUtilities.GetUIString(meteringModes[mode - 1]);
                }
                else
                    return "";
            }
        }

        /// <summary>
        /// Indicates Metering mode exist
        /// </summary>
        public bool HasMeteringMode
        {
            get { return _item.Properties.KeyExists("MeteringMode", "http://sw.nokia.com/MdE"); }
        }
        #endregion

        #region WhiteBalance
        /// <summary>
        /// Gets White balance
        /// </summary>
        public string WhiteBalance
        {
            get
            {
                if (_item.Properties.KeyExists("WhiteBalance", "http://sw.nokia.com/MdE"))
                {
                    int mode = MDataStoreUtils.GetIntProperty(_item, "WhiteBalance", "http://sw.nokia.com/MdE");
                    // Only 0 maps to the auto text; every other stored code, including unexpected
                    // ones, is shown as manual.
                    switch (mode)
                    {
                        case 0: return NPResourceUtilities.GetUIString("IDS_WHITE_BALANCE_AUTO");
                        default: return NPResourceUtilities.GetUIString("IDS_WHITE_BALANCE_MANUAL");
                    }
                }
                else
                    return "";
            }

        }

        /// <summary>
        /// Indicates if White balance exist
        /// </summary>
        public bool HasWhiteBalance
        {
            get { return _item.Properties.KeyExists("WhiteBalance", "http://sw.nokia.com/MdE"); }
        }
        #endregion

        #region Flash
        /// <summary>
        /// Gets Flash ON OFF
        /// </summary>
        public string Flash
        {
            get
            {
                if (_item.Properties.KeyExists("Flash", "http://sw.nokia.com/MdE"))
                {
                    // The integer packs several flags, which the next lines decode by bit
                    // position.
                    int flash = MDataStoreUtils.GetIntProperty(_item, "Flash", "http://sw.nokia.com/MdE");

                    // Bit 0 tells whether the flash fired.
                    bool fired = (flash & 0x01) > 0;
                    // Dividing by 8 drops the low three bits, and the mask keeps the next two,
                    // giving a mode from 0 to 3 for non-negative input. For example, 25 (0x19)
                    // gives 25 / 8 = 3, which stays 3 after masking.
                    int flashMode = (flash / 8) & 0x03;
                    // Bit 6 (0x40) marks red-eye reduction.
                    bool flashRedeye = (flash & 0x40) > 0;

                    String flashValue = fired
                        ? NPResourceUtilities.GetUIString("IDS_FLASH_YES")
                        : NPResourceUtilities.GetUIString("IDS_FLASH_NO");

                    String flashModeValue = "";
                    // Modes 1 and 2 share the forced text, mode 3 gets the auto text, and mode 0
                    // adds nothing.
                    switch (flashMode)
                    {
                        case 1:
                        case 2:
                            flashModeValue = NPResourceUtilities.GetUIString("IDS_FLASH_MODE_FORCED");
                            break;
                        case 3:
                            flashModeValue = NPResourceUtilities.GetUIString("IDS_FLASH_MODE_AUTO");
                            break;
                        default:
                            // Unknown modes won't be displayed
                            break;
                    }

                    // Parts are joined with a comma and a space only when they are non-empty. For
                    // example, 25 yields the yes text then the auto text, and 16 (0x10) yields the
                    // no text then the forced text.
                    if (flashModeValue != "")
                    {
                        flashValue = flashValue + ", " + flashModeValue;
                    }

                    // Red-eye is appended last, so the order is always fired state, mode, red-eye.
                    // For example, 89 (0x59) produces all three parts: yes, auto and red-eye.
                    if (flashRedeye)
                    {
                        flashValue = flashValue + ", " + NPResourceUtilities.GetUIString("IDS_FLASH_MODE_REDEYE");
                    }

                    return flashValue;
                }
                else
                    return "";
            }

        }

        /// <summary>
        /// Indicates Flash ON OFF exist
        /// </summary>

        public bool HasFlash
        {
            get { return _item.Properties.KeyExists("Flash", "http://sw.nokia.com/MdE"); }
        }
        #endregion

        #region ExifVersion
        /// <summary>
        /// Gets ExifVersion
        /// </summary>
        public string ExifVersion
        {
            get
            {
                if (_item.Properties.KeyExists("ExifVersion", "http://sw.nokia.com/MdE"))
                {
                    // Returned as stored; a missing key gives null, not an empty string.
                    return MDataStoreUtils.GetStringProperty(_item, "ExifVersion", "http://sw.nokia.com/MdE");
                }
                else
                    return null;
            }
        }

        public bool HasExifVersion
        {
            get { return _item.Properties.KeyExists("ExifVersion", "http://sw.nokia.com/MdE"); }
        }

        #endregion

        #region ColourSpace
        /// <summary>
        /// Gets the ColourSpace
        /// </summary>
        public int ColourSpace
        {
            get
            {
                if (_item.Properties.KeyExists("ColourSpace", "http://sw.nokia.com/MdE"))
                {
                    // Zero stands for a missing tag as well as a stored zero.
                    return MDataStoreUtils.GetIntProperty(_item, "ColourSpace", "http://sw.nokia.com/MdE");
                }
                else
                    return 0;
            }
        }

        public bool HasColourSpace
        {
            get { return _item.Properties.KeyExists("ColourSpace", "http://sw.nokia.com/MdE"); }
        }
        #endregion

        #region RelatedSoundFile
        /// <summary>
        /// Get Related Sound File
        /// </summary>
        public string RelatedSoundFile
        {
            get
            {
                if (_item.Properties.KeyExists("RelatedSoundFile", "http://sw.nokia.com/MdE"))
                {
                    // The stored string is passed through unchanged; null means the key is
                    // missing.
                    return MDataStoreUtils.GetStringProperty(_item, "RelatedSoundFile", "http://sw.nokia.com/MdE");
                }
                else
                    return null;
            }
        }

        /// <summary>
        /// Indicates Related Sound File exist
        /// </summary>
        public bool HasRelatedSoundFile
        {
            get { return _item.Properties.KeyExists("RelatedSoundFile", "http://sw.nokia.com/MdE"); }
        }
        #endregion

        #region DateTime
        /// <summary>
        /// Gets DateTime
        /// </summary>
        public string DateTime
        {
            get
            {
                if (_item.Properties.KeyExists("DateTime", "http://sw.nokia.com/MdE"))
                {
                    // Reads by direct cast rather than through the string helper, so the stored
                    // object must be a string or null, or the cast throws. The text is returned
                    // unparsed and unlocalized.
                    return (string)_item.Properties["DateTime", "http://sw.nokia.com/MdE"];
                }
                return null;
            }
        }

        public bool HasDateTime
        {
            get { return _item.Properties.KeyExists("DateTime", "http://sw.nokia.com/MdE"); }
        }
        #endregion

        #region Orientation
        /// <summary>
        /// Gets Orientation
        /// </summary>
        public int Orientation
        {
            get
            {
                if (_item.Properties.KeyExists("Orientation", "http://sw.nokia.com/MdE"))
                {
                    // Returns the raw orientation code, with 0 when the tag is missing; nothing
                    // here maps it to text or a rotation.
                    return MDataStoreUtils.GetIntProperty(_item, "Orientation", "http://sw.nokia.com/MdE");
                }
                return 0;
            }
        }

        /// <summary>
        /// Indicates Orientation  exist
        /// </summary>
        public bool HasOrientation
        {
            get { return _item.Properties.KeyExists("Orientation", "http://sw.nokia.com/MdE"); }
        }
        #endregion

        #region XResolution
        /// <summary>
        /// Gets X Resolution
        /// </summary>
        public string XResolution
        {
            get
            {
                if (_item.Properties.KeyExists("XResolution", "http://sw.nokia.com/MdE"))
                {
                    // The double is unboxed directly and rounded to a whole number by the F0
                    // format. For example, 72.0 gives "72" and 299.7 gives "300", followed by a
                    // space and the localized DPI label.
                    return ((double)_item.Properties["XResolution", "http://sw.nokia.com/MdE"]).ToString("F0") + " " +
                        NPResourceUtilities.GetUIString("IDS_RESOLUTION_DPI");
                }
                else
                    return "";
            }
        }

        /// <summary>
        /// Indicates X Resolution exist
        /// </summary>
        public bool HasXResolution
        {
            get { return _item.Properties.KeyExists("XResolution", "http://sw.nokia.com/MdE"); }
        }

        #endregion

        #region YResolution
        /// <summary>
        /// Gets Y Resolution
        /// </summary>
        public string YResolution
        {
            get
            {
                if (_item.Properties.KeyExists("YResolution", "http://sw.nokia.com/MdE"))
                {
                    // Same rounding and DPI label as XResolution.
                    return ((double)_item.Properties["YResolution", "http://sw.nokia.com/MdE"]).ToString("F0") + " " +
                        NPResourceUtilities.GetUIString("IDS_RESOLUTION_DPI");
                }
                else
                    return "";
            }
        }

        /// <summary>
        /// Indicates Y Resolution exist
        /// </summary>
        public bool HasYResolution
        {
            get { return _item.Properties.KeyExists("YResolution", "http://sw.nokia.com/MdE"); }
        }
        #endregion

        #region SamplesPerPixel
        /// <summary>
        /// Gets SamplesPerPixel
        /// </summary>
        public int SamplesPerPixel
        {
            get
            {
                if (_item.Properties.KeyExists("SamplesPerPixel", "http://sw.nokia.com/MdE"))
                {
                    // Zero stands for a missing tag as well as a stored zero, as in the other
                    // integer getters.
                    return MDataStoreUtils.GetIntProperty(_item, "SamplesPerPixel", "http://sw.nokia.com/MdE");
                }
                else
                    return 0;
            }
        }

        /// <summary>
        /// Indicates SamplesPerPixel exist
        /// </summary>
        public bool HasSamplesPerPixel
        {
            get { return _item.Properties.KeyExists("SamplesPerPixel", "http://sw.nokia.com/MdE"); }
        }
        #endregion

        #region BitsPerSample
        /// <summary>
        /// Gets Bits Per Sample
        /// </summary>
        public int BitsPerSample
        {
            get
            {
                if (_item.Properties.KeyExists("BitsPerSample", "http://sw.nokia.com/MdE"))
                {
                    return MDataStoreUtils.GetIntProperty(_item, "BitsPerSample", "http://sw.nokia.com/MdE");
                }
                else
                    return 0;
            }

        }

        /// <summary>
        /// Indicates Bits Per Sample exist
        /// </summary>
        public bool HasBitsPerSample
        {
            get { return _item.Properties.KeyExists("BitsPerSample", "http://sw.nokia.com/MdE"); }
        }
        #endregion

        #region ComponentConfiguration
        /// <summary>
        /// Gets ComponentConfiguration
        /// </summary>
        public string ComponentConfiguration
        {
            get
            {
                // The store key is spelled ComponentsConfiguration, unlike the property name.
                // Renaming the property must leave this key string unchanged, and the Has check
                // uses the same spelling.
                if (_item.Properties.KeyExists("ComponentsConfiguration", "http://sw.nokia.com/MdE"))
                {
                    return MDataStoreUtils.GetStringProperty(_item, "ComponentsConfiguration", "http://sw.nokia.com/MdE");
                }
                else
                    return null;
            }
        }

        /// <summary>
        /// Indicates ComponentConfiguration exist
        /// </summary>
        public bool HasComponentConfiguration
        {
            get { return _item.Properties.KeyExists("ComponentsConfiguration", "http://sw.nokia.com/MdE"); }
        }
        #endregion

        #region FlashPixVersion
        /// <summary>
        /// Gets FlashPixVersion
        /// </summary>
        public string FlashPixVersion
        {
            get
            {
                if (_item.Properties.KeyExists("FlashPixVersion", "http://sw.nokia.com/MdE"))
                {
                    return MDataStoreUtils.GetStringProperty(_item, "FlashPixVersion", "http://sw.nokia.com/MdE");
                }
                else
                    return null;
            }
        }

        /// <summary>
        /// Indicates FlashPixVersion exist
        /// </summary>
        public bool HasFlashPixVersion
        {
            get { return _item.Properties.KeyExists("FlashPixVersion", "http://sw.nokia.com/MdE"); }
        }
        #endregion

        #region YCbCrPositioning
        /// <summary>
        /// Gets YCbCrPositioning
        /// </summary>
        public int YCbCrPositioning
        {
            get
            {
                if (_item.Properties.KeyExists("YCbCrPositioning", "http://sw.nokia.com/MdE"))
                {
                    return MDataStoreUtils.GetIntProperty(_item, "YCbCrPositioning", "http://sw.nokia.com/MdE");
                }
                else
                    return 0;
            }
        }

        /// <summary>
        /// Indicates YCbCrPositioning exist
        /// </summary>
        public bool HasYCbCrPositioning
        {
            get { return _item.Properties.KeyExists("YCbCrPositioning", "http://sw.nokia.com/MdE"); }
        }
        #endregion
    }
}
