using System;
using System.IO;
using Microsoft.Win32;

namespace NokiaPhotos.Tests
{
    /// <summary>
    /// Writes the settings of 027's NokiaPhotos.reg (copied beside the tests) into the registry, as
    /// importing the file does; phonesFolder, when given, replaces its phone Folder value.
    /// </summary>
    internal static class InstallSettings
    {
        public static void Import(string phonesFolder = null)
        {
            RegistryKey key = null;
            foreach (string raw in File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "NokiaPhotos.reg")))
            {
                string line = raw.Trim();
                if (line.StartsWith("["))
                {
                    key?.Dispose();
                    string path = line.Substring(1, line.Length - 2);
                    RegistryKey hive = path.StartsWith("HKEY_LOCAL_MACHINE") ? Registry.LocalMachine : Registry.CurrentUser;
                    key = hive.CreateSubKey(path.Substring(path.IndexOf('\\') + 1));
                }
                else if (line.StartsWith("\""))
                {
                    int split = line.IndexOf("\"=\"");
                    string name = line.Substring(1, split - 1);
                    string value = line.Substring(split + 3, line.Length - split - 4).Replace(@"\\", @"\");
                    key.SetValue(name, name == "Folder" && phonesFolder != null ? phonesFolder : value);
                }
            }
            key?.Dispose();
        }
    }
}
