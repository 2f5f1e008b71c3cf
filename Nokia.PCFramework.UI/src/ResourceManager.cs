/*
 * Holds application-wide theme state: a static ResourceDictionary of brushes, an application icon
 * pushed to every open NDialog, and a list of folders searched for skin assemblies. Setting
 * SkinName either restores the packaged brushes or calls LoadResources, which finds the named DLL
 * in the lookup folders. LoadResources then gathers every .baml entry from the DLL's embedded
 * .resources streams through GetSkinBamlStreams and IsRelevantResource, and parses each entry with
 * BamlHelper. Static field initializers load the icon and brushes XAML before the static
 * constructor body fills the lookup folders.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Reflection;
using System.IO;
using System.Resources;
using System.Security;
using System.Windows.Markup;

using Nokia.PCFramework.UI.Windows;

namespace Nokia.PCFramework.UI
{
    public class ResourceManager
    {
        /// <summary>
        /// Loaded from the embedded icons XAML during type initialization, so reading
        /// ApplicationIcon before any set returns this default.
        /// </summary>
        private static ImageSource m_ApplicationIcon = LoadDefaultOviIcon();

        /// <summary>
        /// Skin changes clear and refill this same instance rather than replacing it, so anything
        /// holding the Resources reference sees the new skin.
        /// </summary>
        private static ResourceDictionary m_resources = 
            (ResourceDictionary)Application.LoadComponent(new Uri(@"/Nokia.PCFramework.UI;component/themes/Brushes.xaml", UriKind.Relative));
        public static ImageSource ApplicationIcon
        {
            set
            {
                // Only windows open right now that are NDialog get the new icon; windows of other
                // types are skipped.
                foreach (Window w in Application.Current.Windows)
                {
                    NDialog nd = w as NDialog;
                    if (nd != null)
                    {
                        nd.DialogIcon = value;
                    }
                }

                m_ApplicationIcon = value;
            }
            get
            {
                return m_ApplicationIcon;
            }
        }

        public static string SkinName
        {
            set 
            {
                // ToLower makes the match case-insensitive, so any casing of the built-in name
                // restores the packaged brushes; a null value throws here.
                if ("oviskinsgreen" != value.ToLower())
                {
                    LoadResources(value); 
                }
                else
                {
                    // Clearing both the own entries and the merged list before re-adding leaves
                    // exactly one merged dictionary, the packaged brushes.
                    ResourceManager.Resources.Clear();
                    ResourceManager.Resources.MergedDictionaries.Clear();
                    ResourceManager.Resources.MergedDictionaries.Add((ResourceDictionary)Application.LoadComponent(new Uri(@"/Nokia.PCFramework.UI;component/themes/Brushes.xaml", UriKind.Relative)));
                }
            }
        }

        private static List<string> m_SkinLookupFolders = new List<string>();
        public static List<string> SkinLookupFolders
        {
            get { return m_SkinLookupFolders; }
        }

        /// <summary>
        /// The first folder is the entry assembly's directory and the second its skins subfolder,
        /// so a DLL beside the executable wins; for example C:\App\app.exe gives C:\App, then
        /// C:\App\skins. Any failure, such as a missing entry assembly, is swallowed and leaves the
        /// list without these entries. Folders added later through SkinLookupFolders are searched
        /// after them.
        /// </summary>
        static ResourceManager()
        {
            try
            {
                string exePath = Assembly.GetEntryAssembly().Location;
                string strPath = exePath.Substring(0, exePath.LastIndexOf("\\")) + @"\skins";
                m_SkinLookupFolders.Add(exePath.Substring(0, exePath.LastIndexOf("\\")));
                m_SkinLookupFolders.Add(strPath);
            }
            catch { }
        }

        private static bool m_bLogError = false;
        public static bool LogError
        {
            get
            {
                return m_bLogError;
            }
            set
            {
                m_bLogError = value;
            }
        }

        public static ResourceDictionary Resources
        {
            get { return m_resources; }
        }

        internal static bool m_bResUpdated = false;

        private static ImageSource LoadDefaultOviIcon()
        {
            ResourceDictionary IconRes = (ResourceDictionary)Application.LoadComponent(new Uri(@"/Nokia.PCFramework.UI;component/themes/Icons.xaml", UriKind.Relative));
            return (ImageSource)IconRes["OviLogoIcon"];
        }

        /// <summary>
        /// Folders are tried in list order and the search stops at the first one where strDLLName
        /// plus .dll yields assembly metadata. A failure in one folder is swallowed so the next
        /// folder is tried. If no folder matches, FileNotFoundException is thrown, and the outer
        /// catch shows it, like any other error, in a message box instead of letting it propagate.
        /// </summary>
        private static void LoadResources(string strDLLName)
        {
            // Left empty, so GetSkinBamlStreams accepts every .baml entry in the skin.
            string strBamlResName = string.Empty;
            try
            {
                AssemblyName skinAssemblyName = null;
                foreach (string path in m_SkinLookupFolders)
                {
                    try
                    {
                        if (path.EndsWith("\\"))
                        {
                            path.Remove(path.Length - 1);
                        }

                        // GetAssemblyName only reads the file's identity; the assembly is loaded
                        // later in GetSkinBamlStreams.
                        skinAssemblyName = AssemblyName.GetAssemblyName(path + @"\" + strDLLName + ".dll");
                        break;
                    }
                    catch
                    {
                    }
                }
                if (skinAssemblyName != null)
                {
                    List<Stream> bamlStreams = GetSkinBamlStreams(skinAssemblyName, strBamlResName);
                    // Existing resources are cleared only when the first non-null dictionary
                    // arrives, so a skin that yields none keeps the previous look. Dictionaries
                    // are merged in stream order, and later merged dictionaries take precedence on
                    // duplicate keys.
                    bool bClearResource = true;
                    foreach (Stream stream in bamlStreams)
                    {
                        ResourceDictionary rd = BamlHelper.LoadBaml<ResourceDictionary>(stream);
                        if (rd != null)
                        {
                            if (bClearResource)
                            {
                                Resources.Clear();
                                Resources.MergedDictionaries.Clear();
                                bClearResource = false;
                            }

                            Resources.MergedDictionaries.Add(rd);
                        }
                    }                   
                }
                else
                {
                    throw new FileNotFoundException();
                }
            }
            catch (Exception ex)
            {
                NMessageBox.Show(ex.Message);
            }
        }
        static private List<Stream> GetSkinBamlStreams(AssemblyName skinAssemblyName)
        {
            return GetSkinBamlStreams(skinAssemblyName, string.Empty);
        }

        /// <summary>
        /// Loads the skin assembly and opens each manifest resource as a .resources file through
        /// ResourceReader. It collects, in enumeration order, the entry values that
        /// IsRelevantResource accepts.
        /// </summary>
        static private List<Stream> GetSkinBamlStreams(AssemblyName skinAssemblyName, string bamlResourceName)
        {
            var streams = new List<Stream>();

            var skinAssembly = Assembly.Load(skinAssemblyName);
            if (null != skinAssembly)
            {
                var manifestResourceNames = skinAssembly.GetManifestResourceNames();
                if (null != manifestResourceNames)
                {
                    foreach (var resourceName in manifestResourceNames)
                    {
                        var resourceInfo = skinAssembly.GetManifestResourceInfo(resourceName);
                        // Resources that live in another assembly are skipped; only those embedded
                        // in this assembly or linked as its files are opened.
                        if (resourceInfo.ResourceLocation != ResourceLocation.ContainedInAnotherAssembly)
                        {
                            var stream = skinAssembly.GetManifestResourceStream(resourceName);
                            var resourceReader = new ResourceReader(stream);
                            using (resourceReader)
                            {
                                foreach (System.Collections.DictionaryEntry entry in resourceReader)
                                {
                                    if (IsRelevantResource(entry, bamlResourceName))
                                        streams.Add(entry.Value as Stream);
                                }
                            }
                        }
                    }
                }
            }
            return streams;
        }

        /// <summary>
        /// Accepts an entry whose key has a .baml extension in any case and whose value is a
        /// Stream. With a null or empty resourceName every such entry matches; otherwise the key
        /// must equal resourceName, ignoring case. For example, themes/brushes.baml matches an
        /// empty name or THEMES/Brushes.BAML.
        /// </summary>
        static private bool IsRelevantResource(System.Collections.DictionaryEntry entry, string resourceName)
        {
            var extension = System.IO.Path.GetExtension(entry.Key as string);

            return 0 == string.Compare(extension, ".baml", true) &&
                   entry.Value is Stream &&
                   (string.IsNullOrEmpty(resourceName) || string.Compare(resourceName, entry.Key as string, true) == 0);
        }
   }

    /// <summary>
    /// Calls the non-public static XamlReader.LoadBaml through reflection; the method is looked up
    /// once in the static constructor and cached.
    /// </summary>
    static class BamlHelper
    {
        private static readonly MethodInfo LoadBamlMethod;

        public static TRoot LoadBaml<TRoot>(Stream stream)
        {
            // Positional arguments for the non-public method: the stream, a new ParserContext,
            // null and false. A parsed root that is not a TRoot makes the cast below throw
            // InvalidCastException.
            object[] args = new object[] { stream, new ParserContext(), null, false };
            object bamlTree = LoadBamlMethod.Invoke(null, args);
            return (TRoot)bamlTree;
        }

        static BamlHelper()
        {
            Type type = typeof(XamlReader);
            LoadBamlMethod = type.GetMethod("LoadBaml",
                                            BindingFlags.NonPublic | BindingFlags.Static);
        }
    }
}
