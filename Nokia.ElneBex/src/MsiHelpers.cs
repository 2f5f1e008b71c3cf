/*
 * Wraps a few Windows Installer functions from msi.dll so callers get managed results instead of
 * raw status codes: a component's path, a file's version or language, the products that share an
 * upgrade code, and a product property. Each wrapper gives the native side a StringBuilder to fill
 * and passes its capacity by reference. It then maps the returned uint to a value, to an empty
 * string or null, or to a Win32Exception for the failures it treats as errors. The class has only
 * static members and a private constructor.
 */
using System;
using System.Text;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;
using System.ComponentModel;

namespace Nokia.ElneBex
{
	public class MsiHelpers
	{
        private const int DEFAULT_BUFFER_SIZE = 512;

        /// <summary>
        /// Standard Win32 status codes, compared against the uint results of the msi.dll calls.
        /// </summary>
        private const uint ERROR_SUCCESS = 0;
        private const uint ERROR_FILE_NOT_FOUND = 2;
        private const uint ERROR_ACCESS_DENIED = 5;
        private const uint ERROR_INVALID_DATA = 13;
        private const uint ERROR_MORE_DATA = 234;
        private const uint ERROR_FILE_INVALID = 1006;
        private const uint ERROR_UNKNOWN_PRODUCT = 1605;
        private const uint ERROR_UNKNOWN_PROPERTY = 1608;

        /// <summary>
        /// Mirrors the Windows Installer install-state codes that MsiLocateComponent returns.
        /// ADVERTISED and REMOVED share the value 1, so a result of 1 compares equal to both, and
        /// ToString shows only one of the two names.
        /// </summary>
        public enum INSTALLSTATE
        {
            NOTUSED = -7,
            BADCONFIG = -6,
            INCOMPLETE = -5,
            SOURCEABSENT = -4,
            MOREDATA = -3,
            INVALIDARG = -2,
            UNKNOWN = -1,
            BROKEN = 0,
            ADVERTISED = 1,
            REMOVED = 1,
            ABSENT = 2,
            LOCAL = 3,
            SOURCE = 4,
            DEFAULT = 5
        }

        /// <summary>
        /// Property names accepted by MsiGetProductInfo, usable as the strPropertyName of
        /// GetProductInfo. PRODUCTSTATE and PATCHSTATE are the same string, so a call site cannot
        /// tell them apart.
        /// </summary>
        public const string INSTALLPROPERTY_PACKAGENAME = "PackageName";
        public const string INSTALLPROPERTY_TRANSFORMS = "Transforms";
        public const string INSTALLPROPERTY_LANGUAGE = "Language";
        public const string INSTALLPROPERTY_PRODUCTNAME = "ProductName";
        public const string INSTALLPROPERTY_ASSIGNMENTTYPE = "AssignmentType";
        public const string INSTALLPROPERTY_INSTANCETYPE = "InstanceType";
        public const string INSTALLPROPERTY_AUTHORIZED_LUA_APP = "AuthorizedLUAApp";
        public const string INSTALLPROPERTY_PACKAGECODE = "PackageCode";
        public const string INSTALLPROPERTY_VERSION = "Version";
        public const string INSTALLPROPERTY_PRODUCTICON = "ProductIcon";
        public const string INSTALLPROPERTY_INSTALLEDPRODUCTNAME = "InstalledProductName";
        public const string INSTALLPROPERTY_VERSIONSTRING = "VersionString";
        public const string INSTALLPROPERTY_HELPLINK = "HelpLink";
        public const string INSTALLPROPERTY_HELPTELEPHONE = "HelpTelephone";
        public const string INSTALLPROPERTY_INSTALLLOCATION = "InstallLocation";
        public const string INSTALLPROPERTY_INSTALLSOURCE = "InstallSource";
        public const string INSTALLPROPERTY_INSTALLDATE = "InstallDate";
        public const string INSTALLPROPERTY_PUBLISHER = "Publisher";
        public const string INSTALLPROPERTY_LOCALPACKAGE = "LocalPackage";
        public const string INSTALLPROPERTY_URLINFOABOUT = "URLInfoAbout";
        public const string INSTALLPROPERTY_URLUPDATEINFO = "URLUpdateInfo";
        public const string INSTALLPROPERTY_VERSIONMINOR = "VersionMinor";
        public const string INSTALLPROPERTY_VERSIONMAJOR = "VersionMajor";
        public const string INSTALLPROPERTY_PRODUCTID = "ProductID";
        public const string INSTALLPROPERTY_REGCOMPANY = "RegCompany";
        public const string INSTALLPROPERTY_REGOWNER = "RegOwner";
        public const string INSTALLPROPERTY_UNINSTALLABLE = "Uninstallable";
        public const string INSTALLPROPERTY_PRODUCTSTATE = "State";
        public const string INSTALLPROPERTY_PATCHSTATE = "State";
        public const string INSTALLPROPERTY_PATCHTYPE = "PatchType";
        public const string INSTALLPROPERTY_LUAENABLED = "LUAEnabled";
        public const string INSTALLPROPERTY_DISPLAYNAME = "DisplayName";
        public const string INSTALLPROPERTY_MOREINFOURL = "MoreInfoURL";
        public const string INSTALLPROPERTY_LASTUSEDSOURCE = "LastUsedSource";
        public const string INSTALLPROPERTY_LASTUSEDTYPE = "LastUsedType";
        public const string INSTALLPROPERTY_MEDIAPACKAGEPATH = "MediaPackagePath";
        public const string INSTALLPROPERTY_DISKPROMPT = "DiskPrompt";

        /// <summary>
        /// pcchBuf holds the buffer capacity in characters on entry and is updated by the call; the
        /// return value is an install state, not an error code.
        /// </summary>
        [DllImportAttribute("msi.dll", CharSet = CharSet.Unicode)]
        internal static extern uint MsiLocateComponent(
                                        string strComponent,
                                        StringBuilder lpPathBuffer,
                                        ref uint pcchBuf);

        /// <summary>
        /// Either output buffer may be null with its size set to 0 to ask for only the other value,
        /// which is how the two wrappers below split this call.
        /// </summary>
        [DllImportAttribute("msi.dll", CharSet = CharSet.Unicode)]
        internal static extern uint MsiGetFileVersion(
                    string strFilename,
                    StringBuilder lpVersionBuf,
                    ref uint pcchVersionBuf,
                    StringBuilder lpLangBuf,
                    ref uint pcchLangBuf);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        internal static extern uint MsiGetProductInfo(
           string product,
           string property,
           [Out] StringBuilder valueBuf,
           ref int len);


        /// <summary>
        /// Writes one product code for the given index on each call; the buffer must hold a braced
        /// 38-character GUID plus the terminator.
        /// </summary>
        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        internal static extern uint MsiEnumRelatedProducts(
                            string lpUpgradeCode,
                            uint dwReserved,
                            int iProductIndex,
                            [Out] StringBuilder lpProductBuf);



        private MsiHelpers()
        {
        }

        /// <summary>
        /// Gets the full path of the installed feature matching the given 
        /// componentid. 
        /// </summary>
        /// <param name="strComponent">The component id (guid) to locate</param>
        /// <returns>
        /// The path if the component is installed locally, otherwise 
        /// empty string</returns>
        public static string LocateComponent(string strComponent)
        {
            // 512 characters; a longer path makes the call report a state other than LOCAL, so the
            // method falls back to the empty string.
            uint size = DEFAULT_BUFFER_SIZE;
            StringBuilder buffer = new StringBuilder((int)size);

            // The native state is a signed int returned as uint; the default unchecked conversion
            // maps 0xFFFFFFFF back to -1, so negative states such as UNKNOWN compare correctly.
            MsiHelpers.INSTALLSTATE state = (MsiHelpers.INSTALLSTATE)MsiLocateComponent(
                                strComponent,
                                buffer,
                                ref size);

            // Only these two states return the buffer contents; every other state, including the
            // negative ones, gives an empty string.
            if (state == MsiHelpers.INSTALLSTATE.LOCAL ||
                state == MsiHelpers.INSTALLSTATE.ABSENT)
            {
                return (buffer.ToString());
            }

            return ("");
        }

        /// <summary>
        /// Get the version of the file from the msi win32 api.
        /// </summary>
        /// <param name="strFilename">The path to the file</param>
        /// <returns>Version struct</returns>
        public static Version GetFileVersion(string strFilename)
        {
            uint size = DEFAULT_BUFFER_SIZE;
            // A null language buffer with size 0 asks for the version string alone.
            uint sizelang = 0;
            StringBuilder strver = new StringBuilder((int)size);
                      
            uint ret = MsiGetFileVersion(strFilename, 
                                                  strver,
                                                  ref size,
                                                  null,
                                                  ref sizelang);

            // Success parses the string, and four file-level failures become a Win32Exception that
            // carries the code. Any other status, such as ERROR_MORE_DATA, returns null.
            switch (ret)
            {
                case ERROR_SUCCESS:
                    return(TryParseVersion(strver.ToString()));
                case ERROR_FILE_NOT_FOUND:
                case ERROR_ACCESS_DENIED:
                case ERROR_INVALID_DATA:
                case ERROR_FILE_INVALID:
                    throw new Win32Exception((int)ret);
                default:
                    break;
            }
                     
            return null;
        }

        /// <summary>
        /// Try to parse a version struct from a version string
        /// Returns null if not possible or the version string 
        /// was null or emptystring
        /// </summary>
        /// <param name="strVer"></param>
        /// <returns></returns>
        public static Version TryParseVersion(string strVer)
        {
            Version ver = null;

            if (!String.IsNullOrEmpty(strVer))
            {
                try
                {
                    ver = new Version(strVer);
                }
                catch (FormatException) { }
            }

            return (ver);
        }

        /// <summary>
        /// Get the langage code from the msi win32 api.
        /// </summary>
        /// <param name="strFilename">The path to the file</param>
        /// <returns>Language code as specified for the resource</returns>
        public static string GetFileLanguage(string strFilename)
        {
            uint size = DEFAULT_BUFFER_SIZE;
            // The roles are swapped: the version buffer is null with size 0, and the 512-character
            // buffer receives the language value.
            uint sizelang = 0;
            StringBuilder strlang = new StringBuilder((int)size);

            uint ret = MsiGetFileVersion(strFilename,
                                                  null,
                                                  ref sizelang,
                                                  strlang,
                                                  ref size);

            // Same error mapping as GetFileVersion, except that unlisted statuses return an empty
            // string instead of null.
            switch (ret)
            {
                case ERROR_SUCCESS:
                    return (strlang.ToString());
                case ERROR_FILE_NOT_FOUND:
                case ERROR_ACCESS_DENIED:
                case ERROR_INVALID_DATA:
                case ERROR_FILE_INVALID:
                    throw new Win32Exception((int)ret);
                default:
                    break;
            }

            return ("");
        }


        /// <summary>
        /// Gets all related products for a given upgrade code guid. 
        /// </summary>
        /// <param name="strUpgradeCode"></param>
        /// <returns>
        /// Collection of productcodes for the upgrades
        /// </returns>
        public static Collection<String> GetRelatedProducts(string strUpgradeCode)
        {
            // Capacity 39 fits a braced product-code GUID plus its terminator; one builder is
            // reused, and ToString copies its contents before the next call overwrites them.
            StringBuilder sbProduct = new StringBuilder(39);
            Collection<string> retcoll = new Collection<string>();

            int i = 0;

            // The index is post-incremented, so the calls ask for 0, 1, 2 and on. The first status
            // other than success, including the end of the list, stops the loop, which leaves an
            // empty collection when nothing matches.
            while (MsiEnumRelatedProducts(
                                     strUpgradeCode,
                                     0,
                                     i++,
                                     sbProduct) == ERROR_SUCCESS)
            {
                retcoll.Add(sbProduct.ToString());
            }

            return (retcoll);
        }
        /// <summary>
        /// Get the given product property info
        /// </summary>
        /// <param name="strProductCode">The product code</param>
        /// <param name="strPropertyName">The property name</param>
        /// <returns>The value for the property</returns>
        public static String GetProductInfo(string strProductCode, string strPropertyName)
        {
            int sizechars = 0;

            // This first call, with a null buffer and size 0, only measures: on ERROR_MORE_DATA or
            // ERROR_SUCCESS, sizechars holds the value's length in characters without the
            // terminator.
            uint ret = MsiGetProductInfo(
                                strProductCode,
                                strPropertyName,
                                null,
                                ref sizechars);

            string strval = "";

            if (ret == ERROR_SUCCESS ||
                ret == ERROR_MORE_DATA)
            {
                // Adds room for the terminator; for a value "1.0" the length 3 becomes 4, which is
                // both the builder capacity and the size passed to the second call.
                sizechars++;

                StringBuilder sb = new StringBuilder(sizechars);
                ret = MsiGetProductInfo(strProductCode,
                                        strPropertyName,
                                        sb,
                                        ref sizechars);

                strval = sb.ToString();
            }

            // An unknown property or product is not an error here: strval is still the empty
            // string, so the caller gets "" instead of an exception. Any other failure from either
            // call is thrown.
            if (ret == ERROR_SUCCESS ||
                ret == ERROR_UNKNOWN_PROPERTY ||
                ret == ERROR_UNKNOWN_PRODUCT)
            {
                return (strval);
            }

            throw new Win32Exception((int)ret);
        }




    }
}
