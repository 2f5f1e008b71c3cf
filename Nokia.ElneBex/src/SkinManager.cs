/*
 * Finds, lists and activates skin assemblies, keeping the chosen skin's path in a per-user
 * registry key. GetSkinsCollection inspects the default skin next to the application and the DLLs
 * in the configured skins directory inside a temporary AppDomain with reflection-only loads, so
 * candidate assemblies never enter the main domain. The child domain reports its findings back
 * through named data slots. LoadCurrentSkin uses that list to load the registry's current skin
 * into the main domain only when its version matches the default skin, and SetActiveSkin stores a
 * new choice. Readers that find the registry key missing create it with default values first.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Reflection;
using System.Resources;
using Microsoft.Win32;

namespace Nokia.ElneBex {
    public class SkinManager {
        private const string HKCU_NOKIA_SETTINGS = @"Software\Nokia\Settings";
        private const string DEFAULT_SKIN_FILENAME = "NNGuiDefLib.dll";

        private SkinManager() { }

        /// <summary>
        /// Returns the CurrentSkin value with environment variables expanded, or an empty string
        /// when the value is unset or empty. If the key is missing, it is created with defaults as
        /// a side effect, so even a read leaves registry state behind.
        /// </summary>
        private static string GetActiveSkin() {
            RegistryKey hkcuKey = Registry.CurrentUser.OpenSubKey(HKCU_NOKIA_SETTINGS);
            if (hkcuKey != null) {
                object activeSkin = hkcuKey.GetValue("CurrentSkin");

                if (activeSkin != null && activeSkin.ToString() != "") {
                    return Environment.ExpandEnvironmentVariables(activeSkin.ToString());
                } else {
                    // No active skin defined, return empty.                    
                    return string.Empty;
                }
            } else // Not found -> create HKCU\Software\Nokia\Settings and set CurrentSkin value to empty.
              {
                hkcuKey = addSubKey(HKCU_NOKIA_SETTINGS);
                addDefaultSkinKeyValues(hkcuKey);
                return string.Empty;
            }
        }

        public static void LoadCurrentSkin() {
            Version defSkinVersion = null;
            bool isDefSkinActive = true;

            // The default skin sitting beside the application supplies the reference version.
            // Loading it places that assembly in the current domain.
            string skinAssembly = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, DEFAULT_SKIN_FILENAME);
            try {
                Assembly a = Assembly.LoadFrom(skinAssembly);
                defSkinVersion = a.GetName(false).Version;
            } catch (Exception) {
            }

            Collection<SkinInfo> skinCollection = GetSkinsCollection();
            bool activeSkinFound = false;

            // This comparison is ordinal and case-sensitive, unlike the case-insensitive match in
            // GetSkinsCollection. GetActiveSkin rereads the registry on every iteration.
            foreach (SkinInfo info in skinCollection) {
                if (info.Path == GetActiveSkin()) {
                    activeSkinFound = true;
                    if (info.Version.Major != defSkinVersion.Major
                     || info.Version.Minor != defSkinVersion.Minor
                     || info.Version.Build != defSkinVersion.Build) {
                        isDefSkinActive = false;
                        break;
                    }
                }
            }

            if (!activeSkinFound) { isDefSkinActive = false; }

            // load current skin from registry only if it was found and matches the default skin version.
            if (isDefSkinActive) {
                try {
                    string activeSkin = GetActiveSkin();
                    if (!string.IsNullOrEmpty(activeSkin)) {
                        // LoadFrom puts the skin into the main domain for the rest of the process,
                        // since an assembly cannot be unloaded from an AppDomain.
                        Assembly.LoadFrom(activeSkin);
                    }
                } catch (FileNotFoundException) {
                    // This may happen if registry key is incorrect for instance.
                } catch (ArgumentException) {
                    // This may happen if skin library is not defined properlyin registry.
                }
            }
        }

        public static void SetActiveSkin(string skinPath) {
            // This throws System.UnauthorizedAccessException if access to registry is not allowed (check UAC or permissions).
            // This is not handled here because user should be aware of this issue.
            try {
                // CreateSubKey opens the key for writing and creates it when absent.
                RegistryKey hkcuKey = Registry.CurrentUser.CreateSubKey(HKCU_NOKIA_SETTINGS);
                if (hkcuKey == null) { // Not found -> create HKCU\Software\Nokia\Settings and set CurrentSkin value to empty.
                    hkcuKey = addSubKey(HKCU_NOKIA_SETTINGS);
                    addDefaultSkinKeyValues(hkcuKey);
                }
                // The path is stored exactly as given. GetActiveSkin expands environment variables
                // on read, so a stored value containing %VAR% parts still resolves.
                hkcuKey.SetValue("CurrentSkin", skinPath);
            } catch (System.Security.SecurityException) {
            }
        }

        private static RegistryKey addSubKey(string subkey) {
            return Registry.CurrentUser.CreateSubKey(subkey);
        }

        /// <summary>
        /// Writes an empty CurrentSkin and points SkinsDirectory at a Skins folder under the common
        /// program files directory.
        /// </summary>
        private static void addDefaultSkinKeyValues(RegistryKey key) {
            key.SetValue("CurrentSkin", string.Empty);
            key.SetValue("SkinsDirectory", Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles) + @"\Nokia\Skins");
        }

        public static Collection<SkinInfo> GetSkinsCollection() {
            Collection<SkinInfo> skinCollection = new Collection<SkinInfo>();
            bool activeSkinFound = false;

            // Init the app domain
            AppDomain domain = AppDomain.CreateDomain("SkinCollection");

            // Add dependent assembly search event
            domain.ReflectionOnlyAssemblyResolve += OnAssemblyResolve;

            // Declared outside the try so the finally block can close it.
            RegistryKey currentSkinKey = null;

            try {
                // Get the active skin path from the Registry
                currentSkinKey = Registry.CurrentUser.OpenSubKey(HKCU_NOKIA_SETTINGS);
                if (currentSkinKey == null) {
                    currentSkinKey = addSubKey(HKCU_NOKIA_SETTINGS);
                    addDefaultSkinKeyValues(currentSkinKey);
                }

                // A missing or non-string value gives null, and the directory scan below is then
                // skipped.
                string skinsDirectory = currentSkinKey.GetValue("SkinsDirectory") as string;
                // We should get registry setting that points to directory where skin libraries live.
                string defaultSkinDll = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, DEFAULT_SKIN_FILENAME);
                // GetSkinInformation runs inside the child domain and reads its input only from
                // there, so the AssemblyPath slot has to be set before every DoCallBack. Results
                // return through the SkinInfoInstance and ImageStream slots.
                domain.SetData("AssemblyPath", defaultSkinDll);
                domain.DoCallBack(GetSkinInformation);

                // Without a readable default skin there is no reference version, so the domain is
                // unloaded and an empty list is returned.
                SkinInfo defaultSkin = GetSkinInfoFromAppDomain(domain);
                if (defaultSkin == null) {
                    AppDomain.Unload(domain);
                    return skinCollection;
                }
                Version defSkinVersion = defaultSkin.Version;

                string currentSkinPath = GetActiveSkin();
                // File.Exists is also false for an empty path, so an unset choice marks the
                // default skin active.
                if (!File.Exists(currentSkinPath)) {
                    defaultSkin.IsActive = true;
                    currentSkinPath = defaultSkinDll;
                }

                skinCollection.Add(defaultSkin);

                // The existence check runs on the stored value, before environment variables are
                // expanded.
                if (!string.IsNullOrEmpty(skinsDirectory) && Directory.Exists(skinsDirectory)) {
                    skinsDirectory = Environment.ExpandEnvironmentVariables(skinsDirectory);
                    // Only DLLs directly in the directory are considered, not those in subfolders.
                    string[] skinAssemblies = Directory.GetFiles(skinsDirectory, "*.dll");
                    foreach (string skinAssembly in skinAssemblies) {
                        domain.SetData("AssemblyPath", skinAssembly);
                        domain.DoCallBack(GetSkinInformation);
                        // Each callback overwrites the slots from the previous file, and
                        // GetSkinInformation sets SkinInfoInstance to null on failure. A file that
                        // cannot be read therefore yields null and is skipped.
                        SkinInfo si = GetSkinInfoFromAppDomain(domain);
                        // Add only skins that match the skin version
                        if (si != null && si.Version.Major == defSkinVersion.Major && si.Version.Minor == defSkinVersion.Minor && si.Version.Build == defSkinVersion.Build) {
                            // Verify if it is the current skin
                            if (string.Equals(skinAssembly, currentSkinPath, StringComparison.OrdinalIgnoreCase)) {
                                activeSkinFound = true;
                                si.IsActive = true;
                            }
                            skinCollection.Add(si);
                        }
                    }

                    // When no scanned file matched the current path, the default entry is the one
                    // marked active.
                    if (!activeSkinFound)
                        defaultSkin.IsActive = true;
                }
            } finally {
                if (currentSkinKey != null)
                    currentSkinKey.Close();
            }

            // Unload the created app domain
            AppDomain.Unload(domain);
            return skinCollection;
        }

        /// <summary>
        /// Resolves dependencies of assemblies loaded reflection-only by loading them
        /// reflection-only by display name.
        /// </summary>
        private static Assembly OnAssemblyResolve(object sender, ResolveEventArgs args) {
            return Assembly.ReflectionOnlyLoad(args.Name);
        }

        /// <summary>
        /// Both slots must be non-null. A skin without a preview.png resource therefore returns
        /// null and is left out of the list, and when that happens to the default skin, the whole
        /// list comes back empty.
        /// </summary>
        private static SkinInfo GetSkinInfoFromAppDomain(AppDomain domain) {
            object info = domain.GetData("SkinInfoInstance");
            object imageStream = domain.GetData("ImageStream");
            if (imageStream != null && info != null) {
                MemoryStream streamCopy = null;
                // Stream derives from MarshalByRefObject, so the slot holds a proxy into the child
                // domain. Its bytes are copied into a local MemoryStream before that domain is
                // unloaded.
                using (Stream image = imageStream as Stream) {
                    streamCopy = new MemoryStream();
                    // SetLength sizes the buffer, and Read fills it directly through GetBuffer.
                    // Position stays at 0, so readers of the copy start at the first byte.
                    streamCopy.SetLength(image.Length);
                    image.Read(streamCopy.GetBuffer(), 0, (int)image.Length);
                    streamCopy.Flush();
                }
                SkinInfo skinInfo = info as SkinInfo;
                skinInfo.SetImageStream(streamCopy);
                return skinInfo;
            } else {
                return null;
            }
        }

        /// <summary>
        /// Executed inside the child domain through DoCallBack. It reads AssemblyPath from that
        /// domain and writes its results back to the same domain's slots.
        /// </summary>
        private static void GetSkinInformation() {
            string name = "";
            string assemblyPath = (string)AppDomain.CurrentDomain.GetData("AssemblyPath");
            Assembly a = null;
            try {
                a = Assembly.ReflectionOnlyLoadFrom(assemblyPath);

                // Iterate through assembly attributes to find assembly product name
                foreach (CustomAttributeData attribute in CustomAttributeData.GetCustomAttributes(a)) {
                    if (attribute.Constructor.DeclaringType.FullName == "System.Reflection.AssemblyProductAttribute") {
                        CustomAttributeTypedArgument productName = attribute.ConstructorArguments[0];
                        // The typed argument's ToString wraps a string in quotes, so "Blue Skin"
                        // with its quotes trims to Blue Skin.
                        name = productName.ToString().Trim(new char[] { ' ', '"' });
                        break;
                    }
                }

                // Get preview image stream from resource
                AppDomain.CurrentDomain.SetData("ImageStream", GetEmbeddedImageStream(a, "preview.png"));

                // A skin with no product name is reported as null and so left out of the list.
                if (!string.IsNullOrEmpty(name))
                    AppDomain.CurrentDomain.SetData("SkinInfoInstance", new SkinInfo(name, assemblyPath, a.GetName().Version));
                else
                    AppDomain.CurrentDomain.SetData("SkinInfoInstance", null);
            } catch (Exception ex) {
                // Any failure, such as a file that is not a managed assembly or a dependency that
                // cannot be resolved, is logged and reported as null, so the scan moves on to the
                // next file.
                ExceptionHelper.ProcessUnhandledExceptionEventLogNoConf(ex);
                AppDomain.CurrentDomain.SetData("SkinInfoInstance", null);
            }
        }

        /// <summary>
        /// Treats every manifest resource as a .resources container and returns the value of the
        /// first entry whose key equals fileName, or null when none does. A resource in another
        /// format makes ResourceReader throw, which GetSkinInformation catches.
        /// </summary>
        private static Stream GetEmbeddedImageStream(Assembly assembly, string fileName) {
            foreach (string resourceName in assembly.GetManifestResourceNames()) {
                using (Stream rs = assembly.GetManifestResourceStream(resourceName)) {
                    using (IResourceReader rr = new System.Resources.ResourceReader(rs)) {
                        foreach (System.Collections.DictionaryEntry res in rr) {
                            if (res.Key.ToString() == fileName) {
                                return (System.IO.Stream)res.Value;
                            }
                        }
                    }
                }
            }
            return null;
        }
    } // End of class SkinManager
}
