/*
 * Exposes a COM class whose single method returns a string looked up through NPResourceUtilities,
 * and registers or unregisters that class under its CLSID in the registry's classes root.
 * Registration reuses an existing CLSID key or creates one. It then writes the type library,
 * ProgID, version-independent ProgID, version and InprocServer32 code base subkeys. Unregistration
 * deletes the whole CLSID tree.
 */
using System;
using System.Runtime.InteropServices;
using System.Reflection;
using Microsoft.Win32;

namespace Nokia.NokiaPhotos.NPResources
{
    [ComVisible(true)]
    [ProgId("NPResources.NPResourceLoader")]
    [Guid("BB9460EC-1B15-4584-BF13-93186A6BEE3A")]
    [ClassInterface(ClassInterfaceType.None)]
    public class NPResourceLoader : INPResourceLoader
    {
        [ComRegisterFunction]
        public static void RegisterCOM(Type t)
        {
            // This path repeats the class's Guid attribute, so the two must change together.
            string GuidString = @"CLSID\{BB9460EC-1B15-4584-BF13-93186A6BEE3A}";
            //
            // Check for existing ClassRoot, if that yields null, create a new one
            //
            RegistryKey keyClassesRoot = Registry.ClassesRoot.OpenSubKey(GuidString, true);
            if (keyClassesRoot == null)
            {
                // existing key not found
                keyClassesRoot = Registry.ClassesRoot.CreateSubKey(GuidString);
            }
            using (RegistryKey key = keyClassesRoot.CreateSubKey("TypeLib"))
            {
                // The type library GUID is stored in braced "B" format as the key's default value.
                Guid tlbGuid = Marshal.GetTypeLibGuidForAssembly(Assembly.GetExecutingAssembly());
                key.SetValue("", tlbGuid.ToString("B"));
            }
            using (RegistryKey key = keyClassesRoot.CreateSubKey("ProgID"))
            {
                key.SetValue("", "NPResources.NPResourceLoader.1");
            }
            using (RegistryKey key = keyClassesRoot.CreateSubKey("VersionIndependentProgID"))
            {
                key.SetValue("", "NPResources.NPResourceLoader");
            }
            using (RegistryKey key = keyClassesRoot.CreateSubKey("Version"))
            {
                key.SetValue("", "1.0");
            }
            using (RegistryKey key = keyClassesRoot.CreateSubKey("InprocServer32"))
            {
                // CodeBase records the assembly's file location so the COM host can load it from
                // that path.
                key.SetValue("CodeBase", Assembly.GetExecutingAssembly().CodeBase);
            }
            keyClassesRoot.Close();
        }

        [ComUnregisterFunction]
        public static void UnregisterCOM(Type t)
        {
            string sGuid = @"CLSID\{BB9460EC-1B15-4584-BF13-93186A6BEE3A}";
            // Any failure, including a CLSID key that is already gone, is swallowed, so
            // unregistering twice does not throw.
            try
            {
                Registry.ClassesRoot.DeleteSubKeyTree(sGuid);
            }
            catch(Exception)
            {           
            }
        }
        public string GetString(string strID)
        {
            // Delegates to the shared static lookup, so every instance uses the same cached
            // resource manager and culture.
            return NPResourceUtilities.GetUIString(strID);
        }
    }
}
