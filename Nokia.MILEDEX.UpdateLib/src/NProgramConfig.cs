/*
 * Wraps one package element of the install configuration XML and derives what the installer needs
 * from it and from its parent program element. That covers localized name and description,
 * versions, architecture, download location, hash and size, setup arguments and platform checks.
 * Attributes that describe one downloadable setup (lang, path, arg-silent, filesize, ticks) are
 * read from the package element itself. Most others (instpath, hidden, category, resources,
 * version-info, min/max Windows version) are read from the parent element. The installed version
 * comes from a chain of registry, file and MSI lookups, and the result is kept in the owning map
 * through TryGetVersion and StoreVersion. Dependency lists link maps in both directions and are
 * walked later to order installs.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.IO;
using System.Globalization;
using System.Collections.ObjectModel;
using Nokia.ElneBex;

namespace Nokia.MILEDEX.UpdateLib
{
    public class NProgramConfig
    {
        /// <summary>
        /// Root configuration that supplies the XPath namespace manager (nsm), the main language,
        /// the downloads base URL and the config XML directory used by the getters below.
        /// </summary>
        protected NInstallConfig rootConfig;
        /// <summary>
        /// The package element; its ParentNode is the program element that most getters query, so
        /// the cast of ParentNode to XmlElement assumes the package is always nested in an element.
        /// </summary>
        protected XmlElement xmlElement;
        /// <summary>
        /// Plain dependencies are placed before this package when the install queue orders
        /// packages; bundle dependencies are placed after it.
        /// </summary>
        protected List<NProgramConfigMap> _dependencies = new List<NProgramConfigMap>();
        protected List<NProgramConfigMap> _bundleDependencies = new List<NProgramConfigMap>();
        protected NProgUIInstState _state;
        /// <summary>
        /// '\0' means no drive was chosen, and DesiredInstallPath then keeps the drive of the
        /// Program Files folder.
        /// </summary>
        protected char _desiredInstallDrive;
        protected NProgramConfigMap programConfigParent;
        /// <summary>
        /// Only set from outside; the install queue sets it on the package it moves to the end of
        /// the queue.
        /// </summary>
        protected bool _isSilentForcedMSIBasic;

        /// <summary>
        /// A missing or empty lang attribute falls back to "en-uk". The raw XML tag is kept in
        /// xmlLangTag, and its converted UI-culture form is kept in langTag, which LangID returns.
        /// </summary>
        public NProgramConfig(NInstallConfig ic, NProgramConfigMap parent, XmlElement e)
        {
            rootConfig = ic;
            programConfigParent = parent;
            xmlElement = e;
            xmlLangTag = GetStringAttribute("lang", "en-uk", xmlElement);
            langTag = MiledexLanguageIds.ConvertLanguageIdToUICultureId(xmlLangTag);
        }
        public List<NProgramConfigMap> Dependencies
        {
            get
            {
                return _dependencies;
            }
        }
        public List<NProgramConfigMap> BundleDependencies
        {
            get
            {
                return _bundleDependencies;
            }
        }
        public NProgUIInstState State
        {
            get
            {
                return _state;
            }
            set
            {
                _state = value;
            }
        }
        public char DesiredInstallDrive
        {
            get
            {
                return _desiredInstallDrive;
            }
            set
            {
                _desiredInstallDrive = value;
            }
        }
        /// <summary>
        /// The path is built in three steps: pick a Program Files base, swap its drive letter for
        /// DesiredInstallDrive, then append a subfolder.
        /// </summary>
        public string DesiredInstallPath
        {
            get
            {
                string strBasePath = "";
                // For x64 packages the ProgramW6432 variable gives the 64-bit Program Files folder
                // even from a 32-bit process. When the package is not x64 or the variable is
                // unset, the special folder of the running process is used.
                if (InstallationArchitecture.Equals("x64", StringComparison.OrdinalIgnoreCase))
                {
                    strBasePath = Environment.GetEnvironmentVariable("ProgramW6432");
                }
                if (string.IsNullOrEmpty(strBasePath))
                {
                    strBasePath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                }

                //replace drive specified in base path with drive specified by the user in PC Suite settings
                int colonIndex = strBasePath.IndexOf(':');
                // Only the one character before the first colon is replaced. For example,
                // "C:\Program Files" with drive 'D' becomes "D:\Program Files". A path with no
                // colon after its first character, or a '\0' drive, is left unchanged.
                if (colonIndex > 0 && DesiredInstallDrive != '\0')
                {
                    StringBuilder modifiedBasePath = new StringBuilder(strBasePath);
                    modifiedBasePath[colonIndex - 1] = DesiredInstallDrive;
                    strBasePath = modifiedBasePath.ToString();
                }

                // The subfolder is the parent's instpath if set, otherwise the localized Name, and
                // only if that is also empty the ProgramID. So "C:\Program Files" plus an empty
                // instpath and name "Foo" gives "C:\Program Files\Foo".
                String subFolder = !string.IsNullOrEmpty(InstallSubDir) ? InstallSubDir : !string.IsNullOrEmpty(Name) ? Name : Parent.ProgramID;

                return System.IO.Path.Combine(strBasePath, subFolder);
            }
        }
        public string Name
        {
            get
            {
                //XPath internally queries symbolic namespace prefix, not namespace URI
                //and even if an XPath expression defines a symbolic prefix,
                //it has to be converted to a full URI. Thus we have to use XPathNamespace to define where to look.
                XmlNode xname = xmlElement.ParentNode.SelectSingleNode(
                    "nsi:resources/nsi:resourceText[@id='name'][@lang='" + GetXMLMainLangTag() + "']/@text", rootConfig.nsm);
                // When the main language has no name entry, the en-uk entry is tried. If neither
                // exists the result is an empty string, which NameWithVer and DesiredInstallPath
                // treat as "no name".
                if (xname == null)
                {
                    xname = xmlElement.ParentNode.SelectSingleNode(
                        "nsi:resources/nsi:resourceText[@id='name'][@lang='en-uk']/@text", rootConfig.nsm);
                }
                return xname == null ? "" : xname.Value;
            }
        }
        /// <summary>
        /// Returns an empty string when there is no name, so the version is never shown alone.
        /// </summary>
        public string NameWithVer
        {
            get
            {
                string name = Name;
                if (string.IsNullOrEmpty(name))
                {
                    return "";
                }
                Version v = PackageVersionNumber;
                string strFormat = CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft ? "{3} \u200F{2}.{1}.{0}" : "{3} {0}.{1}.{2}";
                return string.Format(strFormat, v.Major, v.Minor, v.Build, name);
            }
        }
        public string Description
        {
            get
            {
                //XPath internally queries symbolic namespace prefix, not namespace URI
                //and even if an XPath expression defines a symbolic prefix,
                //it has to be converted to a full URI. Thus we have to use XPathNamespace to define where to look.
                XmlNode xname = xmlElement.ParentNode.SelectSingleNode(
                    "nsi:resources/nsi:resourceText[@id='desc'][@lang='" + GetXMLMainLangTag() + "']/@text", rootConfig.nsm);
                // Unlike Name, no en-uk fallback is tried, so a description missing in the main
                // language yields an empty string.
                return xname == null ? "" : xname.Value;
            }
        }
        /// <summary>
        /// Converts the root's main UI-culture id back to the XML lang form so it can be matched
        /// against the lang attributes of resourceText nodes.
        /// </summary>
        protected string GetXMLMainLangTag()
        {
            return MiledexLanguageIds.ConvertUICultureIdToLanguageId(rootConfig.MainLangID);
        }

        public System.Version InstalledVersionNumber
        {
            get
            {
                System.Version v = null;
                // A version already stored in the parent map is returned at once, and none of the
                // lookups below run.
                if (Parent.TryGetVersion(out v))
                {
                    return v;
                }

                // Without a version-info element no lookup is possible, and the result is null
                // (not installed).
                XmlElement e = (XmlElement)xmlElement.ParentNode.SelectSingleNode(
                    "nsi:version-info", rootConfig.nsm);
                if (e != null)
                {
                    // This flag is passed to every registry read below. It is true only for x64
                    // packages whose version-info does not set wow64-32bit-only="true".
                    bool forceWOW6432Lookup = InstallationArchitecture.Equals("x64", StringComparison.OrdinalIgnoreCase)
                        && !GetBoolAttribute("wow64-32bit-only", false, e);

                    //first try to find a version number through registry
                    System.Xml.XmlNode vReg = e.Attributes["version-check-reg"];
                    if (vReg != null)
                    {
                        // The first source reads a version string straight from the registry; if
                        // it fails to parse, v stays null and the next source is tried.
                        v = MsiHelpers.TryParseVersion(Win32.GetWOW64RegistryValueString(forceWOW6432Lookup, vReg.Value));
                    }

                    //then try to resolve the actual file pointed by a registry parameter
                    if (v == null)
                    {
                        System.Xml.XmlNode vRegFilename = e.Attributes["version-check-file"];
                        if (vRegFilename != null)
                        {
                            string strFilename = Win32.GetWOW64RegistryValueString(forceWOW6432Lookup, vRegFilename.Value);
                            if (!string.IsNullOrEmpty(strFilename))
                            {
                                // The registry value may contain environment variables, so it is
                                // expanded before the existence check; a missing file leaves v
                                // null.
                                if (File.Exists(Environment.ExpandEnvironmentVariables(strFilename)))
                                {
                                    v = MsiHelpers.GetFileVersion(Environment.ExpandEnvironmentVariables(strFilename));
                                }
                            }
                        }
                    }

                    //fallback check if the version number check came from the actual opened file
                    if (v == null)
                    {
                        string finalVerCheckFile = "";
                        System.Xml.XmlNode isVerCheckedFromReg = e.Attributes["ver-check-reg-dir"];
                        System.Xml.XmlNode fname = e.Attributes["filename"];
                        if (fname != null)
                        {
                            // With ver-check-reg-dir, filename is joined to the directory part of
                            // that registry value. Registry "C:\App\app.exe" and filename
                            // "core.dll" give "C:\App\core.dll". An empty registry value leaves
                            // the path empty, so File.Exists fails and v stays null.
                            if (isVerCheckedFromReg != null)
                            {
                                string tmp = Win32.GetWOW64RegistryValueString(forceWOW6432Lookup, isVerCheckedFromReg.Value);
                                if (!string.IsNullOrEmpty(tmp))
                                {
                                    finalVerCheckFile = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(tmp), fname.Value);
                                }
                            }
                            else
                            {
                                // Without ver-check-reg-dir, filename is used as written, after
                                // environment expansion.
                                finalVerCheckFile = fname.Value;
                            }
                            finalVerCheckFile = System.Environment.ExpandEnvironmentVariables(finalVerCheckFile);
                            if (System.IO.File.Exists(finalVerCheckFile))
                            {
                                v = MsiHelpers.GetFileVersion(finalVerCheckFile);
                            }
                        }
                    }

                    if (v == null)
                    {
                        // An empty collection (no upgrade-code) skips this loop.
                        Collection<string> productCodes = GetInstalledProductCodes();
                        for (int j = 0; j < productCodes.Count; j++)
                        {
                            Version temp = MsiHelpers.TryParseVersion(MsiHelpers.GetProductInfo(productCodes[j], "VersionString"));
                            // Version.CompareTo(null) is positive, so the first parsed product
                            // version is taken and later ones replace it only when higher. Related
                            // products at 1.2 and 1.5 give 1.5.
                            if (temp != null && temp.CompareTo(v) > 0)
                            {
                                v = temp;
                            }
                        }
                    }

                    //fallback: no registry/file version can be read. Find an existing registry key and consider the latest version as OK
                    if (v == null)
                    {
                        System.Xml.XmlNode vRegExistence = e.Attributes["installed-check-reg"];
                        if (vRegExistence != null)
                        {
                            string strVal = Win32.GetWOW64RegistryValueString(forceWOW6432Lookup, vRegExistence.Value);
                            // Any value that is not null, even an empty one, counts as installed
                            // and reports the package's own version. IsSameOrNewerInstalled is
                            // then true.
                            if (strVal != null)
                            {
                                v = PackageVersionNumber;
                            }
                        }
                    }
                }

                // Only a found version is stored, so a missing install repeats the whole lookup on
                // every read until one is found.
                if (v != null)
                {
                    Parent.StoreVersion(v);
                }

                return v;
            }
        }

        /// <summary>
        /// Asks MSI for the products related to the version-info upgrade-code. It returns an empty
        /// collection when there is no version-info or no upgrade-code.
        /// </summary>
        protected Collection<string> GetInstalledProductCodes()
        {
            XmlElement e = (XmlElement)xmlElement.ParentNode.SelectSingleNode(
                "nsi:version-info", rootConfig.nsm);
            if (e != null)
            {
                XmlNode upgradeCode = e.Attributes["upgrade-code"];
                if (upgradeCode != null)
                {
                    return MsiHelpers.GetRelatedProducts(upgradeCode.Value);
                }
            }
            return new Collection<string>();
        }
        public System.Version PackageVersionNumber
        {
            get
            {
                System.Xml.XmlNode n = xmlElement.ParentNode.SelectSingleNode(
                    "nsi:version-info/@version", rootConfig.nsm);
                // A missing version attribute means 1.0.0; malformed text throws from the Version
                // constructor.
                return new System.Version(n == null ? "1.0.0" : n.Value);
            }
        }
        public string UpgradeCode
        {
            get
            {
                System.Xml.XmlNode n = xmlElement.ParentNode.SelectSingleNode(
                    "nsi:version-info/@upgrade-code", rootConfig.nsm);
                if (n != null)
                {
                    return n.Value;
                }
                else
                {
                    // An empty string means no upgrade code; the install queue's uninstall path
                    // skips programs without one.
                    return "";
                }
            }
        }
        public bool IsInstalled
        {
            get
            {
                // Reading this can run the full registry, file and MSI lookup when the parent has
                // no stored version yet.
                return InstalledVersionNumber != null;
            }
        }
        public bool IsSameOrNewerInstalled
        {
            get
            {
                // When nothing is installed, both this property and IsOlderInstalled are false, so
                // a package can be neither newer nor older.
                if (InstalledVersionNumber == null)
                {
                    return false;
                }
                return InstalledVersionNumber.CompareTo(PackageVersionNumber) >= 0;
            }
        }
        public bool IsOlderInstalled
        {
            get
            {
                if (InstalledVersionNumber == null)
                {
                    return false;
                }
                return InstalledVersionNumber.CompareTo(PackageVersionNumber) < 0;
            }
        }
        public bool IsMandatoryUpdate
        {
            get
            {
                bool b = false;
                // The mandatory-update-for attribute is read from the parent program element, not
                // from the package element.
                string strMandatoryForVer = ((System.Xml.XmlElement)xmlElement.ParentNode).GetAttribute("mandatory-update-for");
                if (!string.IsNullOrEmpty(strMandatoryForVer) && InstalledVersionNumber != null)
                {
                    System.Version mandatoryForVer = new System.Version(strMandatoryForVer);
                    // The bound is inclusive: with mandatory-update-for "2.0", installed 2.0 gives
                    // true and 2.0.1 gives false. No attribute or no install gives false.
                    b = InstalledVersionNumber.CompareTo(mandatoryForVer) <= 0;
                }
                return b;
            }
        }
        public UInt64 InstalledSize
        {
            get
            {
                long v;
                // A missing attribute leaves v at 0, so the size is reported as 0; non-numeric
                // text throws from GetLongAttribute.
                GetLongAttribute("installed-size", out v, xmlElement);
                return (UInt64)v;
            }
        }
        public string LangID
        {
            get
            {
                return langTag;
            }
        }
        public string InstallationArchitecture
        {
            get
            {
                // The parent's arch wins. Only when the parent has none is the package's own arch
                // used, defaulting to "x86".
                string strArch = SupportedArchitecture;
                if (string.IsNullOrEmpty(strArch))
                {
                    strArch = GetStringAttribute("arch", "x86", xmlElement);
                }
                return strArch;
            }
        }

        public string SupportedArchitecture
        {
            get
            {
                // An empty value means the program has no architecture restriction in
                // IsSupportedByCurrentWindowsVer.
                return GetStringAttribute("arch", "", xmlElement.ParentNode);
            }
        }
        public string PackagePathRelative
        {
            get
            {
                return xmlElement.GetAttribute("path");
            }
        }
        public Uri PackageUri
        {
            get
            {
                // The relative path is resolved against the downloads base URL with standard Uri
                // rules, so a leading slash replaces the base's path.
                return new Uri(rootConfig.DownloadsBaseUrl, PackagePathRelative);
            }
        }
        public string InstallSubDir
        {
            get
            {
                return ((System.Xml.XmlElement)xmlElement.ParentNode).GetAttribute("instpath");
            }
        }
        public NProgramConfigMap Parent
        {
            get
            {
                return programConfigParent;
            }
        }

        public string SetupProgType
        {
            get
            {
                // A missing type attribute means "exe".
                return GetStringAttribute("type", "exe", xmlElement);
            }
        }

        /// <summary>
        /// The placeholder in argument strings that is replaced by DesiredInstallPath.
        /// </summary>
        public const string INST_PATH_PATTERN = "[PATH]";
        /// <summary>
        /// The placeholder that is replaced by the configured update server URL, but only for
        /// IsMILEDEX parents.
        /// </summary>
        public const string UPDATE_SERVER_URL_PATTERN = "[URL]";
        protected string GetArgPatternsExpanded(string strArgs)
        {
            // For example, "/S /D=[PATH]" becomes "/S /D=C:\Program Files\Foo".
            strArgs = strArgs.Replace(NProgramConfig.INST_PATH_PATTERN, DesiredInstallPath);
            // For other parents any "[URL]" text stays in the arguments as written.
            if (Parent.IsMILEDEX)
            {
                strArgs = strArgs.Replace(NProgramConfig.UPDATE_SERVER_URL_PATTERN, UpdateManagerGlobals.Configuration.ConfigURL);
            }
            return strArgs;
        }

        public string ArgSilent
        {
            get
            {
                return GetArgPatternsExpanded(xmlElement.GetAttribute("arg-silent"));
            }
        }

        public string ArgSilentNew
        {
            get
            {
                // An empty arg-silent-new falls back to arg-silent, so both yield the same
                // arguments unless a separate value is given.
                string strValue = xmlElement.GetAttribute("arg-silent-new");
                if (string.IsNullOrEmpty(strValue))
                {
                    strValue = xmlElement.GetAttribute("arg-silent");
                }
                return GetArgPatternsExpanded(strValue);
            }
        }

        public string ArgInteractive
        {
            get
            {
                return GetArgPatternsExpanded(xmlElement.GetAttribute("arg"));
            }
        }
        public int Ticks
        {
            get
            {
                long v;
                if(GetLongAttribute("ticks", out v, xmlElement))
                {
                    // The parsed long is cast to int; a missing attribute gives the default of
                    // 1500.
                    return (int)v;
                }
                else
                {
                    return 1500;
                }
            }
        }
        public string PackageHash
        {
            get
            {
                return xmlElement.GetAttribute("sha1checksum");
            }
        }
        public long PackageSize
        {
            get
            {
                long v;
                if(GetLongAttribute("filesize", out v, xmlElement))
                {
                    return v;
                }
                else
                {
                    // The size is required, so a package without filesize makes the install
                    // queue's Start throw while it queues downloads.
                    throw new MissingFieldException("filesize");
                }
            }
        }

        public bool IsSilentForcedVisible
        {
            get
            {
                // The silent attribute defaults to true, so this is true only when the parent sets
                // silent to a value other than "true", e.g. "false".
                return !GetBoolAttribute("silent", true, xmlElement.ParentNode);
            }
        }

        public bool IsSilentForcedMSIBasic
        {
            get
            {
                return _isSilentForcedMSIBasic;
            }
            set
            {
                _isSilentForcedMSIBasic = value;
            }
        }

        public bool IsRebootForced
        {
            get
            {
                // Read from the parent program element; a missing value means no forced reboot.
                return GetBoolAttribute("force-reboot", false, xmlElement.ParentNode);
            }
        }
        public bool IsSupportedByCurrentWindowsVer
        {
            get
            {
                string strMin = ((XmlElement)xmlElement.ParentNode).GetAttribute("min-win-ver");
                string strMax = ((XmlElement)xmlElement.ParentNode).GetAttribute("max-win-ver");

                bool result = true;
                // The bounds are min inclusive and max exclusive. With min 6.0 and max 6.2, OS 6.1
                // passes, while 6.2 and 5.1 fail.
                if (!string.IsNullOrEmpty(strMin))
                {
                    Version minVer = new Version(strMin);
                    if (Environment.OSVersion.Version.CompareTo(minVer) < 0)
                    {
                        result = false;
                    }
                }

                if (!string.IsNullOrEmpty(strMax))
                {
                    Version maxVer = new Version(strMax);
                    if (Environment.OSVersion.Version.CompareTo(maxVer) >= 0)
                    {
                        result = false;
                    }
                }

                string strArchitecture = SupportedArchitecture;
                if (!string.IsNullOrEmpty(strArchitecture))
                {
                    // An architecture restriction must match the OS bitness; "x86" programs are
                    // rejected on a 64-bit Windows here.
                    string strPlatform = WindowsVersion.IsWindowsX64 ? "x64" : "x86";
                    result = result && strArchitecture.Equals(strPlatform, StringComparison.OrdinalIgnoreCase);
                }

                return result;
            }
        }

        public bool InstallPathOverridable
        {
            get
            {
                string strArgSilent = xmlElement.GetAttribute("arg-silent");
                // The raw arg-silent is checked before placeholder expansion, since expansion
                // would remove "[PATH]".
                return strArgSilent.Contains(INST_PATH_PATTERN);
            }
        }
        public string CategoryID
        {
            get
            {
                return ((XmlElement)xmlElement.ParentNode).GetAttribute("category");
            }
        }
        public string ImagePathRelative
        {
            get
            {
                // An empty string means the program defines no icon image.
                XmlNode n = ((XmlElement)xmlElement.ParentNode).SelectSingleNode(
                    "nsi:resources/nsi:resourceImage[@id='icon']/@path", rootConfig.nsm);
                if (n != null)
                {
                    return n.Value;
                }
                else
                {
                    return "";
                }
            }
        }

        public string ImagePathAbsolute
        {
            get
            {
                string strSubPath = ImagePathRelative;
                //try in the uids folder
                string fullImgPath = null;
                // The icon path is first tried relative to the config XML directory and returned
                // only if that file exists.
                if (!string.IsNullOrEmpty(strSubPath))
                {
                    fullImgPath = Path.Combine(rootConfig.ConfigXMLDir, strSubPath);
                    if (File.Exists(fullImgPath))
                    {
                        return fullImgPath;
                    }
                }

                //try in the core folder
                if (!string.IsNullOrEmpty(UpdateManagerGlobals.Configuration.UpdateManagerInstallDir))
                {
                    // Otherwise the default icon under the install directory is returned without
                    // an existence check. When that directory is empty, the result is the missing
                    // config-directory path, or null when there was no relative path.
                    fullImgPath = Path.Combine(UpdateManagerGlobals.Configuration.UpdateManagerInstallDir, @"Resources\Images\icon_default.png");
                }
                return fullImgPath;
            }
        }

        public bool IsHidden
        {
            get
            {
                // Only "true", in any case, hides the program; a missing or other value shows it.
                return string.Equals(((XmlElement)xmlElement.ParentNode).GetAttribute("hidden"), "true", StringComparison.OrdinalIgnoreCase);
            }
        }

        public string[] SupportedModels
        {
            get
            {
                int i = 0;
                XmlNodeList l = ((XmlElement)xmlElement.ParentNode).SelectNodes("nsi:supported-devices/nsi:mc", rootConfig.nsm);
                // No supported devices gives null rather than an empty array, so callers must
                // check for null.
                if (l.Count == 0)
                {
                    return null;
                }

                string[] models = new string[l.Count];
                foreach (XmlElement e in l)
                {
                    // Ids are kept in document order; an mc element without id contributes an
                    // empty string.
                    models[i++] = e.GetAttribute("id");
                }

                return models;
            }
        }

        public string RunComponentCode
        {
            get
            {
                XmlNode l = ((XmlElement)xmlElement.ParentNode).SelectSingleNode("nsi:run", rootConfig.nsm);
                if (l == null)
                {
                    // A missing run element gives null, while a run element without msi-component
                    // gives an empty string.
                    return null;
                }

                return ((System.Xml.XmlElement)l).GetAttribute("msi-component");
            }
        }
        public void AddDependency(NProgramConfigMap cfg, bool isBundle)
        {
            if (isBundle)
            {
                BundleDependencies.Add(cfg);
            }
            else
            {
                Dependencies.Add(cfg);
            }
            // The link is made both ways: this config is also added to the dependency's list of
            // dependants, once per call, so repeated calls add duplicates.
            cfg.DependantOnThisList.Add(this);
        }

        /// <summary>
        /// Returns the BOOLEAN value of the given attribute. Accepted strings (case insensitive) are: true, false
        /// </summary>
        /// <param name="strAttrName">Name of the attribute to read, e.g. "silent".</param>
        /// <param name="bDefault">Value that is returned in case the attribute is not specified explicitly</param>
        /// <param name="elem">XML element from which the atttribute is being read</param>
        /// <returns>Boolean value of the given attribute within the given XML node</returns>
        protected bool GetBoolAttribute(string strAttrName, bool bDefault, System.Xml.XmlNode elem)
        {
            // elem must be an element node, or the cast throws InvalidCastException.
            string strVal = ((System.Xml.XmlElement)elem).GetAttribute(strAttrName);
            if (!string.IsNullOrEmpty(strVal))
            {
                // Any other non-empty value, such as "yes" or "1", reads as false rather than
                // falling back to the default.
                return strVal.Equals("true", System.StringComparison.OrdinalIgnoreCase);
            }
            else
            {
                return bDefault;
            }
        }
        /// <summary>
        /// Returns the INTEGER value of the given attribute.
        /// </summary>
        /// <param name="strAttrName">Name of the attribute to read, e.g. "ticks". </param>
        /// <param name="value">Used to output the attribute value</param>
        /// <param name="elem">XML element from which the atttribute is being read</param>
        /// <returns>Returns boolean that specifies if the attribute exists</returns>
        protected bool GetLongAttribute(string strAttrName, out long value, System.Xml.XmlNode elem)
        {
            string strVal = ((System.Xml.XmlElement)elem).GetAttribute(strAttrName);
            if (string.IsNullOrEmpty(strVal))
            {
                value = 0;
                return false;
            }
            else
            {
                // A missing or empty value gives false with value 0, but non-numeric text throws
                // FormatException instead of returning false.
                value = long.Parse(strVal, System.Globalization.CultureInfo.InvariantCulture);
                return true;
            }
        }
        /// <summary>
        /// Return a string property. Values can contain an empty string.
        /// </summary>
        /// <param name="strAttrName">Name of the attribute to read, e.g. "id"</param>
        /// <param name="strDefaultValue">String that is returned in case the attribute is not specified explicitly</param>
        /// <param name="elem">XML element from which the atttribute is being read</param>
        /// <returns>Returns string that specifies the attribute value</returns>
        protected string GetStringAttribute(string strAttrName, string strDefaultValue, System.Xml.XmlNode elem)
        {
            string strVal = ((System.Xml.XmlElement)elem).GetAttribute(strAttrName);
            // An attribute that is present but empty is treated the same as a missing one and
            // yields the default.
            if (string.IsNullOrEmpty(strVal))
            {
                return strDefaultValue;
            }
            else
            {
                return strVal;
            }
        }
        protected static string[] BreakRegistryKeyString(string strRegKey)
        {
            // Splits at the last backslash. "HKLM\Software\App\Version" gives key
            // "HKLM\Software\App" and value name "Version".
            int i = strRegKey.LastIndexOf('\\');
            if (i >= 0)
            {
                string[] arr = new string[2];
                arr[0] = strRegKey.Substring(0, i);
                arr[1] = strRegKey.Substring(i + 1);
                return arr;
            }
            else
            {
                // A string with no backslash gives two empty strings rather than treating the
                // whole string as a value name.
                string[] arr = new string[2];
                arr[0] = "";
                arr[1] = "";
                return arr;
            }
        }

        public override string ToString()
        {
            // Returns the localized name, so an unnamed program shows as an empty string.
            return Name;
        }

        /// <summary>
        /// The lang attribute as written in the XML; langTag holds its converted UI-culture form.
        /// </summary>
        protected string xmlLangTag;
        protected string langTag;
    }
}
