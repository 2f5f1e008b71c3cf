using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Text.RegularExpressions;
using System.Collections;
using System.Xml;
using MDE = Nokia.MPlatform.MItems;
using NPDataStoreLib = Nokia.NokiaPhotos.DataStoreLib;
using Nokia.NokiaPhotos.ClassLibrary;
using Nokia.NokiaPhotos.NPResources;

namespace Nokia.NokiaPhotos.Utilities
{
    internal class ApplicationUtilities
    {
                
        public const int MIN_THUMB_SIZE = 64;
        public const int MAX_THUMB_SIZE = 640;
        /// <summary>
        /// This method is used to flash the taskbar icon
        /// </summary>
        /// <param name="hwnd"></param>
        /// <param name="bInvert"></param>
        /// <returns></returns>
        [DllImport("user32.dll")]
        private static extern bool FlashWindow(IntPtr hwnd, bool bInvert);

        /// <summary>
        /// Copies any sequence into an array and reuses the array overload.
        /// </summary>
        public static Dictionary<string, string> ParseCmdArgs(IEnumerable<string> args)
        {
            List<string> lst = new List<string>(args);
            return ParseCmdArgs(lst.ToArray());
        }

        /// <summary>
        /// This method parses the cmd line args that were passed while launching and returns them to the calling view
        /// as a dictionary object
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public static Dictionary<string, string> ParseCmdArgs(string[] args)
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();
            if (args.Length > 0)
            {
                for (int i = 0; i < args.Length; i++)
                {
                    if (IsFlag(args[i]))
                    {
                        // Unanchored match: "/a:b:c" gives name "a" and value "b:c", since \w
                        // stops at the first colon and .+ takes the rest.
                        string pattern = @"(?<argname>/\w+):(?<argvalue>.+)";
                        Match match = Regex.Match(args[i], pattern);
                        if (match.Success)
                        {
                            dict.Add(RemoveFlagMark(match.Groups["argname"].Value), match.Groups["argvalue"].Value);
                            continue;
                        }
                        else
                        {
                            pattern = @"(?<argname>\-\w+):(?<argvalue>.+)";
                            match = Regex.Match(args[i], pattern);
                            if (match.Success)
                            {
                                dict.Add(RemoveFlagMark(match.Groups["argname"].Value), match.Groups["argvalue"].Value);
                                continue;
                            }
                            else
                            {
                                pattern = @"(?<argname>\-\w+)";
                                match = Regex.Match(args[i], pattern);
                                if (match.Success)
                                {
                                    string argName = RemoveFlagMark(match.Groups["argname"].Value);
                                    // A flag in last place with no value ends parsing quietly
                                    // through the break below, dropping that flag.
                                    if (i + 1 < args.Length)
                                    {
                                        string argValue = args[++i];
                                        if (IsFlag(argValue))
                                        {
                                            throw new ArgumentException(
                                                "The command line arguments are improperly formed. \nUse /argname:argvalue or \n-argname:argvalue or \n-argname argvalue or \n/argname argvalue.");
                                        }

                                        // Names in the separated forms are lowercased, but the
                                        // name:value forms keep the case as typed, so lookups must
                                        // match both.
                                        dict.Add(argName.ToLower(), argValue);
                                        continue;
                                    }

                                    break;
                                }
                                else
                                {
                                    pattern = @"(?<argname>/\w+)";
                                    match = Regex.Match(args[i], pattern);
                                    if (match.Success)
                                    {
                                        string argName = RemoveFlagMark(match.Groups["argname"].Value);
                                        if (i + 1 < args.Length)
                                        {
                                            string argValue = args[++i];
                                            if (IsFlag(argValue))
                                            {
                                                throw new ArgumentException(
                                                    "The command line arguments are improperly formed. \nUse /argname:argvalue or \n-argname:argvalue or \n-argname argvalue or \n/argname argvalue.");
                                            }

                                            dict.Add(argName.ToLower(), argValue);
                                            continue;
                                        }

                                        break;
                                    }
                                }
                            }
                        }
                    }
                    else if (!dict.ContainsKey("DataStorePath"))
                    {
                        try
                        {
                            // If Path.Combine throws on bad path characters, the error is logged
                            // and parsing goes on; keys added before the failure stay.
                            dict.Add("DataStorePath", Path.Combine(args[i], "DataStore"));
                            dict.Add("ThumbPath", Path.Combine(args[i], "Thumbnails"));
                            dict.Add("SearchPath", Path.Combine(args[i], "Keywords"));
                        }
                        catch (Exception)
                        {
                            NPExceptionHelper.ProcessUnhandledExceptionLogOnly(NPExceptionHelper.NewArgumentException("Invalid command line parameter" + args[i]));
                        }
                    }
                    else
                    {
                        throw new ArgumentException("Command line arguments accept only one argument without argument name validator.");
                    }
                }
            }

            return dict;
        }

        private static bool IsFlag(string str)
        {
            return str.StartsWith("-") || str.StartsWith("/");
        }

        private static string RemoveFlagMark(string str)
        {
            if (str.StartsWith("-") || str.StartsWith("/"))
            {
                return str.Substring(1);
            }

            return str;
        }


        /// <summary>
        /// This method finds and returns the next child element of a particualr
        /// type with a particular AutomationId, if it doesnt find one it then 
        /// returns a null reference.
        /// if the obj being searched for is not of FrameworkElement type then 
        /// the method will try to see if elements has a nameto be compared on
        /// </summary>
        /// <param name="typeToFind"></param>
        /// <param name="parent"></param>
        /// <param name="AutomationID"></param>
        /// <returns></returns>
        public static DependencyObject FindNextChildElement(Type typeToFind, DependencyObject parent, string NameToFind)
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                if (child.GetType() == typeToFind)
                {
                    if (child is FrameworkElement)
                    {
                        if ((child as FrameworkElement).Name == NameToFind)
                        {
                            return child;
                        }
                        else
                        {
                            //recursive call to child
                            DependencyObject tChild = FindNextChildElement(typeToFind, child, NameToFind);
                            if (tChild != null)
                                return tChild;
                        }
                    }
                    else
                    {
                        //if its not a framework element then its some classname to find
                        if (child.ToString() == NameToFind)
                            return child;
                    }
                }
                else
                {
                    //recursive call to child
                    DependencyObject tChild = FindNextChildElement(typeToFind, child, NameToFind);
                    if (tChild != null)
                        return tChild;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the first exact type match, depth-first, in child order.
        /// </summary>
        public static DependencyObject FindNextChildElement(Type typeToFind, DependencyObject parent)
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                if (child.GetType() == typeToFind)
                {
                    return child;
                    
                }
                    //recursive call to child
                    DependencyObject tChild = FindNextChildElement(typeToFind, child);
                    if (tChild != null)
                        return tChild;
            }

            return null;
        }


        /// <summary>
        /// This method finds all the childs with the mentioned typeToFind
        /// and adds them to the children array
        /// </summary>
        /// <param name="typeToFind"></param>
        /// <param name="parent"></param>
        /// <param name="children"></param>
        /// <returns></returns>

        public static bool FindChildItems(Type typeToFind, DependencyObject parent, ref List<DependencyObject> children)
        {
            // Does not look inside a matched element, so matches nested in a match are skipped.
            // Always returns true.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                if (child.GetType() == typeToFind)
                    children.Add(child);
                else
                    FindChildItems(typeToFind, child, ref children);
            }

            return true;
        }

        /// <summary>
        /// This method searches up the Parent Tree for a given type and returns it
        /// </summary>
        /// <param name="child"></param>
        /// <param name="parentType"></param>
        /// <returns></returns>
        public static FrameworkElement FindParentFrameworkElement(FrameworkElement child, string parentName)
        {
            //Get the Visual Parent for all FrameworkElements
            DependencyObject parentObject = VisualTreeHelper.GetParent(child);

            while (parentObject != null)
            {
                //if the parent equals the type, we are done! return it
                if (parentObject is FrameworkElement && (parentObject as FrameworkElement).Name == parentName)
                {
                    break;
                }

                //otherwise try the next parent
                parentObject = VisualTreeHelper.GetParent(parentObject);
            }

            return parentObject as FrameworkElement;
        }

        /// <summary>
        /// This method searches up the Parent Tree for a given type and returns it
        /// </summary>
        /// <param name="child"></param>
        /// <param name="parentType"></param>
        /// <returns></returns>
        public static FrameworkElement FindParentFrameworkElement(FrameworkElement child, Type parentType)
        {
            //Get the Visual Parent for all FrameworkElements
            DependencyObject parentObject = VisualTreeHelper.GetParent(child);

            while (parentObject != null)
            {
                //if the parent equals the type, we are done! return it
                if (parentObject is FrameworkElement && parentObject.GetType() == parentType)
                {
                    break;
                }

                //otherwise try the next parent
                parentObject = VisualTreeHelper.GetParent(parentObject);
            }

            return parentObject as FrameworkElement;
        }

        /// <summary>
        /// Exact type match up the visual tree, skipping the element itself; null at the root.
        /// </summary>
        public static DependencyObject FindParentElement(Type typeToFind, DependencyObject child)
        {
            DependencyObject parentObject = VisualTreeHelper.GetParent(child);

            if (parentObject == null)
                return null;

            if (parentObject.GetType() == typeToFind)
                return parentObject;
            else
                return FindParentElement(typeToFind, parentObject);
        }


        /// <summary>
        /// This method is used to Load the the resources embedded inside the assembly
        /// </summary>
        /// <param name="relativeUri"></param>
        /// <returns></returns>
        public static string LoadembeddedResourceFile(string relativeUri)
        {
            XmlDocument xDoc = new XmlDocument();
            // A null resolver stops external DTDs and entities from being fetched while parsing.
            xDoc.XmlResolver = null;
            Uri uri = new Uri(relativeUri, UriKind.Relative);
            // GetResourceStream returns null for a missing resource, so .Stream throws
            // NullReferenceException there.
            Stream str = Application.GetResourceStream(uri).Stream;
            xDoc.Load(str);
            return xDoc.OuterXml;
        }

        /// <summary>
        /// This method checks if the item in question if from Images or Videos only  
        /// </summary>
        /// <param name="nValue"></param>
        /// <returns></returns>
        public static bool IsOrganizeViewItem(string strGUID)
        {
            string str = "Item";
            // The GUID is put into the query text between quotes as given; a quote inside it
            // changes the query.
            MDE.IMEnum mdeItem = NPDataStoreLib.MDataStoreUtils.DataStore.Get(str, "Item.GUID = \"" + strGUID + "\"", "");
            if (mdeItem != null && mdeItem.Count > 0)
            {
                if (NPCTHelper.Instance.IsItemOfSchemaType((mdeItem[0] as MDE.IMItem), "Image")
                    || NPCTHelper.Instance.IsItemOfSchemaType((mdeItem[0] as MDE.IMItem), "Video"))
                    return true;
            }

            return false;
        }


        /// <summary>
        /// This method recursively finds the right itemcontainer generated for the given selecteditem
        /// </summary>
        /// <param name="cont"></param>
        /// <param name="selitem"></param>
        /// <returns></returns>
        public static DependencyObject FindObject(ItemsControl cont, object selitem)
        {
            // Returns null as soon as one top-level container has not been generated, without
            // checking later items; it assumes each container is itself an ItemsControl.
            foreach (object item in cont.Items)
            {
                DependencyObject contDObj = cont.ItemContainerGenerator.ContainerFromItem(item);
                if (contDObj == null)
                    return null;

                DependencyObject obj = (contDObj as ItemsControl).ItemContainerGenerator.ContainerFromItem(selitem);
                if (obj != null)
                    return obj;
                else
                {
                    DependencyObject recObj;
                    if ((contDObj as ItemsControl).HasItems)
                    {
                        recObj = FindObject(contDObj as ItemsControl, selitem);
                        if (recObj != null)
                            return recObj;
                    }
                }
            }

            return null;
        }


        /// <summary>
        /// This method returns a formatted list of items with file labels or descriptions
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        public static string GetFileReport(MDE.IMEnum e, string title)
        {
            // Add item count in the report
            title = string.Format(title, "({0}){1}");
            string fileList = "\n" + GetFileList(e);
            return string.Format(title, e.Count, fileList);
        }


        /// <summary>
        /// This method gets the list of files as a formatted text
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        public static string GetFileList(MDE.IMEnum items)
        {
            StringBuilder sb = new StringBuilder();
            if (items != null)
            {
                foreach (MDE.IMItem item in items)
                {
                    // Items that are not a supported visual type are left out of the list, while
                    // the count in GetFileReport still includes them.
                    if (NPCTHelper.Instance.IsSupportedVisualType(item))
                    {
                        // Each line begins with two spaces to indent it under the title.
                        string strLine = "  ";   //Usage of extra spaces in front is deliberate

                        string strFileLabel = NPDataStoreLib.MDataStoreUtils.GetStringProperty(item, "Title", "http://sw.nokia.com/MdE");

                        if (strFileLabel != null && strFileLabel.Length > 0)
                        {
                            strLine += strFileLabel;
                        }
                        //Check if it is message item (for printing report and email)
                        else if ((item.Properties as MDE.IMEnumProperty).KeyExists("ItemType", "http://sw.nokia.com/MdE"))
                        {
                            string strItemType = Convert.ToString((item.Properties as MDE.IMEnumProperty)["ItemType", "http://sw.nokia.com/MdE"]);

                            switch (strItemType)
                            {
                                // Messages with no title show To or From, the other party and the
                                // short date, only when the Received flag is present.
                                case "application/vnd.nokia.mde.sms":
                                case "application/vnd.nokia.mde.mms":
                                    if ((item.Properties as MDE.IMEnumProperty).KeyExists("Received", "http://sw.nokia.com/MdE"))
                                    {
                                        bool bReceived = Convert.ToBoolean((item.Properties as MDE.IMEnumProperty)["Received", "http://sw.nokia.com/MdE"]);
                                        string strFrom = null;
                                        string strSender = null;
                                        DateTime dtTime = DateTime.MinValue;

                                        if (bReceived)
                                        {
                                            strFrom = NPResources.NPResourceUtilities.GetUIString("IDS_FROM");
                                            if ((item.Properties as MDE.IMEnumProperty).KeyExists("Sender", "http://sw.nokia.com/MdE"))
                                            {
                                                strSender = NPDataStoreLib.MDataStoreUtils.GetStringProperty(item, "Sender", "http://sw.nokia.com/MdE");
                                            }
                                        }
                                        else
                                        {
                                            strFrom = NPResources.NPResourceUtilities.GetUIString("IDS_TO");
                                            if ((item.Properties as MDE.IMEnumProperty).KeyExists("ToWhom", "http://sw.nokia.com/MdE"))
                                            {
                                                strSender = NPDataStoreLib.MDataStoreUtils.GetStringProperty(item, "ToWhom", "http://sw.nokia.com/MdE");
                                            }
                                        }
                                        if ((item.Properties as MDE.IMEnumProperty).KeyExists("CreationDate", "http://sw.nokia.com/MdE"))
                                        {
                                            dtTime = Convert.ToDateTime((item.Properties as MDE.IMEnumProperty)["CreationDate", "http://sw.nokia.com/MdE"]);
                                        }

                                        if (strFrom != null && strFrom.Length > 0)
                                        {
                                            strLine += strFrom + " ";
                                        }
                                        if (strSender != null && strSender.Length > 0)
                                        {
                                            strLine += strSender + " ";
                                        }
                                        if (DateTime.MinValue != dtTime)
                                        {
                                            strLine += "(" + dtTime.ToShortDateString() + ")";
                                        }
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }

                        string strFileName = NPDataStoreLib.MDataStoreUtils.GetStringProperty(item, "URI", "http://sw.nokia.com/MdE");

                        {
                            if (strFileName != null && strFileName.Length > 0)
                            {
                                // The URI is wrapped in parentheses only when a title property
                                // exists, even an empty one; with no title it stands alone.
                                if (strFileLabel != null)
                                {
                                    strLine += " (";
                                }
                                strLine += strFileName;
                                if (strFileLabel != null)
                                {
                                    strLine += ")";
                                }
                            }
                        }

                        strLine += "\n";
                        sb.Append(strLine);
                    }
                    else
                    {
                        continue;
                    }
                }
            }
            // Only the trailing newline is removed; an empty or null list gives an empty string.
            return sb.ToString().TrimEnd(new char[] { '\n' });
        }


        /// <summary>
        /// This method will flash the Photo.exe application on the taskbar
        /// </summary>
        /// <param name="wnd"></param>
        public static void Flash(Window wnd)
        {
            IntPtr handle = new WindowInteropHelper(wnd).Handle;
            FlashWindow(handle, true);
            return;
        }

        /// <summary>
        /// This method takes double, decimal value for latitude and returns latitude string
        /// with format specified in Preferences panel
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public static string GetLatitudeString(double val)
        {
            // double.MinValue means no latitude and gives an empty string.
            if (val != double.MinValue)
            {
                if (NPUIGlobals.OptionsController.CoordinateFormat == NPOptionsController.ENPCoordinateFormat.Decimal)
                {
                    // Decimal form keeps four places, for example 60.123456 gives 60.1235,
                    // formatted with the current culture.
                    return Math.Round(val, 4).ToString();
                }
                else if (NPUIGlobals.OptionsController.CoordinateFormat == NPOptionsController.ENPCoordinateFormat.DegMin)
                {
                    return ApplicationUtilities.ConvertCoordinateToDegMinForm(val, true);
                }
                else
                {
                    return ApplicationUtilities.ConvertCoordinateToDegMinSecForm(val, true);
                }
            }
            else
                // in case latitude is not available
                return "";
        }

        /// <summary>
        /// This method returns converts the double, decimal values to longitude string 
        /// with format specified in Preference panel
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public static string GetLongitudeString(double val)
        {
            if (val != double.MinValue)
            {
                if (NPUIGlobals.OptionsController.CoordinateFormat == NPOptionsController.ENPCoordinateFormat.Decimal)
                {
                    return Math.Round(val, 4).ToString();
                }
                else if (NPUIGlobals.OptionsController.CoordinateFormat == NPOptionsController.ENPCoordinateFormat.DegMin)
                {
                    return ApplicationUtilities.ConvertCoordinateToDegMinForm(val, false);
                }
                else
                {
                    return ApplicationUtilities.ConvertCoordinateToDegMinSecForm(val, false);
                }
            }
            else
                // in case longitude is not available
                return "";
        }

        /// <summary>
        /// This method converts the double, decimal value to DMS format;
        /// considers latitude as parameter to decide the parameter name
        /// - D:Degree, M:Minute, S:Second
        /// </summary>
        /// <param name="dValue"></param>
        /// <returns></returns>
        public static string ConvertCoordinateToDegMinSecForm(double dValue, bool typeLatitude)
        {
            string strValue = "";
            string hemisphereType = "";
            // Truncation toward zero keeps the sign on degrees only: -33.5 gives -33, and the
            // minutes and seconds below use absolute values.
            int intDegree = (int)Math.Truncate(dValue);

            if (typeLatitude)
            {
                // The sign of the whole value picks the hemisphere, so 0.5 north shows as N;
                // exactly 0 counts as south for latitude and east for longitude.
                if (dValue > 0)
                {
                    hemisphereType = NPResourceUtilities.GetUIString("IDS_LOCATION_NORTH_SHORT");
                }
                else
                {
                    hemisphereType = NPResourceUtilities.GetUIString("IDS_LOCATION_SOUTH_SHORT");
                }
            }
            else
            {
                if (dValue < 0)
                {
                    hemisphereType = NPResourceUtilities.GetUIString("IDS_LOCATION_WEST_SHORT");
                }
                else
                {
                    hemisphereType = NPResourceUtilities.GetUIString("IDS_LOCATION_EAST_SHORT");
                }
            }
            strValue = Math.Abs(intDegree) + "°";

            double decDifferDegree = Math.Abs(dValue) - Math.Abs(intDegree);
            // Worked example: 60.1708 gives 60°, fraction 0.1708, 10.248 minutes giving 10', then
            // 0.248×60=14.88 rounded to 15", so 60°10'15"N.
            strValue += Math.Truncate(decDifferDegree * 60) + "'";

            double decD = Math.Abs(decDifferDegree * 60) - Math.Abs(Math.Truncate(decDifferDegree * 60));
            // Rounding can give 60", for example 59.9999 seconds, without carrying into the
            // minutes.
            strValue += Math.Round(Math.Abs(decD * 60)) + "\"";

            strValue += hemisphereType;

            return strValue;
        }

        /// <summary>
        /// This method converts the double, decimal value to DM format;
        /// considers latitude as parameter to decide the parameter name
        /// - D:Degree, M:Minute
        /// </summary>
        /// <param name="dValue"></param>
        /// <param name="typeLatitude"></param>
        /// <returns></returns>
        public static string ConvertCoordinateToDegMinForm(double dValue, bool typeLatitude)
        {
            string strValue = "";
            string hemisphereType = "";
            int intDegree = (int)Math.Truncate(dValue);
            if (typeLatitude)
            {
                if (dValue > 0)
                {
                    hemisphereType = NPResourceUtilities.GetUIString("IDS_LOCATION_NORTH_SHORT");
                }
                else
                {
                    hemisphereType = NPResourceUtilities.GetUIString("IDS_LOCATION_SOUTH_SHORT");
                }
            }
            else
            {
                if (dValue < 0)
                {
                    hemisphereType = NPResourceUtilities.GetUIString("IDS_LOCATION_WEST_SHORT");
                }
                else
                {
                    hemisphereType = NPResourceUtilities.GetUIString("IDS_LOCATION_EAST_SHORT");
                }
            }
            strValue = Math.Abs(intDegree) + "°";

            double decDifferDegree = Math.Abs(dValue) - Math.Abs(intDegree);
            // Minutes keep four decimals: 60.1708 gives 60°10.248'.
            strValue += Math.Abs(Math.Round(decDifferDegree * 60, 4)) + "'";

            strValue += hemisphereType;

            return strValue;
        }

        /// <summary>
        /// This function is used to find whether the given file contains GeoEXIF metadata
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static bool HasGeoEXIF(string path)
        {
            bool bReturn = false;
            try
            {
		        string ext = Path.GetExtension(path).ToLower();
                // The extension check avoids reading non-JPEG files; case is ignored.
                if (ext != ".jpg" && ext != ".jpeg" && ext != ".jpe" && ext != ".jfif")   // only jpegs will have geoexif
                    return bReturn;

                // The whole file is read into memory so the decoder does not keep the file open.
                byte[] bytes = File.ReadAllBytes(path);
                BitmapDecoder decoder = BitmapDecoder.Create(new MemoryStream(bytes), BitmapCreateOptions.PreservePixelFormat | BitmapCreateOptions.IgnoreColorProfile, BitmapCacheOption.None);
                if (decoder != null && decoder.CodecInfo.FileExtensions.Contains("jpg"))
                {
                    BitmapMetadata metadata = decoder.Frames[0].Metadata as BitmapMetadata;
                    if (metadata != null)
                    {
                        // EXIF GPS tags 1 to 4 are latitude ref, latitude, longitude ref and
                        // longitude; all four must be present. Any read or decode error returns
                        // false.
                        object latitude = metadata.GetQuery("/app1/ifd/gps/subifd:{ulong=1}");
                        object longitude = metadata.GetQuery("/app1/ifd/gps/subifd:{ulong=3}");
                        object latitudeRef = metadata.GetQuery("/app1/ifd/gps/subifd:{ulong=2}");
                        object longitudeRef = metadata.GetQuery("/app1/ifd/gps/subifd:{ulong=4}");

                        if (latitude != null && longitude != null && latitudeRef != null && longitudeRef != null)
                        {
                            bReturn = true;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return bReturn;
        }
    }
}
