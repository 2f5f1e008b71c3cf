// Stand-in for the photo program's COM utility server NPCOMUtilityObjectsLib: the connection
// settings bag (store paths, schema extensions, application folders) that the program fills and
// the data libraries read.
namespace NPCOMUtilityObjectsLib
{
    public interface INPConnectionInfo
    {
        string ApplicationName { get; set; }
        string ApplicationDirectory { get; set; }
        string MDataStorePath { get; set; }
        string MExtensionSchema { get; set; }
        string MSearchDataStorePath { get; set; }
        string MSearchDataStoreExtensionSchema { get; set; }
        string MThumbnailPath { get; set; }
        string MThumbnailExtensionSchema { get; set; }
        string ImageResourcePath { get; set; }
        string LanguageDLL { get; set; }
        string RegistryKey { get; set; }
        string TempPath { get; set; }
    }

    public class NPConnectionInfoClass : INPConnectionInfo
    {
        public string ApplicationName { get; set; }
        public string ApplicationDirectory { get; set; }
        public string MDataStorePath { get; set; }
        public string MExtensionSchema { get; set; }
        public string MSearchDataStorePath { get; set; }
        public string MSearchDataStoreExtensionSchema { get; set; }
        public string MThumbnailPath { get; set; }
        public string MThumbnailExtensionSchema { get; set; }
        public string ImageResourcePath { get; set; }
        public string LanguageDLL { get; set; }
        public string RegistryKey { get; set; }
        public string TempPath { get; set; }
    }
}
